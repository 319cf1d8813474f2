/*
 * Declares the COM-visible contract that KNmPreah implements, with arrays and out values typed as
 * object so COM clients can pass VARIANTs; Set_Appserver must be called before the other members.
 */
using System;
using System.Runtime.InteropServices;
using KNmPreahBD.ServiceReference;
using System.ServiceModel;

namespace KNmPreahBD
{
    /// <summary>
    /// The fixed Guid keeps the interface identity stable for registered COM clients.
    /// </summary>
    [Guid("0F0467EE-B577-40AB-B3DA-6B85178BE417")]
    [ComVisible(true)]
    public interface IKNmPreah
    {
        void Set_Appserver(string pStServidor, string pStServicio);
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }
}
