// Stand-in for the comic sites and their image hosts: an HTTP proxy on 127.0.0.1 that answers
// GET http://HOST/PATH with the file <sites folder>/HOST/PATH (query left off), 404 where there is none.
// Usage: ComicSites <sites folder> <port>; the app reaches it through http_proxy.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace ComicSites
{
    public class ComicSites
    {
        private readonly string folder;
        private readonly TcpListener listener;

        public ComicSites(string folder, int port)
        {
            this.folder = Path.GetFullPath(folder);
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Task.Run(Accept);
        }

        public int Port
        {
            get { return ((IPEndPoint)listener.LocalEndpoint).Port; }
        }

        public static void Main(string[] args)
        {
            ComicSites sites = new ComicSites(args[0], int.Parse(args[1]));
            Console.WriteLine("Serving " + sites.folder + " as a proxy on 127.0.0.1:" + sites.Port);
            Thread.Sleep(Timeout.Infinite);
        }

        private async Task Accept()
        {
            while (true)
            {
                TcpClient client = await listener.AcceptTcpClientAsync();
                _ = Task.Run(() => Answer(client));
            }
        }

        private void Answer(TcpClient client)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                StreamReader reader = new StreamReader(stream, Encoding.ASCII);
                string[] request = (reader.ReadLine() ?? string.Empty).Split(' ');
                while (!string.IsNullOrEmpty(reader.ReadLine()))
                {
                }

                Uri uri;
                byte[] body = null;
                // Only a GET with an absolute URI is looked up here. Any other method or request
                // form gets 404, where a real proxy would pass it on to the site.
                if (request.Length == 3 && request[0] == "GET" && Uri.TryCreate(request[1], UriKind.Absolute, out uri))
                {
                    string file = Path.Combine(folder, uri.Host, Uri.UnescapeDataString(uri.AbsolutePath).TrimStart('/'));
                    body = File.Exists(file) ? File.ReadAllBytes(file) : null;
                }
                string head = body == null ? "HTTP/1.1 404 Not Found\r\nContent-Length: 0\r\n"
                    : "HTTP/1.1 200 OK\r\nContent-Length: " + body.Length + "\r\n";
                stream.Write(Encoding.ASCII.GetBytes(head + "Connection: close\r\n\r\n"));
                if (body != null)
                {
                    stream.Write(body);
                }
            }
        }
    }
}
