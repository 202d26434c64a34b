/*
 * Defines the wire formats shared by client and server: an integer message-type tag, a 64-bit
 * object identifier that packs a client number with a per-client object number, and message types
 * that write themselves into and read themselves back from a Lidgren NetBuffer. Every Encode here
 * writes the enum tag first, and every Decode reads and discards it, so a receiver can peek at the
 * tag to choose which type to decode. Decoders that read length prefixes check them against the
 * bytes still unread and throw FormatException rather than allocating.
 */
using System;
using System.Linq;
using Lidgren.Network;
using MelsaTor;
using System.Reflection.Emit;

namespace ShareLib
{
	// I could put messages that are specifically for the client or server in their own classes, but client-side stuff is mostly built into the client anyway
	public enum ShareLibMessageType
	{
		/// <summary>
		/// Each value is written as an Int32 tag at the start of a message, and the server switches
		/// on it via PeekInt32, so reordering these members changes the wire format.
		/// </summary>
		UpdateValueTypeMessage,
		PublishRefTypeMessage,
		ServerWelcomeMessage,
		RPCMessage,
	}
	
	/// <summary>
	/// Chooses whether a field's updates travel over the reliable-unordered channel or the
	/// unreliable one.
	/// </summary>
	public enum ShareType
	{
		Reliable,
		Unreliable,
	}
	
	public struct ShareGUID
	{
		// The first 32 bits are an ID for this client, the last 32 are the ID for this object on this client
		public long data;		
		/// <summary>
		/// For example, clientId 2 and objectId 5 give data 8589934597; shifting right by 32 yields
		/// 2, and truncating to int yields 5.
		/// </summary>
		public int ClientID { get { return (int)(data >> 32); } }
		public int ObjectID { get { return (int)data; } }
		
		public ShareGUID(long data)
		{
			this.data = data;
		}
		public ShareGUID(int clientId, uint objectId)
		{
			// The unsigned objectId is added into the low half, so a value above int.MaxValue
			// reads back from ObjectID as negative.
			data = ((long)clientId << 32) + objectId;
		}
		
		/// <summary>
		/// Client -1 sets all of the high 32 bits and leaves the low bits zero.
		/// </summary>
		static public ShareGUID Null = new ShareGUID(-1, 0);
		
		public override string ToString()
		{
			return "{ClientID: " + ClientID + ", ObjectID: " + ObjectID + "}";
		}
		public static bool operator==(ShareGUID a, ShareGUID b) { return (object)a != null && (object)b != null && a.data == b.data; }
		public static bool operator!=(ShareGUID a, ShareGUID b) { return !((object)a != null && (object)b != null) || a.data != b.data; }
		public override bool Equals (object obj)
		{
			if (obj is ShareGUID)
			{
				var b = (ShareGUID)obj;
				return obj != null && data == b.data;
			}
			else return base.Equals(obj);
		}
		public override int GetHashCode()
		{
			return base.GetHashCode();
		}
	}

	public struct UpdateValueTypeMessage : NetObject
	{
		public DateTime time;
		public ShareGUID GUID;
		public byte[] data;
		
		public void Encode(NetBuffer msg)
		{
			msg.Write((int)ShareLibMessageType.UpdateValueTypeMessage);
			msg.Write(GUID.data);
			msg.Write(time.ToBinary());
			// This length prefix is what Decode checks before reading the bytes.
			msg.Write(data.Length);
			msg.Write(data);
		}
		public void Decode(NetBuffer msg)
		{
			msg.ReadInt32();
			GUID = new ShareGUID(msg.ReadInt64());
			time = DateTime.FromBinary(msg.ReadInt64());
			int len = msg.ReadInt32();
			// Remaining bytes are the unread bits divided by eight; with 200 bits and the position
			// at 160, 5 remain, so a length of 6 is rejected before ReadBytes runs.
			int remainingBytes = (msg.LengthBits - msg.Position) / 8;
			if (len < 0 || len > remainingBytes)
				throw new FormatException("Invalid value data length: " + len);
			data = msg.ReadBytes(len);
		}
	}

	public class InvokeRPCMessage : NetObject
	{
		public ShareGUID targetObject;
		public int targetClientId;
		public string methodName;
		public byte[][] serializedArguments;
		
		public void Encode(NetBuffer msg)
		{
			msg.Write((int)ShareLibMessageType.RPCMessage);
			msg.Write(targetObject.data);
			msg.Write(targetClientId);
			msg.Write(methodName);
			msg.Write(serializedArguments.Length);
			foreach (byte[] arr in serializedArguments)
			{
				msg.Write(arr.Length);
				msg.Write(arr);
			}
		}
		public void Decode(NetBuffer msg)
		{
			msg.ReadInt32();		// Constant
			targetObject = new ShareGUID(msg.ReadInt64());
			targetClientId = msg.ReadInt32();
			methodName = msg.ReadString();
			// Because each argument needs at least 4 bytes, 40 unread bytes allow at most 10
			// arguments, which bounds the array allocation before any argument is read.
			int length = msg.ReadInt32();
			// Every argument carries at least a 4-byte length prefix
			if (length < 0 || length > (msg.LengthBits - msg.Position) / 8 / 4)
				throw new FormatException("Invalid RPC argument count: " + length);
			serializedArguments = new byte[length][];
			for (int i = 0; i < length; i++)
			{
				int arrLength = msg.ReadInt32();
				// Each argument's length is checked against what remains after its own prefix has
				// been read.
				if (arrLength < 0 || arrLength > (msg.LengthBits - msg.Position) / 8)
					throw new FormatException("Invalid RPC argument length: " + arrLength);
				serializedArguments[i] = msg.ReadBytes(arrLength);
			}
		}
	}
	
	/// <summary>
	/// Sent by the server once to a newly connected client to tell it the ID it was assigned.
	/// </summary>
	public class ServerWelcomeMessage : NetObject
	{
		public int clientId;
		public void Encode(NetBuffer msg)
		{
			msg.Write((int)ShareLibMessageType.ServerWelcomeMessage);
			msg.Write(clientId);
		}

		public void Decode(NetBuffer msg)
		{
			msg.ReadInt32();	// Constant
			clientId = msg.ReadInt32();
		}
	}

	// Huereusly thread unsafe; no locks anywhere. Don't spew this stuff from multiple threads.
	public delegate void StatusChangedDelegate();
	
	/// <summary>
	/// ShareServer raises this after a client's welcome and snapshot have been sent; the disconnect
	/// delegate also receives the status string.
	/// </summary>
	public delegate void ClientConnectedDelegate(ConnectedClient c);
	public delegate void ClientDisconnectedDelegate(ConnectedClient c, string why);
}
