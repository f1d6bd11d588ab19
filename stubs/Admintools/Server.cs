// Stand-in for the game's web back end (the "admintools" PHP pages that DataAccess calls),
// not the real server. A small HTTP/1.1 server on 127.0.0.1: the scripts reach it as their HTTP
// proxy (proxy.txt), so it takes absolute-URI requests ("GET http://telemetry.example/admintools/
// TOKEN/get_map.php?x=y HTTP/1.1") as well as plain "/admintools/TOKEN/page.php" paths.
// System.Net.HttpListener is not used: under Mono it answers 400 to absolute URIs whose host is
// not the listener's, and it cannot pick a free port. The pages themselves are in Backend.cs.

using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Admintools
{
    public class Server
    {
        private readonly Backend backend = new Backend();
        private TcpListener listener;
        private Thread acceptThread;

        /// <summary>The port it listens on (the one picked when started with port 0).</summary>
        public int Port { get; private set; }

        /// <summary>When set, one line per request is written here.</summary>
        public TextWriter Log { get; set; }

        public Backend Backend
        {
            get { return backend; }
        }

        /// <summary>Listens on 127.0.0.1:port (0 = a free port, see Port) until Stop.</summary>
        public void Start(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            TcpListener current = listener;
            acceptThread = new Thread(() => AcceptLoop(current));
            acceptThread.IsBackground = true;
            acceptThread.Name = "Admintools";
            acceptThread.Start();
        }

        public void Stop()
        {
            if (listener == null)
                return;
            listener.Stop();
            listener = null;
            acceptThread.Join(2000);
            acceptThread = null;
        }

        private void AcceptLoop(TcpListener current)
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = current.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return; // stopped
                }
                ThreadPool.QueueUserWorkItem(Serve, client);
            }
        }

        private void Serve(object state)
        {
            using (TcpClient client = (TcpClient)state)
            {
                try
                {
                    NetworkStream stream = client.GetStream();
                    stream.ReadTimeout = 10000;
                    ServeOne(stream);
                    stream.Flush();
                }
                catch (IOException)
                {
                }
                catch (SocketException)
                {
                }
                catch (ObjectDisposedException)
                {
                }
            }
        }

        // One request per connection: every reply says "Connection: close".
        private void ServeOne(Stream stream)
        {
            string requestLine = ReadLine(stream);
            if (string.IsNullOrEmpty(requestLine))
                return;

            Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            string line;
            while (!string.IsNullOrEmpty(line = ReadLine(stream)))
            {
                int colon = line.IndexOf(':');
                if (colon > 0)
                    headers[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
            }

            string[] parts = requestLine.Split(' ');
            if (parts.Length != 3)
            {
                Respond(stream, 400, "Bad Request", string.Empty);
                return;
            }
            string method = parts[0];
            string target = parts[1];
            if (method != "GET" && method != "POST")
            {
                Respond(stream, 405, "Method Not Allowed", string.Empty);
                return;
            }

            string body = string.Empty;
            string lengthText;
            if (headers.TryGetValue("Content-Length", out lengthText))
            {
                int length;
                if (!int.TryParse(lengthText, out length) || length < 0)
                {
                    Respond(stream, 400, "Bad Request", string.Empty);
                    return;
                }
                string expect;
                if (headers.TryGetValue("Expect", out expect) && expect.Equals("100-continue", StringComparison.OrdinalIgnoreCase))
                {
                    byte[] go = Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n");
                    stream.Write(go, 0, go.Length);
                    stream.Flush();
                }
                body = Encoding.UTF8.GetString(ReadExactly(stream, length));
            }
            else if (method == "POST")
            {
                Respond(stream, 411, "Length Required", string.Empty);
                return;
            }

            // absolute URI (through a proxy) or a plain path
            string pathAndQuery = target;
            if (target.StartsWith("http://", StringComparison.OrdinalIgnoreCase))
            {
                int slash = target.IndexOf('/', "http://".Length);
                pathAndQuery = slash < 0 ? "/" : target.Substring(slash);
            }
            string path = pathAndQuery;
            string query = string.Empty;
            int question = pathAndQuery.IndexOf('?');
            if (question >= 0)
            {
                path = pathAndQuery.Substring(0, question);
                query = pathAndQuery.Substring(question + 1);
            }

            // /admintools/<token>/<page>.php
            string[] segments = path.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            string reply = null;
            string page = null;
            if (segments.Length == 3 && segments[0] == "admintools" && segments[2].EndsWith(".php"))
            {
                page = segments[2].Substring(0, segments[2].Length - ".php".Length);
                Dictionary<string, string> args = new Dictionary<string, string>();
                ParseForm(query, args);
                if (method == "POST")
                    ParseForm(body, args);
                lock (backend)
                {
                    reply = backend.Handle(page, args);
                }
            }

            if (reply == null)
            {
                WriteLog(method + " " + path + " -> 404");
                Respond(stream, 404, "Not Found", "404 Not Found");
                return;
            }
            WriteLog(method + " " + page + ".php -> " + Shorten(reply));
            Respond(stream, 200, "OK", reply);
        }

        /// <summary>
        /// Reads name=value pairs (URL-decoded) into args.
        /// </summary>
        public static void ParseForm(string text, Dictionary<string, string> args)
        {
            foreach (string pair in text.Split('&'))
            {
                if (pair.Length == 0)
                    continue;
                int eq = pair.IndexOf('=');
                string name = Decode(eq < 0 ? pair : pair.Substring(0, eq));
                string value = eq < 0 ? string.Empty : Decode(pair.Substring(eq + 1));
                args[name] = value;
            }
        }

        private static string Decode(string s)
        {
            return Uri.UnescapeDataString(s.Replace('+', ' '));
        }

        private static string ReadLine(Stream stream)
        {
            MemoryStream bytes = new MemoryStream();
            while (true)
            {
                int b = stream.ReadByte();
                if (b == -1)
                {
                    if (bytes.Length == 0)
                        return null;
                    break;
                }
                if (b == '\n')
                    break;
                bytes.WriteByte((byte)b);
            }
            return Encoding.UTF8.GetString(bytes.ToArray()).TrimEnd('\r');
        }

        private static byte[] ReadExactly(Stream stream, int length)
        {
            byte[] buffer = new byte[length];
            int read = 0;
            while (read < length)
            {
                int n = stream.Read(buffer, read, length - read);
                if (n <= 0)
                    throw new IOException("connection closed before the whole body was read");
                read += n;
            }
            return buffer;
        }

        private static void Respond(Stream stream, int status, string reason, string body)
        {
            byte[] content = Encoding.UTF8.GetBytes(body);
            string head = "HTTP/1.1 " + status + " " + reason + "\r\n"
                + "Content-Type: text/plain; charset=utf-8\r\n"
                + "Content-Length: " + content.Length + "\r\n"
                + "Connection: close\r\n\r\n";
            byte[] headBytes = Encoding.ASCII.GetBytes(head);
            stream.Write(headBytes, 0, headBytes.Length);
            stream.Write(content, 0, content.Length);
        }

        private void WriteLog(string text)
        {
            TextWriter log = Log;
            if (log == null)
                return;
            lock (log)
            {
                log.WriteLine(text);
                log.Flush();
            }
        }

        private static string Shorten(string reply)
        {
            string one = reply.Replace("\r", " ").Replace("\n", " ");
            return one.Length > 80 ? one.Substring(0, 80) + "... (" + reply.Length + " chars)" : "\"" + one + "\"";
        }

        public static int Main(string[] args)
        {
            int port;
            if (args.Length != 1 || !int.TryParse(args[0], out port) || port < 0 || port > 65535)
            {
                Console.Error.WriteLine("usage: mono Admintools.exe PORT   (0 = a free port)");
                return 2;
            }
            Server server = new Server();
            server.Log = Console.Out;
            server.Start(port);
            Console.WriteLine("Admintools stand-in listening on http://127.0.0.1:" + server.Port + "/ (use it as the proxy: ip=127.0.0.1, port=" + server.Port + ")");
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
