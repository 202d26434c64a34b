// Stand-in for the old Lidgren.Network API, which no registry serves: a small working replacement
// on System.Net.Sockets for this machine only (loopback), with the members that ShareLib calls.
// Connections and data go over TCP, discovery over UDP on the same port number; every message is
// read on the caller's thread in ReadMessage.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Lidgren.Network
{
    public enum NetMessageType
    {
        Data,
        StatusChanged,
        ServerDiscovered,
        ConnectionApproval,
        ConnectionRejected,
        DebugMessage,
        VerboseDebugMessage
    }

    public enum NetChannel
    {
        Unreliable,
        ReliableUnordered
    }

    public enum NetConnectionStatus
    {
        Disconnected,
        Connecting,
        Connected
    }

    public class NetConfiguration
    {
        public string ApplicationIdentifier;
        public int MaxConnections = 32;
        public int Port;

        public NetConfiguration(string applicationIdentifier)
        {
            ApplicationIdentifier = applicationIdentifier;
        }
    }

    /// <summary>
    /// Byte-aligned message buffer; Position and LengthBits count bits.
    /// </summary>
    public class NetBuffer
    {
        byte[] data;
        int length;
        int position;

        public NetBuffer() : this(new byte[0]) { }

        public NetBuffer(byte[] data)
        {
            this.data = data;
            length = data.Length;
        }

        public int LengthBits { get { return length * 8; } }
        /// <summary>
        /// Position is kept in whole bytes, so setting a value that is not a multiple of 8 rounds
        /// down (13 becomes 8). Lidgren's NetBuffer, by contrast, reads and writes at single-bit
        /// positions.
        /// </summary>
        public int Position { get { return position * 8; } set { position = value / 8; } }

        public byte[] ToArray()
        {
            var result = new byte[length];
            Array.Copy(data, result, length);
            return result;
        }

        public void Write(byte[] bytes)
        {
            if (length + bytes.Length > data.Length)
                Array.Resize(ref data, Math.Max(16, (length + bytes.Length) * 2));
            Array.Copy(bytes, 0, data, length, bytes.Length);
            length += bytes.Length;
        }

        public void Write(bool value) { Write(new[] { (byte)(value ? 1 : 0) }); }
        public void Write(int value) { Write(BitConverter.GetBytes(value)); }
        public void Write(long value) { Write(BitConverter.GetBytes(value)); }
        public void Write(double value) { Write(BitConverter.GetBytes(value)); }
        public void Write(float value) { Write(BitConverter.GetBytes(value)); }

        public void Write(string value)
        {
            var bytes = Encoding.UTF8.GetBytes(value);
            Write(bytes.Length);
            Write(bytes);
        }

        public byte[] ReadBytes(int count)
        {
            if (count < 0 || position + count > length)
                throw new IndexOutOfRangeException("Read past the end of the buffer");
            var result = new byte[count];
            Array.Copy(data, position, result, 0, count);
            position += count;
            return result;
        }

        public bool ReadBoolean() { return ReadBytes(1)[0] != 0; }
        public int ReadInt32() { return BitConverter.ToInt32(ReadBytes(4), 0); }
        public long ReadInt64() { return BitConverter.ToInt64(ReadBytes(8), 0); }
        public double ReadDouble() { return BitConverter.ToDouble(ReadBytes(8), 0); }
        public float ReadSingle() { return BitConverter.ToSingle(ReadBytes(4), 0); }
        public string ReadString() { return Encoding.UTF8.GetString(ReadBytes(ReadInt32())); }

        public int PeekInt32()
        {
            var result = ReadInt32();
            position -= 4;
            return result;
        }

        public IPEndPoint ReadIPEndPoint()
        {
            return new IPEndPoint(IPAddress.Parse(ReadString()), ReadInt32());
        }

        internal void Reset(byte[] bytes)
        {
            data = bytes;
            length = bytes.Length;
            position = 0;
        }

        internal static byte[] Text(string text)
        {
            var buffer = new NetBuffer();
            buffer.Write(text);
            return buffer.ToArray();
        }
    }

    enum Frame : byte
    {
        Hail,
        Approved,
        Data,
        Disconnect
    }

    public class NetConnection
    {
        readonly NetPeer owner;
        readonly Socket socket;
        readonly List<byte> received = new List<byte>();
        readonly string remote;

        public NetConnectionStatus Status { get; internal set; }

        internal NetConnection(NetPeer owner, Socket socket)
        {
            this.owner = owner;
            this.socket = socket;
            socket.NoDelay = true;
            remote = socket.RemoteEndPoint.ToString();
            Status = NetConnectionStatus.Connecting;
        }

        public void Approve()
        {
            Status = NetConnectionStatus.Connected;
            Send(Frame.Approved, new byte[0]);
            owner.Receive(NetMessageType.StatusChanged, NetBuffer.Text("Connected"), this);
        }

        internal void Send(Frame frame, byte[] payload)
        {
            if (Status == NetConnectionStatus.Disconnected)
                return;
            var bytes = BitConverter.GetBytes(payload.Length).Concat(new[] { (byte)frame }).Concat(payload).ToArray();
            try
            {
                socket.Send(bytes);
            }
            catch (SocketException)
            {
                Drop("Connection lost");
            }
        }

        /// <summary>
        /// Reads what has arrived and hands each whole frame to the owner.
        /// </summary>
        internal void Poll()
        {
            try
            {
                while (Status != NetConnectionStatus.Disconnected && socket.Poll(0, SelectMode.SelectRead))
                {
                    var chunk = new byte[Math.Max(1, socket.Available)];
                    var count = socket.Receive(chunk);
                    if (count == 0)
                    {
                        Drop("Connection closed");
                        return;
                    }
                    received.AddRange(chunk.Take(count));
                    while (received.Count >= 5)
                    {
                        var size = BitConverter.ToInt32(received.ToArray(), 0);
                        if (received.Count < 5 + size)
                            break;
                        var frame = (Frame)received[4];
                        var payload = received.Skip(5).Take(size).ToArray();
                        received.RemoveRange(0, 5 + size);
                        owner.Handle(this, frame, payload);
                    }
                }
            }
            catch (SocketException)
            {
                Drop("Connection lost");
            }
        }

        internal void Drop(string reason)
        {
            if (Status == NetConnectionStatus.Disconnected)
                return;
            Status = NetConnectionStatus.Disconnected;
            socket.Close();
            owner.Receive(NetMessageType.StatusChanged, NetBuffer.Text(reason), this);
        }

        public override string ToString()
        {
            return remote;
        }
    }

    public abstract class NetPeer
    {
        protected NetConfiguration config;
        readonly HashSet<NetMessageType> enabled = new HashSet<NetMessageType> { NetMessageType.Data, NetMessageType.StatusChanged, NetMessageType.ServerDiscovered };
        readonly Queue<Tuple<NetMessageType, byte[], NetConnection>> incoming = new Queue<Tuple<NetMessageType, byte[], NetConnection>>();

        protected NetPeer(NetConfiguration config)
        {
            this.config = config;
        }

        public void SetMessageTypeEnabled(NetMessageType type, bool enable)
        {
            if (enable)
                enabled.Add(type);
            else
                enabled.Remove(type);
        }

        protected bool IsEnabled(NetMessageType type)
        {
            return enabled.Contains(type);
        }

        public NetBuffer CreateBuffer()
        {
            return new NetBuffer();
        }

        internal void Receive(NetMessageType type, byte[] data, NetConnection sender)
        {
            if (IsEnabled(type))
                incoming.Enqueue(Tuple.Create(type, data, sender));
        }

        internal abstract void Handle(NetConnection connection, Frame frame, byte[] payload);

        protected bool Dequeue(NetBuffer buffer, out NetMessageType type, out NetConnection sender)
        {
            type = NetMessageType.Data;
            sender = null;
            if (incoming.Count == 0)
                return false;
            var message = incoming.Dequeue();
            type = message.Item1;
            sender = message.Item3;
            buffer.Reset(message.Item2);
            return true;
        }

        protected bool IsDiscovery(byte[] datagram)
        {
            return Encoding.UTF8.GetString(datagram) == config.ApplicationIdentifier;
        }
    }

    public class NetServer : NetPeer
    {
        TcpListener listener;
        UdpClient discovery;

        public List<NetConnection> Connections = new List<NetConnection>();

        public NetServer(NetConfiguration config) : base(config) { }

        public void Start()
        {
            listener = new TcpListener(IPAddress.Loopback, config.Port);
            listener.Start();
            discovery = new UdpClient(new IPEndPoint(IPAddress.Loopback, config.Port));
        }

        public bool ReadMessage(NetBuffer buffer, out NetMessageType type, out NetConnection sender)
        {
            while (discovery.Available > 0)
            {
                IPEndPoint from = null;
                var request = discovery.Receive(ref from);
                if (IsDiscovery(request))
                    discovery.Send(request, request.Length, from);
            }
            while (listener.Pending() && Connections.Count < config.MaxConnections)
                Connections.Add(new NetConnection(this, listener.AcceptSocket()));
            foreach (var connection in Connections.ToArray())
                connection.Poll();
            Connections.RemoveAll(c => c.Status == NetConnectionStatus.Disconnected);
            return Dequeue(buffer, out type, out sender);
        }

        internal override void Handle(NetConnection connection, Frame frame, byte[] payload)
        {
            if (frame == Frame.Hail)
            {
                if (IsEnabled(NetMessageType.ConnectionApproval))
                    Receive(NetMessageType.ConnectionApproval, payload, connection);
                else
                    connection.Approve();
            }
            else if (frame == Frame.Data && connection.Status == NetConnectionStatus.Connected)
                Receive(NetMessageType.Data, payload, connection);
            else if (frame == Frame.Disconnect)
                connection.Drop(new NetBuffer(payload).ReadString());
        }

        /// <summary>
        /// The channel argument is ignored, so every message, including Unreliable ones, goes over
        /// the TCP stream reliably and in order. Lidgren sends unreliable messages over UDP, where
        /// they may be lost or reordered.
        /// </summary>
        public void SendMessage(NetBuffer message, NetConnection connection, NetChannel channel)
        {
            connection.Send(Frame.Data, message.ToArray());
        }

        public void SendToAll(NetBuffer message, NetChannel channel)
        {
            foreach (var connection in Connections.Where(c => c.Status == NetConnectionStatus.Connected))
                SendMessage(message, connection, channel);
        }
    }

    public class NetClient : NetPeer
    {
        UdpClient discovery;
        NetConnection connection;

        public NetClient(NetConfiguration config) : base(config) { }

        public NetConnectionStatus Status
        {
            get { return connection == null ? NetConnectionStatus.Disconnected : connection.Status; }
        }

        public void Start()
        {
            discovery = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        }

        public void DiscoverLocalServers(int port)
        {
            var request = Encoding.UTF8.GetBytes(config.ApplicationIdentifier);
            discovery.Send(request, request.Length, new IPEndPoint(IPAddress.Loopback, port));
        }

        /// <summary>
        /// This stub connects with a blocking socket, so a refused or unreachable server throws
        /// SocketException right here. Lidgren starts the connection in the background and reports
        /// its outcome later as a StatusChanged message.
        /// </summary>
        public void Connect(IPEndPoint server, byte[] hail)
        {
            var socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            socket.Connect(server);
            connection = new NetConnection(this, socket);
            connection.Send(Frame.Hail, hail);
        }

        public void Disconnect(string reason)
        {
            if (connection == null)
                return;
            connection.Send(Frame.Disconnect, NetBuffer.Text(reason));
            connection.Drop(reason);
        }

        public bool ReadMessage(NetBuffer buffer, out NetMessageType type)
        {
            while (discovery.Available > 0)
            {
                IPEndPoint from = null;
                if (IsDiscovery(discovery.Receive(ref from)))
                {
                    var found = new NetBuffer();
                    found.Write(from.Address.ToString());
                    found.Write(from.Port);
                    Receive(NetMessageType.ServerDiscovered, found.ToArray(), null);
                }
            }
            if (connection != null)
                connection.Poll();
            NetConnection sender;
            return Dequeue(buffer, out type, out sender);
        }

        internal override void Handle(NetConnection connection, Frame frame, byte[] payload)
        {
            if (frame == Frame.Approved)
            {
                connection.Status = NetConnectionStatus.Connected;
                Receive(NetMessageType.StatusChanged, NetBuffer.Text("Connected"), connection);
            }
            else if (frame == Frame.Data)
                Receive(NetMessageType.Data, payload, connection);
            else if (frame == Frame.Disconnect)
                connection.Drop(new NetBuffer(payload).ReadString());
        }

        public void SendMessage(NetBuffer message, NetChannel channel)
        {
            connection.Send(Frame.Data, message.ToArray());
        }
    }
}
