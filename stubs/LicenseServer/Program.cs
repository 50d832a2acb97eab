// Stand-in for the licence server: listens on 127.0.0.1 (port from the command line, 8080 when
// none) and answers every request with "HTTP/1.1 503 No License", so no licence is ever valid.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace LicenseServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8080;
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("Licence server stand-in on 127.0.0.1:{0}", port);
            while (true)
            {
                using (TcpClient client = listener.AcceptTcpClient())
                using (NetworkStream stream = client.GetStream())
                {
                    StreamReader reader = new StreamReader(stream, Encoding.ASCII);
                    string line;
                    while (!string.IsNullOrEmpty(line = reader.ReadLine()))
                    {
                    }
                    byte[] answer = Encoding.ASCII.GetBytes("HTTP/1.1 503 No License\r\nContent-Length: 0\r\n\r\n");
                    stream.Write(answer, 0, answer.Length);
                }
            }
        }
    }
}
