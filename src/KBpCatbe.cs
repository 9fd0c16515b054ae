/*
 * Acts as a COM-callable client for a session-based WCF service. Each method of IKBpCatbe and
 * Midas.IAppServer turns its variant arguments into object arrays where the contract needs them
 * and forwards the call over the one channel held in com. It reports failures to the COM caller as
 * COMException. Set_Appserver builds that channel and ProgramLogin logs in over it, and both are
 * needed before the other calls. Several methods answer a lost connection, and some also a
 * timeout, by rebuilding the channel, logging in again with the saved login data and repeating the
 * call once. Dispose closes or aborts the channel.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;

namespace KBpCatbeBD
{
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("9192816C-23E9-4B93-8CB2-1713D5A95C2B")]
    [ProgId("KBpCatbeBD.KBpCatbe")]
    public class KBpCatbe : IKBpCatbe, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Channel that every call goes through. It stays null until Set_Appserver runs, so a call
        /// made earlier throws NullReferenceException, which the general catch turns into a
        /// COMException carrying the type name.
        /// </summary>
        private ServiceReference.IKBpCatbeWCF com;
        /// <summary>
        /// Login input saved by ProgramLogin, so InicializaServer can repeat the login with the
        /// same data after the channel is rebuilt.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// Output and error text of the repeated login. Only InicializaServer writes them, and the
        /// error text becomes the COMException message when that login returns 1.
        /// </summary>
        private object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// Last values passed to Set_Appserver, which InicializaServer reuses to build a new
        /// channel from the same values.
        /// </summary>
        private string g_servidor;
        private string g_puerto;

        /// <summary>
        /// Fixed text telling the user that the inactivity time was exceeded and to log in again.
        /// It replaces the exception's own message when a call times out or, in several methods,
        /// when the connection is lost.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        public KBpCatbe()
        {
        }

        /// <summary>
        /// Forwards a delta to the service. A CommunicationException or TimeoutException gets one
        /// reconnect and one repeat of the call. If the repeat fails too, its exception leaves the
        /// catch block unwrapped, because sibling catch clauses never handle an exception thrown
        /// inside another.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object resultado;
            try
            {
                resultado = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
            }
            catch (FaultException ex)
            {
                // FaultException derives from CommunicationException, so it has to be caught
                // first; otherwise an error reported by the service would be taken for a lost
                // connection and the call repeated.
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // InicializaServer replaces com, so the repeated call below goes over the new
                // channel and its new session.
                InicializaServer();
                resultado = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
            }
            catch (TimeoutException)
            {
                InicializaServer();
                resultado = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }

            // A null result is returned as DBNull.Value, which COM interop hands to the caller as
            // a null variant rather than an empty one.
            if (resultado == null)
                return DBNull.Value;
            return resultado;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // A null CommandText is sent as an empty string.
            if (CommandText == null)
                CommandText = "";

            // A DBNull Params becomes an empty string and is then wrapped below. For example,
            // DBNull yields { "" }, a scalar 5 yields { 5 }, and an array is passed as it is.
            if (Params is DBNull)
                Params = "";

            object[] parametros;
            if (Params is object[])
            {
                parametros = (object[])Params;
            }
            else
            {
                parametros = new object[] { Params };
            }

            object resultado;
            try
            {
                resultado = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parametros, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                resultado = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parametros, ref OwnerData);
            }
            catch (TimeoutException)
            {
                InicializaServer();
                resultado = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parametros, ref OwnerData);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }

            // The caller's Params always comes back as an empty string; any values the service
            // writes into parametros are not handed back.
            Params = "";
            return resultado;
        }

        /// <summary>
        /// Sends data to a provider. Data must be DBNull, which becomes { "" }, or an object array.
        /// The cast runs outside the try, so any other type raises an InvalidCastException that the
        /// catches below do not wrap.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] datos;
            if (Data is DBNull)
            {
                datos = new object[] { "" };
            }
            else
            {
                datos = (object[])Data;
            }

            try
            {
                return com.AS_DataRequest(ProviderName, datos);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // Only a lost connection is retried here; a timeout is reported with the fixed
                // inactivity message instead.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, datos);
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
        /// Passes its arguments through unchanged. It shares AS_DataRequest's handling: one
        /// reconnect and repeat on a lost connection, and the fixed inactivity message on a
        /// timeout.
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

        /// <summary>
        /// Same error handling as AS_GetProviderNames; OwnerData carries back what the service
        /// returns.
        /// </summary>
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

        /// <summary>
        /// Same error handling as AS_GetProviderNames, with Row passed through unchanged.
        /// </summary>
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
        /// Runs a command on a provider without any reconnect. A lost connection surfaces as a
        /// COMException with the channel's message, and Params and OwnerData carry back whatever
        /// the service returns.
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

        /// <summary>
        /// Logs in over the current channel and returns the service's result code; InicializaServer
        /// treats 1 as a failed login.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Saved before the call, so a later reconnect can log in again with the same data
                // even if this call fails.
                g_data_in = p_data_in;
                object[] datosSalida;
                // The cast is inside the try, so input that is not an object array ends in the
                // general catch as a COMException.
                int resultado = com.ProgramLogin((object[])p_data_in, out datosSalida, out p_txtError);
                p_data_out = datosSalida;
                return resultado;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // A lost connection or timeout does not throw. The result is 0, p_data_out holds a
                // boxed 0 and p_txtError holds the exception message. Because InicializaServer
                // only throws on 1, a re-login that ends here lets the repeated call go ahead.
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            }
            catch (TimeoutException ex)
            {
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.Message);
            }
        }

        /// <summary>
        /// Forwards a generic request. DBNull input becomes { "" }, and any other value must be an
        /// object array, cast before the try. No reconnect is tried: a lost connection or timeout
        /// reports the fixed inactivity message.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] datosEntrada;
            if (pDataIN is DBNull)
            {
                datosEntrada = new object[] { "" };
            }
            else
            {
                datosEntrada = (object[])pDataIN;
            }

            try
            {
                object[] datosSalida;
                int resultado = com.Generic(datosEntrada, out datosSalida);
                pDataOUT = datosSalida;
                return resultado;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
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
        /// This and the next four methods never reconnect. A lost connection or timeout gives the
        /// exception type name, two spaces and the fixed inactivity message; other errors give the
        /// type name, two spaces and their own message.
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
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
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
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] datosSalida;
                // The array argument is cast inside the try, so a value that is not an object
                // array ends as a COMException from the general catch.
                com.BuscarPathProgramaArreglo((object[])pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out datosSalida);
                pDataOUT = datosSalida;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public int GenerarRMT(object pDataIN)
        {
            try
            {
                // Same cast and error handling as BuscarPathProgramaArreglo; the service's code is
                // returned unchanged.
                return com.GenerarRMT((object[])pDataIN);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                com.AsignaEmpresa((object[])pDataIN);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Runs SQL on the service with the same one-time reconnect and repeat as AS_ApplyUpdates.
        /// The input is cast again for the repeat, and input that is not an object array fails
        /// inside the try and becomes a COMException.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            object[] datosSalida;
            int resultado;
            try
            {
                resultado = com.EjecutarSQL((object[])pDataIN, out datosSalida, out pStError);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                resultado = com.EjecutarSQL((object[])pDataIN, out datosSalida, out pStError);
            }
            catch (TimeoutException)
            {
                InicializaServer();
                resultado = com.EjecutarSQL((object[])pDataIN, out datosSalida, out pStError);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }

            // Every path that reaches here has assigned datosSalida, either from the first call or
            // from the repeat.
            pDataOUT = datosSalida;
            return resultado;
        }

        /// <summary>
        /// Rebuilds the channel from the saved values and logs in again with the saved input,
        /// throwing the returned error text when the login gives 1. It relies on earlier calls to
        /// Set_Appserver and ProgramLogin, whose saved values it reuses.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_servidor, g_puerto);
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new COMException(g_Txterror);
            }
        }

        public void Set_Appserver(string valueA, string valueB)
        {
            // Stored for later reconnects. No login happens here; InicializaServer follows this
            // call with ProgramLogin itself.
            g_servidor = valueA;
            g_puerto = valueB;
            // Each call builds a fresh channel. The old one is aborted rather than closed, since
            // after a lost connection its Close would throw.
            if (com != null)
                ((IClientChannel)com).Abort();
            com = new KactusDiscovery.ServiceWrapper<ServiceReference.IKBpCatbeWCF>(valueA, valueB).Channel;
        }

        /// <summary>
        /// Does nothing when Set_Appserver was never called.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                // A faulted channel throws on Close, so it is aborted instead; so is one whose
                // connection was lost without faulting it, once its Close throws.
                IClientChannel canal = (IClientChannel)com;
                if (canal.State == CommunicationState.Faulted)
                {
                    canal.Abort();
                    return;
                }
                try
                {
                    canal.Close();
                }
                catch (CommunicationException)
                {
                    canal.Abort();
                }
            }
        }
    }
}
