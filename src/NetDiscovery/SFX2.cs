/*
 * Locates devices on local IPv4 networks by sending a UDP broadcast poll and storing the sender of
 * each reply that starts with the expected prefix. DiscoverDevices goes through every IPv4 address
 * of each Ethernet and Wi-Fi interface. For each it computes a broadcast address, sends the poll,
 * waits a second and reads all queued replies into parallel IP and MAC arrays. The read members
 * only index those arrays, so DiscoverDevices must run before them.
 */
using System;
using System.Text;
using System.Net;
using System.Threading;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;

namespace NetDiscovery
{
	/// <summary>
	/// COM clients see only the members of _SFX2, because ClassInterfaceType.None suppresses an
	/// automatic class interface.
	/// </summary>
	[ClassInterface(ClassInterfaceType.None)]
	[Guid("638B9C76-F10F-3565-A8F6-114883C565F6")]
	[ComClass("638B9C76-F10F-3565-A8F6-114883C565F6", "4A61D1C7-E0FD-369B-BD74-3CA1361933DC")]
	public class SFX2 : SFX2._SFX2
	{
        [ComVisible(true)]
        [Guid("4A61D1C7-E0FD-369B-BD74-3CA1361933DC")]
        public interface _SFX2
        {
            [DispId(1)]
            string NetworkAddress {[DispId(1)] get; [DispId(1)] set; }
            [DispId(2)]
            int HostBits {[DispId(2)] get; [DispId(2)] set; }
            [DispId(3)]
            void DiscoverDevices();
            [DispId(4)]
            int NumDevices {[DispId(4)] get;  }
            [DispId(5)]
            string get_IPAddress(int iIndex);
            [DispId(6)]
            string get_MACAddress(int iIndex);
        }

        /// <summary>
        /// Matches m_sMAC index for index; after DiscoverDevices, index 0 is an empty placeholder
        /// and found devices begin at 1.
        /// </summary>
        private string[] m_sIP;
        private string[] m_sMAC;

        public string NetworkAddress { get; set; }
        public int HostBits { get; set; }
        public void DiscoverDevices()
        {
          UdpClient ReceivingUdpClient = new UdpClient();
          ReceivingUdpClient.EnableBroadcast = true;
          NetworkInterface[] netInterfaces = NetworkInterface.GetAllNetworkInterfaces();
		  IPAddress BroadcastAddress;
		  byte[] lIPByt;
		  IPAddress ipAddress;
		  string[] ss1;
		  string receiveString;
		  string strMAC;
		  int iIndex;
		  int iCount;
		  string strIP;
		  IPEndPoint RemoteIpEndPoint;

		  // Earlier results are discarded here; the call blocks about one second for every address
		  // it polls.
		  m_sIP = new string[] { "" };
		  m_sMAC = new string[] { "" };
          foreach (NetworkInterface ni in netInterfaces)
          {

              if ((ni.NetworkInterfaceType == NetworkInterfaceType.Ethernet || ni.NetworkInterfaceType == NetworkInterfaceType.Wireless80211))
              {
                  int loopTo = ni.GetIPProperties().UnicastAddresses.Count;
                  for (iIndex = 1; iIndex <= loopTo; iIndex++)
                  {
                      ipAddress = ni.GetIPProperties().UnicastAddresses[iIndex - 1].Address;
                      if (ipAddress.AddressFamily == AddressFamily.InterNetwork)
                      {
                          lIPByt = ipAddress.GetAddressBytes();
                          if (lIPByt[0] <= 223)
                              lIPByt[3] = 255;
                          if ((lIPByt[0] <= 191))
                              // Class B
                              if (lIPByt[0] == 172 && lIPByt[1] >= 16 && lIPByt[1] <= 31)
                              {
                                  // Do nothing becuase you don't want to broadcast at your NAT or your internet hotspot
                                  // /  would be sent a pack with a pw in it when connected through an access point
                                  // /  with security set to 802.1x or WPA (as opposed to WEP or no security)
                              }
                              else
                                  lIPByt[2] = 255;
                          if ((lIPByt[0] <= 127))
                          {
                              lIPByt[1] = 255;
                              if (lIPByt[0] == 10)
                                  lIPByt[0] = 255;
                          }
                          BroadcastAddress = new IPAddress(lIPByt);
                          // A network set by the caller is polled at its own broadcast address instead.
                          if (!string.IsNullOrEmpty(NetworkAddress))
                              BroadcastAddress = DirectedBroadcast.Of(NetworkAddress, HostBits);
                          // Send out request on all interfaces
                          RemoteIpEndPoint = new IPEndPoint(BroadcastAddress, 23432);
                          // Seven bytes, the whole ASCII poll, are sent to the fixed port 23432;
                          // HostBits only takes effect when NetworkAddress is set.
                          ReceivingUdpClient.Send(Encoding.ASCII.GetBytes("SFXPoll"), 7, RemoteIpEndPoint);
                          // During the sleep, replies pile up in the receive buffer; the drain
                          // ends when Available drops to zero. Later arrivals are read by a later
                          // interface's drain or lost when the socket closes.
                          Thread.Sleep(1000);
                          RemoteIpEndPoint = new IPEndPoint(IPAddress.Any, 0);
                          while (ReceivingUdpClient.Available > 0)
                          {
                              lIPByt = ReceivingUdpClient.Receive(ref RemoteIpEndPoint);
                              if (lIPByt[0] == 79 && lIPByt[1] == 107 && lIPByt[2] == 97 && lIPByt[3] == 121)
                              {
                                  // A bare four-byte prefix gives the MAC 00:00:00:00:00:00; a
                                  // longer reply is turned into ASCII text and its second
                                  // space-separated token becomes the MAC.
                                  if (lIPByt.Length > 4)
                                  {
                                      receiveString = new string(Encoding.ASCII.GetChars(lIPByt));
                                      ss1 = receiveString.Split(' ');
                                      strMAC = ss1[1];
                                  }
                                  else
                                      strMAC = string.Format("{0:X2}:{1:X2}:{2:X2}:{3:X2}:{4:X2}:{5:X2}", 0, 0, 0, 0, 0, 0);
                                  strIP = RemoteIpEndPoint.Address.ToString();
                                  // Both arrays are extended by one with Utils.CopyArray and
                                  // filled at the old length. Repeats are kept, so a device that
                                  // answers two polls shows up twice.
                                  iCount = m_sIP.Length;
                                  m_sIP = (string[])Utils.CopyArray(m_sIP,  new string[iCount + 1]);
                                  m_sIP[iCount] = strIP;
                                  m_sMAC = (string[])Utils.CopyArray(m_sMAC,  new string[iCount + 1]);
                                  m_sMAC[iCount] = strMAC;
                              }
                          }
                          // That network needs only this one poll.
                          if (!string.IsNullOrEmpty(NetworkAddress))
                          {
                              // With NetworkAddress set, only one poll is sent, for the first
                              // qualifying IPv4 address, before returning.
                              ReceivingUdpClient.Close();
                              return;
                          }
                      }
                  }
              }
          }
          ReceivingUdpClient.Close();
		}

		/// <summary>
		/// The upper bound gives the device count thanks to the placeholder at slot 0; it is 0 when
		/// nothing replied.
		/// </summary>
		public int NumDevices => m_sIP.GetUpperBound(0);

        public string get_IPAddress(int iIndex)
		{
			// Indexes 1 to NumDevices are devices; 0 returns the placeholder and anything else
			// throws IndexOutOfRangeException.
			return m_sIP[iIndex];
		}
        public string get_MACAddress(int iIndex)
		{
			return m_sMAC[iIndex];
		}
	}
}
