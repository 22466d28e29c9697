// Stand-in for the network devices the rack drives (disk recorder and video router), written for
// this project: `dotnet run --project stubs/Devices -- deck 9993` or `-- router 9990`.
using System;
using System.Threading;

namespace Devices
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string kind = args.Length > 0 ? args[0] : string.Empty;
            LineServer server = kind == "deck" ? new DeckServer() : kind == "router" ? new RouterServer() : null;
            int port = 0;
            if (server == null || args.Length > 1 && !int.TryParse(args[1], out port))
            {
                Console.Error.WriteLine("usage: Devices deck|router [port]   (defaults: deck 9993, router 9990)");
                return 2;
            }
            if (args.Length < 2)
            {
                port = server is DeckServer ? 9993 : 9990;
            }
            server.Log = Console.WriteLine;
            server.Start(port);
            Console.WriteLine(kind + " listening on 127.0.0.1:" + server.Port + " (close stdin or Ctrl+C to stop)");

            ManualResetEventSlim done = new ManualResetEventSlim();
            Console.CancelKeyPress += (sender, e) =>
            {
                e.Cancel = true;
                done.Set();
            };
            new Thread(() =>
            {
                while (Console.In.ReadLine() != null)
                {
                }
                done.Set();
            }) { IsBackground = true }.Start();
            done.Wait();
            server.Stop();
            Console.WriteLine(kind + " stopped");
            return 0;
        }
    }
}
