namespace KactusComClient.Tests {
    using System;
    using System.Net;
    using System.Net.Sockets;
    using System.ServiceModel;
    using KactusAppServer;
    using KactusComClient;
    using Xunit;

    /// <summary>
    /// Each test hosts the stand-in app server on a free loopback port and uses ComServiceBridge as
    /// a COM client would: Set_Appserver, then ProgramLogin.
    /// </summary>
    public class ComServiceBridgeTests : IDisposable {
        readonly int port;
        ServiceHost host;

        public ComServiceBridgeTests() {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            this.port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            this.host = AppServer.Start(this.port);
        }

        public void Dispose() {
            this.host.Close();
        }

        ComServiceBridge Connect(string user, string password, out int retorno, out object dataOut, out string error) {
            ComServiceBridge bridge = new ComServiceBridge();
            bridge.Set_Appserver("localhost", this.port.ToString());
            retorno = bridge.ProgramLogin(new object[] { user, password }, out dataOut, out error);
            return bridge;
        }

        [Fact]
        public void ConnectsAndLogsIn() {
            int retorno;
            object dataOut;
            string error;
            using (this.Connect("ana", "clave", out retorno, out dataOut, out error)) {
                Assert.Equal(0, retorno);
                Assert.Equal(new object[] { "ana" }, (object[])dataOut);
            }
            using (this.Connect("ana", "", out retorno, out dataOut, out error)) {
                Assert.Equal(1, retorno);
                Assert.Equal("Usuario o clave no válidos", error);
            }
        }
    }
}
