using Microsoft.VisualBasic;
using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;
namespace NetDiscovery
{
    //'***** Class ID *****
    [Guid("2B7DEAED-CE6C-35DA-B5C4-52AB40F45C32")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComClass("2B7DEAED-CE6C-35DA-B5C4-52AB40F45C32", "BA4AE8E7-0B53-3B38-9245-8ECAEF05EAB4")]
    public class XPort2 : XPort2._XPort2
    {

        //'***** Interface Definition *****
        [Guid("BA4AE8E7-0B53-3B38-9245-8ECAEF05EAB4")]
        [ComVisible(true)]
        public interface _XPort2
        {

            [DispId(1)]
            string NetworkAddress { [DispId(1)] get; [DispId(1)] set; }

            [DispId(2)]
            int HostBits { [DispId(2)] get; [DispId(2)] set; }

            [DispId(3)]
            void DiscoverDevices();

            [DispId(4)]
            int NumDevices { [DispId(4)] get; }

            [DispId(5)]
            string get_IPAddress(int iIndex);

            [DispId(6)]
            string get_MACAddress(int iIndex);
        }

        private const int XPORT_DEVICE_ID1 = 53; // device id for xPort Wi-Fi devices
        private const int XPORT_DEVICE_ID2 = 57; // device id for xPort Wi-Fi Prm devices

        // these two variables are used to create a list of devices found
        private string m_sNetwork;
        private int m_iHostBits;
        private string[] m_sIP;
        private string[] m_sMAC;
        //' class properties

        public string NetworkAddress
        {
            get { return m_sNetwork; }
            set { m_sNetwork = value; }
        }

        public int HostBits
        {
            get { return m_iHostBits; }
            set { m_iHostBits = value; }
        }

        //' ****************** DeviceDiscovery ***********************

        public void DiscoverDevices()
        {
            // sub to discover devices
            // sends a broadcast as a UDP packet containing the text "00-00-00-F6"
            // waits for a response and listens for responses
            // fills the ip and MAC address lists
            UdpClient udpClient = new UdpClient();
            IPAddress brcIP;
            int oldbound;
            var recv_buffer = default(byte[]);
            var localIP = default(IPAddress);
            var RxEP = default(IPEndPoint);

            // turn on broadcast capability
            udpClient.EnableBroadcast = true;
            // get all the local IP addesses that might be adapter cards
            NetworkInterface[] adapterInterfaces;
            adapterInterfaces = NetworkInterface.GetAllNetworkInterfaces();

            // blank list start is false
            m_sIP = new string[] { "" };
            // Both lists restart with a single blank slot on every call, so results from an
            // earlier search are dropped.
            m_sMAC = new string[] { "" };

            // go thru the list of local addresses to find the ip4 addresses
            // most of this code came from 
            // http://stackoverflow.com/questions/6386015/finding-local-ip-addresses-using-system-net-dns-getcomputername-in-net#20012591
            foreach (NetworkInterface adapterInterface in adapterInterfaces)
            {
                if (adapterInterface.NetworkInterfaceType == NetworkInterfaceType.Ethernet | adapterInterface.NetworkInterfaceType == NetworkInterfaceType.Wireless80211)
                {
                    for (int i = 1, loopTo = adapterInterface.GetIPProperties().UnicastAddresses.Count; i <= loopTo; i++)
                    {
                        localIP = adapterInterface.GetIPProperties().UnicastAddresses[i - 1].Address;

                        if (localIP.AddressFamily == AddressFamily.InterNetwork)
                        {
                            // fancy algoritm to discover the device
                            // converts the local addeess into a broadcast address
                            // Broadcasting address using our IP address and subnet mask
                            var tempLocal = localIP.GetAddressBytes();
                            if (tempLocal[0] <= 223)
                                // class C
                                tempLocal[3] = 255;
                            if (tempLocal[0] <= 191)
                            {
                                // class B
                                if (tempLocal[0] == 172 & (tempLocal[1] >= 16 & tempLocal[1] <= 31))
                                {
                                }
                                else
                                    tempLocal[2] = 255;
                            }

                            if (tempLocal[0] <= 127)
                            {
                                // class A 
                                tempLocal[1] = 255;
                                if (tempLocal[0] == 10)
                                    tempLocal[0] = 255;
                            }

                            // make new IP4 address for broadcast  
                            brcIP = new IPAddress(tempLocal);
                            // a network set by the caller is polled at its own broadcast address instead
                            if (!string.IsNullOrEmpty(m_sNetwork))
                                brcIP = DirectedBroadcast.Of(m_sNetwork, m_iHostBits);

                            // using the broadcast address create a UDP message
                            // and sent it out to "discover" devices 
                            var udpServer = new IPEndPoint(brcIP, 30718);
                            udpClient.Send(new byte[] { // these codes & number ( 0000 00F6) sent to bytes 15-18 in old protocol
                                                                          0, 0, 0, 246 }, 4, udpServer);
                            // wait for a response
                            Thread.Sleep(1000);


                            RxEP = new IPEndPoint(IPAddress.Any, 0);
                            // Reading stops as soon as the socket queue is empty. The same socket
                            // is used for every adapter, so a reply can be recorded under
                            // whichever pass reads it.
                            while (udpClient.Available > 0)
                            {
                                recv_buffer = udpClient.Receive(ref RxEP);

                                // check response message look for unique byte order 
                                if (recv_buffer[3] == 0xf7 & recv_buffer[8] == 88 & (recv_buffer[9] == XPORT_DEVICE_ID1 | recv_buffer[9] == XPORT_DEVICE_ID2))
                                {
                                    // setup a couple of variables
                                    string tempmac = string.Format("{0:X2}:{1:X2}:{2:X2}:{3:X2}:{4:X2}:{5:X2}", recv_buffer[24], recv_buffer[25], recv_buffer[26], recv_buffer[27], recv_buffer[28], recv_buffer[29]);
                                    // The sender's address from the datagram is stored, not
                                    // anything inside the payload.
                                    string tempip = RxEP.Address.ToString();
                                    // enlarge the discovery list; 
                                    oldbound = m_sIP.Length;
                                    // Both lists grow by one together, so the same index always
                                    // refers to one device in each.
                                    Array.Resize(ref m_sIP, oldbound + 1);
                                    m_sIP[oldbound] = tempip;
                                    Array.Resize(ref m_sMAC, oldbound + 1);
                                    m_sMAC[oldbound] = tempmac;

                                }
                            }
                            // that network needs only this one poll
                            if (!string.IsNullOrEmpty(m_sNetwork))
                            {
                                udpClient.Close();
                                return;
                            }
                        }
                    }
                }
            }

            udpClient.Close();
        }

        public int NumDevices
        {
            // Slot 0 is always the blank entry, so the upper bound equals the number of devices
            // found and zero means none. Found devices sit at indexes 1 to NumDevices.
            get { return m_sIP.GetUpperBound(0); }
        }

        public string get_IPAddress(int iIndex)
        {
            return m_sIP[iIndex];
        }

        public string get_MACAddress(int iIndex)
        {
            return m_sMAC[iIndex];
        }
    }
}
