/*
 * Checks how ComServiceBridge works against AppServer: how it passes DBNull and null, how server
 * failures reach the caller as COMException messages, and how a bridge recovers once the server
 * restarts. xUnit builds a new instance for every test and disposes it, so each test gets its own
 * host through the constructor and Dispose. AppServer keeps its records in a static dictionary, so
 * they outlive a restart and are shared by every test in the process. For that reason, each test
 * that writes records uses a provider name of its own.
 */
namespace KactusComClient.Tests {
    using System;
    using System.Net;
    using System.Net.Sockets;
    using System.Runtime.InteropServices;
    using System.ServiceModel;
    using KactusAppServer;
    using KactusComClient;
    using Xunit;

    /// <summary>
    /// Each test hosts the stand-in app server on a free loopback port and uses ComServiceBridge as
    /// a COM client would: Set_Appserver, then ProgramLogin.
    /// </summary>
    public class ComServiceBridgeTests : IDisposable {
        /// <summary>
        /// This is the text expected after the exception type name when the server has dropped the
        /// session. The separator is empty for AS_ApplyUpdates and AS_GetProviderNames, and two
        /// spaces for EjecutarSQL and BuscarFechaServidor.
        /// </summary>
        const string Inactividad = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        readonly int port;
        /// <summary>
        /// This field is not readonly because Restart replaces the host, and Dispose closes
        /// whichever host is current.
        /// </summary>
        ServiceHost host;

        public ComServiceBridgeTests() {
            // Port 0 lets the OS pick a free loopback port. The listener is stopped before
            // AppServer binds the same port, and Restart reuses it, so existing bridges still
            // reach the new host.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            this.port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            this.host = AppServer.Start(this.port);
        }

        public void Dispose() {
            this.host.Close();
        }

        /// <summary>
        /// The bridge is returned even when the login is refused, so the caller must dispose it.
        /// AppServer answers 0 for an accepted login and 1 for a refused one.
        /// </summary>
        ComServiceBridge Connect(string user, string password, out int retorno, out object dataOut, out string error) {
            ComServiceBridge bridge = new ComServiceBridge();
            bridge.Set_Appserver("localhost", this.port.ToString());
            retorno = bridge.ProgramLogin(new object[] { user, password }, out dataOut, out error);
            return bridge;
        }

        /// <summary>
        /// AppServer accepts any non-empty user and password, so this gives a logged-in bridge
        /// while the host is up.
        /// </summary>
        ComServiceBridge Login() {
            int retorno;
            object dataOut;
            string error;
            return this.Connect("ana", "clave", out retorno, out dataOut, out error);
        }

        /// <summary>
        /// Closing the host ends its sessions, so each AppServer instance and its logged flag are
        /// lost. The static records stay.
        /// </summary>
        void Restart() {
            this.host.Close();
            this.host = AppServer.Start(this.port);
        }

        static object Apply(Midas.IAppServer server, string provider, string packet, out int errorCount) {
            object ownerData = null;
            return server.AS_ApplyUpdates(provider, packet, 0, out errorCount, ref ownerData);
        }

        /// <summary>
        /// AppServer ignores Count's companions CommandText and Options, and it takes only the
        /// first Params element as the key. An empty key matches every record.
        /// </summary>
        static object Read(Midas.IAppServer server, string provider, int count, ref object param, out int recsOut) {
            object ownerData = null;
            return server.AS_GetRecords(provider, count, out recsOut, 0, null, ref param, ref ownerData);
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
            // With an empty password, AppServer answers 1 and its error text reaches the caller
            // unchanged.
            using (this.Connect("ana", "", out retorno, out dataOut, out error)) {
                Assert.Equal(1, retorno);
                Assert.Equal("Usuario o clave no válidos", error);
            }
        }

        [Fact]
        public void ReadsRecords() {
            using (ComServiceBridge bridge = this.Login()) {
                int errorCount, recsOut;
                Apply(bridge, "Lectura", "1;Ana\n2;Luis\n3;Eva", out errorCount);
                object param = DBNull.Value;
                // DBNull means no key, so all three records come back. param is expected to come
                // back as an empty string.
                Assert.Equal("1;Ana\n2;Luis\n3;Eva", Read(bridge, "Lectura", -1, ref param, out recsOut));
                Assert.Equal(3, recsOut);
                Assert.Equal("", param);
                // Key "2" matches only the record whose text before the first ';' is 2.
                param = "2";
                Assert.Equal("2;Luis", Read(bridge, "Lectura", -1, ref param, out recsOut));
                Assert.Equal("", param);
                param = DBNull.Value;
                // Count 2 keeps the first two records in stored order. The earlier -1 meant no
                // limit, since AppServer calls Take only when Count is zero or more.
                Assert.Equal("1;Ana\n2;Luis", Read(bridge, "Lectura", 2, ref param, out recsOut));
                Assert.Equal(2, recsOut);
            }
        }

        [Fact]
        public void AppliesUpdates() {
            using (ComServiceBridge bridge = this.Login()) {
                // Starting at -1 shows that the out value really is set to 0.
                int errorCount = -1, recsOut;
                // AppServer returns null here, and the bridge is expected to give the caller
                // DBNull instead.
                Assert.Equal(DBNull.Value, Apply(bridge, "Escritura", "7;Rosa", out errorCount));
                Assert.Equal(0, errorCount);
                object param = DBNull.Value;
                Assert.Equal("7;Rosa", Read(bridge, "Escritura", -1, ref param, out recsOut));
            }
        }

        [Fact]
        public void OtherProviderCalls() {
            using (ComServiceBridge bridge = this.Login()) {
                int errorCount;
                object ownerData = null;
                // The third record has an empty key, because its text before the first ';' is
                // empty.
                Apply(bridge, "Varios", "1;Ana\n2;Luis\n;sin clave", out errorCount);
                // Contains is used rather than Equal because the static store may also hold
                // providers written by other tests.
                Assert.Contains("Varios", ((string)bridge.AS_GetProviderNames()).Split(','));
                Assert.Equal(3, bridge.AS_GetParams("Varios", ref ownerData));
                Assert.Equal("2;Luis", bridge.AS_RowRequest("Varios", "2", 0, ref ownerData));
                // Matches come back in stored order, not in the order of the keys asked for.
                Assert.Equal("1;Ana\n2;Luis", bridge.AS_DataRequest("Varios", new object[] { "2", "1" }));
                // As the Generic test shows, DBNull arrives as the array { "" }, so only the
                // empty-key record matches.
                Assert.Equal(";sin clave", bridge.AS_DataRequest("Varios", DBNull.Value));
                object param = "1";
                // AppServer removes every record whose key equals Params as a string, which here
                // is record 1.
                bridge.AS_Execute("Varios", "", ref param, ref ownerData);
                Assert.Equal("2;Luis\n;sin clave", bridge.AS_DataRequest("Varios", new object[] { "1", "2", "" }));
            }
        }

        [Fact]
        public void Generic() {
            using (ComServiceBridge bridge = this.Login()) {
                object dataOut;
                Assert.Equal(2, bridge.Generic(new object[] { "a", 5 }, out dataOut));
                Assert.Equal(new object[] { "a", 5 }, (object[])dataOut);
                // A lone DBNull is echoed back as one empty string, with a count of 1.
                Assert.Equal(1, bridge.Generic(DBNull.Value, out dataOut));
                Assert.Equal(new object[] { "" }, (object[])dataOut);
            }
        }

        [Fact]
        public void BuscarFechaServidor() {
            using (ComServiceBridge bridge = this.Login()) {
                DateTime before = DateTime.Now.AddSeconds(-1);
                // AppServer runs on this machine, so its clock has to fall within a second of the
                // client's.
                Assert.InRange(bridge.BuscarFechaServidor(), before, DateTime.Now.AddSeconds(1));
            }
        }

        [Fact]
        public void ProgramPathsAndSalidas() {
            using (ComServiceBridge bridge = this.Login()) {
                object dataOut;
                // AppServer appends .exe to each code and ignores the other three arguments.
                bridge.BuscarPathProgramaArreglo(new object[] { "NOM001", "NOM002" }, "", "U", "ana", out dataOut);
                Assert.Equal(new object[] { "NOM001.exe", "NOM002.exe" }, (object[])dataOut);
                bridge.ActualizarSalidas("NOM001");
            }
        }

        [Fact]
        public void GenerarRMTAndAsignaEmpresa() {
            using (ComServiceBridge bridge = this.Login()) {
                Assert.Equal(3, bridge.GenerarRMT(new object[] { 1, 2, 3 }));
                bridge.AsignaEmpresa(new object[] { "01" });
            }
        }

        [Fact]
        public void EjecutarSQL() {
            using (ComServiceBridge bridge = this.Login()) {
                object dataOut;
                string error;
                Assert.Equal(0, bridge.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out error));
                Assert.Equal(new object[] { "SELECT 1" }, (object[])dataOut);
                Assert.Equal("", error);
                Assert.Equal(1, bridge.EjecutarSQL(new object[] { "" }, out dataOut, out error));
                Assert.Equal("Sentencia vacía", error);
            }
        }

        [Fact]
        public void ReconnectsAndReplaysLogin() {
            ComServiceBridge reader = this.Login(), writer = this.Login(), sql = this.Login();
            ComServiceBridge refused = this.Login();
            int errorCount, recsOut;
            object dataOut;
            string error;
            // AppServer answers 1 to this login but leaves the session logged in. The refusal only
            // shows once the login is replayed after the restart.
            refused.ProgramLogin(new object[] { "ana", "" }, out dataOut, out error);
            Apply(reader, "Reconexion", "1;Ana", out errorCount);
            this.Restart();
            object param = DBNull.Value;
            // The first read after the restart is expected to succeed, unlike the first calls
            // below. It sees the record written before the restart.
            Assert.Equal("1;Ana", Read(reader, "Reconexion", -1, ref param, out recsOut));
            // A timed-out update or statement is not sent again, but the next call finds the
            // channel rebuilt and the login replayed.
            Assert.Equal("System.TimeoutException" + Inactividad, Assert.Throws<COMException>(() => Apply(writer, "Reconexion", "2;Luis", out errorCount)).Message);
            Assert.Equal(DBNull.Value, Apply(writer, "Reconexion", "2;Luis", out errorCount));
            Assert.Equal("System.TimeoutException  " + Inactividad, Assert.Throws<COMException>(() => sql.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out error)).Message);
            Assert.Equal(0, sql.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out error));
            param = DBNull.Value;
            // There is exactly one "2;Luis" here. If the timed-out update had been stored, a
            // second copy would appear.
            Assert.Equal("1;Ana\n2;Luis", Read(reader, "Reconexion", -1, ref param, out recsOut));
            param = DBNull.Value;
            // The replay uses the last credentials given, which are the refused ones, and
            // AppServer's refusal text becomes the exception message.
            COMException e = Assert.Throws<COMException>(() => Read(refused, "Reconexion", -1, ref param, out recsOut));
            Assert.Equal("Usuario o clave no válidos", e.Message);
        }

        [Fact]
        public void ReportsFaultsAndDrops() {
            ComServiceBridge anonymous = new ComServiceBridge();
            anonymous.Set_Appserver("localhost", this.port.ToString());
            // With no login, AppServer's Check throws a FaultException, and only its message
            // becomes the COMException's message.
            Assert.Equal("Sesión no iniciada", Assert.Throws<COMException>(() => anonymous.BuscarFechaServidor()).Message);
            ComServiceBridge date = this.Login(), names = this.Login();
            this.Restart();
            Assert.Equal("System.TimeoutException  " + Inactividad, Assert.Throws<COMException>(() => date.BuscarFechaServidor()).Message);
            Assert.Equal("System.TimeoutException" + Inactividad, Assert.Throws<COMException>(() => names.AS_GetProviderNames()).Message);
        }

        [Fact]
        public void CastsOfNonArrayArguments() {
            using (ComServiceBridge bridge = this.Login()) {
                object dataOut;
                // A non-array argument raises InvalidCastException directly here and in Generic.
                // BuscarPathProgramaArreglo instead wraps it in a COMException whose message
                // starts with the type name.
                Assert.Throws<InvalidCastException>(() => bridge.AS_DataRequest("Varios", 5));
                Assert.Throws<InvalidCastException>(() => bridge.Generic(5, out dataOut));
                COMException e = Assert.Throws<COMException>(() => bridge.BuscarPathProgramaArreglo(5, "", "U", "ana", out dataOut));
                Assert.StartsWith("System.InvalidCastException  ", e.Message);
            }
        }

        [Fact]
        public void DisposeClosesTheChannel() {
            ComServiceBridge bridge = this.Login();
            bridge.Dispose();
            // After Dispose, a call is expected to fail with COMException.
            Assert.Throws<COMException>(() => bridge.BuscarFechaServidor());
        }
    }
}
