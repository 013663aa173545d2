/*
 * Runs the same discovery sequence for five device classes: each object is polled with
 * DiscoverDevices, and then its device count and per-device address accessors are passed to Print.
 * Print writes one header line per class, followed by one line per device.
 */
using System;
using NetDiscovery;

namespace NetDiscoveryExample
{
    // Polls with each discovery class in turn and prints the devices it found.
    class Program
    {
        static void Main()
        {
            var nc35 = new NC35();
            nc35.DiscoverDevices();
            Print("NC35", nc35.NumDevices, nc35.get_IPAddress, nc35.get_MACAddress);

            var lstt = new LSTT();
            lstt.DiscoverDevices();
            Print("LSTT", lstt.NumDevices, lstt.get_IPAddress, lstt.get_MACAddress);

            var sfx2 = new SFX2();
            sfx2.DiscoverDevices();
            Print("SFX2", sfx2.NumDevices, sfx2.get_IPAddress, sfx2.get_MACAddress);

            var xport2 = new XPort2();
            xport2.DiscoverDevices();
            Print("XPort2", xport2.NumDevices, xport2.get_IPAddress, xport2.get_MACAddress);

            var xpico2 = new XPico2();
            xpico2.DiscoverDevices();
            Print("XPico2", xpico2.NumDevices, xpico2.get_IPAddress, xpico2.get_MACAddress);
        }

        static void Print(string name, int numDevices, Func<int, string> ip, Func<int, string> mac)
        {
            Console.WriteLine("{0}: {1} device(s)", name, numDevices);
            // Indexes run from 1 through numDevices inclusive, which is the numbering the
            // accessors are called with here; when the count is zero, only the header line prints.
            for (int i = 1; i <= numDevices; i++)
                Console.WriteLine("  {0}  {1}", ip(i), mac(i));
        }
    }
}
