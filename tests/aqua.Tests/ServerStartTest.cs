/*
 * Starts the server as a separate mono process from the server build folder and waits on its
 * console output until it reports that it is listening. It then calls the server over .NET
 * remoting with the binary formatter and compression sink chain the desktop client uses. It checks
 * the server descriptor, the version check, and a login by a user this test writes straight into
 * the PostgreSQL database with Npgsql. The finally block removes that user and shuts the process
 * down whether or not the asserts pass.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Http;
using aqua.Dto;
using aqua.BusinessLogic.ServerSide.Objects.Security;
using aqua.Dto.Security;
using aqua.Exceptions;
using aqua.Interfaces;
using Npgsql;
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
            // Five levels up from the test output folder is the root that the server's Debug net48
            // build folder is resolved from.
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
                    // Output is read line by line until the listening message; a null line means
                    // the process closed its output first, which the next assert turns into a
                    // failure.
                    do
                    {
                        line = server.StandardOutput.ReadLine();
                    }
                    while (line != null && !line.Contains("Server listening on http port"));
                    Assert.NotNull(line);

                    IDictionary compression = new Hashtable { ["compressionThreshold"] = "1024" };
                    // The compression sink, with a threshold of 1024, comes after the binary
                    // formatter in the client sink chain.
                    var clientSinks = new BinaryClientFormatterSinkProvider { Next = new CompressionClientChannelSinkProvider(compression, null) };
                    // Port 0 lets the system pick a free port for the channel; this test only uses
                    // it to call out.
                    ChannelServices.RegisterChannel(new HttpChannel(new Hashtable { ["name"] = "test", ["port"] = "0" }, clientSinks, null), false);
                    // GetObject only builds a proxy to port 9200; nothing is sent until
                    // GetServerDescriptor is called.
                    var userManager = (IUserManager)Activator.GetObject(typeof(IUserManager),
                        "http://127.0.0.1:9200/" + InterfaceDefinition.INTERFACE_PREFIX + "UserManager.soap");

                    AquaServerDescriptor descriptor = userManager.GetServerDescriptor();
                    Assert.Equal("local", descriptor.ServerIdentity);
                    // A desktop client newer than the server is refused.
                    Assert.False(userManager.CheckVersion("99.0.0.0", out LoginVersionInfo _));

                    // A user of the customer with the right password, but no licence ships: the
                    // credentials, encrypted with the server's public key, are accepted, the
                    // login is refused for want of a licence.
                    AddUser("licencetest", "secret");
                    // The key from the descriptor is set before the LoginContainer is built and
                    // produces the encrypted name and password.
                    EncryptionContainer.UseServerKey(descriptor.CredentialPublicKey);
                    var login = new LoginContainer("licencetest", "secret");
                    var refused = Assert.Throws<PermissionException>(() => userManager.Login(login.EncryptedUsername(), login.EncryptedValue(), false, "admin"));
                    Assert.Equal(PermissionExceptionType.NoLicenseProfiles, refused.PermissionExceptionType);
                }
                finally
                {
                    // Runs even if AddUser was never reached; deleting a missing user affects no
                    // rows.
                    RemoveUser("licencetest");
                    server.StandardInput.WriteLine();
                    // After an empty line is written to the host's input, it gets up to 60000 ms
                    // (one minute) to exit before it is killed.
                    if (!server.WaitForExit(60000))
                    {
                        server.Kill();
                    }
                }
            }
        }

        private const string ConnectionString = "Server=127.0.0.1;Port=5432;Database=aqua;User Id=aqua;Password=aqua";

        /// <summary>A user of the one customer, with its password stored as the server stores it.</summary>
        private static void AddUser(string _userName, string _password)
        {
            // Any user left by an earlier run is deleted first so the name is free.
            RemoveUser(_userName);
            using (var connection = new NpgsqlConnection(ConnectionString))
            {
                connection.Open();
                var insert = new NpgsqlCommand("insert into \"User\" (UserName, UserStatus, Deleted) values (@name, 0, false) returning Id", connection);
                insert.Parameters.AddWithValue("name", _userName);
                // The new id must be known before the password is stored, since the stored
                // credential format takes the user id.
                int userId = (int)insert.ExecuteScalar();
                var update = new NpgsqlCommand("update \"User\" set Password = @password, ClearTextPassword = false where Id = @id; " +
                    "insert into CustomerUserAssignment (CustomerId, User_Id) select Id, @id from Customer", connection);
                update.Parameters.AddWithValue("password", aquaCrypto.getDbCredentialFormat(EncryptionContainer.BuildPlain(_password, 0), userId));
                update.Parameters.AddWithValue("id", userId);
                update.ExecuteNonQuery();
            }
        }

        private static void RemoveUser(string _userName)
        {
            using (var connection = new NpgsqlConnection(ConnectionString))
            {
                connection.Open();
                // Assignments are deleted before the user rows, so no assignment is left pointing
                // at a removed user.
                var delete = new NpgsqlCommand("delete from CustomerUserAssignment where User_Id in (select Id from \"User\" where UserName = @name); " +
                    "delete from \"User\" where UserName = @name", connection);
                delete.Parameters.AddWithValue("name", _userName);
                delete.ExecuteNonQuery();
            }
        }
    }
}
