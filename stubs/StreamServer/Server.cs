// Stand-in for the remote rendering server that the stream client connects to. It speaks the text
// lines of the native plug-in stand-in (stubs/native) over TCP on 127.0.0.1, prints every line it
// receives with the number of its connection, and keeps the lines for tests:
//   HELLO <name>               -> VERSION <x.y.z>
//   SDP <offer>                -> SDP <answer>
//   CHANNEL <name> <version>   -> the same line (the server supports the channel)
//   POSE ..., INPUT ..., DATA <channel> <hex>  -> printed only
//   <Sdp>offer</Sdp>           -> <Sdp>answer</Sdp> and one <IceCandidate sdp-mid=".." mline-index="..">..</IceCandidate>
//                                 (XML lines of a custom signaling transport; <IceCandidate> lines are printed only)
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Linq;

namespace StreamServer
{
    public sealed class Server : IDisposable
    {
        private readonly TcpListener _listener;
        private readonly TextWriter _log;
        private readonly object _lock = new object();
        private readonly List<string> _received = new List<string>();
        private readonly List<TcpClient> _clients = new List<TcpClient>();
        private int _connections;
        private volatile bool _stopped;

        /// <summary>
        /// Starts listening on 127.0.0.1 at once. Port 0 takes any free port (see <see cref="Port"/>).
        /// Lines are printed to <paramref name="log"/>, standard output when null.
        /// </summary>
        public Server(int port = 0, string version = "2024.0.0", TextWriter log = null)
        {
            Version = version;
            _log = TextWriter.Synchronized(log ?? Console.Out);
            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Start();
            Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
            new Thread(AcceptLoop) { IsBackground = true, Name = "StreamServer accept" }.Start();
        }

        /// <summary>The port the server listens on.</summary>
        public int Port { get; }

        /// <summary>The version the server answers HELLO with.</summary>
        public string Version { get; }

        /// <summary>Every line received so far from all connections, in arrival order.</summary>
        public IReadOnlyList<string> Received
        {
            get { lock (_lock) return _received.ToArray(); }
        }

        /// <summary>
        /// Waits until some received line matches; false when none did within the timeout.
        /// </summary>
        public bool WaitFor(Func<string, bool> match, int timeoutMilliseconds = 10000)
        {
            var deadline = DateTime.UtcNow.AddMilliseconds(timeoutMilliseconds);
            lock (_lock)
            {
                while (!_received.Any(match))
                {
                    var left = deadline - DateTime.UtcNow;
                    if (left <= TimeSpan.Zero)
                    {
                        return false;
                    }
                    Monitor.Wait(_lock, left);
                }
                return true;
            }
        }

        /// <summary>
        /// Stops listening and closes every client connection, so clients see the server go away.
        /// </summary>
        public void Stop()
        {
            TcpClient[] clients;
            lock (_lock)
            {
                if (_stopped)
                {
                    return;
                }
                _stopped = true;
                clients = _clients.ToArray();
                _clients.Clear();
            }
            _listener.Stop();
            foreach (var client in clients)
            {
                client.Close();
            }
        }

        public void Dispose()
        {
            Stop();
        }

        private void AcceptLoop()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = _listener.AcceptTcpClient();
                }
                catch (Exception) when (_stopped)
                {
                    return;
                }
                catch (SocketException)
                {
                    continue;
                }

                int number;
                lock (_lock)
                {
                    if (_stopped)
                    {
                        client.Close();
                        return;
                    }
                    _clients.Add(client);
                    number = ++_connections;
                }
                client.NoDelay = true;
                new Thread(() => Serve(client, number)) { IsBackground = true, Name = $"StreamServer connection {number}" }.Start();
            }
        }

        private void Serve(TcpClient client, int number)
        {
            _log.WriteLine($"[{number}] connected");
            try
            {
                using var stream = client.GetStream();
                using var reader = new StreamReader(stream, new UTF8Encoding(false));
                using var writer = new StreamWriter(stream, new UTF8Encoding(false)) { NewLine = "\n", AutoFlush = true };
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    _log.WriteLine($"[{number}] {line}");
                    lock (_lock)
                    {
                        _received.Add(line);
                        Monitor.PulseAll(_lock);
                    }
                    foreach (var answer in Answer(line, number))
                    {
                        writer.WriteLine(answer);
                    }
                }
            }
            catch (Exception e) when (e is IOException || e is SocketException || e is ObjectDisposedException || e is InvalidOperationException)
            {
                // The client or Stop closed the connection.
            }
            finally
            {
                lock (_lock)
                {
                    _clients.Remove(client);
                }
                client.Close();
                _log.WriteLine($"[{number}] closed");
            }
        }

        /// <summary>
        /// The lines the server sends back for one received line (none for most).
        /// </summary>
        private IEnumerable<string> Answer(string line, int number)
        {
            var space = line.IndexOf(' ');
            var word = space < 0 ? line : line.Substring(0, space);
            var rest = space < 0 ? string.Empty : line.Substring(space + 1);
            switch (word)
            {
                case "HELLO":
                    return new[] { $"VERSION {Version}" };
                case "SDP":
                    return new[] { $"SDP {SdpAnswer(rest, number)}" };
                case "CHANNEL":
                    return rest.Split(' ', StringSplitOptions.RemoveEmptyEntries).Length == 2 ? new[] { line } : Array.Empty<string>();
            }
            if (line.StartsWith("<"))
            {
                return XmlAnswer(line, number);
            }
            return Array.Empty<string>();
        }

        private IEnumerable<string> XmlAnswer(string line, int number)
        {
            XElement message;
            try
            {
                message = XElement.Parse(line);
            }
            catch (XmlException)
            {
                return Array.Empty<string>();
            }
            if (message.Name.LocalName != "Sdp")
            {
                return Array.Empty<string>();
            }
            var sdp = new XElement("Sdp", SdpAnswer(message.Value, number));
            var candidate = new XElement("IceCandidate",
                new XAttribute("sdp-mid", "0"),
                new XAttribute("mline-index", "0"),
                $"candidate:1 1 tcp 2122260223 127.0.0.1 {Port} typ host");
            return new[] { sdp.ToString(SaveOptions.DisableFormatting), candidate.ToString(SaveOptions.DisableFormatting) };
        }

        /// <summary>
        /// Answers an offer of the form "v=0;o=...;m=video ...;a=...": the server's own origin, the
        /// offer's media description and attributes, and the passive side of the setup.
        /// </summary>
        private static string SdpAnswer(string offer, int number)
        {
            var media = offer.Split(';', StringSplitOptions.RemoveEmptyEntries)
                .Select(part => part.Trim())
                .Where(part => (part.StartsWith("m=") || part.StartsWith("a=")) && !part.StartsWith("a=setup:"));
            var lines = new[] { "v=0", $"o=StreamServer {number} 1 IN IP4 127.0.0.1", "s=StreamServer" }
                .Concat(media)
                .Append("a=setup:passive");
            return string.Join(";", lines);
        }
    }
}
