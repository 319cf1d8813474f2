/*
 * Exposes a remote WCF service to COM clients: each public method turns loosely typed COM
 * arguments (DBNull, untyped object) into the object[] shapes the service contract expects,
 * forwards the call on the shared channel in com, and maps failures to COMException. Set_Appserver
 * must run first to build the channel and record the endpoint, then ProgramLogin, which records
 * the login input that InicializaServer replays. Some methods react to a communication or timeout
 * error by rebuilding the channel, logging in again and repeating the call once, while the rest
 * only report the error, often with the session-expiry text in Message. Dispose closes or aborts
 * the channel.
 */
using System;
using System.Runtime.InteropServices;
using KNmPreahBD.ServiceReference;
using System.ServiceModel;
using KactusDiscovery;

namespace KNmPreahBD
{
    /// <summary>
    /// The fixed Guid and ProgId let COM clients create the class by name, and AutoDual also
    /// exposes the public members through a generated class interface.
    /// </summary>
    [Guid("8F03D7AD-B5EB-4EF5-A009-B7FCCC2CB9BC")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    [ProgId("KNmPreahBD.KNmPreah")]
    public class KNmPreah : IKNmPreah, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Channel to the service, replaced by every Set_Appserver call and null until the first
        /// one, so calls made earlier end in a general catch as a COMException naming
        /// NullReferenceException.
        /// </summary>
        private IBridgeService com;
        /// <summary>
        /// Text appended to the exception type name when a timeout or an unretried communication
        /// error is reported to COM.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// g_data_in keeps the last login input so InicializaServer can replay it, and g_data_out
        /// receives the replayed login's output.
        /// </summary>
        private object g_data_in, g_data_out;
        /// <summary>
        /// Error text from the last replayed login, plus the server and service last passed to
        /// Set_Appserver, which are used to rebuild the channel.
        /// </summary>
        private string g_Txterror, g_Servidor, g_Servicio;

        /// <summary>
        /// FaultException is caught before CommunicationException because it derives from it, so
        /// faults raised by the service are reported and not retried.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                object ApplyP = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (ApplyP == null)
                {
                    // A null result becomes DBNull.Value, which COM interop marshals as a null
                    // VARIANT rather than an empty one.
                    return DBNull.Value;
                }
                else
                {
                    return ApplyP;
                }
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);

            }
            catch (CommunicationException)
            {
                // Rebuilds the channel, logs in again and repeats the call once; an exception from
                // this second attempt leaves the method unwrapped, since sibling catch clauses
                // don't cover code inside a catch.
                InicializaServer();
                object ApplyP = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (ApplyP == null)
                {
                    return DBNull.Value;
                }
                else
                {
                    return ApplyP;
                }
            }
            catch (TimeoutException)
            {
                // A timeout gets the same treatment as a lost connection: new channel, new login,
                // one more attempt.
                InicializaServer();
                object ApplyP = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (ApplyP == null)
                {
                    return DBNull.Value;
                }
                else
                {
                    return ApplyP;
                }
            }
            catch (Exception e)
            {
                // Any other error reaches COM as the exception's full type name followed directly
                // by its message, with no separator.
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }


        /// <summary>
        /// The contract wants a non-null command string and an object[] of parameters, so the COM
        /// values are normalised first. For example, Params of DBNull becomes "" and is sent as the
        /// one-element array { "" }, while an object[] is passed through as it is.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null)
            {
                CommandText = "";
            }
            if (Params is System.DBNull)
            {
                Params = "";
            }
            object[] ArrParams;
            if (Params is object[])
            {
                ArrParams = ((object[])Params);
            }
            else
            {
                ArrParams = new object[1];
                ArrParams[0] = Params;
            }
            try
            {
                object RecordsP = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref ArrParams, ref OwnerData);
                // The caller's Params is reset to "" after the call, and whatever the service
                // returned through ArrParams isn't copied back to it.
                Params = "";
                return RecordsP;
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException)
            {
                // Same reconnect-and-retry-once path as AS_ApplyUpdates, reusing ArrParams because
                // it was built before the try.
                InicializaServer();
                object RecordsP = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref ArrParams, ref OwnerData);
                Params = "";
                return RecordsP;

            }
            catch (TimeoutException)
            {
                InicializaServer();
                object RecordsP = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref ArrParams, ref OwnerData);
                Params = "";
                return RecordsP;
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Data must be DBNull or an object[], and DBNull is sent as { "" }. The cast runs before
        /// the try, so a value of any other type throws InvalidCastException straight to the caller
        /// instead of a COMException.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] Request;
            if (!(Data is System.DBNull))
            {
                Request = (object[])Data;
            }
            else
            {
                Request = new object[1];
                Request[0] = "";
            }
            try
            {
                return com.AS_DataRequest(ProviderName, Request);
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException)
            {
                // Only a lost connection is retried here; a timeout is reported with the
                // session-expiry text.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, Request);
            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Forwards the call, retrying once after a reconnect on a communication error and
        /// reporting a timeout with the Message text.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Passes OwnerData by reference so the service's changes to it reach the COM caller, with
        /// the same retry and timeout handling as AS_GetProviderNames.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Row and RequestType are forwarded untouched, with the same single retry on a lost
        /// connection and no retry on a timeout.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Unlike the other provider calls, a communication error isn't retried here; it surfaces
        /// as a COMException carrying only its own message.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }


        /// <summary>
        /// Rebuilds the channel from the stored endpoint and replays the stored login, so the
        /// retried call runs in a new session; the contract requires sessions. It depends on
        /// Set_Appserver and ProgramLogin having each run once. A result of 1, which ProgramLogin
        /// also returns on a communication or timeout error, is raised as a COMException with the
        /// login's error text.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_Servidor, g_Servicio);
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new System.Runtime.InteropServices.COMException(g_Txterror);
            }
        }


        /// <summary>
        /// COM activation through the ProgId needs a public parameterless constructor; the channel
        /// is created later by Set_Appserver.
        /// </summary>
        public KNmPreah() { }

        /// <summary>
        /// Records the endpoint for InicializaServer and replaces com, so every later call goes
        /// through the new channel.
        /// </summary>
        public void Set_Appserver(string pStServidor, string pStServicio)
        {
            g_Servidor = pStServidor;
            g_Servicio = pStServicio;
            com = new ServiceWrapper<IBridgeService>(pStServidor, pStServicio).Channel;
        }

        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Stored before the cast so a later reconnect replays exactly what the client
                // passed; a value that isn't an object[] throws InvalidCastException, which the
                // general catch wraps.
                g_data_in = p_data_in;
                object[] v_data_in = (object[])p_data_in;
                object[] v_data_out;
                int resp = com.ProgramLogin(v_data_in, out v_data_out, out p_txtError);
                p_data_out = v_data_out;
                return resp;
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                // Connection problems are returned as result 1, with p_data_out set to 0 and the
                // error text in p_txtError, rather than thrown; InicializaServer checks for that
                // result.
                p_data_out = 0;
                p_txtError = e.Message;
                return 1;
            }
            catch (TimeoutException e)
            {
                p_data_out = 0;
                p_txtError = e.Message;
                return 1;
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);

            }

        }

        /// <summary>
        /// DBNull input is sent as { "" }, and any other value must be an object[]. That cast sits
        /// outside the try, so an invalid type isn't wrapped in a COMException. Connection and
        /// timeout errors aren't retried here, and both report the session-expiry text.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] v_data_in;
            if (pDataIN is System.DBNull)
            {
                v_data_in = new object[1];
                v_data_in[0] = "";
            }
            else
            {
                v_data_in = (object[])pDataIN;
            }
            try
            {
                object[] v_data_out;
                int resp = com.Generic(v_data_in, out v_data_out);
                pDataOUT = v_data_out;
                return resp;
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// From here on, connection and timeout errors are reported with two spaces between the
        /// type name and the session-expiry text, and EjecutarSQL is the only method that retries.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // The cast is inside the try, so a pArrPrograma that isn't an object[] reaches COM
                // as a wrapped InvalidCastException.
                object[] v_pArrPrograma = (object[])pArrPrograma;
                object[] v_pDataOUT;
                com.BuscarPathProgramaArreglo(v_pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out v_pDataOUT);
                pDataOUT = v_pDataOUT;
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }


        public int GenerarRMT(object pDataIN)
        {
            try
            {
                // The cast is inside the try, so a bad input type is reported through the general
                // catch, and the service's integer result is returned unchanged.
                object[] v_pDataIN = (object[])pDataIN;
                return com.GenerarRMT(v_pDataIN);
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }


        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                // The cast happens before the call, so an invalid pDataIN never reaches the
                // service and is reported through the general catch.
                object[] v_pDataIN = (object[])pDataIN;
                com.AsignaEmpresa(v_pDataIN);

            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);

            }
            catch (CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// The only method after ProgramLogin that retries: on a communication or timeout error it
        /// reconnects and runs the statement once more. pDataIN is cast again because the array
        /// variable from the try block is out of scope in the catch.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] v_pDataIN = (object[])pDataIN;
                object[] v_pDataOUT;
                // pStError and the result code come from the service and are passed through to the
                // caller without being inspected.
                int resp = com.EjecutarSQL(v_pDataIN, out v_pDataOUT, out pStError);
                pDataOUT = v_pDataOUT;
                return resp;
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                object[] v_pDataIN = (object[])pDataIN;
                object[] v_pDataOUT;
                int resp = com.EjecutarSQL(v_pDataIN, out v_pDataOUT, out pStError);
                pDataOUT = v_pDataOUT;
                return resp;

            }
            catch (TimeoutException)
            {
                InicializaServer();
                object[] v_pDataIN = (object[])pDataIN;
                object[] v_pDataOUT;
                int resp = com.EjecutarSQL(v_pDataIN, out v_pDataOUT, out pStError);
                pDataOUT = v_pDataOUT;
                return resp;
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }




        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }
        /// <summary>
        /// Close on a faulted channel throws, so a faulted channel is aborted instead. The cast
        /// relies on com also implementing IClientChannel.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                IClientChannel channel = (IClientChannel)com;
                if (channel.State == CommunicationState.Faulted)
                    channel.Abort();
                else
                    channel.Close();
            }
        }
    }
}
