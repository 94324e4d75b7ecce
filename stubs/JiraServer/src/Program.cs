// Small working stand-in for a Jira server, written from this project's Jira calls: the console program.
using System;
using System.Configuration;

namespace JiraServer
{
    /// <summary>
    /// Starts the stand-in on 127.0.0.1 at the port of the first argument or of the setting Port,
    /// with the administrator of the settings AdminUser/AdminPassword; Enter stops it.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] _args)
        {
            int port = int.Parse(_args.Length > 0 ? _args[0] : ConfigurationManager.AppSettings["Port"] ?? "8089");
            using (var server = new JiraStandIn(port, ConfigurationManager.AppSettings["AdminUser"] ?? "admin", ConfigurationManager.AppSettings["AdminPassword"] ?? "admin"))
            {
                server.Start();
                Console.WriteLine("Jira stand-in listening on " + server.BaseUrl + " (Enter stops it)");
                if (Console.ReadLine() == null)
                {
                    // No console to read from (started in the background): run until ended.
                    System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
                }
            }
        }
    }
}
