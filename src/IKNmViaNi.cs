/*
 * Declares the COM-visible interface, under a fixed GUID, for the login, generic request, server
 * date, program path, company and SQL calls; KNmViaNi implements it and forwards each call to the
 * service channel.
 */
using System;
using System.Runtime.InteropServices;

namespace KNmViaNiBD
{
    [ComVisible(true)]
    [Guid("8CBB4820-289D-409B-AAC4-8CCDC0A6F567")]
    public interface IKNmViaNi
    {
        #region Methods

        /// <summary>
        /// Must be called first, because it creates the channel that every other member uses.
        /// </summary>
        void Set_Appserver(string host, string port);
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);

        #endregion
    }
}
