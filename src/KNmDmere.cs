/*
 * Exposes a remote service to COM clients by forwarding each call over a WCF channel and turning
 * failures into COMException. Set_Appserver opens the channel and stores the server and port.
 * ProgramLogin stores its input. Together these let InicializaServer rebuild the channel and
 * repeat the login with the same values. Until Set_Appserver runs, the channel field is null, so
 * any call that reaches it fails with a COMException. The methods handle a lost connection in
 * three ways: some reconnect and resend once, some reconnect and then throw, and the rest only
 * throw.
 */
namespace KNmDmereBD
{
    using ValreviaDiscovery;
    using Midas;
    using System;
    using System.Runtime.InteropServices;
    using System.ServiceModel;

    /// <summary>
    /// COM-facing contract of the class. Registered COM clients bind to the Guid, so changing it
    /// breaks their existing registrations.
    /// </summary>
    [ComVisible(true),
    Guid("D50A9518-F3A0-4039-A06C-23C42CD6198C")]
    public interface IKNmDmere
    {
        /// <summary>
        /// Must be called before any other member, because it creates the channel that every other
        /// member uses.
        /// </summary>
        void Set_Appserver(string servidor, string puerto);
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }
    /// <summary>
    /// AutoDual lets both early- and late-bound COM clients call the public members. Every member
    /// forwards to the single channel held in com.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual), ComVisible(true), Guid("9314D4D1-2F8F-483F-9BAC-770EA0045EB0"), ProgId("KNmDmereBD.KNmDmere")]
    public class KNmDmere : IKNmDmere, IAppServer, IDisposable
    {
        /// <summary>
        /// Proxy shared by every forwarding method. A reconnect inside one method replaces it for
        /// all later calls on this instance.
        /// </summary>
        private ServiceReference.IKNmDmereWCF com;
        /// <summary>
        /// Appended directly to the exception type name. In the AS_ methods there is no separator,
        /// so a timeout gives "System.TimeoutException" immediately followed by this text. The
        /// other methods put two spaces between the two parts.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// Login input from the last ProgramLogin call, replayed by InicializaServer. g_data_out
        /// and g_Txterror receive the results of that replay.
        /// </summary>
        object g_data_in;
        object g_data_out;
        string g_Txterror;
        /// <summary>
        /// Server and port from the last Set_Appserver call, reused when the channel has to be
        /// rebuilt.
        /// </summary>
        string g_servidor;
        string g_puerto;

        /// <summary>
        /// Forwards a delta to the provider. A connection failure or a timeout triggers one
        /// reconnect, but not a second send, as the server may already have applied the delta.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {

                object retObj = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                // A null result is returned as DBNull.Value, so the COM caller receives a null
                // value rather than an empty one.
                if (retObj==null)
                {
                    return DBNull.Value;
                }
                else
                {
                    return retObj;
                }
            }
            catch (FaultException ex)
            {
                // FaultException derives from CommunicationException, so this handler must stay
                // ahead of the next one. Server-side faults pass only their message through and
                // never trigger a reconnect.
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // An exception thrown by the reconnect is not caught by the sibling handlers, so it
                // reaches the COM caller without being wrapped.
                InicializaServer();
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (System.TimeoutException ex)
            {
                InicializaServer();
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null)
            {
                CommandText = "";
            }

            // A DBNull Params becomes "" and is then wrapped into a one-element array: { "" }.
            if (Params is DBNull)
            {
                Params = "";
            }

            object[] ArrayParams;
            // An object[] is sent as it is; any other value is wrapped. For example, Params = 5 is
            // sent as { 5 }.
            if (Params is object[])
            {
                ArrayParams = (object[])Params;
            }
            else
            {
                ArrayParams = new object[1];
                ArrayParams[0] = Params;
            }

            try
            {
                object retObj = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref ArrayParams, ref OwnerData);
                // Params is reset to "" on return. Values the server writes back into ArrayParams
                // are not copied to the caller.
                Params = "";
                return retObj;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // The second call runs on the new channel outside this try. If it fails, its
                // exception reaches the COM caller without being wrapped. The timeout handler
                // below works the same way.
                InicializaServer();
                object retObj = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref ArrayParams, ref OwnerData);
                Params = "";
                return retObj;
            }
            catch (System.TimeoutException)
            {
                InicializaServer();
                object retObj = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref ArrayParams, ref OwnerData);
                Params = "";
                return retObj;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] ArrayData;
            // Any non-DBNull value is cast to object[]. The cast sits before the try, so a value
            // of another type throws an unwrapped InvalidCastException, while null passes through
            // as a null array.
            if (!(Data is DBNull))
            {
                ArrayData = (object[])Data;
            }
            else
            {
                ArrayData = new object[1];
                ArrayData[0] = "";
            }
            try
            {
                return com.AS_DataRequest(ProviderName, ArrayData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // Only a connection failure reconnects and resends here. A timeout is reported
                // without reconnecting.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, ArrayData);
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
                // Same pattern as AS_DataRequest: one resend on a fresh channel after a connection
                // failure, none after a timeout.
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
                // If this resend fails, its exception leaves the method without being turned into
                // a COMException.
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

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                // No reconnect is tried on any failure. A connection failure surfaces with its own
                // message instead of the inactivity text.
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

        private void InicializaServer()
        {
            // Rebuilds the channel from the stored server and port, then repeats the last login on
            // it. The contract requires a session, and the new channel starts a new one.
            Set_Appserver(g_servidor, g_puerto);
            // A result of 1 is a login failure, also when the login itself hits a connection error.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                // The login's error text becomes the exception message. The exception leaves
                // through whichever catch handler called InicializaServer, replacing the error it
                // was handling.
                throw new COMException(g_Txterror);
            }
        }

        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Stored before the cast. Input that fails the cast is therefore still what
                // InicializaServer replays later.
                g_data_in = p_data_in;
                object[] p_data_in_var = (object[])p_data_in;
                object[] p_data_out_var;
                int resp = com.ProgramLogin(p_data_in_var, out p_data_out_var, out p_txtError);
                p_data_out = p_data_out_var;
                return resp;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // Connection failures and timeouts are reported as result 1 with the exception
                // text instead of being thrown. In that case p_data_out is a boxed 0, not an
                // array.
                p_data_out = 0;
                p_txtError = ex.Message;
                return 1;
            }
            catch (System.TimeoutException ex)
            {
                p_data_out = 0;
                p_txtError = ex.Message;
                return 1;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.Message);
            }
        }

        /// <summary>
        /// Closes the previous channel and opens a new one on every call. The two values are passed
        /// straight to ServiceWrapper and kept for reconnects.
        /// </summary>
        public void Set_Appserver(string servidor, string puerto)
        {
            // Dispose runs first so the old channel is released before com is overwritten. On the
            // first call com is null and Dispose does nothing.
            Dispose();
            g_servidor = servidor;
            g_puerto = puerto;

            com = new ServiceWrapper<ServiceReference.IKNmDmereWCF>(servidor, puerto).Channel;
        }

        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] ArrayDataIN;
            // DBNull is sent as { "" }. Any other value is cast before the try, so a non-array
            // value throws an unwrapped InvalidCastException.
            if (pDataIN is DBNull) {
                ArrayDataIN = new object[1];
                ArrayDataIN[0] = "";
            } else {
                ArrayDataIN = (object[]) pDataIN;
            }

            try {
                object[] ArrayDataOUT;
                int resp = com.Generic(ArrayDataIN, out ArrayDataOUT);
                pDataOUT = ArrayDataOUT;
                return resp;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex) {
                // No reconnect is tried here or in the methods below, except EjecutarSQL. The
                // caller gets the inactivity text, which asks the user to log in again.
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex) {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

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
                // From this method onward, the messages put two spaces between the type name and
                // the text.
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

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua,string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // The cast is inside the try, so a non-array input comes back as a COMException
                // whose message starts with System.InvalidCastException.
                object[] lArrPrograma = (object[])pArrPrograma;
                object[] lDataOUT;
 
                com.BuscarPathProgramaArreglo(lArrPrograma, pStParams, pStTipUsua,pStCodUsua, out lDataOUT);

                pDataOUT = lDataOUT;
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
                // A non-array input fails here and reaches the caller through the general handler
                // below.
                object[] pDataINVar = (object[])pDataIN;
                return com.GenerarRMT(pDataINVar);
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
                object[] pDataINVar = (object[])pDataIN;
                com.AsignaEmpresa(pDataINVar);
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
        /// Runs SQL through the server. On a connection failure or a timeout it reconnects and logs
        /// in again, but does not run the statement once more, as the first run may have reached
        /// the server.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] pDataINVar = (object[])pDataIN;
                object[] pDataOUTVar;
                // pStError is written by the channel call only when it returns. Every failure path
                // below throws instead.
                int resp = com.EjecutarSQL(pDataINVar, out pDataOUTVar, out pStError);
                pDataOUT = pDataOUTVar;
                return resp;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // InicializaServer may itself throw a COMException carrying the login error. That
                // exception replaces the inactivity message below.
                InicializaServer();
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                InicializaServer();
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void Dispose() {
            // With no channel yet, there is nothing to release.
            if (com != null)
            {
                IClientChannel channel = (IClientChannel)com;
                // A faulted channel cannot be closed gracefully because Close would throw, so it
                // is aborted instead.
                if (channel.State == CommunicationState.Faulted)
                {
                    channel.Abort();
                }
                else
                {
                    // An exception from Close is not caught here, so it also escapes from
                    // Set_Appserver before the new channel is created.
                    channel.Close();                    
                }
            }
        }
    }
}
