/*
 * Checks each discovery class's DiscoverDevices against one device on the network: each must
 * report exactly one device, with the address and MAC taken from the environment. Further tests
 * add a local UDP responder whose reply lacks the expected marker, call discovery twice, and
 * direct the poll at a network given by NetworkAddress and HostBits.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace NetDiscovery.Tests
{
    // Run only through netns.sh: it starts the stand-in device in its own network namespace and
    // passes its address and MAC here. Without them the tests stop before sending anything.
    public class DiscoveryTests
    {
        readonly string DeviceIP = Environment.GetEnvironmentVariable("ND_DEVICE_IP") ?? throw new InvalidOperationException("run through netns.sh");
        readonly string DeviceMAC = Environment.GetEnvironmentVariable("ND_DEVICE_MAC");

        /// <summary>
        /// Devices are read from index 1, so a single find must appear there with both values
        /// matching the environment.
        /// </summary>
        void AssertFoundOnce(int numDevices, Func<int, string> ip, Func<int, string> mac)
        {
            Assert.Equal(1, numDevices);
            Assert.Equal(DeviceIP, ip(1));
            Assert.Equal(DeviceMAC, mac(1));
        }

        [Fact]
        public void NC35FindsTheDevice()
        {
            var d = new NC35();
            d.DiscoverDevices();
            AssertFoundOnce(d.NumDevices, d.get_IPAddress, d.get_MACAddress);
        }

        [Fact]
        public void LSTTFindsTheDevice()
        {
            var d = new LSTT();
            d.DiscoverDevices();
            AssertFoundOnce(d.NumDevices, d.get_IPAddress, d.get_MACAddress);
        }

        [Fact]
        public void SFX2FindsTheDevice()
        {
            var d = new SFX2();
            d.DiscoverDevices();
            AssertFoundOnce(d.NumDevices, d.get_IPAddress, d.get_MACAddress);
        }

        [Fact]
        public void XPort2FindsTheDevice()
        {
            var d = new XPort2();
            d.DiscoverDevices();
            AssertFoundOnce(d.NumDevices, d.get_IPAddress, d.get_MACAddress);
        }

        [Fact]
        public void XPico2FindsTheDevice()
        {
            var d = new XPico2();
            d.DiscoverDevices();
            AssertFoundOnce(d.NumDevices, d.get_IPAddress, d.get_MACAddress);
        }

        // A second responder on this host answers the poll with the given reply.
        static void WithReply(int port, byte[] reply, Action discover)
        {
            // Binds the given port on this host. Receive fills poller with the sender, so the
            // reply goes back to whoever polled. The task is not awaited, and the using block
            // disposes the responder once discover returns.
            using (var responder = new UdpClient(port))
            {
                Task.Run(() =>
                {
                    var poller = new IPEndPoint(IPAddress.Any, 0);
                    responder.Receive(ref poller);
                    responder.Send(reply, reply.Length, poller);
                });
                discover();
            }
        }

        [Fact]
        public void TextReplyWithoutMarkerIsIgnored()
        {
            var d = new NC35();
            // The reply comes from this host, so accepting it would make NumDevices 2; a single
            // find shows it was dropped.
            WithReply(23432, Encoding.ASCII.GetBytes("Nope 00:00:5E:00:53:FF"), d.DiscoverDevices);
            AssertFoundOnce(d.NumDevices, d.get_IPAddress, d.get_MACAddress);
        }

        [Fact]
        public void BinaryReplyWithoutMarkerIsIgnored()
        {
            var d = new XPort2();
            // Thirty zero bytes carry no marker, so again only the one device may be counted.
            WithReply(30718, new byte[30], d.DiscoverDevices);
            AssertFoundOnce(d.NumDevices, d.get_IPAddress, d.get_MACAddress);
        }

        [Fact]
        public void NewCallResetsTheList()
        {
            var d = new SFX2();
            d.DiscoverDevices();
            // A second call must clear the first call's list rather than add to it, which leaves
            // one device.
            d.DiscoverDevices();
            AssertFoundOnce(d.NumDevices, d.get_IPAddress, d.get_MACAddress);
        }

        [Fact]
        public void DirectedPollGoesToTheGivenNetworkOnly()
        {
            // Setting the low 8 bits of the device's address gives its network's broadcast address;
            // setting only 7 gives x.x.x.127, which nothing answers.
            var d = new LSTT { NetworkAddress = DeviceIP, HostBits = 8 };
            d.DiscoverDevices();
            AssertFoundOnce(d.NumDevices, d.get_IPAddress, d.get_MACAddress);
            d.HostBits = 7;
            d.DiscoverDevices();
            // With the poll sent to the x.x.x.127 address, nothing is found, and the earlier
            // result is gone as well.
            Assert.Equal(0, d.NumDevices);
        }
    }
}
