using Lidgren.Network;

namespace ShareLib
{
    // A message that writes itself into a NetBuffer and reads itself back
    public interface NetObject
    {
        void Encode(NetBuffer msg);
        void Decode(NetBuffer msg);
    }

    // Encode a NetObject into a fresh buffer and send it
    public static class NetObjectSending
    {
        public static void SendObject(this NetClient client, NetObject obj, NetChannel channel)
        {
            NetBuffer nb = client.CreateBuffer();
            obj.Encode(nb);
            client.SendMessage(nb, channel);
        }

        public static void SendObject(this NetServer server, NetObject obj, NetConnection conn, NetChannel channel)
        {
            NetBuffer nb = server.CreateBuffer();
            obj.Encode(nb);
            server.SendMessage(nb, conn, channel);
        }

        public static void SendObjectToAll(this NetServer server, NetObject obj, NetChannel channel)
        {
            NetBuffer nb = server.CreateBuffer();
            obj.Encode(nb);
            server.SendToAll(nb, channel);
        }
    }
}
