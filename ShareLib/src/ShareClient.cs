/*
 * Runs the client side of sharing: it finds a server on the local network, connects to it, and
 * then drains incoming messages each time Update is polled. Status and error messages go to the
 * log. Data messages are routed by their leading ShareLib type to the handlers inherited from
 * ShareViewer. The server's welcome message sets myClientId, which must be set before this client
 * can publish anything. Outgoing messages go over the one server connection.
 */
using System;
using System.Linq;
using Lidgren.Network;

namespace ShareLib
{
    public class ShareClient : ShareViewer
    {
        public NetClient client;
        /// <summary>
        /// One buffer is reused for every incoming message; it is created in Connect, so Update
        /// must not run before Connect.
        /// </summary>
        protected NetBuffer readBuffer;

        /// <summary>
        /// Raised on connection status changes, and again once the server assigns the client id.
        /// </summary>
        public event StatusChangedDelegate StatusChanged;

        public override void BroadcastObject(NetObject obj, NetChannel channel)
        {
            client.SendObject(obj, channel);
        }

        public override void SendObject(NetObject obj, int targetClientId, NetChannel channel)
        {
            // Messages addressed to this client's own id are dropped, and every other target goes
            // over the server connection.
            if (targetClientId == myClientId)
            {
                // The client doesnt talk to itself on this layer
            }
            else
            {
                client.SendObject(obj, channel);
            }
        }

        // Connecting and updating
        public void Connect(int port)
        {
            // The application identifier must match the server's configuration for Lidgren to
            // accept the connection.
            NetConfiguration config = new NetConfiguration("ShareLib");

            client = new NetClient(config);
            // Rejections and debug messages are enabled so Update can log them.
            client.SetMessageTypeEnabled(NetMessageType.ConnectionRejected, true);
            client.SetMessageTypeEnabled(NetMessageType.DebugMessage, true);
            client.Start();
            // This only starts discovery; the connection itself is made in Update when a server
            // answers.
            client.DiscoverLocalServers(port);
            readBuffer = client.CreateBuffer();
            log.LogMessage("Client started");

        }

        public void Disconnect(string why)
        {
            client.Disconnect(why);
        }

        /// <summary>
        /// Must be polled regularly; each call handles every message already queued before
        /// returning.
        /// </summary>
        public void Update()
        {
            NetMessageType msgType;
            while (client.ReadMessage(readBuffer, out msgType))
            {
                switch (msgType)
                {
                    case NetMessageType.ServerDiscovered:
                        NetBuffer nb = client.CreateBuffer();
                        nb.Write("Hail from " + System.Environment.MachineName);
                        // Connects to the answering server, sending the machine name as hail data.
                        client.Connect(readBuffer.ReadIPEndPoint(), nb.ToArray());
                        break;

                    // Manage error messages
                    case NetMessageType.ConnectionRejected:
                        string reason = readBuffer.ReadString();
                        log.RecoverableError("Rejected: " + reason);
                        break;
                    case NetMessageType.DebugMessage:
                    case NetMessageType.VerboseDebugMessage:
                        log.DebugMessage(readBuffer.ReadString());
                        break;
                    case NetMessageType.StatusChanged:
                        log.LogMessage("New status: " + client.Status + " (" + readBuffer.ReadString() + ")");

                        if (StatusChanged != null)
                            StatusChanged();
                        break;

                    // Manage NetObject messages
                    case NetMessageType.Data:
                        // PeekInt32 reads the ShareLib type without consuming it, because each
                        // message's Decode strips that leading int itself.
                        ShareLibMessageType libMessageType = (ShareLibMessageType)(readBuffer.PeekInt32());

                        if (libMessageType == ShareLibMessageType.ServerWelcomeMessage)
                        {
                            // This is the initial message given by the server
                            ServerWelcomeMessage wm = new ServerWelcomeMessage();
                            wm.Decode(readBuffer);
                            // From here on, every GUID minted by this client carries this id.
                            this.myClientId = wm.clientId;
                            log.LogMessage("Assigned client id " + myClientId);

                            if (StatusChanged != null)
                                StatusChanged();
                        }
                        else if (libMessageType == ShareLibMessageType.UpdateValueTypeMessage)
                        {
                            // Process a UpdateValueType message
                            UpdateValueTypeMessage fum = new UpdateValueTypeMessage();
                            fum.Decode(readBuffer);

                            // The update is applied now, or buffered until its object arrives.
                            HandleValueUpdate(fum);
                        }
                        else if (libMessageType == ShareLibMessageType.PublishRefTypeMessage)
                        {
                            // Process a NewSharedObjectMessage (i.e. generic serialized object)
                            PublishRefTypeMessage nsom = new PublishRefTypeMessage();
                            nsom.Decode(readBuffer);
                            // HandleNewRefType throws for a type it cannot resolve, and that
                            // exception leaves Update.
                            HandleNewRefType(nsom);
                        }
                        else if (libMessageType == ShareLibMessageType.RPCMessage)
                        {
                            InvokeRPCMessage irm = new InvokeRPCMessage();
                            irm.Decode(readBuffer);
                            // Only calls addressed to this client's id are run; others are logged
                            // and dropped.
                            if (irm.targetClientId == this.myClientId)
                                ProcessRPC(irm);
                            else
                                log.RecoverableError("Cannot process RPC for another client");
                        }
                        else
                        {
                            log.RecoverableError("Got an unexpected message type!");
                        }

                        break;
                }
            }
        }
    }
}
