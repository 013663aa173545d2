// Stand-in for the real network devices that the NetDiscovery classes poll: it answers the
// text polls on port 23432 with "Okay <MAC>" and the binary poll on port 30718 with one reply
// for each of the two device type ids (53 and 54) that the binary-poll classes look for.
// Usage: NetDiscoveryDevice <MAC>, e.g. NetDiscoveryDevice 00:00:5E:00:53:01
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

string mac = args[0];
byte[] macBytes = Convert.FromHexString(mac.Replace(":", ""));

var text = new UdpClient(23432);
var binary = new UdpClient(30718);

_ = Task.Run(() =>
{
    var poller = new IPEndPoint(IPAddress.Any, 0);
    while (true)
    {
        string poll = Encoding.ASCII.GetString(text.Receive(ref poller));
        if (poll == "NC35Poll" || poll == "LSTTPoll" || poll == "SFXPoll")
            text.Send(Encoding.ASCII.GetBytes("Okay " + mac), poller);
    }
});

var from = new IPEndPoint(IPAddress.Any, 0);
while (true)
{
    byte[] poll = binary.Receive(ref from);
    if (poll.Length == 4 && poll[0] == 0 && poll[1] == 0 && poll[2] == 0 && poll[3] == 0xF6)
        foreach (byte deviceId in new byte[] { 53, 54 })
        {
            // the classes check bytes 3, 8 and 9 (the device type id) and read the MAC from bytes 24-29
            var reply = new byte[30];
            reply[3] = 0xF7;
            reply[8] = (byte)'X';
            reply[9] = deviceId;
            macBytes.CopyTo(reply, 24);
            binary.Send(reply, from);
        }
}
