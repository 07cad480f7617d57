/*
 * Exposes a COM-visible object that passes each call from COM clients, including the
 * Midas.IAppServer provider calls, to a WCF service channel and turns failures into COMException.
 * Set_Appserver stores the server and port and opens the channel held in com, and ProgramLogin
 * keeps its input in g_data_in. When some calls hit a communication error or a timeout,
 * InicializaServer uses these stored values to rebuild the channel and replay the login, and the
 * call is then retried once. Because of this, Set_Appserver and then ProgramLogin must run before
 * any other call. Dispose closes or aborts the channel.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KactusDiscovery;
using ProxyServer = KFdIntmoBD.ServiceReference.IKFdIntmoWCF;

namespace KFdIntmoBD
{
    /// <summary>
    /// The Guid and ProgId identify the class to COM. AutoDual makes its public members callable
    /// through a generated dual class interface, as well as through IKFdIntmo and Midas.IAppServer.
    /// </summary>
    [Guid("80108941-6DC2-47E5-BA08-DFEE800F7F62")]
    [ProgId("KFdIntmoBD.KFdIntmo")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    public class KFdIntmo : IKFdIntmo, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Null until Set_Appserver runs. Every forwarding method dereferences it inside its try,
        /// so a call made before Set_Appserver fails with NullReferenceException, and the general
        /// catch reports that as a COMException.
        /// </summary>
        private ProxyServer com = null;
        /// <summary>
        /// Input of the last ProgramLogin call, kept so that InicializaServer can log in again with
        /// the same data after reconnecting.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// These two receive the output and error text of a replayed login. Only the error text is
        /// read, as the COMException message when the relogin returns 1.
        /// </summary>
        private object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// Host and port last passed to Set_Appserver, reused by InicializaServer to rebuild the
        /// channel.
        /// </summary>
        private string g_server;
        private string g_port;
        /// <summary>
        /// Text placed after the exception type name in the COMException raised on timeouts, and in
        /// some methods on communication errors. It says the inactivity time was exceeded and asks
        /// the user to sign in again.
        /// </summary>
        private string InactivityMessage = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        #region Midas.IAppServer Members

        /// <summary>
        /// FaultException is caught before CommunicationException because it derives from it. A
        /// communication error or a timeout leads to one reconnect through InicializaServer and one
        /// retry. If the retry fails, the exception is thrown from inside a catch block, so the
        /// later catch clauses do not wrap it and it reaches the caller as the raw exception.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                var result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors,
                    out ErrorCount, ref OwnerData);
                // A null result becomes DBNull.Value, so the COM caller gets a null variant
                // instead of an empty one.
                return result != null ? result : DBNull.Value;
            }
            catch (FaultException excep)
            {
                throw new COMException(excep.Message);
            }
            catch (CommunicationException)
            {
                // Reopens the channel and replays the stored login. If that login returns 1, a
                // COMException with its error text is thrown and no retry happens.
                InicializaServer();
                var result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors,
                    out ErrorCount, ref OwnerData);
                return result != null ? result : DBNull.Value;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                var result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors,
                    out ErrorCount, ref OwnerData);
                return result != null ? result : DBNull.Value;
            }
            catch (Exception ex)
            {
                // Other exceptions carry their full type name directly followed by the message,
                // with no separator between them.
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Uses the same reconnect-and-retry scheme as AS_ApplyUpdates, but first reshapes the
        /// arguments, because the WCF contract takes Params as object[].
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // A null CommandText is sent as an empty string.
            if (CommandText == null)
            {
                CommandText = "";
            }
            // DBNull is replaced by "" so that it ends up as the single array element below.
            if (Params is DBNull)
            {
                Params = "";
            }
            object[] parametros;
            // An array is passed unchanged; any other value is wrapped in a one-element array. For
            // example, 5 becomes {5} and DBNull becomes {""}.
            if (Params is object[])
            {
                parametros = (object[])Params;
            }
            else
            {
                parametros = new object[1];
                parametros[0] = Params;
            }
            try
            {
                var result = com.AS_GetRecords(ProviderName,
                    Count,
                    out RecsOut,
                    Options,
                    CommandText,
                    ref parametros,
                    ref OwnerData);
                // The caller's Params always comes back as an empty string; whatever the service
                // wrote into parametros is not copied back.
                Params = "";
                return result;
            }
            catch (FaultException excep)
            {
                throw new COMException(excep.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                var result = com.AS_GetRecords(ProviderName,
                    Count,
                    out RecsOut,
                    Options,
                    CommandText,
                    ref parametros,
                    ref OwnerData);
                Params = "";
                return result;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                var result = com.AS_GetRecords(ProviderName,
                    Count,
                    out RecsOut,
                    Options,
                    CommandText,
                    ref parametros,
                    ref OwnerData);
                Params = "";
                return result;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Here only CommunicationException leads to a reconnect and retry; a timeout is reported
        /// with the inactivity message instead.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] parametros;
            // Data must be DBNull or an object[]. This cast runs before the try, so any other type
            // escapes as InvalidCastException rather than COMException. DBNull is sent as {""}.
            if (!(Data is DBNull))
            {
                parametros = (object[])Data;
            }
            else
            {
                parametros = new object[1];
                parametros[0] = "";
            }
            try
            {
                return com.AS_DataRequest(ProviderName, parametros);
            }
            catch (FaultException excep)
            {
                throw new COMException(excep.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, parametros);
            }
            catch (TimeoutException te)
            {
                // The message is the exception type name directly followed by InactivityMessage,
                // with no space between them.
                throw new COMException(te.GetType().FullName + InactivityMessage);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        /// <summary>
        /// Same handling as AS_DataRequest: one retry after a communication error, and the
        /// inactivity message on a timeout.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException excep)
            {
                throw new COMException(excep.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + InactivityMessage);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        /// <summary>
        /// Same handling as AS_DataRequest. The retry passes the same OwnerData reference again.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException excep)
            {
                throw new COMException(excep.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + InactivityMessage);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Same handling as AS_DataRequest: one reconnect and retry on a communication error only.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName,
                    Row,
                    RequestType,
                    ref OwnerData);
            }
            catch (FaultException excep)
            {
                throw new COMException(excep.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName,
                    Row,
                    RequestType,
                    ref OwnerData);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + InactivityMessage);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Unlike the other IAppServer calls, no error here leads to a reconnect. A communication
        /// error is rethrown with its own message, and a timeout with the inactivity message.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException excep)
            {
                throw new COMException(excep.Message);
            }
            catch (CommunicationException excep)
            {
                throw new COMException(excep.Message);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + InactivityMessage);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        #endregion

        #region IKFdIntmo Members
        /// <summary>
        /// Creates a new channel each time it is called; the previous channel is aborted first.
        /// </summary>
        public void Set_Appserver(string valueA, string valueB)
        {
            // Stored before the channel is built, so that InicializaServer can later rebuild it
            // with the same endpoint.
            g_server = valueA;
            g_port = valueB;
            if (com != null)
            {
                ((IClientChannel)com).Abort();
            }
            // Dispose and the abort above cast this channel to IClientChannel, so it must
            // implement that interface.
            com = new ServiceWrapper<ProxyServer>(valueA, valueB).Channel;
        }

        /// <summary>
        /// Returns the service's result code, and InicializaServer treats 1 as a failed login.
        /// Communication errors and timeouts do not throw here. They return 0, set p_data_out to 0
        /// and put the exception message in p_txtError, and InicializaServer, which only checks for
        /// 1, goes on to its retry in that case.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Saved before the call, so the input is kept for replay even if this login fails.
                g_data_in = p_data_in;
                // p_data_in must be an object[]. Any other type fails the cast, and the error
                // comes out as a COMException with the cast exception's message.
                var resp = com.ProgramLogin((object[])p_data_in, out object[] respOut, out p_txtError);
                p_data_out = respOut;
                return resp;
            }
            catch (FaultException excep)
            {
                throw new COMException(excep.Message);
            }
            catch (CommunicationException excep)
            {
                p_data_out = 0;
                p_txtError = excep.Message;
                return 0;
            }
            catch (TimeoutException te)
            {
                p_data_out = 0;
                p_txtError = te.Message;
                return 0;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.Message);
            }
        }
        /// <summary>
        /// No reconnect here. Communication errors and timeouts both become a COMException with the
        /// type name and the inactivity message.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] paramIn;
            // DBNull is sent as {""}. Any other value that is not an array fails the cast below,
            // which is outside the try, so it escapes as InvalidCastException.
            if (pDataIN is DBNull)
            {
                paramIn = new object[1];
                paramIn[0] = "";
            }
            else
            {
                paramIn = (object[])pDataIN;
            }
            try
            {
                var resp = com.Generic(paramIn, out object[] respOut);
                pDataOUT = respOut;
                return resp;
            }
            catch (FaultException excep)
            {
                throw new COMException(excep.Message);
            }
            catch (CommunicationException excep)
            {
                throw new COMException(excep.GetType().FullName + InactivityMessage);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + InactivityMessage);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }

        }
        /// <summary>
        /// Retorna la fecha del servidor
        /// </summary>
        /// <returns>DateTime de la fecha del servidor en formato DateTime.Now</returns>
        public DateTime BuscarFechaServidor()
        {
            // In this method and the four below it, the message puts two spaces between the
            // exception type name and the text.
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException excep)
            {
                throw new COMException(excep.Message);
            }
            catch (CommunicationException excep)
            {
                throw new COMException(excep.GetType().FullName + "  " + InactivityMessage);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + "  " + InactivityMessage);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException excep)
            {
                throw new COMException(excep.Message);
            }
            catch (CommunicationException excep)
            {
                throw new COMException(excep.GetType().FullName + "  " + InactivityMessage);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + "  " + InactivityMessage);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// pArrPrograma must be an object[]. The service's output array is handed back through
        /// pDataOUT.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                com.BuscarPathProgramaArreglo((object[])pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out object[] respOut);
                pDataOUT = respOut;
            }
            catch (FaultException excep)
            {
                throw new COMException(excep.Message);
            }
            catch (CommunicationException excep)
            {
                throw new COMException(excep.GetType().FullName + "  " + InactivityMessage);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + "  " + InactivityMessage);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        /// <summary>
        /// pDataIN must be an object[]; a failed cast is reported by the general catch with its
        /// type name.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                return com.GenerarRMT((object[])pDataIN);
            }
            catch (FaultException excep)
            {
                throw new COMException(excep.Message);
            }
            catch (CommunicationException excep)
            {
                throw new COMException(excep.GetType().FullName + "  " + InactivityMessage);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + "  " + InactivityMessage);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        /// <summary>
        /// Same cast rule as GenerarRMT; the service result is void, so success is known only from
        /// the absence of an exception.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                com.AsignaEmpresa((object[])pDataIN);
            }
            catch (FaultException excep)
            {
                throw new COMException(excep.Message);
            }
            catch (CommunicationException excep)
            {
                throw new COMException(excep.GetType().FullName + "  " + InactivityMessage);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + "  " + InactivityMessage);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Works like AS_ApplyUpdates: a communication error or a timeout reconnects and retries
        /// once, and a failure in the retry escapes unwrapped from the catch block.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            // Declared outside the try so that the retry branches can reuse it as their out
            // argument.
            object[] respOut;
            try
            {
                var resp = com.EjecutarSQL((object[])pDataIN, out respOut, out pStError);
                pDataOUT = respOut;
                return resp;
            }
            catch (FaultException excep)
            {
                throw new COMException(excep.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                var resp = com.EjecutarSQL((object[])pDataIN, out respOut, out pStError);
                pDataOUT = respOut;
                return resp;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                var resp = com.EjecutarSQL((object[])pDataIN, out respOut, out pStError);
                pDataOUT = respOut;
                return resp;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        #endregion

        #region IDisposable Members

        /// <summary>
        /// Requires that Set_Appserver and ProgramLogin have already run, because it replays
        /// g_server, g_port and g_data_in. ProgramLogin catches its own communication errors and
        /// timeouts, so a reconnect does not start another reconnect.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_server, g_port);
            // A result of 1 counts as a failed relogin, and its error text becomes the
            // COMException message. Any other code, including the 0 returned after a lost
            // connection, lets the caller go on to the retry.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new COMException(g_Txterror);
            }

        }
        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// A faulted WCF channel cannot be closed gracefully, so it is aborted. In any other state
        /// Close ends the session normally.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                {
                    ((IClientChannel)com).Abort();
                }
                else
                {
                    ((IClientChannel)com).Close();
                }
            }
        }

        #endregion
    }
}
