/*
 * Exposes a COM object that serves the IAppServer provider calls and the IKNmViaNi calls by
 * forwarding each one to a session-bound WCF channel, and turns failures into COMException for the
 * COM caller. A client first calls Set_Appserver to build the channel, then ProgramLogin, whose
 * input is kept so that InicializaServer can rebuild the channel and log in again. A service fault
 * becomes a COM error carrying the fault's text. Seven methods answer a CommunicationException by
 * reconnecting and sending the call once more; the others raise a COM error, or in ProgramLogin
 * return 0, and most time-outs raise one carrying the fixed inactivity message. COM arguments
 * arrive as object or DBNull, so several methods first reshape them into the object arrays the
 * contract expects.
 */
using System;
using System.Runtime.InteropServices;
using KactusDiscovery;
using KNmViaNiBD.ServiceReference;
using Midas;
using System.ServiceModel;

namespace KNmViaNiBD
{
    /// <summary>
    /// AutoDual gives COM clients a dual class interface covering the IAppServer members as well,
    /// and the ProgId is the name COM uses to create the object.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("43AE8923-5359-46D5-B9E8-894530D278D0")]
    [ProgId("KNmViaNiBD.KNmViaNi")]
    public class KNmViaNi : IKNmViaNi, IAppServer, IDisposable
    {
        /// <summary>
        /// Null until Set_Appserver; a call made before that fails with a NullReferenceException,
        /// which the general catch turns into a COMException.
        /// </summary>
        private IKNmViaNiWCF com;
        /// <summary>
        /// Input of the latest ProgramLogin call, replayed by InicializaServer to log in again on a
        /// new channel.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// Output of the relogin in InicializaServer; a boxed int here marks the connection-failure
        /// answer from ProgramLogin.
        /// </summary>
        private object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// Endpoint kept from Set_Appserver so that InicializaServer can rebuild the channel to the
        /// same server.
        /// </summary>
        private string g_host;
        private string g_port;

        /// <summary>
        /// Appended to the exception type name in the COM errors raised for time-outs and, in
        /// several methods, for lost connections.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// A null result is returned as DBNull.Value, which COM receives as a null variant rather
        /// than an empty one.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount,
            ref object OwnerData)
        {
            try
            {
                object result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (result == null)
                    return DBNull.Value;
                return result;
            }
            catch (FaultException ex)
            {
                // FaultException derives from CommunicationException, so it is caught first, and a
                // fault reported by the service becomes a COM error rather than a reconnect.
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // The channel is rebuilt and the client logged in again before the single retry;
                // an exception from the retry is raised inside this catch block, so the handlers
                // below do not convert it.
                InicializaServer();
                object result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (result == null)
                    return DBNull.Value;
                return result;
            }
            catch (TimeoutException ex)
            {
                // The server may have applied the delta before the time-out, so it is not sent again.
                InicializaServer();
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                // Other errors reach COM as the full type name followed directly by the message,
                // such as a NullReferenceException when Set_Appserver was never called.
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// A null command text is sent as an empty string, and Params is always sent as an object
        /// array.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params,
            ref object OwnerData)
        {
            if (CommandText == null)
            {
                   CommandText = "";
            }
            // A DBNull parameter becomes an empty string, which is then wrapped below, so the
            // service receives { "" } instead of a null variant.
            if (Params is DBNull)
            {
                Params = "";
            }
            object[] pParam;
            // An array is passed through unchanged; a single value such as 5 is wrapped as { 5 }.
            if (Params is object[])
            {
                pParam = (object[])Params;
            }
            else
            {
                pParam = new object[1];
                pParam[0] = Params;
            }
            try
            {
                object result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref pParam, ref OwnerData);
                // Params is reset to an empty string for the caller, so values the service writes
                // back into pParam do not reach COM; RecsOut and OwnerData do.
                Params = "";
                return result;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                object result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref pParam, ref OwnerData);
                Params = "";
                return result;
            }
            catch (TimeoutException)
            {
                // Here a time-out is handled like a lost connection: the channel is rebuilt and
                // the same request is sent once more.
                InicializaServer();
                object result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref pParam, ref OwnerData);
                Params = "";
                return result;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Data must be DBNull or an object array; DBNull is sent as { "" }, and any other type
        /// fails the cast and reaches COM through the general catch.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] data = null;
            try
            {
                if (!(Data is DBNull))
                {
                    data = (object[])Data;
                }
                else
                {
                    data = new object[1];
                    data[0] = "";
                }
                return com.AS_DataRequest(ProviderName, data);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                // data is declared outside the try, so the retry resends the array that was built
                // before the connection failed.
                return com.AS_DataRequest(ProviderName, data);
            }
            catch (TimeoutException ex)
            {
                // Unlike AS_ApplyUpdates, this method leaves the channel as it is after a
                // time-out.
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Same mapping as AS_GetParams and AS_RowRequest: one reconnect and retry after a lost
        /// connection, and no retry after a time-out.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// A lost connection is not retried here; it becomes a COM error carrying only the
        /// exception message.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Stored before the cast and the call, so InicializaServer replays the latest
                // login data even when this attempt fails.
                g_data_in = p_data_in;
                // A non-array input throws InvalidCastException, which the last catch reports with
                // only its message.
                object[] pDataIn = (object[])p_data_in;
                object[] pDataOut;
                int result = com.ProgramLogin(pDataIn, out pDataOut, out p_txtError);
                p_data_out = pDataOut;
                return result;
            }
            catch (FaultException ex)
            {
              throw new COMException(ex.Message);
            }
            catch (CommunicationException ce)
            {
                // On success the output is the service's array, so a boxed int is how callers tell
                // this answer apart.
                p_data_out = 0;
                p_txtError = ce.Message; 
                return 0;
            }
            catch (TimeoutException te)
            {
                p_data_out = 0;
                p_txtError = te.Message;
                return 0;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.Message);
            }
            
        }

        /// <summary>
        /// DBNull input is sent as { "" }; a lost connection or time-out is not retried and is
        /// reported as the type name followed directly by the inactivity message.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] pDataIn;
            try
            {
                if (pDataIN is DBNull)
                {
                    pDataIn = new object[1];
                    pDataIn[0] = "";
                }
                else
                {
                    pDataIn = (object[])pDataIN;
                }
                object[] pDataOut;
                int result = com.Generic(pDataIn, out pDataOut);
                pDataOUT = pDataOut;
                return result;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ce)
            {
                throw new COMException(ce.GetType().FullName + Message);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// In this method and those after it, error texts put two spaces between the type name and
        /// the message, for example "System.TimeoutException" followed by two spaces and the
        /// inactivity message.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ce)
            {
                throw new COMException(ce.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ce)
            {
                throw new COMException(ce.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// The program argument must be an object array; the output array from the service is
        /// handed back to COM as an object.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua,
            out object pDataOUT)
        {
            try
            {
                object[] pProgram = (object[])pArrPrograma;
                object[] pDataOut;
                com.BuscarPathProgramaArreglo(pProgram, pStParams, pStTipUsua, pStCodUsua, out pDataOut);
                pDataOUT = pDataOut;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ce)
            {
                throw new COMException(ce.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// DBNull is not converted here, unlike in Generic, so it fails the cast like any other
        /// non-array and reaches COM through the last catch.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] pDataIn = (object[])pDataIN;
                return com.GenerarRMT(pDataIn);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ce)
            {
                throw new COMException(ce.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// InicializaServer replays only ProgramLogin, not this call, when it builds a new channel.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] pDataIn = (object[])pDataIN;
                com.AsignaEmpresa(pDataIn);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ce)
            {
                throw new COMException(ce.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// After a lost connection the input is cast again inside the catch, because the try
        /// block's local is out of scope there, and the request is sent once more.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] pDataIn = (object[])pDataIN;
                object[] pDataOut;
                int result = com.EjecutarSQL(pDataIn, out pDataOut, out pStError);
                pDataOUT = pDataOut;
                return result;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }

            catch (CommunicationException)
            {
                InicializaServer();
                object[] pDataIn = (object[])pDataIN;
                object[] pDataOut;
                int result = com.EjecutarSQL(pDataIn, out pDataOut, out pStError);
                pDataOUT = pDataOut;
                return result;
            }

            catch (TimeoutException te)
            {
                // The server may have run the statement before the time-out, so it is not sent again.
                InicializaServer();
                throw new COMException(te.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// COM creation through the ProgId uses this parameterless constructor; it opens no
        /// channel, so Set_Appserver must come first.
        /// </summary>
        public KNmViaNi()
        {
        }

        /// <summary>
        /// Rebuilds the channel to the stored host and port and logs in again with the stored data;
        /// it is called only from catch blocks, so a failed relogin throws out of that catch to the
        /// COM caller.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_host, g_port);
            // A login result of 1 is treated as failure and raised as a COM error carrying the
            // server's text. ProgramLogin returns 0 with the answer 0 on a connection error or
            // timeout rather than throwing, so that answer is raised with the error's text too.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1 || g_data_out is int)
            {
                throw new COMException(g_Txterror);
            }
        }

        /// <summary>
        /// Records the endpoint and then swaps in a new channel; only the Channel of the
        /// ServiceWrapper is kept.
        /// </summary>
        public void Set_Appserver(string host, string port)
        {
            g_host = host;
            g_port = port;
            // Every call replaces the channel, and the previous channel is aborted here. The
            // contract requires a session, so server state set by ProgramLogin or AsignaEmpresa
            // belongs to this channel only.
            if (com != null)
                ((IClientChannel)com).Abort();
            com = new ServiceWrapper<IKNmViaNiWCF>(host, port).Channel;
        }

        /// <summary>
        /// This handler is empty and is not subscribed anywhere.
        /// </summary>
        private void OnChannelFaulted(object sender, EventArgs e)
        {

        }

        #region IDisposable Members

        public void Dispose()
        {
            if (com != null)
            {
                // Close on a faulted WCF channel throws, so a faulted channel is aborted, while
                // any other channel is closed gracefully.
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                {
                    ((IClientChannel)com).Abort();
                }
                else
                {
                    ((IClientChannel)com).Close();
                }
            }
        }

        #endregion
    }
}
