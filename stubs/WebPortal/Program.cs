// Stand-in for the web portal (weatherPortalReportURL), which can't be had here. It listens on
// 127.0.0.1 at the port given on its command line, prints each message it receives (the id and
// the fields of the query) and answers 200. Point the service at it with
// http_proxy=http://127.0.0.1:PORT, which Mono's web requests honour.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace WebPortal
{
    public class PortalListener
    {
        private readonly TcpListener listener;

        public PortalListener(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
        }

        public int Port
        {
            get { return ((IPEndPoint)listener.LocalEndpoint).Port; }
        }

        /// <summary>
        /// Waits for one HTTP request, answers 200 and gives the path and query it asked for.
        /// </summary>
        public string Receive()
        {
            using (TcpClient client = listener.AcceptTcpClient())
            using (NetworkStream stream = client.GetStream())
            {
                StreamReader reader = new StreamReader(stream, Encoding.ASCII);
                string requestLine = reader.ReadLine() ?? "";
                while (!string.IsNullOrEmpty(reader.ReadLine()))
                {
                }
                byte[] answer = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: 0\r\nConnection: close\r\n\r\n");
                stream.Write(answer, 0, answer.Length);
                string[] parts = requestLine.Split(' ');
                string target = (parts.Length > 1) ? parts[1] : "";
                // A request through a proxy names the whole URL.
                Uri absolute;
                return Uri.TryCreate(target, UriKind.Absolute, out absolute) ? absolute.PathAndQuery : target;
            }
        }
    }

    static class Program
    {
        static void Main(string[] args)
        {
            PortalListener portal = new PortalListener(int.Parse(args[0]));
            Console.WriteLine("web portal listening on 127.0.0.1:" + portal.Port);
            while (true)
            {
                string target = portal.Receive();
                int query = target.IndexOf('?');
                string fields = (query < 0) ? "" : target.Substring(query + 1).Replace('&', ' ');
                Console.WriteLine(target.Substring(0, (query < 0) ? target.Length : query) + " " + Uri.UnescapeDataString(fields));
            }
        }
    }
}
