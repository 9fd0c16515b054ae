/*
 * COM contract, with a fixed interface GUID, for a client of a remote service: array data travels
 * in loosely typed Object parameters, and the implementing class forwards each method to the
 * service method of the same name.
 */
using System;
using System.Runtime.InteropServices;

namespace KBpCatbeBD
{
    [ComVisible(true),Guid("26FD2A2B-8F19-4867-BC4D-DA6A7BFAB55B")]
    public interface IKBpCatbe
    {

        void Set_Appserver(String valueA, String valueB);
        int ProgramLogin(Object p_data_in, out Object p_data_out, out string p_txtError);

        int Generic(Object pDataIN, out Object pDataOUT);

        DateTime BuscarFechaServidor();


        void ActualizarSalidas(string pStCodProg);

        void BuscarPathProgramaArreglo(Object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out Object pDataOUT);

        int GenerarRMT(Object pDataIN);
        void AsignaEmpresa(Object pDataIN);
        int EjecutarSQL(Object pDataIN, out Object pDataOUT, out string pStError);

    }
}
