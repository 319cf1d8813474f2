using System;
using System.ServiceModel;

namespace KNmPreahBD.ServiceReference
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace = "http://kactus", ConfigurationName = "ServiceReference.IKNmPreahWCF", SessionMode = System.ServiceModel.SessionMode.Required)]
    public interface IBridgeService
    {
        [System.ServiceModel.OperationContract(Action = "http://kactus/IKNmPreahWCF/AS_ApplyUpdates", ReplyAction = "http://kactus/IKNmPreahWCF/AS_ApplyUpdatesResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);

        [System.ServiceModel.OperationContract(Action = "http://kactus/IKNmPreahWCF/AS_GetRecords", ReplyAction = "http://kactus/IKNmPreahWCF/AS_GetRecordsResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData);
        
        [System.ServiceModel.OperationContract(Action = "http://kactus/IKNmPreahWCF/AS_DataRequest", ReplyAction = "http://kactus/IKNmPreahWCF/AS_DataRequestResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_DataRequest(string ProviderName, object[] Data);

        [System.ServiceModel.OperationContract(Action = "http://kactus/IKNmPreahWCF/AS_GetProviderNames", ReplyAction = "http://kactus/IKNmPreahWCF/AS_GetProviderNamesResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_GetProviderNames();

        
        [System.ServiceModel.OperationContract(Action = "http://kactus/IKNmPreahWCF/AS_GetParams", ReplyAction = "http://kactus/IKNmPreahWCF/AS_GetParamsResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_GetParams(string ProviderName, ref object OwnerData);

        
        [System.ServiceModel.OperationContract(Action = "http://kactus/IKNmPreahWCF/AS_RowRequest", ReplyAction = "http://kactus/IKNmPreahWCF/AS_RowRequestResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);

        
        [System.ServiceModel.OperationContract(Action = "http://kactus/IKNmPreahWCF/AS_Execute", ReplyAction = "http://kactus/IKNmPreahWCF/AS_ExecuteResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);

        [System.ServiceModel.OperationContract(Action = "http://kactus/IKNmPreahWCF/ProgramLogin", ReplyAction = "http://kactus/IKNmPreahWCF/ProgramLoginResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);

        [System.ServiceModel.OperationContract(Action = "http://kactus/IKNmPreahWCF/Generic", ReplyAction = "http://kactus/IKNmPreahWCF/GenericResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int Generic(object[] pDataIN, out object[] pDataOUT);

        [System.ServiceModel.OperationContract(Action = "http://kactus/IKNmPreahWCF/BuscarFechaServidor", ReplyAction = "http://kactus/IKNmPreahWCF/BuscarFechaServidorResponse")]
        DateTime BuscarFechaServidor();

        [System.ServiceModel.OperationContract(Action = "http://kactus/IKNmPreahWCF/ActualizarSalidas", ReplyAction = "http://kactus/IKNmPreahWCF/ActualizarSalidasResponse")]
        void ActualizarSalidas(string pStCodProg);

        
        [System.ServiceModel.OperationContract(Action = "http://kactus/IKNmPreahWCF/BuscarPathProgramaArreglo", ReplyAction = "http://kactus/IKNmPreahWCF/BuscarPathProgramaArregloResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT);

        
        [System.ServiceModel.OperationContract(Action = "http://kactus/IKNmPreahWCF/GenerarRMT", ReplyAction = "http://kactus/IKNmPreahWCF/GenerarRMTResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int GenerarRMT(object[] pDataIN);

        
        [System.ServiceModel.OperationContract(Action = "http://kactus/IKNmPreahWCF/AsignaEmpresa", ReplyAction = "http://kactus/IKNmPreahWCF/AsignaEmpresaResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        void AsignaEmpresa(object[] pDataIN);

        
        [System.ServiceModel.OperationContract(Action = "http://kactus/IKNmPreahWCF/EjecutarSQL", ReplyAction = "http://kactus/IKNmPreahWCF/EjecutarSQLResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);

    }
}
