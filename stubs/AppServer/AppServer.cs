// Plain stand-in for the application server, which is another program and not part of this
// project: it answers IKactusWcfService over net.tcp so that ComServiceBridge has a peer. Its data
// lives in memory and it runs no SQL.
namespace KactusAppServer {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.ServiceModel;
    using System.Threading;
    using KactusComClient.ServiceReference;

    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class AppServer : IKactusWcfService {
        // Provider name to its text records, shared by all sessions. A data packet is records
        // joined by "\n"; a record's key is its text up to the first ';'.
        static readonly Dictionary<string, List<string>> providers = new Dictionary<string, List<string>>();
        bool logged;

        public static ServiceHost Start(int port) {
            ServiceHost host = new ServiceHost(typeof(AppServer));
            host.AddServiceEndpoint(typeof(IKactusWcfService), new NetTcpBinding(SecurityMode.None),
                "net.tcp://localhost:" + port + "/");
            host.Open();
            return host;
        }

        static void Main(string[] args) {
            ServiceHost host = Start(int.Parse(args[0]));
            Console.WriteLine("Servidor de aplicaciones en " + host.Description.Endpoints[0].Address);
            Thread.Sleep(Timeout.Infinite);
        }

        void Check() {
            if (!this.logged) {
                throw new FaultException("Sesión no iniciada");
            }
        }

        List<string> Records(string ProviderName) {
            this.Check();
            if (!providers.ContainsKey(ProviderName)) {
                providers[ProviderName] = new List<string>();
            }
            return providers[ProviderName];
        }

        static string Key(string record) {
            return record.Split(';')[0];
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError) {
            string user = Convert.ToString(pDataIN[0]);
            if (user == "" || Convert.ToString(pDataIN[1]) == "") {
                pDataOUT = new object[0];
                pStError = "Usuario o clave no válidos";
                return 1;
            }
            this.logged = true;
            pDataOUT = new object[] { user };
            pStError = "";
            return 0;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData) {
            lock (providers) {
                this.Records(ProviderName).AddRange(((string)Delta).Split('\n'));
            }
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData) {
            string key = Convert.ToString(Params[0]);
            lock (providers) {
                IEnumerable<string> found = this.Records(ProviderName).Where(r => key == "" || Key(r) == key);
                if (Count >= 0) {
                    found = found.Take(Count);
                }
                string[] records = found.ToArray();
                RecsOut = records.Length;
                return string.Join("\n", records);
            }
        }

        public object AS_DataRequest(string ProviderName, object[] Data) {
            lock (providers) {
                return string.Join("\n", this.Records(ProviderName).Where(r => Data.Contains(Key(r))));
            }
        }

        public object AS_GetProviderNames() {
            this.Check();
            lock (providers) {
                return string.Join(",", providers.Keys);
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData) {
            lock (providers) {
                return this.Records(ProviderName).Count;
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData) {
            lock (providers) {
                return this.Records(ProviderName).FirstOrDefault(r => Key(r) == Convert.ToString(Row));
            }
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData) {
            string key = Convert.ToString(Params);
            lock (providers) {
                this.Records(ProviderName).RemoveAll(r => Key(r) == key);
            }
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT) {
            this.Check();
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor() {
            this.Check();
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg) {
            this.Check();
            Console.WriteLine("ActualizarSalidas " + pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT) {
            this.Check();
            pDataOUT = pArrPrograma.Select(p => (object)(p + ".exe")).ToArray();
        }

        public int GenerarRMT(object[] pDataIN) {
            this.Check();
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN) {
            this.Check();
            Console.WriteLine("AsignaEmpresa " + string.Join(",", pDataIN));
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError) {
            this.Check();
            if (Convert.ToString(pDataIN[0]) == "") {
                pDataOUT = new object[0];
                pStError = "Sentencia vacía";
                return 1;
            }
            pDataOUT = pDataIN;
            pStError = "";
            return 0;
        }
    }
}
