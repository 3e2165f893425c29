/*
 * Exposes a COM class that passes its login, IAppServer and other operations to a WCF service
 * channel and mostly reports failures as COMException. Set_Appserver has to run first to create
 * the channel, then ProgramLogin. Both save their inputs in fields so InicializaServer can rebuild
 * the channel and replay the login after a CommunicationException or TimeoutException. COM values,
 * where DBNull can stand for no data, are reshaped into the object arrays the contract expects.
 * After a communication failure some methods log in again and retry once, some log in again and
 * still throw, and the rest only report the failure.
 */
using System;
using System.ServiceModel;
using System.Runtime.InteropServices;
using Midas;
using KactusDiscovery;
using KNmParEnBD.ServiceReference;

namespace KNmParEnBD
{
    /// <summary>
    /// AutoDual generates a dual class interface for COM clients, and the ProgId lets late-bound
    /// clients create the object by name.
    /// </summary>
    [ComVisible(true), Guid("9B71F0EB-A00E-44A1-8CB1-CD70C7C67F12"), ClassInterface(ClassInterfaceType.AutoDual), ProgId("KNmParEnBD.KNmParEn")]
    public class KNmParEn : IKNmParEn, IAppServer, IDisposable
    {
        /// <summary>
        /// Null until Set_Appserver runs, and replaced on every later Set_Appserver call; it is
        /// cast to IClientChannel to abort or close it.
        /// </summary>
        private IKNmParEnWCF com;
        /// <summary>
        /// Set by ProgramLogin and sent again by InicializaServer; the next two fields receive that
        /// relogin's output and error text, and the error text becomes the COMException message
        /// when the relogin fails.
        /// </summary>
        private object g_data_in;
        private object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// Host and port are kept only so the channel can be rebuilt.
        /// </summary>
        private string g_host;
        private string g_port;

        /// <summary>
        /// COM creation needs this public parameterless constructor. It leaves com null, so a
        /// service call made before Set_Appserver raises NullReferenceException, which a method's
        /// general catch reports as a COMException.
        /// </summary>
        public KNmParEn()
        {

        }
        /// <summary>
        /// Rebuilds the channel and logs in again with the saved host, port and login data, so it
        /// relies on earlier calls to Set_Appserver and ProgramLogin.
        /// </summary>
        private void InicializaServer()
        {
            // Set_Appserver aborts the old channel before it replaces the channel field.
            Set_Appserver(this.g_host, this.g_port);
            if (this.ProgramLogin(this.g_data_in, out this.g_data_out, out this.g_Txterror) != 1)
            {
                // Any return but 1 is a failed login, including the 0 that a CommunicationException
                // or TimeoutException during the relogin makes ProgramLogin return.
                throw new COMException(this.g_Txterror);
            }
        }
        /// <summary>
        /// host and port are stored so that InicializaServer can rebuild the same channel after
        /// a communication failure.
        /// </summary>
        public void Set_Appserver(string host, string port)
        {
            this.g_host = host;
            this.g_port = port;
            if (com != null)
                ((IClientChannel)com).Abort();

            // Every service call in this class goes through the Channel of the wrapper built from
            // these host and port strings.
            com = new ServiceWrapper<IKNmParEnWCF>(host, port).Channel;
            
        }
        private void OnChannelFaulted(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Added after the exception type name for communication and timeout failures. In Generic a
        /// timeout gives "System.TimeoutException" followed directly by this text, while
        /// BuscarFechaServidor and the methods after it put two spaces between them.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        #region IAppServer Members

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                // A null result is returned to COM as DBNull.Value rather than null.
                object _value = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (_value == null)
                {
                    return DBNull.Value;
                }
                return _value;
            }
            catch (FaultException ex)
            {
                // FaultException derives from CommunicationException, so it has to be caught
                // first; a service fault passes on only its own message and causes no relogin.
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // CommunicationException and TimeoutException rebuild the channel and log in again,
                // but the delta is not sent a second time: the server may already have applied it.
                InicializaServer();
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (TimeoutException ex)
            {
                InicializaServer();
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                // Other exceptions, such as an InvalidCastException, are reported as the type name
                // joined to the message with no separator.
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// This is the only IAppServer read that logs in again and retries once after both a
        /// communication failure and a timeout.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // A null CommandText becomes an empty string. A DBNull Params also becomes an empty
            // string, which the next step wraps.
            if (CommandText == null)
                CommandText = "";
            if (Params is DBNull)
                Params = "";
            object[] arrParams;
            // The contract takes object[], so any value that is not an array, including that empty
            // string, is wrapped as a one-element array; for example, Params 5 is sent as {5}.
            if ((Params is object[]) && !(Params is DBNull))
                arrParams = (object[])Params;
            else
            {
                arrParams = new object[1];
                arrParams[0] = Params;
            }
            try
            {
                object _value =  com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arrParams, ref OwnerData);
                // Params is reset to an empty string after the call, so the array the service
                // returned through the ref argument is not passed back to the caller.
                Params = "";
                return _value;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                // The retry runs outside the try, so if it also fails, its exception reaches the
                // caller as it is and not as a COMException; the other retries in this class
                // behave the same way.
                var retry = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arrParams, ref OwnerData);
                Params = "";
                return retry;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                var retry = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arrParams, ref OwnerData);
                Params = "";
                return retry;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            // Only DBNull is replaced, by a one-element array holding an empty string. Any other
            // value is cast to object[] outside the try, so a value that is not an array throws an
            // InvalidCastException that is not turned into a COMException.
            object[] arrData;
            if (!(Data is DBNull))
                arrData = (object[])Data;
            else
                {
                    arrData = new object[1];
                    arrData[0] = "";
                }
            try
            {
                return com.AS_DataRequest(ProviderName, arrData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // Only a communication failure leads to a relogin and one retry; a timeout is
                // reported with no retry.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, arrData);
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
                // Recovers like AS_DataRequest: relogin and retry on a communication failure, a
                // plain report on a timeout.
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
                // Same recovery pattern: relogin and retry on a communication failure only.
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
                // Row is passed through unchanged, and recovery follows the same relogin-and-retry
                // pattern.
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

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                 // This method never logs in again: a communication failure is reported with its
                 // message alone, and a timeout with the inactivity text.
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
        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            // Close on a faulted channel throws, so a faulted channel is aborted instead. Any
            // other state is closed, which ends the session the contract requires.
            if (com != null)
            {
                IClientChannel channel = (IClientChannel)com;
                if (channel.State == CommunicationState.Faulted)
                {
                    channel.Abort();
                }
                else
                {
                    channel.Close();
                }
            }
        }

        #endregion

        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // The input is saved before the call so InicializaServer can replay the same
                // login. It has to be an object array, or the cast fails and the general catch
                // throws a COMException.
                g_data_in = p_data_in;
                
                object[] input = (object[])p_data_in;
                object[] output;
                int salida = com.ProgramLogin(input, out output, out p_txtError);
                p_data_out = output;
                return salida;
            }
            catch (FaultException ex)
            {

                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // A communication failure or timeout returns 0 instead of throwing, with a boxed 0
                // as output and the exception message as error text; InicializaServer turns that 0
                // into a COMException.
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
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] arrData;
            // DBNull is sent as a one-element array holding an empty string. Other values are cast
            // outside the try, as in AS_DataRequest.
            if (pDataIN is DBNull)
            {
                arrData = new object[1];
                arrData[0] = "";
            }
            else
                arrData = (object[])pDataIN;
            try
            {

                object[] output;
                int salida = com.Generic(arrData, out output);
                pDataOUT = output;
                    return salida;    
            }
            catch (FaultException ex)
            {
                throw new COMException( ex.Message);
           }
            catch (CommunicationException ex)
            {
                // There is no relogin here: both kinds of failure are reported with the inactivity
                // text.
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

        public DateTime BuscarFechaServidor()
        {
            try
            {
                // From here through AsignaEmpresa no method logs in again, and each message puts
                // two spaces between the exception type name and the text.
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
                // This cast is inside the try, so an argument that is not an array reaches the
                // general catch and is reported as a COMException that names InvalidCastException.
                object[] arrPrograma = (object[])pArrPrograma;
                object[] pStArrPrograma;
                com.BuscarPathProgramaArreglo(arrPrograma, pStParams, pStTipUsua, pStCodUsua, out pStArrPrograma);
                pDataOUT = pStArrPrograma;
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
                object[] arrPrograma = (object[])pDataIN;
                // The service's integer is returned as it is; failures reach the caller only as
                // COMException, never as a return value.
                return com.GenerarRMT(arrPrograma);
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
                // The input is cast inside the try as well, so a bad argument is reported as a
                // COMException.
                object[] arrPrograma = (object[])pDataIN;
                com.AsignaEmpresa(arrPrograma);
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

        public int EjecutarSQL(object pDataIN,out object pDataOUT, out string pStError)
        {
            try
            {
                // The input must be an object array. pStError and the output array are filled by
                // the service and reach the caller only when the call succeeds.
                object[] arrData = (object[])pDataIN;
                object[] arrDataOut; 
                int salida=com.EjecutarSQL(arrData, out arrDataOut, out pStError);
                pDataOUT = arrDataOut;
                return salida;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);

            }
            catch (CommunicationException ex)
            {
                // The channel is rebuilt and logged in again, but the SQL is not sent a second time:
                // the server may already have run it.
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
    }
}
