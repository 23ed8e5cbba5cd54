/*
 * Declares the COM-visible contract, fixed by its Guid, that KNmPefna implements. Arrays cross as
 * plain object parameters, and the implementation casts them to object[] before calling the
 * service. Set_Appserver must be called before the other members.
 */
using System;
using Midas;
using System.Runtime.InteropServices;
using System.ServiceModel;
namespace KNmPefnaBD
{
    [Guid("AE2D6111-2D2C-44D8-BC18-20D210663DFC")]
    [ComVisible(true)]
    public interface IKNmPefna
    {
        void Set_Appserver(string hostPort, string serviceName);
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
