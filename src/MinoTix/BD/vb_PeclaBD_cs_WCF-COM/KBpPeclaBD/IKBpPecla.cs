/*
 * Declares the COM-visible contract that the KBpPecla class implements, so COM clients can bind to
 * its methods through a fixed interface identifier.
 */
using System;

namespace KBpPeclaBD
{
    [System.Runtime.InteropServices.GuidAttribute("3CD97802-9F74-4933-A5E0-97A9B6076A66")]
    [System.Runtime.InteropServices.ComVisibleAttribute(true)]
    public interface IKBpPecla
    {
        void Set_Appserver(string valueA, string valueB);
        /// <summary>
        /// Returns 1 on a failed login, with the reason in p_txtError; the class treats only that
        /// value as failure when it logs in again.
        /// </summary>
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        System.DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }
}
