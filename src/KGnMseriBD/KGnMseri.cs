/*
 * Exposes a WCF service to COM clients: each public method forwards its arguments to the matching
 * operation on the channel held in com and turns WCF failures into COMException. Callers must
 * first call Set_Appserver, which builds the channel and remembers server and service, and then
 * ProgramLogin, which remembers its input. InicializaServer uses those remembered values to
 * rebuild the channel and log in again, and several methods do this after a CommunicationException
 * before repeating the call once. COM-style inputs such as DBNull or a lone value are reshaped
 * into the object[] form the contract expects. Dispose closes the channel, or aborts it when it
 * has faulted.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using KGnMseriBD;
using Midas;
using System.Runtime.InteropServices;
using KactusDiscovery;

namespace KGnMseriBD
{
    /// <summary>
    /// AutoDual generates a class interface covering every public method, so COM clients can bind
    /// early or late through the ProgId, including to the AS_ methods that IKGnMseri does not list.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("1F0B465E-250E-43DB-83B0-89AD6D3626AD")]
    [ProgId("KGnMseriBD.KGnMseri")]   
    [ComVisible(true)]
    public class KGnMseri : IKGnMseri, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Current service channel. It is null until Set_Appserver runs and is replaced by a new
        /// one on each reconnect, so a service call made before Set_Appserver ends in a
        /// COMException wrapping the null reference.
        /// </summary>
        private ServiceReference.IKGnMseriWCF com;
        /// <summary>
        /// Login input from the last ProgramLogin, replayed by InicializaServer after a reconnect.
        /// </summary>
        private object g_data_in;
        private object g_data_out;
        /// <summary>
        /// Error text from the replayed login, used as the COMException message when that login
        /// returns 1.
        /// </summary>
        private string g_Txterror;
        /// <summary>
        /// Endpoint arguments from the last Set_Appserver, kept so InicializaServer can rebuild the
        /// channel with the same values.
        /// </summary>
        private string g_server;
        private string g_service;
        /// <summary>
        /// Inactivity-timeout text appended after the exception type name when a timeout or lost
        /// connection is reported to the caller.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// Leaves the channel unset; a COM client creates the object and then calls Set_Appserver
        /// and ProgramLogin before any other method.
        /// </summary>
        public KGnMseri()
        {
        }

        /// <summary>
        /// Reconnects after a lost connection: rebuilds the channel from the stored endpoint, then
        /// repeats the last login with the stored input. ProgramLogin reports communication and
        /// timeout failures by returning 1 instead of throwing, so that result is checked here and
        /// turned into a COMException carrying the login's error text.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_server, g_service);
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new COMException(g_Txterror);
            }
        }

        /// <summary>
        /// Stores server and service for later reconnects, then builds a new channel through
        /// ServiceWrapper and puts it in com, replacing any previous channel.
        /// </summary>
        public void Set_Appserver(string server, string service)
        {
            g_server = server;
            g_service = service;
            com = (new ServiceWrapper<ServiceReference.IKGnMseriWCF>(server, service)).Channel;
        }

        private void OnChannelFaulted(object sender, EventArgs e) {
        }

        /// <summary>
        /// Sends a Delta to the service. FaultException is caught first because it derives from
        /// CommunicationException: a service-side fault is reported with its own message, while any
        /// other communication failure leads to one reconnect and one repeat of the call. A
        /// TimeoutException also reconnects but does not repeat, so the caller gets the inactivity
        /// message and must send the update again.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try {
                object result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result goes back as DBNull.Value, so the COM caller gets DBNull rather
                // than a null reference.
                if (result == null)
                {
                    return DBNull.Value;
                }
                else
                {
                    return result;
                }
            } catch (FaultException e1) {
                throw new COMException(e1.Message);
            } catch (CommunicationException e1) {
                InicializaServer();
                // The repeat runs inside the catch block, so any exception it throws reaches the
                // caller unwrapped.
                object result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (result == null)
                {
                    return DBNull.Value;
                }
                else
                {
                    return result;
                }
            } catch (TimeoutException e2) {
                InicializaServer();
                throw new COMException(e2.GetType().FullName + Message);
            } catch (Exception e1) {
                throw new COMException(e1.GetType().FullName + e1.Message);
            }
        }

        /// <summary>
        /// Fetches records from a provider. Params arrives as a COM value and is reshaped into the
        /// object[] the contract takes. Unlike AS_ApplyUpdates, a timeout here also reconnects and
        /// repeats the call once.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null)
            {
                CommandText = "";
            }
            // DBNull becomes an empty string, which the next step wraps, so the service receives
            // {""}.
            if (Params is DBNull)
            {
                Params = "";
            }
            object[] inputparams;
            // An object[] passes through unchanged; any other value is wrapped, so Params = 7 is
            // sent as {7}.
            if (Params is object[] && !(Params is DBNull))
            {
                inputparams = (object[]) Params;
            }
            else
            {
                inputparams = new object[]{Params};
            }

            try {
                object result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref inputparams, ref OwnerData);
                // Params is reset to an empty string and is not set from inputparams, so the
                // caller never sees values the service writes back into the array.
                Params = "";
                return result;
            } catch (FaultException e1) {
                throw new COMException(e1.Message);
            } catch (CommunicationException e1) {
                InicializaServer();
                object result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref inputparams, ref OwnerData);
                Params = "";
                return result;
            } catch (TimeoutException e2) {
                InicializaServer();
                object result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref inputparams, ref OwnerData);
                Params = "";
                return result;
            } catch (Exception e1) {
                throw new COMException(e1.GetType().FullName + e1.Message);
            }
        }

        /// <summary>
        /// Data must be DBNull or an object[]. The cast runs before the try, so any other type
        /// throws InvalidCastException straight to the caller. DBNull is sent as {""}.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data) {
            object[] pData;
            if (!(Data is DBNull))
            {
                pData = (object[]) Data;
            }
            else
            {
                pData = new object[]{""};
            }

            // A lost connection reconnects and repeats once; a timeout reports the inactivity
            // message without reconnecting.
            try {
                return com.AS_DataRequest(ProviderName, pData);
            } catch (FaultException e1) {
                throw new COMException(e1.Message);
            } catch (CommunicationException e1) {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, pData);
            } catch (TimeoutException e2) {
                throw new COMException(e2.GetType().FullName + Message);
            } catch (Exception e1) {
                throw new COMException(e1.GetType().FullName + e1.Message);
            }
        }

        /// <summary>
        /// Follows the same pattern as AS_DataRequest with no arguments: one repeat after
        /// reconnecting on a communication failure, and the inactivity message on timeout.
        /// </summary>
        public object AS_GetProviderNames() {
            try {
                return com.AS_GetProviderNames();
            } catch (FaultException e1) {
                throw new COMException(e1.Message);
            } catch (CommunicationException e1) {
                InicializaServer();
                return com.AS_GetProviderNames();
            } catch (TimeoutException e2) {
                throw new COMException(e2.GetType().FullName + Message);
            } catch (Exception e1) {
                throw new COMException(e1.GetType().FullName + e1.Message);
            }
        }

        /// <summary>
        /// Forwards OwnerData by reference so the service's value returns to the caller; reconnect
        /// and timeout handling match AS_DataRequest.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData) {
            try {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            } catch (FaultException e1) {
                throw new COMException(e1.Message);
            } catch (CommunicationException e1) {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);	
            } catch (TimeoutException e2) {
                throw new COMException(e2.GetType().FullName + Message);
            } catch (Exception e1) {
                throw new COMException(e1.GetType().FullName + e1.Message);
            }
        }

        /// <summary>
        /// Row is passed through without reshaping; reconnect and timeout handling match
        /// AS_DataRequest.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData) {
            try {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            } catch (FaultException e1) {
                throw new COMException(e1.Message);
            } catch (CommunicationException e1) {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            } catch (TimeoutException e2) {
                throw new COMException(e2.GetType().FullName + Message);
            } catch (Exception e1) {
                throw new COMException(e1.GetType().FullName + e1.Message);
            }
        }

        /// <summary>
        /// Runs a command with no reconnect or repeat: every failure, including a lost connection,
        /// becomes a COMException. On success Params and OwnerData come back as the service set
        /// them.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData) {
            try {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            } catch (FaultException e1) {
                throw new COMException(e1.Message);							
            } catch (CommunicationException e1) {
                throw new COMException(e1.Message);								
            } catch (TimeoutException e2) {
                throw new COMException(e2.GetType().FullName + Message);				
            } catch (Exception e1) {
                throw new COMException(e1.GetType().FullName + e1.Message);				
            }
        }

        /// <summary>
        /// Logs in and stores the input for InicializaServer. Communication and timeout failures do
        /// not throw: they return 1, with the exception text in p_txtError and 0 in p_data_out, the
        /// same failure code that InicializaServer checks.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError) {
            try {

                // Stored before the call so that a later InicializaServer replays exactly this
                // input.
                g_data_in = p_data_in;
                // p_data_in must be an object[]; any other type throws InvalidCastException, which
                // the last catch reports as a COMException.
                object[] pInput = (object[]) p_data_in;
                object[] pOutput;

                int result = com.ProgramLogin(pInput, out pOutput, out p_txtError);

                p_data_out = pOutput;
                return result;
            } catch (FaultException e1) {
                throw new COMException(e1.Message);
            } catch (CommunicationException e1) {
                p_data_out = 0;
                p_txtError = e1.Message;
                return 1;
            } catch (TimeoutException e2) {
                p_data_out = 0;
                p_txtError = e2.Message;
                return 1;
            } catch (Exception e1) {
                throw new COMException(e1.Message);
            }
        }

        /// <summary>
        /// Forwards a generic request with no reconnect. DBNull input becomes {""}, and any other
        /// value must be an object[], because the cast runs before the try.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT) {
            object[] pInput;
            if (pDataIN is DBNull) {
                pInput = new object[]{""};
            }
            else {
                pInput = (object[]) pDataIN;							
            }

            try {
                object[] pOutput;
                int result = com.Generic(pInput, out pOutput);
                pDataOUT = pOutput;
                return result;
            } catch (FaultException e1) {
                throw new COMException(e1.Message);
            } catch (CommunicationException e1) {
                throw new COMException(e1.GetType().FullName + Message);
            } catch (TimeoutException e2) {
                throw new COMException(e2.GetType().FullName + Message);
            } catch (Exception e1) {
                throw new COMException(e1.GetType().FullName + e1.Message);
            }
        }

        /// <summary>
        /// From here down the methods forward once with no reconnect. Communication failures and
        /// timeouts report the type name, two spaces and the inactivity message.
        /// </summary>
        public DateTime BuscarFechaServidor() {
            try {
                return com.BuscarFechaServidor();
            } catch (FaultException e1) {
                throw new COMException(e1.Message);
            } catch (CommunicationException e1) {
                throw new COMException(e1.GetType().FullName + "  " + Message);
            } catch (TimeoutException e2) {
                throw new COMException(e2.GetType().FullName + "  " + Message);
            } catch (Exception e1) {
                throw new COMException(e1.GetType().FullName + "  " + e1.Message);
            }
        }

        public void ActualizarSalidas(string pStCodProg) {
            try {
                com.ActualizarSalidas(pStCodProg);
            } catch (FaultException e1) {
                throw new COMException(e1.Message);
            } catch (CommunicationException e1) {
                throw new COMException(e1.GetType().FullName + "  " + Message);
            } catch (TimeoutException e2) {
                throw new COMException(e2.GetType().FullName + "  " + Message);
            } catch (Exception e1) {
                throw new COMException(e1.GetType().FullName + "  " + e1.Message);
            }
        }

        /// <summary>
        /// pArrPrograma must be an object[]. The cast is inside the try, so a wrong type comes back
        /// as a COMException.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT) {
            try {
                object[] pInput = (object[]) pArrPrograma;
                object[] pOutput;
                com.BuscarPathProgramaArreglo(pInput, pStParams, pStTipUsua, pStCodUsua, out pOutput);
                pDataOUT = pOutput;
            } catch (FaultException e1) {
                throw new COMException(e1.Message);
            } catch (CommunicationException e1) {
                throw new COMException(e1.GetType().FullName + "  " + Message);
            } catch (TimeoutException e2) {
                throw new COMException(e2.GetType().FullName + "  " + Message);
            } catch (Exception e1) {
                throw new COMException(e1.GetType().FullName + "  " + e1.Message);
            }
        }

        /// <summary>
        /// pDataIN must be an object[]; the service's integer result is returned as is.
        /// </summary>
        public int GenerarRMT(object pDataIN) {
            try {
                object[] pInput = (object[]) pDataIN;
                return com.GenerarRMT(pInput);
            } catch (FaultException e1) {
                throw new COMException(e1.Message);
            } catch (CommunicationException e1) {
                throw new COMException(e1.GetType().FullName + "  " + Message);
            } catch (TimeoutException e2) {
                throw new COMException(e2.GetType().FullName + "  " + Message);
            } catch (Exception e1) {
                throw new COMException(e1.GetType().FullName + "  " + e1.Message);
            }
        }

        public void AsignaEmpresa(object pDataIN) {
            try {
                object[] pInput = (object[]) pDataIN;
                com.AsignaEmpresa(pInput);
            } catch (FaultException e1) {
                throw new COMException(e1.Message);
            } catch (CommunicationException e1) {
                throw new COMException(e1.GetType().FullName + "  " + Message);
            } catch (TimeoutException e2) {
                throw new COMException(e2.GetType().FullName + "  " + Message);
            } catch (Exception e1) {
                throw new COMException(e1.GetType().FullName + "  " + e1.Message);
            }
        }

        /// <summary>
        /// Runs SQL through the service. A lost connection reconnects and repeats once, casting the
        /// input again inside the catch. A timeout also reconnects, so the next call starts on a
        /// fresh channel, but it still throws the inactivity message.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError) {
            try {
                object[] pInput = (object[]) pDataIN;
                object[] pOutput;
                int result = com.EjecutarSQL(pInput, out pOutput, out pStError);
                pDataOUT = pOutput;
                return result;
            } catch (FaultException e1) {
                throw new COMException(e1.Message);
            } catch (CommunicationException e1) {
                InicializaServer();
                object[] pInput = (object[]) pDataIN;
                object[] pOutput;                
                int result = com.EjecutarSQL(pInput, out pOutput, out pStError);
                pDataOUT = pOutput;
                return result;
            } catch (TimeoutException e2) {
                InicializaServer();
                throw new COMException(e2.GetType().FullName + "  " + Message);
            } catch (Exception e1) {
                throw new COMException(e1.GetType().FullName + "  " + e1.Message);
            }
        }

        /// <summary>
        /// Closing a faulted WCF channel throws, so a faulted channel is aborted instead. The casts
        /// rely on the channel object from ServiceWrapper also implementing IClientChannel.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                {
                    ((IClientChannel)com).Abort();
                }
                else
                {
                    ((ICommunicationObject)com).Close();
                }
            }
        }
    }

    /// <summary>
    /// COM interface for the operations outside the AS_ group, which COM clients reach through the
    /// AutoDual class interface instead.
    /// </summary>
    [Guid("CFC3CC00-61CD-4C75-B090-3B9B473E80D1")]
    [ComVisible(true)]
    public interface IKGnMseri
    {
        /// <summary>
        /// Set_Appserver and then ProgramLogin must be called before the other members.
        /// </summary>
        void Set_Appserver(string server, string service);
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);        
    }
}
