// Stand-in for the back-end application server: one instance per session, which holds the
// logged-in user, the company and what the providers keep. Every answer is computed from what
// arrived and from the session. Values in object slots are strings, as Mono's serializer needs.
using System;
using System.Collections.Generic;
using System.ServiceModel;
using KNmViaNiBD.ServiceReference;

namespace AppServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class AppServerService : IKNmViaNiWCF
    {
        private const string Exits = "Salidas";
        private string user;
        private string company = "";
        private readonly Dictionary<string, object> kept = new Dictionary<string, object>();

        private void RequireLogin()
        {
            if (user == null)
                throw new FaultException("No user is logged in in this session");
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string name = pDataIN != null && pDataIN.Length > 0 ? pDataIN[0] as string : null;
            if (string.IsNullOrEmpty(name))
            {
                pDataOUT = new object[0];
                pStError = "Login refused: no user given";
                return 1;
            }
            user = name;
            pDataOUT = new object[] { user };
            pStError = "";
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            RequireLogin();
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            RequireLogin();
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            RequireLogin();
            object before;
            kept[Exits] = kept.TryGetValue(Exits, out before) ? before + "," + pStCodProg : pStCodProg;
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            RequireLogin();
            pDataOUT = new object[pArrPrograma.Length];
            for (int i = 0; i < pArrPrograma.Length; i++)
                pDataOUT[i] = "/" + company + "/" + pArrPrograma[i] + " " + pStParams;
        }

        public int GenerarRMT(object[] pDataIN)
        {
            RequireLogin();
            return string.Join("", pDataIN).Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            RequireLogin();
            company = (string)pDataIN[0];
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            RequireLogin();
            string sql = pDataIN.Length > 0 ? pDataIN[0] as string : null;
            if (string.IsNullOrEmpty(sql))
            {
                pDataOUT = new object[0];
                pStError = "No SQL text given";
                return 1;
            }
            pDataOUT = new object[] { user + "@" + company + ": " + sql };
            pStError = "";
            return 0;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            RequireLogin();
            kept[ProviderName] = Delta;
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            RequireLogin();
            object records;
            RecsOut = kept.TryGetValue(ProviderName, out records) ? 1 : 0;
            OwnerData = CommandText.Trim() + "(" + string.Join(",", Params) + ")";
            return records;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            RequireLogin();
            return ProviderName + "[" + Data.Length + "]" + string.Join(",", Data);
        }

        public object AS_GetProviderNames()
        {
            RequireLogin();
            return string.Join(",", kept.Keys);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            RequireLogin();
            return ProviderName + ":" + OwnerData;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            RequireLogin();
            return ProviderName + ":" + Row + ":" + RequestType;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            RequireLogin();
            Params = ProviderName + ":" + CommandText + ":" + Params;
        }
    }
}
