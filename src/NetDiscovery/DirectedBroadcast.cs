using System.Net;

namespace NetDiscovery
{
    /// <summary>
    /// The broadcast address of a network given by the caller: the network address with its low
    /// HostBits bits set to 1.
    /// </summary>
    internal static class DirectedBroadcast
    {
        internal static IPAddress Of(string sNetwork, int iHostBits)
        {
            byte[] lIPByt = IPAddress.Parse(sNetwork).GetAddressBytes();
            for (int i = 0; i < iHostBits; i++)
                lIPByt[3 - i / 8] |= (byte)(1 << (i % 8));
            return new IPAddress(lIPByt);
        }
    }
}
