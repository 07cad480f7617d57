/*
 * Connects one KFdIntmo object to an application server and logs in. When the login returns 0, it
 * calls each operation once with fixed sample data and prints every result through Run and Show.
 * The object is disposed at the end either way.
 */
using System;
using System.Runtime.InteropServices;
using KFdIntmoBD;

namespace Example
{
    /// <summary>
    /// Plays the desktop client's part, since there is no COM here: creates KFdIntmo, connects,
    /// logs in and calls each operation once. Usage: Example.exe HOST PORT USER PASSWORD
    /// </summary>
    public class Program
    {
        public static void Main(string[] args)
        {
            // The same object serves both interfaces, so the provider calls below use the
            // connection and login that were set up through client.
            var bridge = new KFdIntmo();
            IKFdIntmo client = bridge;
            Midas.IAppServer provider = bridge;
            // This must be called before the login. args[2] and args[3] are read next, so fewer
            // than four arguments throw.
            client.Set_Appserver(args[0], args[1]);
            int code = client.ProgramLogin(new object[] { args[2], args[3] }, out object login, out string error);
            Console.WriteLine("ProgramLogin: {0} {1} {2}", code, Show(login), error);
            // Only a result of 0 counts as logged in. Any other code skips every operation and
            // goes straight to Dispose.
            if (code == 0)
            {
                // owner and parameters are passed by ref and shared by the calls below, so
                // whatever one call leaves in them is what the next call sends.
                object owner = "";
                object parameters = DBNull.Value;
                Run("AsignaEmpresa", () => { client.AsignaEmpresa(new object[] { "EMP01" }); return "ok"; });
                // The delta holds three rows split by newlines, and -1 is passed as the error
                // limit. The error count is not printed.
                Run("AS_ApplyUpdates", () => provider.AS_ApplyUpdates("clientes", "1;Ana\n2;Luis\n3;Eva", -1, out int errors, ref owner));
                // count is read after AS_GetRecords has set it, because the concatenation is
                // evaluated left to right after the call returns.
                Run("AS_GetRecords", () => provider.AS_GetRecords("clientes", -1, out int count, 0, "", ref parameters, ref owner) + " (" + count + ")");
                Run("AS_GetProviderNames", () => provider.AS_GetProviderNames());
                Run("AS_GetParams", () => provider.AS_GetParams("clientes", ref owner));
                Run("AS_RowRequest", () => provider.AS_RowRequest("clientes", "2", 0, ref owner));
                Run("AS_DataRequest", () => provider.AS_DataRequest("clientes", new object[] { "a", "b" }));
                Run("AS_Execute", () => { provider.AS_Execute("clientes", "3;Eva", ref parameters, ref owner); return "ok"; });
                Run("Generic", () => client.Generic(new object[] { "x", 1 }, out object values) + " " + Show(values));
                Run("EjecutarSQL", () => client.EjecutarSQL(new object[] { "SELECT nombre FROM clientes" }, out object rows, out string sqlError) + " " + Show(rows) + " " + sqlError);
                Run("BuscarFechaServidor", () => client.BuscarFechaServidor());
                Run("BuscarPathProgramaArreglo", () => { client.BuscarPathProgramaArreglo(new object[] { "NOMINA", "CONTAB" }, "/auto", "U", args[2], out object paths); return Show(paths); });
                Run("GenerarRMT", () => client.GenerarRMT(new object[] { 1, 2, 3 }));
                Run("ActualizarSalidas", () => { client.ActualizarSalidas("NOMINA"); return "ok"; });
            }
            bridge.Dispose();
        }

        /// <summary>
        /// Prints what the call returns, or the COMException it throws.
        /// </summary>
        private static void Run(string name, Func<object> call)
        {
            // Any exception other than COMException escapes Run and ends Main before
            // bridge.Dispose runs.
            try
            {
                Console.WriteLine("{0}: {1}", name, Show(call()));
            }
            catch (COMException ex)
            {
                Console.WriteLine("{0}: COMException {1}", name, ex.Message);
            }
        }

        private static string Show(object value)
        {
            // Arrays print joined, so { "a", "b" } gives "[a, b]". Anything else goes through
            // Convert.ToString, where null gives an empty string and "1;Ana\n2;Luis" prints as
            // "1;Ana | 2;Luis".
            var values = value as object[];
            return values != null ? "[" + string.Join(", ", values) + "]" : Convert.ToString(value).Replace("\n", " | ");
        }
    }
}
