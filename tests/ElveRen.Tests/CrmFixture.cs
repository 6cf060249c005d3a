using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using CrmStandIn;
using SuiteCRMClient;
using Xunit;

// The add-in keeps process-wide state (the running add-in, the mailbox wrapper), so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ElveRen.Tests
{
    /// <summary>
    /// The CRM stand-in, started in-process once for the tests of the "CRM" collection, with alice
    /// (every right), bob (Contacts only), carol (no rights), erin, frank, gina and hugo (every
    /// right) for tests that need a user of their own, ivan (every right) for the module
    /// synchronisation, and walt (every right) whose time zone is five hours west of UTC.
    /// </summary>
    public class CrmFixture : IDisposable
    {
        public CrmFixture()
        {
            // Forms made on a test's thread would otherwise bind its awaits to a message loop
            // that never runs.
            System.Windows.Forms.WindowsFormsSynchronizationContext.AutoInstall = false;
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Server = new CrmServer(port, new[] { "alice:secret", "bob:pw:Contacts", "carol:pw:", "erin:pw", "frank:pw", "gina:pw", "hugo:pw", "ivan:pw", "walt:pw" });
            Server.Table("Users").Select("user_name = 'walt'")[0]["timezone_offset"] = "-05:00:00";
            Server.Start();
        }

        public CrmServer Server { get; private set; }

        public string Url
        {
            get { return Server.Url; }
        }

        public async Task<CRMProxy> Login(string user = "alice", string password = "secret")
        {
            var proxy = new CRMProxy();
            await proxy.Login(Url, user, password);
            return proxy;
        }

        /// <summary>
        /// Waits until the condition holds, for work the add-in finishes in the background.
        /// </summary>
        public static async Task Until(Func<bool> condition, int seconds = 20)
        {
            var deadline = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                Assert.True(DateTime.Now < deadline, "timed out waiting");
                await Task.Delay(50);
            }
        }

        public string UserId(string user)
        {
            return (string)Server.Table("Users").Select("user_name = '" + user + "'")[0]["id"];
        }

        public void Dispose()
        {
            Server.Stop();
        }
    }

    [CollectionDefinition("CRM")]
    public class CrmCollection : ICollectionFixture<CrmFixture>
    {
    }
}
