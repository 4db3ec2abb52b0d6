/*
 * Declares the COM-visible contract, under a fixed GUID, for connecting, logging in and running
 * the service calls. Data payloads are typed object so that COM variant arrays can pass through.
 */
using System;
using System.Runtime.InteropServices;

namespace KNmPcreaBD
{
    [ComVisible(true)]
    [Guid("65DBFE0D-CDF8-45F4-A929-477237E0AB93")]
    public interface IKNmPcrea
    {
        /// <summary>
        /// Must run before any other call, because it builds the channel the other methods use.
        /// </summary>
        void Set_Appserver(String valueA, String valueB);
        Int32 ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
		Int32 Generic(object pDataIN, out object pDataOUT);
		DateTime BuscarFechaServidor();
		void ActualizarSalidas(string pStCodProg);
		void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
		Int32 GenerarRMT(object pDataIN);
		void AsignaEmpresa(object pDataIN);
		Int32 EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }
}
