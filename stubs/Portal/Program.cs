// Stands in for the web servers the kiosk calls (see PortalServer.cs): starts the server on this
// machine and runs until it is stopped.
//   mono Portal.exe [--port 8080] [--bridge-port 8081] [--data DIR] [--amqp amqp://localhost]
using System;
using System.Threading;

namespace Portal
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = 8080, bridgePort = 8081;
            string data = "portal-data", amqp = "amqp://localhost";
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--port": port = int.Parse(args[i + 1]); break;
                    case "--bridge-port": bridgePort = int.Parse(args[i + 1]); break;
                    case "--data": data = args[i + 1]; break;
                    case "--amqp": amqp = args[i + 1]; break;
                    default:
                        Console.Error.WriteLine("usage: Portal.exe [--port N] [--bridge-port N (0: none)] [--data DIR] [--amqp URI]");
                        return 2;
                }
            }
            var stop = new ManualResetEvent(false);
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
            using (var server = new PortalServer(port, bridgePort, data, amqp))
            {
                server.Log = Console.WriteLine;
                server.Start();
                Console.WriteLine("Portal on http://127.0.0.1:{0}/ (route the kiosk here with http_proxy=http://127.0.0.1:{0}), queue bridge on {1}, data in {2}",
                    port, bridgePort == 0 ? "none" : "http://127.0.0.1:" + bridgePort + "/queueRabbitMQ", server.DataDirectory);
                stop.WaitOne();
            }
            return 0;
        }
    }
}
