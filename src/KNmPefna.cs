/*
 * Exposes a COM class that forwards its calls to a session-based WCF service through the channel
 * held in com, converting COM variants to object arrays on the way in. Set_Appserver must run
 * before any other call, since com stays null until then. ProgramLogin's input is kept so that
 * InicializaServer can rebuild the channel and log in again with it. A FaultException reaches the
 * caller as a COMException carrying its message. For communication errors and timeouts, each
 * method either reconnects and resends, reconnects and reports, or reports with the fixed
 * InactivityMessage, except ProgramLogin, which returns 0 with the error text.
 */
using Midas;
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KactusDiscovery;

namespace KNmPefnaBD
{
    [Guid("6AD43A29-4B6B-4648-BD4F-4F970E9DBEB7")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ProgId("KNmPefnaBD.KNmPefna")]
    [ComVisible(true)]
    public class KNmPefna : IKNmPefna, IAppServer, IDisposable
    {
        /// <summary>
        /// Replaced on every Set_Appserver or reconnect, which aborts the old channel. Dispose closes
        /// or aborts the current one.
        /// </summary>
        private ServiceReference.IKNmPefnaWCF com;
        /// <summary>
        /// Input of the last ProgramLogin call. InicializaServer replays it after a reconnect; it
        /// stays null if ProgramLogin has never run, and a null input is cast to a null array and
        /// sent as such.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// Receives the output of the login replayed by InicializaServer; g_Txterror becomes the
        /// COMException text when that login returns 1.
        /// </summary>
        private object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// Endpoint values saved by Set_Appserver and passed back to it by InicializaServer to
        /// build a fresh channel.
        /// </summary>
        private string g_hostPort;
        private string g_serviceName;
        /// <summary>
        /// On a communication error it reconnects and retries once, and a second failure reaches COM
        /// as an unmapped exception. A service that processed the delta before the connection
        /// dropped may apply it twice. A timeout reconnects and is reported without sending the delta
        /// again.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount,
          ref object OwnerData)
        {
            try
            {
                object result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null reply becomes DBNull.Value, which COM interop marshals as a null variant
                // rather than an empty one.
                if (result == null)
                {
                    return DBNull.Value;
                }

                return result;
            }
            catch (FaultException ex)
            {
                // Service faults are not retried, and only the fault message reaches the caller,
                // without the exception type name.
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // The stored login is replayed on the new channel before the delta is resent on
                // that session. If that login returns 1, its error text is thrown instead.
                InicializaServer();
                object result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (result == null)
                {
                    return DBNull.Value;
                }

                return result;
            }
            catch (TimeoutException aex)
            {
                // The service may have applied the delta before the reply timed out, so the session
                // is renewed and the delta is not sent again.
                InicializaServer();
                throw new COMException(aex.GetType().FullName + InactivityMessage);
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText,
          ref object Params, ref object OwnerData)
        {
            // A null CommandText and a DBNull Params are both turned into empty strings before the
            // call.
            if (CommandText == null)
            {
                CommandText = "";
            }

            if (Params == System.DBNull.Value)
            {
                Params = "";
            }

            object[] parametros;
            // The service takes an array, so anything else is wrapped. For example, Params = 7
            // gives {7}, DBNull gives {""} and null gives {null}, while an object[] of three
            // values is sent unchanged.
            if (Params is object[] && Params != System.DBNull.Value)
            {
                parametros = (object[])Params;
            }
            else
            {
                parametros = new object[1];
                parametros[0] = Params;
            }

            try
            {
                // parametros is passed by ref, but what the service writes back to it is not
                // copied into Params, which is reset to an empty string after the call.
                object result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText,
                  ref parametros, ref OwnerData);
                Params = ""; //limpio el stored procedure que ya ejecute
                return result;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                object result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText,
                  ref parametros, ref OwnerData);
                Params = ""; //limpio el stored procedure que ya ejecute
                return result;
            }
            catch (TimeoutException)
            {
                // Unlike AS_ApplyUpdates, a timeout here reconnects and requests the records
                // again. A failure of that second request leaves the catch block without being
                // wrapped by the handlers below.
                InicializaServer();
                object result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText,
                  ref parametros, ref OwnerData);
                Params = ""; //limpio el stored procedure que ya ejecute
                return result;
            }
            catch (System.Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] DataRequest;
            // Only DBNull is replaced, by {""}. Any other value is cast outside the try, so a
            // non-array Data throws an unwrapped InvalidCastException, and a null Data is sent as
            // a null array.
            if (Data != System.DBNull.Value)
            {
                DataRequest = (object[])Data;
            }
            else
            {
                DataRequest = new object[1];
                DataRequest[0] = "";
            }

            try
            {
                return com.AS_DataRequest(ProviderName, DataRequest);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                // The request is sent once more on the new channel, and a failure of this second
                // call is not caught by the sibling handlers below.
                return com.AS_DataRequest(ProviderName, DataRequest);
            }
            catch (TimeoutException aex)
            {
                // The fixed InactivityMessage is appended instead of the exception's own text.
                throw new COMException(aex.GetType().FullName + InactivityMessage);
            }
            catch (System.Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Same handling as AS_DataRequest: one resend after a reconnect for communication errors,
        /// InactivityMessage for timeouts, and the exception type name before any other message.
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
            catch (TimeoutException aex)
            {
                throw new COMException(aex.GetType().FullName + InactivityMessage);
            }
            catch (System.Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// OwnerData is passed by ref, so the value the service returns replaces the caller's, both
        /// here and in AS_RowRequest.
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
            catch (TimeoutException aex)
            {
                throw new COMException(aex.GetType().FullName + InactivityMessage);
            }
            catch (System.Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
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
            catch (TimeoutException aex)
            {
                throw new COMException(aex.GetType().FullName + InactivityMessage);
            }
            catch (System.Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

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
            catch (CommunicationException e)
            {
                // Communication errors are reported with their own message, and the channel is not
                // rebuilt, so later calls keep using it until a reconnecting method or
                // Set_Appserver replaces it.
                throw new COMException(e.Message);
            }
            catch (TimeoutException aex)
            {
                throw new COMException(aex.GetType().FullName + InactivityMessage);
            }
            catch (System.Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }
        /// <summary>
        /// Also serves as the login that InicializaServer replays with the stored g_data_in.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // This is stored before the cast, so even an input that fails the cast below
                // becomes the input that InicializaServer replays.
                g_data_in = p_data_in;
                object[] p_arrdata_in = (object[])p_data_in;
                object[] p_arrp_data_out;
                int intResultado = com.ProgramLogin(p_arrdata_in, out p_arrp_data_out, out p_txtError);
                p_data_out = p_arrp_data_out;

                return intResultado;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException e)
            {
                // Communication errors and timeouts are not thrown, and no reconnect is attempted.
                // Instead, the caller gets 0, the error text and a boxed 0 as output. When
                // InicializaServer is the caller, this 0 is not 1, so it does not throw.
                p_data_out = 0;
                p_txtError = e.Message;
                return 0;
            }
            catch (TimeoutException aex)
            {
                p_data_out = 0;
                p_txtError = aex.Message;
                return 0;
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.Message);
            }
        }

        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] pArrDataIN;
            // Only DBNull is replaced, by {""}. The cast runs before the try, so a non-array input
            // throws InvalidCastException without the COMException wrapping.
            if (pDataIN is System.DBNull)
            {
                pArrDataIN = new object[1];
                pArrDataIN[0] = "";
            }
            else
            {
                pArrDataIN = (object[])pDataIN;
            }

            try
            {
                object[] pArrDataOUT;
                int intResultado = com.Generic(pArrDataIN, out pArrDataOUT);
                pDataOUT = pArrDataOUT;
                return intResultado;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException e)
            {
                // Both communication errors and timeouts report InactivityMessage without
                // reconnecting.
                throw new COMException(e.GetType().FullName + InactivityMessage);
            }
            catch (TimeoutException aex)
            {
                throw new COMException(aex.GetType().FullName + InactivityMessage);
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// From here on, messages join the type name and text with two spaces. These methods do not
        /// reconnect, so a broken channel stays in com until a reconnecting method or Set_Appserver
        /// replaces it.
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
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + InactivityMessage);
            }
            catch (TimeoutException aex)
            {
                throw new COMException(aex.GetType().FullName + "  " + InactivityMessage);
            }
            catch (System.Exception ex)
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
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + InactivityMessage);
            }
            catch (TimeoutException aex)
            {
                throw new COMException(aex.GetType().FullName + "  " + InactivityMessage);
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua,
          string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // The cast is inside the try, so a non-array input becomes a COMException naming
                // InvalidCastException, as in GenerarRMT and AsignaEmpresa.
                object[] pArrProgramas = (object[])pArrPrograma;
                object[] pArrDataOUT;
                com.BuscarPathProgramaArreglo(pArrProgramas, pStParams, pStTipUsua, pStCodUsua, out pArrDataOUT);
                pDataOUT = pArrDataOUT;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + InactivityMessage);
            }
            catch (TimeoutException aex)
            {
                throw new COMException(aex.GetType().FullName + "  " + InactivityMessage);
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public int GenerarRMT(object pDataIN)
        {
            try
            {
                return com.GenerarRMT((object[])pDataIN);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + InactivityMessage);
            }
            catch (TimeoutException aex)
            {
                throw new COMException(aex.GetType().FullName + "  " + InactivityMessage);
            }
            catch (System.Exception ex)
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
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + InactivityMessage);
            }
            catch (TimeoutException aex)
            {
                throw new COMException(aex.GetType().FullName + "  " + InactivityMessage);
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// This repeats the cast inside the retry path, so an invalid input fails before the
        /// service is called again.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] pArrDataIN = (object[])pDataIN;
                object[] pArrDataOUT;
                int intResultado = com.EjecutarSQL(pArrDataIN, out pArrDataOUT, out pStError);
                pDataOUT = pArrDataOUT;
                return intResultado;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // The stored login is replayed on a new channel and the statement is sent again,
                // so pDataOUT and pStError come only from this second call.
                InicializaServer();
                object[] pArrDataIN = (object[])pDataIN;
                object[] pArrDataOUT;
                int intResultado = com.EjecutarSQL(pArrDataIN, out pArrDataOUT, out pStError);
                pDataOUT = pArrDataOUT;
                return intResultado;
            }
            catch (TimeoutException aex)
            {
                // The statement may have run before the reply timed out, so the session is renewed
                // and the statement is not run again.
                InicializaServer();
                throw new COMException(aex.GetType().FullName + "  " + InactivityMessage);
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        /// <summary>
        /// This is an instance field, not a constant. It is appended after the exception type name
        /// in place of the exception's own message when a timeout or communication error is
        /// reported.
        /// </summary>
        private string InactivityMessage = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// COM creation by ProgId needs this public parameterless constructor. It leaves com null,
        /// so a service call made before Set_Appserver fails with a NullReferenceException, which
        /// the general handlers wrap in a COMException.
        /// </summary>
        public KNmPefna()
        {
        }
        /// <summary>
        /// Order matters here: the channel is rebuilt first so that the replayed login opens its
        /// session on it. For example, after ProgramLogin(x) and a dropped connection, this calls
        /// Set_Appserver with the saved host and service, then ProgramLogin(x). A result of 1
        /// throws g_Txterror, and any other result lets the caller resend.
        /// </summary>
        private void InicializaServer()
        {
            this.Set_Appserver(g_hostPort, g_serviceName);
            if (this.ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new COMException(g_Txterror);
            }
        }
        /// <summary>
        /// The endpoint is saved first so that InicializaServer can call back here with the same
        /// values.
        /// </summary>
        public void Set_Appserver(string hostPort, string serviceName)
        {
            g_hostPort = hostPort;
            g_serviceName = serviceName;
            // Each call builds a new wrapper and channel. Any previous channel is aborted first.
            if (com != null)
            {
                ((IClientChannel)com).Abort();
            }
            com = new ServiceWrapper<ServiceReference.IKNmPefnaWCF>(hostPort, serviceName).Channel;
        }
        private void OnChannelFaulted(object sender, EventArgs e)
        {

        }
        /// <summary>
        /// A faulted channel is aborted because Close on a faulted WCF channel throws. Other states
        /// are closed normally.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                if (((IClientChannel)com).State == System.ServiceModel.CommunicationState.Faulted)
                {
                    ((IClientChannel)com).Abort();
                }
                else
                {
                    ((IClientChannel)com).Close();
                }
            }
        }
    }
}
