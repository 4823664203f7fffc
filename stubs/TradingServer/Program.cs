// Stand-in for the broker's trading server: the command line.
//   dotnet run --project stubs/TradingServer -- <tcpPort> <httpPort> [dataFile]
using System;
using System.Threading;

namespace TradingServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 2 || !int.TryParse(args[0], out var tcpPort) || !int.TryParse(args[1], out var httpPort))
            {
                Console.Error.WriteLine("usage: TradingServer <tcpPort> <httpPort> [dataFile]");
                return 2;
            }
            using (var host = Host.Start(tcpPort, httpPort, args.Length > 2 ? args[2] : null))
            {
                Console.WriteLine("TradingServer: TCP 127.0.0.1:" + host.TcpPort + ", broker list http://127.0.0.1:" + host.HttpPort + "/servers");
                var done = new ManualResetEventSlim();
                Console.CancelKeyPress += (s, e) =>
                {
                    e.Cancel = true;
                    done.Set();
                };
                done.Wait();
            }
            return 0;
        }
    }
}
