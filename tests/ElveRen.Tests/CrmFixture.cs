using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using CrmStandIn;
using SuiteCRMClient;
using Xunit;

namespace ElveRen.Tests
{
    /// <summary>
    /// The CRM stand-in, started in-process once for the tests of the "CRM" collection, with alice
    /// (every right), bob (Contacts only) and carol (no rights).
    /// </summary>
    public class CrmFixture : IDisposable
    {
        public CrmFixture()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Server = new CrmServer(port, new[] { "alice:secret", "bob:pw:Contacts", "carol:pw:" });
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
