/*
 * Declares the COM-visible contract, with a fixed interface GUID, that COM clients call to set the
 * application server, log in and run its operations, which take and return data as object arrays
 * carried in plain object parameters.
 */
using System;
using System.Runtime.InteropServices;

namespace KNmParEnBD
{
    [Guid("7C644810-56CA-4529-BA4C-933504A23813")]
    [ComVisible(true)]
    public interface IKNmParEn
    {
     
        void Set_Appserver(string host , string port);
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
