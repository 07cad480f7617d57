using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using KFdIntmoBD;
using Xunit;

namespace KFdIntmoBD.Tests
{
    /// <summary>
    /// Drives KFdIntmo as a desktop client does, against the stand-in application server on a
    /// free port of this machine.
    /// </summary>
    public class KFdIntmoTests
    {
        private static readonly int port = FreePort();
        private static readonly ServiceHost host = AppServer.KFdIntmoWCF.Start(port);

        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int free = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return free;
        }

        private static KFdIntmo Connect()
        {
            var client = new KFdIntmo();
            client.Set_Appserver("localhost", port.ToString());
            return client;
        }

        [Fact]
        public void ProgramLoginAnswersWithTheServersResult()
        {
            using (var client = Connect())
            {
                Assert.Equal(0, client.ProgramLogin(new object[] { "ana", "clave" }, out object data, out string error));
                Assert.Equal(new object[] { "ana" }, (object[])data);
                Assert.Equal(1, client.ProgramLogin(new object[] { "ana", "" }, out data, out error));
                Assert.Equal("Usuario o clave vacíos", error);
            }
        }
    }
}
