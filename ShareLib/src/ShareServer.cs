/*
 * Runs the hub of the sharing network: it approves every incoming connection, assigns each client
 * a sequential ID, and relays shared-object traffic between clients while applying that traffic to
 * its own copy through the ShareViewer base. Start must be called before Update, which the host
 * calls repeatedly to drain the queued Lidgren messages. On connect, a client receives a welcome
 * carrying its ID, followed by a snapshot of every shared object and field; on disconnect, it is
 * dropped from connectedClients. Value updates and new objects from one client are applied locally
 * and forwarded to the other connected peers, while RPCs run here when addressed to client 0 and
 * are otherwise forwarded to their target.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lidgren.Network;
using MelsaTor;

namespace ShareLib
{
	public class ShareServer : ShareViewer
	{
		NetServer server;
		NetBuffer readBuffer;
		
		/// <summary>
		/// Lookups by clientId or by connection are linear scans of this list.
		/// </summary>
		public List<ConnectedClient> connectedClients = new List<ConnectedClient>();
		/// <summary>
		/// ID 0 belongs to the server itself (set in Start), so client IDs start at 1 and are never
		/// reused within a run, because the counter only grows.
		/// </summary>
		public int nextClientId = 1;	// Clients get ID's in connect order
		
		
		
		// Probably a neater way to do this, but it works anyway
		public event ClientConnectedDelegate ClientConnected;
		public event ClientDisconnectedDelegate ClientDisconnected;
		
		
		
		public override void BroadcastObject(NetObject obj, NetChannel channel)
		{
			server.SendObjectToAll(obj, channel);
		}
		
		public override void SendObject (NetObject obj, int targetClientId, NetChannel channel)
		{
			// ID 0 is this server, so there is no connection to send to; an unknown ID is silently
			// ignored by the null check below.
			if (targetClientId == 0) return;
			ConnectedClient c = connectedClients.FirstOrDefault(c2 => c2.clientId == targetClientId);
			if (c != null)
				server.SendObject(obj, c.conn, channel);
		}
		
		
		
		public void Start(int port)
		{
			myClientId = 0;
			
			NetConfiguration config = new NetConfiguration("ShareLib");
			config.MaxConnections = 128;
			config.Port = port;
			
			server = new NetServer(config);
			// With approval messages enabled, a connection waits until Update handles its
			// ConnectionApproval message and calls Approve.
			server.SetMessageTypeEnabled(NetMessageType.ConnectionApproval, true);
			server.Start();
			// This one buffer is reused for every message read in Update.
			readBuffer = server.CreateBuffer();
			
			log.LogMessage("Server started");
		}
		
		public void Update()
		{
			NetMessageType type;
			NetConnection sender;
			// The loop drains all pending messages on each call, and each read overwrites
			// readBuffer.
			while (server.ReadMessage(readBuffer, out type, out sender))
			{
				switch (type)
				{
				case NetMessageType.DebugMessage:
					
					// Get the debug message and print it
					log.DebugMessage(readBuffer.ReadString());
					break;
				case NetMessageType.ConnectionApproval:
					
					// Approve the connection
					log.LogMessage("Approval; hail is " + readBuffer.ReadString());
					sender.Approve();
					break;
				case NetMessageType.StatusChanged:
					
					string status = readBuffer.ReadString();
					log.LogMessage("New status for " + sender + ": " + status);
					
					// Other status strings matter only when the connection's status is now
					// Disconnected.
					if (status == "Connected")
					{
						// A new client has connected!
					
						// Send it a welcome message
						log.LogMessage("Welcoming new client and assigning ID " + nextClientId);
						ConnectedClient newClient = new ConnectedClient();
						newClient.conn = sender;
						newClient.clientId = nextClientId;
						nextClientId++;
						connectedClients.Add(newClient);
						ServerWelcomeMessage welcomeMsg = new ServerWelcomeMessage();
						welcomeMsg.clientId = newClient.clientId;
						// The welcome is queued before the snapshot so the client learns its ID
						// alongside the shared state.
						server.SendObject(welcomeMsg, sender, NetChannel.ReliableUnordered);
					
						// Send it a snapshot of the shared stuff
						foreach (ObjectData sharedObject in sharedObjects)
						{
							PublishRefTypeMessage publishMsg = new PublishRefTypeMessage();
							publishMsg.typeAssemblyQualifiedName = sharedObject.obj.GetType().AssemblyQualifiedName;
							publishMsg.objectGUID = sharedObject.GUID;
							// The field GUIDs let the receiver map each incoming field update to
							// its place in this object.
							publishMsg.fieldGUIDs = sharedObject.fields.Select(f => f.GUID).ToArray();
							server.SendObject(publishMsg, sender, NetChannel.ReliableUnordered);
						}
						foreach (var sharedField in sharedFields)
						{
							UpdateValueTypeMessage updateMsg = new UpdateValueTypeMessage();
							// Snapshot values are stamped with the server's current local time.
							updateMsg.time = DateTime.Now;
							updateMsg.GUID = sharedField.GUID;
							updateMsg.data = SerializeValue(sharedField.Value);
							log.LogMessage("Sent field update: " + sharedField.parent.obj.GetType().Name + ": " + sharedField.Name);
							
							// The snapshot uses the same channel choice that the field's ongoing
							// updates use.
							if (sharedField.shareType == ShareType.Reliable)
								server.SendObject(updateMsg, sender, NetChannel.ReliableUnordered);
							else if (sharedField.shareType == ShareType.Unreliable)
								server.SendObject(updateMsg, sender, NetChannel.Unreliable);
						}
						log.LogMessage("Sent snapshot of shared data to new client");
						
						if (ClientConnected != null)
							ClientConnected(newClient);
					}
					else if (sender.Status == NetConnectionStatus.Disconnected)
					{
						// The match is by connection rather than by ID; a connection that was
						// never welcomed is not in the list, so no event is raised for it.
						ConnectedClient c = connectedClients.FirstOrDefault(c2 => c2.conn == sender);
						if (c != null)
						{
							connectedClients.Remove(c);
							
							if (ClientDisconnected != null)
								ClientDisconnected(c, status);
						}
					}
					
					break;
				case NetMessageType.Data:
					
					// Peeking leaves the tag in place for the chosen Decode to read past.
					ShareLibMessageType shareType = (ShareLibMessageType)readBuffer.PeekInt32();
					
					if (shareType == ShareLibMessageType.UpdateValueTypeMessage)
					{
						UpdateValueTypeMessage msg = new UpdateValueTypeMessage();
						try
						{
							msg.Decode(readBuffer);
						}
						catch (FormatException e)
						{
							log.RecoverableError("Got a malformed message: " + e.Message);
							// The break leaves the switch, so the malformed message is dropped and
							// the loop moves on to the next one.
							break;
						}
						ValueTypeData field = FindFieldData(msg.GUID);
						// The update is applied to the server's copy before it is forwarded.
						HandleValueUpdate(msg);
						
						// Send it along to all the other clients
						readBuffer.Position = 0;
						NetChannel channel = NetChannel.ReliableUnordered;
						// The forward uses the channel class declared for that field.
						if (field.shareType == ShareType.Unreliable) channel = NetChannel.Unreliable;
						foreach (NetConnection conn in server.Connections)
						{
							// The sender is skipped because it already holds the value.
							if (conn.Status == NetConnectionStatus.Connected && conn != sender)
							{
								server.SendObject(msg, conn, channel);
								log.LogMessage("Forwarded field update to " + conn);
							}
						}
						
					}
					else if (shareType == ShareLibMessageType.PublishRefTypeMessage)
					{
						PublishRefTypeMessage msg = new PublishRefTypeMessage();
						msg.Decode(readBuffer);
						HandleNewRefType(msg);
						
						// Send it along to all the other clients
						foreach (NetConnection conn in server.Connections)
						{
							if (conn.Status == NetConnectionStatus.Connected && conn != sender)
							{
								server.SendObject(msg, conn, NetChannel.ReliableUnordered);
								log.LogMessage("Forwarded new object to " + conn);
							}
						}
					}
					else if (shareType == ShareLibMessageType.RPCMessage)
					{
						InvokeRPCMessage msg = new InvokeRPCMessage();
						try
						{
							msg.Decode(readBuffer);
						}
						catch (FormatException e)
						{
							log.RecoverableError("Got a malformed message: " + e.Message);
							break;
						}

						// Target 0 designates the server itself, so the RPC runs locally instead
						// of being forwarded.
						if (msg.targetClientId == 0) // RPC calls for the server
							ProcessRPC(msg);
						else
						{
							// Forward to target client
							ConnectedClient c = connectedClients.FirstOrDefault(
								_c=>_c.clientId == msg.targetClientId);
							if (c != null && c.conn.Status == NetConnectionStatus.Connected)
							{
								server.SendObject(msg, c.conn, NetChannel.ReliableUnordered);
								log.LogMessage("Forwarded RPC call to " + c.conn);
							}
							else
							{
								// This branch also covers IDs that never belonged to any client.
								log.RecoverableError("Got an RPC call for a client that is no longer connected");
							}
						}
					}
					else
					{
						log.RecoverableError("Got an unexpected message type");
					}
					
					break;
				}
			}
		}
	}
}
