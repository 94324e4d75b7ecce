using System;
using System.Threading;
using log4net;
using log4net.Config;

namespace aqua.Server
{
    /// <summary>
    /// The server as a console program: starts it, serves until Enter, end of input or Ctrl+C,
    /// then stops it.
    /// </summary>
    public static class Program
    {
        private static readonly ILog _Log = LogManager.GetLogger(typeof(Program));

        public static int Main(string[] args)
        {
            XmlConfigurator.Configure();
            var host = new ServerHost();
            try
            {
                host.Start();
            }
            catch (Exception e)
            {
                _Log.Fatal("Exception while starting server", e);
                host.Stop();
                return 1;
            }

            var stop = new ManualResetEventSlim(false);
            Console.CancelKeyPress += (sender, e) =>
            {
                e.Cancel = true;
                stop.Set();
            };
            var reader = new Thread(() =>
            {
                // Returns on Enter, and with null at the end of input.
                Console.ReadLine();
                stop.Set();
            }) { IsBackground = true };
            reader.Start();
            Console.WriteLine("Server running on port {0}; press Enter to stop.", host.HttpPort);
            stop.Wait();

            host.Stop();
            return 0;
        }
    }
}
