using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace was.tests
{
    /// <summary>
    /// A small HTTP server on 127.0.0.1 for the tests. It answers by the request's path and
    /// query, whether the request came straight or through it as a proxy (an absolute URL).
    /// </summary>
    public class LocalHttpServer : IDisposable
    {
        private readonly TcpListener _listener;
        private readonly Dictionary<string, KeyValuePair<string, byte[]>> _routes = new Dictionary<string, KeyValuePair<string, byte[]>>();
        public readonly List<string> Requests = new List<string>();

        public LocalHttpServer()
        {
            // Port 0 takes any free port, and Port reads back the one given.
            _listener = new TcpListener(IPAddress.Loopback, 0);
            _listener.Start();
            new Thread(_serve) { IsBackground = true }.Start();
        }

        public int Port
        {
            get { return ((IPEndPoint)_listener.LocalEndpoint).Port; }
        }

        public string Url(string path)
        {
            return "http://127.0.0.1:" + Port + path;
        }

        public void Answer(string path, string status, byte[] body)
        {
            lock (_routes) _routes[path] = new KeyValuePair<string, byte[]>(status, body);
        }

        public void Answer(string path, string body)
        {
            Answer(path, "200 OK", Encoding.UTF8.GetBytes(body));
        }

        private void _serve()
        {
            while (true)
            {
                TcpClient client;
                // Stop makes AcceptTcpClient throw, which ends this thread.
                try { client = _listener.AcceptTcpClient(); }
                catch (Exception) { return; }
                using (client)
                {
                    NetworkStream stream = client.GetStream();
                    StreamReader reader = new StreamReader(stream, Encoding.ASCII);
                    string target = reader.ReadLine().Split(' ')[1];
                    // Headers are read up to the blank line; any request body is ignored.
                    while (reader.ReadLine() != "") { }
                    if (target.StartsWith("http://"))
                    {
                        lock (Requests) Requests.Add(target);
                        target = target.Substring(target.IndexOf('/', 7));
                    }
                    KeyValuePair<string, byte[]> answer;
                    lock (_routes)
                        if (!_routes.TryGetValue(target, out answer))
                            answer = new KeyValuePair<string, byte[]>("404 Not Found", Encoding.ASCII.GetBytes("not here"));
                    // Content-Length and Connection: close let the client read the whole body and
                    // see where it ends.
                    byte[] head = Encoding.ASCII.GetBytes("HTTP/1.0 " + answer.Key + "\r\nContent-Length: " + answer.Value.Length + "\r\nConnection: close\r\n\r\n");
                    stream.Write(head, 0, head.Length);
                    stream.Write(answer.Value, 0, answer.Value.Length);
                }
            }
        }

        public void Dispose()
        {
            _listener.Stop();
        }
    }
}
