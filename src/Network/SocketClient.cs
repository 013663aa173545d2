/*
 * Declares an empty client type with only a default constructor.
 */
using System.Net.Sockets;
using SollaRio;

namespace Network
{
    public class SocketClient
    {
        public SocketClient()
        {
        }
    }
}
