// Stand-in for the WCF application server, which can't be had here: it serves the contract
// IKFdIntmoWCF over net.tcp on this machine, with answers computed from each call's input and
// provider rows kept in memory. Start: mono AppServer.exe PORT
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using KFdIntmoBD.ServiceReference;

namespace AppServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class KFdIntmoWCF : IKFdIntmoWCF
    {
        /// <summary>
        /// The rows of each provider, shared by all sessions of this process.
        /// </summary>
        private static readonly Dictionary<string, List<string>> providers = new Dictionary<string, List<string>>();
        private string user;
        private string company;

        public static void Main(string[] args)
        {
            int port = int.Parse(args[0]);
            Start(port);
            Console.WriteLine("AppServer listening at net.tcp://localhost:{0}/IKFdIntmoWCF", port);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Opens the stand-in on the port and returns its host, for the caller to close.
        /// </summary>
        public static ServiceHost Start(int port)
        {
            var host = new ServiceHost(typeof(KFdIntmoWCF));
            host.AddServiceEndpoint(typeof(IKFdIntmoWCF), new NetTcpBinding(SecurityMode.None),
                string.Format("net.tcp://localhost:{0}/IKFdIntmoWCF", port));
            host.Open();
            return host;
        }

        private void LoggedIn()
        {
            if (user == null)
            {
                throw new FaultException("Sesión no iniciada");
            }
        }

        /// <summary>
        /// Runs action on the rows of the provider, under the lock that guards all providers.
        /// </summary>
        private T Rows<T>(string ProviderName, Func<List<string>, T> action)
        {
            LoggedIn();
            lock (providers)
            {
                List<string> rows;
                if (!providers.TryGetValue(ProviderName, out rows))
                {
                    rows = providers[ProviderName] = new List<string>();
                }
                return action(rows);
            }
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Rows(ProviderName, rows => { rows.AddRange(Convert.ToString(Delta).Split('\n')); return 0; });
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            string filter = Convert.ToString(Params[0]);
            var found = Rows(ProviderName, rows => rows.Where(r => r.Contains(filter)).Take(Count < 0 ? int.MaxValue : Count).ToList());
            RecsOut = found.Count;
            return string.Join("\n", found);
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            LoggedIn();
            return string.Join(";", Data);
        }

        public object AS_GetProviderNames()
        {
            LoggedIn();
            lock (providers)
            {
                return string.Join("\n", providers.Keys.OrderBy(k => k, StringComparer.Ordinal));
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            return Rows(ProviderName, rows => rows.Count);
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            string start = Convert.ToString(Row);
            return Rows(ProviderName, rows => rows.FirstOrDefault(r => r.StartsWith(start, StringComparison.Ordinal)));
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            LoggedIn();
            if (string.IsNullOrEmpty(CommandText))
            {
                throw new FaultException("Comando vacío");
            }
            Rows(ProviderName, rows => rows.RemoveAll(r => r == CommandText));
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string login = Convert.ToString(pDataIN[0]);
            if (login == "" || Convert.ToString(pDataIN[1]) == "")
            {
                pDataOUT = new object[0];
                pStError = "Usuario o clave vacíos";
                return 1;
            }
            user = login;
            pDataOUT = new object[] { user };
            pStError = "";
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            LoggedIn();
            pDataOUT = new object[] { user, company }.Concat(pDataIN).ToArray();
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            LoggedIn();
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            LoggedIn();
            if (string.IsNullOrEmpty(pStCodProg))
            {
                throw new FaultException("Programa vacío");
            }
            Console.WriteLine("{0} sale de {1}", user, pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            LoggedIn();
            pDataOUT = pArrPrograma.Select(p => (object)(p + ".exe " + pStParams)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            LoggedIn();
            Console.WriteLine("{0} genera RMT de {1} registros", user, pDataIN.Length);
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            LoggedIn();
            company = Convert.ToString(pDataIN[0]);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            LoggedIn();
            string statement = Convert.ToString(pDataIN[0]);
            if (statement == "")
            {
                pDataOUT = new object[0];
                pStError = "Sentencia vacía";
                return 1;
            }
            pDataOUT = new object[] { user, company, statement };
            pStError = "";
            return 0;
        }
    }
}
