using System;
using System.Runtime.InteropServices;

namespace KFdIntmoBD
{
    /// <summary>
    /// COM contract for the login and utility calls; the data-provider calls come through
    /// Midas.IAppServer.
    /// </summary>
    [Guid("CA52BC8D-8BDF-4DDB-91EA-758C1EA49459")]
    [ComVisible(true)]
    public interface IKFdIntmo
    {
        ///<summary>
        /// Función para cargar dinamicamente el objeto Acceso al nivel negocios (Localizador)
        /// </summary>
        void Set_Appserver(string valueA, string valueB);

        /// <summary>
        /// Loguea al Usuario y devuelve un resulset adicional
        /// </summary>
        /// <param name="p_data_in">Array con los datos de entrada del usuario.</param>
        /// <param name="p_data_out">Array de salida con los datos del usuario.</param>
        /// <param name="p_txtError">Devuelve error</param>
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);

        ///<summary>
        /// Función que expone el generico del Appserver.
        /// </summary>
        int Generic(object pDataIN, out object pDataOUT);
        /// <summary>
        /// Retorna la fecha del servidor
        /// </summary>
        /// <returns>DateTime de la fecha del servidor en formato DateTime.Now</returns>
        DateTime BuscarFechaServidor();
        /// <summary>
        /// This call and the three after it return errors to the caller without reconnecting.
        /// </summary>
        void ActualizarSalidas(string pStCodProg);
        /// <summary>
        /// pArrPrograma must be an object array; the result array is returned through pDataOUT.
        /// </summary>
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        /// <summary>
        /// Returns the server's result code, with output rows in pDataOUT and error text in
        /// pStError.
        /// </summary>
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }
}
