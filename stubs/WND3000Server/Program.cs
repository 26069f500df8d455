// Stand-in for the WND3000 lidar (a device that can't be had): console program serving the
// profiles of a CSV file as the lidar does, at net.tcp://localhost:PORT/WDLidarService.
using System;
using System.Threading;

namespace WND3000Server
{
    public static class Program
    {
        /// <summary>
        /// WND3000Server.exe profiles.csv [port=34563] [device name=file name]
        /// </summary>
        public static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: WND3000Server profiles.csv [port=34563] [device name]");
                return 1;
            }
            int port = args.Length > 1 ? int.Parse(args[1]) : 34563;
            LidarHost host = LidarHost.Start(args[0], port, args.Length > 2 ? args[2] : null);
            Console.WriteLine("WND3000 stand-in '{0}': {1} profiles at net.tcp://localhost:{2}/WDLidarService (Enter or Ctrl-C stops)",
                host.DeviceName, host.Profiles.Count, port);

            ManualResetEvent stop = new ManualResetEvent(false);
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
            // Enter stops; when stdin is closed, ReadLine gives null at once and only Ctrl-C stops
            if (Console.ReadLine() == null)
                stop.WaitOne();
            host.Close();
            return 0;
        }
    }
}
