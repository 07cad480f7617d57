using System;
using System.ServiceModel;

namespace KFdIntmoBD.ServiceReference
{
    [System.CodeDom.Compiler.GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [ServiceContract(Namespace = "http://kactus", ConfigurationName = "ServiceReference.IKFdIntmoWCF", SessionMode = SessionMode.Required)]
    public interface IKFdIntmoWCF
    {
        [OperationContract(Action = "http://kactus/IKFdIntmoWCF/AS_ApplyUpdates", ReplyAction = "http://kactus/IKFdIntmoWCF/AS_ApplyUpdatesResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);

        [OperationContract(Action = "http://kactus/IKFdIntmoWCF/AS_GetRecords", ReplyAction = "http://kactus/IKFdIntmoWCF/AS_GetRecordsResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData);

        [OperationContract(Action = "http://kactus/IKFdIntmoWCF/AS_DataRequest", ReplyAction = "http://kactus/IKFdIntmoWCF/AS_DataRequestResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_DataRequest(string ProviderName, object[] Data);

        [OperationContract(Action = "http://kactus/IKFdIntmoWCF/AS_GetProviderNames", ReplyAction = "http://kactus/IKFdIntmoWCF/AS_GetProviderNamesResponse")]
        object AS_GetProviderNames();

        [OperationContract(Action = "http://kactus/IKFdIntmoWCF/AS_GetParams", ReplyAction = "http://kactus/IKFdIntmoWCF/AS_GetParamsResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_GetParams(string ProviderName, ref object OwnerData);

        [OperationContract(Action = "http://kactus/IKFdIntmoWCF/AS_RowRequest", ReplyAction = "http://kactus/IKFdIntmoWCF/AS_RowRequestResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);

        [OperationContract(Action = "http://kactus/IKFdIntmoWCF/AS_Execute", ReplyAction = "http://kactus/IKFdIntmoWCF/AS_ExecuteResponse")]
        [ServiceKnownType(typeof(object[]))]
        void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);

        [OperationContract(Action = "http://kactus/IKFdIntmoWCF/ProgramLogin", ReplyAction = "http://kactus/IKFdIntmoWCF/ProgramLoginResponse")]
        [ServiceKnownType(typeof(object[]))]
        int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);

        [OperationContract(Action = "http://kactus/IKFdIntmoWCF/Generic", ReplyAction = "http://kactus/IKFdIntmoWCF/GenericResponse")]
        [ServiceKnownType(typeof(object[]))]
        int Generic(object[] pDataIN, out object[] pDataOUT);

        [OperationContract(Action = "http://kactus/IKFdIntmoWCF/BuscarFechaServidor", ReplyAction = "http://kactus/IKFdIntmoWCF/BuscarFechaServidorResponse")]
        DateTime BuscarFechaServidor();
        [OperationContract(Action = "http://kactus/IKFdIntmoWCF/ActualizarSalidas", ReplyAction = "http://kactus/IKFdIntmoWCF/ActualizarSalidasResponse")]
        void ActualizarSalidas(string pStCodProg);

        [OperationContract(Action = "http://kactus/IKFdIntmoWCF/BuscarPathProgramaArreglo", ReplyAction = "http://kactus/IKFdIntmoWCF/BuscarPathProgramaArregloResponse")]
        [ServiceKnownType(typeof(object[]))]
        void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT);

        [OperationContract(Action = "http://kactus/IKFdIntmoWCF/GenerarRMT", ReplyAction = "http://kactus/IKFdIntmoWCF/GenerarRMTResponse")]
        [ServiceKnownType(typeof(object[]))]
        int GenerarRMT(object[] pDataIN);

        [OperationContract(Action = "http://kactus/IKFdIntmoWCF/AsignaEmpresa", ReplyAction = "http://kactus/IKFdIntmoWCF/AsignaEmpresaResponse")]
        [ServiceKnownType(typeof(object[]))]
        void AsignaEmpresa(object[] pDataIN);

        [OperationContract(Action = "http://kactus/IKFdIntmoWCF/EjecutarSQL", ReplyAction = "http://kactus/IKFdIntmoWCF/EjecutarSQLResponse")]
        [ServiceKnownType(typeof(object[]))]
        int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);
    }
}
