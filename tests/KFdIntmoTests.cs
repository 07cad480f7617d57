/*
 * Runs KFdIntmo end to end against AppServer.KFdIntmoWCF, which the static fields start once on a
 * free loopback port when the class is first used. Connect only points a KFdIntmo at a port, and
 * LoggedIn adds a successful login. Apply and GetRecords wrap the provider calls with their ref
 * and out arguments. Server faults are expected back as COMException carrying the fault's message.
 * AppServer keeps user and company per session but provider rows in one static dictionary, so rows
 * outlive a server restart within the process.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using Xunit;

namespace KFdIntmoBD.Tests
{
    /// <summary>
    /// Drives KFdIntmo as a desktop client does, against the stand-in application server on a
    /// free port of this machine. Each test uses a provider name of its own, since rows are
    /// shared within one server process.
    /// </summary>
    public class KFdIntmoTests
    {
        /// <summary>
        /// This is the text that follows the exception type's full name when a member that does not
        /// retry has lost its connection.
        /// </summary>
        private const string Inactividad = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        private static readonly int port = FreePort();
        /// <summary>
        /// Static initializers run in textual order, so port is already chosen when Start runs. No
        /// test closes this host.
        /// </summary>
        private static readonly ServiceHost host = AppServer.KFdIntmoWCF.Start(port);

        private static int FreePort()
        {
            // Port 0 lets the system pick a free port. The listener is stopped again so that a
            // server can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int free = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return free;
        }

        private static KFdIntmo Connect(int serverPort)
        {
            var client = new KFdIntmo();
            client.Set_Appserver("localhost", serverPort.ToString());
            return client;
        }

        private static KFdIntmo LoggedIn(int serverPort = 0)
        {
            var client = Connect(serverPort == 0 ? port : serverPort);
            // AppServer only checks that user and password are non-empty, so this pair logs in.
            Assert.Equal(0, client.ProgramLogin(new object[] { "ana", "clave" }, out object data, out string error));
            return client;
        }

        private static object Apply(KFdIntmo client, string provider, string rows)
        {
            object owner = "";
            return client.AS_ApplyUpdates(provider, rows, -1, out int errors, ref owner);
        }

        private static object GetRecords(KFdIntmo client, string provider, ref object parameters, out int count)
        {
            object owner = "";
            return client.AS_GetRecords(provider, -1, out count, 0, null, ref parameters, ref owner);
        }

        [Fact]
        public void ProgramLoginAnswersWithTheServersResult()
        {
            using (var client = Connect(port))
            {
                Assert.Equal(0, client.ProgramLogin(new object[] { "ana", "clave" }, out object data, out string error));
                Assert.Equal(new object[] { "ana" }, (object[])data);
                // An empty password gives code 1 and the server's message in error, not an
                // exception.
                Assert.Equal(1, client.ProgramLogin(new object[] { "ana", "" }, out data, out error));
                Assert.Equal("Usuario o clave vacíos", error);
            }
        }

        [Fact]
        public void GetRecordsReturnsTheAppliedRows()
        {
            using (var client = LoggedIn())
            {
                Apply(client, "leer", "1;Ana\n2;Luis");
                // DBNull leaves AppServer's filter empty, and every row contains the empty string,
                // so both rows come back joined by a newline.
                object parameters = DBNull.Value;
                Assert.Equal("1;Ana\n2;Luis", GetRecords(client, "leer", ref parameters, out int count));
                Assert.Equal(2, count);
            }
        }

        [Fact]
        public void ApplyUpdatesAnswersDBNullWithoutErrors()
        {
            using (var client = LoggedIn())
            {
                object owner = "";
                // AppServer returns null, so this checks that KFdIntmo hands the caller
                // DBNull.Value in its place.
                Assert.Equal(DBNull.Value, client.AS_ApplyUpdates("guardar", "1;Ana", -1, out int errors, ref owner));
                Assert.Equal(0, errors);
            }
        }

        [Fact]
        public void ExecuteRemovesARowAndReportsTheServersFault()
        {
            using (var client = LoggedIn())
            {
                Apply(client, "ejecutar", "1;Ana\n2;Luis");
                object parameters = "";
                object owner = "";
                // AppServer removes rows equal to the command text, so one of the two rows
                // remains. AS_GetParams returns the row count, which gives 1.
                client.AS_Execute("ejecutar", "1;Ana", ref parameters, ref owner);
                Assert.Equal(1, client.AS_GetParams("ejecutar", ref owner));
                var ex = Assert.Throws<COMException>(() => client.AS_Execute("ejecutar", "", ref parameters, ref owner));
                Assert.Equal("Comando vacío", ex.Message);
            }
        }

        [Fact]
        public void ProviderNamesAndParamsDescribeTheProvider()
        {
            using (var client = LoggedIn())
            {
                Apply(client, "info", "1;Ana\n2;Luis\n3;Eva");
                object owner = "";
                // This uses Contains rather than equality, because the names list every provider
                // that any test in this process has created.
                Assert.Contains("info", ((string)client.AS_GetProviderNames()).Split('\n'));
                Assert.Equal(3, client.AS_GetParams("info", ref owner));
            }
        }

        [Fact]
        public void RowAndDataRequestsReachTheProvider()
        {
            using (var client = LoggedIn())
            {
                Apply(client, "fila", "1;Ana\n2;Luis");
                object owner = "";
                // AppServer returns the first row that starts with the given text, here "2;Luis".
                Assert.Equal("2;Luis", client.AS_RowRequest("fila", "2;", 0, ref owner));
                Assert.Equal("a;b", client.AS_DataRequest("fila", new object[] { "a", "b" }));
                // AppServer joins the array it receives with semicolons, so DBNull as data comes
                // out as an empty string.
                Assert.Equal("", client.AS_DataRequest("fila", DBNull.Value));
            }
        }

        [Fact]
        public void GenericSendsItsValuesBehindUserAndCompany()
        {
            using (var client = LoggedIn())
            {
                Assert.Equal(2, client.Generic(new object[] { "x", 7 }, out object values));
                // Values come back behind user and company. company is null because this session
                // never called AsignaEmpresa.
                Assert.Equal(new object[] { "ana", null, "x", 7 }, (object[])values);
                // DBNull goes out as a one-element array holding an empty string, hence the count
                // of 1 and the trailing "".
                Assert.Equal(1, client.Generic(DBNull.Value, out values));
                Assert.Equal(new object[] { "ana", null, "" }, (object[])values);
            }
        }

        [Fact]
        public void AsignaEmpresaChangesTheCompany()
        {
            using (var client = LoggedIn())
            {
                client.AsignaEmpresa(new object[] { "EMP02" });
                client.Generic(new object[0], out object values);
                Assert.Equal(new object[] { "ana", "EMP02" }, (object[])values);
            }
        }

        [Fact]
        public void BuscarFechaServidorIsNow()
        {
            using (var client = LoggedIn())
            {
                // The server runs on the test machine's clock, so one minute either way is enough
                // slack.
                Assert.InRange(client.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
            }
        }

        [Fact]
        public void ActualizarSalidasReportsTheServersFault()
        {
            using (var client = LoggedIn())
            {
                client.ActualizarSalidas("NOMINA");
                Assert.Equal("Programa vacío", Assert.Throws<COMException>(() => client.ActualizarSalidas("")).Message);
            }
        }

        [Fact]
        public void BuscarPathProgramaArregloGivesOnePathPerCode()
        {
            using (var client = LoggedIn())
            {
                // Each code becomes code + ".exe " + the parameter text. AppServer ignores the
                // user type and user code.
                client.BuscarPathProgramaArreglo(new object[] { "NOMINA", "CONTAB" }, "/a", "U", "ana", out object paths);
                Assert.Equal(new object[] { "NOMINA.exe /a", "CONTAB.exe /a" }, (object[])paths);
            }
        }

        [Fact]
        public void GenerarRMTReturnsTheCount()
        {
            using (var client = LoggedIn())
            {
                Assert.Equal(3, client.GenerarRMT(new object[] { 1, 2, 3 }));
            }
        }

        [Fact]
        public void EjecutarSQLAnswersOrReportsTheError()
        {
            using (var client = LoggedIn())
            {
                Assert.Equal(0, client.EjecutarSQL(new object[] { "SELECT 1" }, out object rows, out string error));
                Assert.Equal(new object[] { "ana", null, "SELECT 1" }, (object[])rows);
                // An empty statement is reported through code 1 and error, not as a COMException.
                Assert.Equal(1, client.EjecutarSQL(new object[] { "" }, out rows, out error));
                Assert.Equal("Sentencia vacía", error);
            }
        }

        [Fact]
        public void CallsFailAfterDispose()
        {
            var client = LoggedIn();
            client.Dispose();
            // The shared server is still up, so this failure comes from the disposed client.
            Assert.Throws<COMException>(() => client.Generic(new object[0], out object values));
        }

        [Fact]
        public void GetRecordsSendsParamsAsTheServerSeesThem()
        {
            using (var client = LoggedIn())
            {
                Apply(client, "params", "ab\ncd");
                // A single value reaches AppServer as the first element of its Params array, so
                // "c" matches only "cd". For an array, the first element is the filter, so { "a",
                // "d" } selects "ab".
                object parameters = "c";
                Assert.Equal("cd", GetRecords(client, "params", ref parameters, out int count));
                parameters = new object[] { "a", "d" };
                Assert.Equal("ab", GetRecords(client, "params", ref parameters, out count));
                // After the call, the ref argument holds an empty string, not the array that was
                // passed.
                Assert.Equal("", parameters);
            }
        }

        [Fact]
        public void CallsBeforeLoginReportTheServersFault()
        {
            using (var client = Connect(port))
            {
                // A fresh session has no user, so AppServer's login check faults before GenerarRMT
                // does anything.
                Assert.Equal("Sesión no iniciada", Assert.Throws<COMException>(() => client.GenerarRMT(new object[0])).Message);
            }
        }

        [Fact]
        public void LostConnectionReconnectsOnlyWhereTheMemberRetries()
        {
            // This test uses a server of its own, so closing it leaves the shared host alone.
            int own = FreePort();
            var server = AppServer.KFdIntmoWCF.Start(own);
            var retrying = LoggedIn(own);
            var plain = LoggedIn(own);
            var login = LoggedIn(own);
            var rejected = LoggedIn(own);
            // AppServer rejects this login and keeps the session's earlier one. The check at the
            // end shows that these are the credentials EjecutarSQL uses after the restart.
            rejected.ProgramLogin(new object[] { "ana", "" }, out object data, out string error);
            Apply(retrying, "reconectar", "1;Ana");
            // Closing and restarting drops every session while the static rows remain. Only a
            // member that reconnects and logs in again can still read them.
            server.Close();
            server = AppServer.KFdIntmoWCF.Start(own);
            try
            {
                object parameters = DBNull.Value;
                // AS_GetRecords reconnects and logs in again by itself. Without that, the new
                // session would fault on the missing login.
                Assert.Equal("1;Ana", GetRecords(retrying, "reconectar", ref parameters, out int count));
                var ex = Assert.Throws<COMException>(() => plain.Generic(new object[0], out object values));
                // Generic does not retry. The lost channel surfaces as the TimeoutException type
                // name followed by the inactivity text.
                Assert.Equal(typeof(TimeoutException).FullName + Inactividad, ex.Message);
                Assert.Equal(0, login.ProgramLogin(new object[] { "ana", "clave" }, out data, out error));
                // After the lost connection, ProgramLogin still returns 0, but data is 0 instead
                // of an array and error carries a message.
                Assert.Equal(0, data);
                Assert.NotEmpty(error);
                ex = Assert.Throws<COMException>(() => rejected.EjecutarSQL(new object[] { "SELECT 1" }, out data, out error));
                // The message is AppServer's login error, so EjecutarSQL's retry logged in again
                // with the last credentials given, which had the empty password.
                Assert.Equal("Usuario o clave vacíos", ex.Message);
            }
            finally
            {
                // Closes the restarted host even when an assertion above fails, so the port is
                // freed.
                server.Close();
            }
        }
    }
}
