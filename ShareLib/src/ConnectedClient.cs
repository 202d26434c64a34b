/*
 * Holds a network connection and the client id given it, initially -1.
 */
using Lidgren.Network;

namespace ShareLib
{
    public class ConnectedClient
    {
        public NetConnection conn;
        public int clientId = -1;
    }
}
