// Stand-in for the stats server that AppLicense.SendInfo reports to (a game's server, not
// rebuilt): it listens on 127.0.0.1 at the port given on its command line, prints the path
// and query of each request and answers it with "OK".
// Usage: StatsServer <port>, then start the game with DISCOVERY_STATS_SERVER=http://127.0.0.1:<port>
using System;
using System.Net;
using System.Text;

var listener = new HttpListener();
listener.Prefixes.Add("http://127.0.0.1:" + args[0] + "/");
listener.Start();
while (true)
{
    HttpListenerContext context = listener.GetContext();
    Console.WriteLine(context.Request.RawUrl);
    byte[] answer = Encoding.ASCII.GetBytes("OK");
    context.Response.OutputStream.Write(answer, 0, answer.Length);
    context.Response.Close();
}
