// Start of the stand-in server for people:
//   dotnet run --project stubs/StreamServer -- --port 9999 [--version 2024.0.0]
using System;
using System.Text.RegularExpressions;
using System.Threading;

namespace StreamServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var port = 9999;
            var version = "2024.0.0";
            for (var i = 0; i < args.Length; i++)
            {
                var value = i + 1 < args.Length ? args[i + 1] : null;
                if (args[i] == "--port" && int.TryParse(value, out port) && port >= 0 && port <= 65535)
                {
                    i++;
                }
                else if (args[i] == "--version" && value != null && Regex.IsMatch(value, @"^\d+\.\d+\.\d+$"))
                {
                    version = value;
                    i++;
                }
                else
                {
                    Console.Error.WriteLine("usage: StreamServer [--port N] [--version x.y.z]");
                    return 2;
                }
            }

            using var server = new Server(port, version);
            using var stop = new ManualResetEventSlim();
            Console.CancelKeyPress += (_, e) =>
            {
                e.Cancel = true;
                stop.Set();
            };
            Console.WriteLine($"StreamServer {version} listening on 127.0.0.1:{server.Port} (Ctrl+C stops it)");
            stop.Wait();
            return 0;
        }
    }
}
