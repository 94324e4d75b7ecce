using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Http;
using aqua.Dto;
using aqua.Dto.Security;
using aqua.Interfaces;
using RemotingCompression;
using Xunit;

namespace aqua.Tests
{
    /// <summary>
    /// The server as its user starts it: the console host on the PostgreSQL database that
    /// database/setup-postgres.sh creates, reached by a remoting client on 127.0.0.1 through the
    /// client sink chain of the desktop client (binary formatter, compression).
    /// </summary>
    public class ServerStartTest
    {
        [Fact]
        public void StartedServerAnswersRemoteCalls()
        {
            string root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", ".."));
            string serverDir = Path.Combine(root, "server", "bin", "Debug", "net48");
            var start = new ProcessStartInfo("mono", "aquaServer.exe")
            {
                WorkingDirectory = serverDir,
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            };
            using (Process server = Process.Start(start))
            {
                try
                {
                    string line;
                    do
                    {
                        line = server.StandardOutput.ReadLine();
                    }
                    while (line != null && !line.Contains("Server listening on http port"));
                    Assert.NotNull(line);

                    IDictionary compression = new Hashtable { ["compressionThreshold"] = "1024" };
                    var clientSinks = new BinaryClientFormatterSinkProvider { Next = new CompressionClientChannelSinkProvider(compression, null) };
                    ChannelServices.RegisterChannel(new HttpChannel(new Hashtable { ["name"] = "test", ["port"] = "0" }, clientSinks, null), false);
                    var userManager = (IUserManager)Activator.GetObject(typeof(IUserManager),
                        "http://127.0.0.1:9200/" + InterfaceDefinition.INTERFACE_PREFIX + "UserManager.soap");

                    AquaServerDescriptor descriptor = userManager.GetServerDescriptor();
                    Assert.Equal("local", descriptor.ServerIdentity);
                    // A desktop client newer than the server is refused.
                    Assert.False(userManager.CheckVersion("99.0.0.0", out LoginVersionInfo _));
                }
                finally
                {
                    server.StandardInput.WriteLine();
                    if (!server.WaitForExit(60000))
                    {
                        server.Kill();
                    }
                }
            }
        }
    }
}
