// The COM client's part, done by code since there is no COM here: ComClient HOST PORT USER PASSWORD
namespace ComClient {
    using System;
    using KactusComClient;

    class Program {
        static int Main(string[] args) {
            ComServiceBridge bridge = new ComServiceBridge();
            // The host and port go in before the login, the same order the tests use.
            bridge.Set_Appserver(args[0], args[1]);
            object dataOut;
            string error;
            // A result of 1 means the login was refused, and the reason is in error.
            if (bridge.ProgramLogin(new object[] { args[2], args[3] }, out dataOut, out error) == 1) {
                Console.WriteLine(error);
                return 1;
            }
            Midas.IAppServer server = bridge;
            int errorCount, recsOut;
            object ownerData = null;
            // DBNull as the key matches every record, as the tests show.
            object param = DBNull.Value;
            server.AS_ApplyUpdates("Empleados", "1;Ana\n2;Luis", 0, out errorCount, ref ownerData);
            // On a fresh AppServer this prints the two records joined by a newline, and the next
            // line prints 2.
            Console.WriteLine(server.AS_GetRecords("Empleados", -1, out recsOut, 0, "", ref param, ref ownerData));
            Console.WriteLine(recsOut);
            Console.WriteLine(bridge.BuscarFechaServidor());
            bridge.Dispose();
            return 0;
        }
    }
}
