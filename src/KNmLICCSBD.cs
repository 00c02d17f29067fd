/*
 * Bridges COM clients to a remote WCF service: KNmLICCS implements the COM interface IKNmLICCS and
 * Midas.IAppServer, converts variant arguments into the object arrays the service contract
 * expects, forwards each call over the channel held in com, and turns WCF exceptions into
 * COMException. Set_Appserver must run first to create the channel, and ProgramLogin then logs in;
 * both keep their inputs in the g_ fields. On a CommunicationException several methods call
 * InicializaServer, which replays those stored inputs to open a new channel and log in again, and
 * then repeat the failed call once. Dispose closes the current channel, or aborts it if it has
 * faulted.
 */
using System;
using Microsoft.Win32;
using System.Runtime.InteropServices;
using System.Windows.Forms;


using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Channels;

using KactusDiscovery;

namespace KNmLICCSBD
{
    /// <summary>
    /// COM-visible contract with a fixed GUID, so COM clients can bind to it; arguments typed
    /// object arrive as variants and are cast to object[] by the implementing class before they
    /// reach the service.
    /// </summary>
    [Guid("AD72B919-C06F-4391-B16A-3815F9F83620")]
    [ComVisible(true)]
    public interface IKNmLICCS
    {
        //---------initialization-------------------
        void Set_Appserver(string valueA, string valueB);
        //------------------------------------------

        //--------INCIO KACTUS BASE-----------------
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(Object pDataIN, out Object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(Object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out Object pDataOUT);
        int GenerarRMT(Object pDataIN);
        void AsignaEmpresa(Object pDataIN);
        int EjecutarSQL(Object pDataIN, out Object pDataOUT, out string pStError);
    }

    /// <summary>
    /// AutoDual exposes the class members to both early- and late-bound COM callers, and the ProgId
    /// lets them create it by name; the fixed GUID keeps the COM registration the same across
    /// builds.
    /// </summary>
    [Guid("A6EF13B0-FBEE-4CF5-8140-9600C954C868")]
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ProgId("KNmLICCSBD.KNmLICCS")]
    public class KNmLICCS : IKNmLICCS, Midas.IAppServer, IDisposable
    {

        /// <summary>
        /// Leaves com unset, so Set_Appserver must be called before any service method; until then
        /// a call fails with a NullReferenceException that the generic catch blocks rethrow as a
        /// COMException.
        /// </summary>
        public KNmLICCS()
        {
        }

        /// <summary>
        /// Channel to the remote service; every forwarding method uses it, and Set_Appserver
        /// replaces it each time it runs, including during reconnection.
        /// </summary>
        private ServiceReference.IKNmLICCSWCF com;

        // variables para la reconexion
        private object g_data_in;
        /// <summary>
        /// Filled by the last ProgramLogin, including the call made from InicializaServer.
        /// </summary>
        private object g_data_out;
        /// <summary>
        /// Holds the login error text only after a reconnection attempt; InicializaServer throws it
        /// as the COMException message when the login fails.
        /// </summary>
        private string g_Txterror;
        private string g_valueA;
        private string g_valueB;
        /// <summary>
        /// Appended to the exception type name for timeouts and connection failures that are not
        /// retried, so the COM caller sees the inactivity text instead of the WCF message.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        // Inicializacion para reconexion
        private void InicializaServer()
        {
            // The service contract requires a session, so a new channel begins a new server
            // session, and the saved login data is replayed on it before the failed call is
            // repeated. This only works after both Set_Appserver and ProgramLogin have run at
            // least once.
            Set_Appserver(g_valueA, g_valueB);
            // ProgramLogin returns 1 both when the service rejects the login and when its own
            // connection or timeout fails, so either case ends the reconnection with a
            // COMException carrying the error text.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new COMException(g_Txterror);
            }
        }

        #region APPSERVER

        /// <summary>
        /// Its two arguments are stored before the channel is built, so InicializaServer can later
        /// rebuild the channel to the same endpoint.
        /// </summary>
        public void Set_Appserver(string valueA, string valueB)
        {
            //guarda parametros para la reconexion
            g_valueA = valueA;
            g_valueB = valueB;

            // Replaces whatever channel com held before.
            com = new KactusDiscovery.ServiceWrapper<ServiceReference.IKNmLICCSWCF>(valueA, valueB).Channel;
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {

        }

        #endregion

        #region AppServer

        /// <summary>
        /// Forwards a delta to the service; a null result is returned as DBNull.Value, which COM
        /// interop marshals as a null variant.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object retVal;
            try
            {
                // FaultException derives from CommunicationException, so its catch must stay
                // first: server-side faults are reported unchanged, while only transport failures
                // lead to reconnection.
                retVal = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (retVal == null)
                    return DBNull.Value;
                return retVal;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // The retry runs inside the catch block, so an exception from the second attempt
                // leaves the method unwrapped rather than as a COMException.
                InicializaServer();
                retVal = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (retVal == null)
                    return DBNull.Value;
                return retVal;
            }
            catch (System.TimeoutException ex)
            {
                // El servidor pudo aplicar el delta antes del timeout: se reconecta sin repetirlo
                InicializaServer();
                // The message is the exception type's full name followed directly by the
                // inactivity text, with no separator.
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Accepts Params as DBNull, a single value or an object[]. DBNull becomes "", and any
        /// non-array value is wrapped in a one-element array: Params = 5 sends {5}, and DBNull
        /// sends {""}.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // bug generado por un componente que no realiza bien la llamada, manda un nulo en vez de un vacio o [NULL] en un objeto
            if (CommandText == null)
                CommandText = "";
            if (Params is System.DBNull)
                Params = "";


            object[] MyParams;

            if (Params is object[])
                MyParams = (object[])Params;
            else
            {
                MyParams = new Object[1];
                MyParams[0] = Params;
            }

            object retVal;

            try
            {
                // After a successful call Params is set to "", so the caller's ref argument never
                // receives the array the service may have changed.
                retVal = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref MyParams, ref OwnerData);
                Params = "";
                return retVal;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                retVal = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref MyParams, ref OwnerData);
                Params = "";
                return retVal;
            }
            catch (System.TimeoutException)
            {
                // Unlike AS_ApplyUpdates, a timeout here reconnects and repeats the read.
                InicializaServer();
                retVal = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref MyParams, ref OwnerData);
                Params = "";
                return retVal;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// A non-DBNull Data must already be an object[]; the cast runs outside the try, so any
        /// other value raises an InvalidCastException that is not converted to a COMException.
        /// DBNull is sent as {""}.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {

            object[] MyParams;

            if (!(Data is System.DBNull))
                MyParams = (object[])Data;
            else
            {
                MyParams = new Object[1];
                MyParams[0] = "";
            }

            try
            {
                return com.AS_DataRequest(ProviderName, MyParams);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, MyParams);
            }
            catch (System.TimeoutException ex)
            {
                // Timeouts here neither reconnect nor retry; only a CommunicationException does.
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Takes no arguments; a connection failure reconnects and repeats the call once.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// OwnerData travels by ref in both directions on the first attempt and on the retry.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Row is passed through unchanged, since the contract declares it as object rather than
        /// object[].
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Unlike the other AS_ methods, a connection failure here is not retried and is only
        /// rethrown with the WCF message.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        #endregion

        #region Metodos de Kactus

        #region PrcManejoInformacion

        /// <summary>
        /// g_data_in is saved before the cast, so InicializaServer replays exactly what the COM
        /// caller passed. A non-array value makes the cast throw, and that error reaches the
        /// generic catch.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // PARAMETROS PARA RECONEXION
                g_data_in = p_data_in;

                Object[] MyData = (Object[])p_data_in;
                Object[] MyRes;

                int retVal = com.ProgramLogin(MyData, out MyRes, out p_txtError);
                p_data_out = MyRes;

                return retVal;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                // FaultException must be caught before CommunicationException, from which it
                // derives; server faults become exceptions, while transport problems become return
                // code 1.
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // Connection failures and timeouts are reported through the return value: 1,
                // p_data_out set to boxed 0 and the WCF message as the error text.
                // InicializaServer depends on this code.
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
        /// DBNull from COM callers is sent as {""}; any other value must be an object[]. The cast
        /// runs before the try, so a wrong type is not wrapped in a COMException.
        /// </summary>
        public int Generic(Object pDataIN, out Object pDataOUT)
        {
            // nulos para version amterior
            Object[] MyData;
            if (pDataIN is DBNull)
            {
                MyData = new Object[1];
                MyData[0] = "";
            }
            else
                MyData = (Object[])pDataIN;

            try
            {
                Object[] MyRes;

                int retVal = com.Generic(MyData, out MyRes);
                pDataOUT = MyRes;

                return retVal;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // Connection failures are not retried here; the caller gets the type name plus the
                // inactivity message.
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }

        }

        /// <summary>
        /// Errors not raised by the service itself are reported as the exception type name, two
        /// spaces and the text; the same format is used by the methods below.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        #endregion

        #region PrcManejoProgramas

        /// <summary>
        /// Forwards the code string unchanged; this call has no reconnection path.
        /// </summary>
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        #endregion

        #region PrcManejoPrograBusq

        //pArrPrograma = Campos arreglo  (NomPrograma)
        //pStParams = Cadena de Parámetros, primer caracter = Tabla  - restantes caracteres Campos iniciales separados por Comas
        //out pDataOUT
        public void BuscarPathProgramaArreglo(Object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out Object pDataOUT)
        {
            try
            {
                // pArrPrograma must be an object[]; the cast is inside the try, so any other type
                // is reported through the generic catch as a COMException.
                Object[] MyData = (Object[])pArrPrograma;
                Object[] MyRes;


                com.BuscarPathProgramaArreglo(MyData, pStParams, pStTipUsua, pStCodUsua, out MyRes);
                pDataOUT = MyRes;


            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        #endregion

        #region PrcManejoPrograBusq
        /// <summary>
        /// Returns the service's integer result directly; no reconnection is attempted.
        /// </summary>
        public int GenerarRMT(Object pDataIN)
        {
            try
            {
                Object[] MyData = (Object[])pDataIN;

                return com.GenerarRMT(MyData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        #endregion

        #region AsignaEmpresa
        public void AsignaEmpresa(Object pDataIN)
        {
            try
            {
                // The array is forwarded and nothing is returned; a failure only surfaces as a
                // COMException.
                Object[] MyData = (Object[])pDataIN;
                com.AsignaEmpresa(MyData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        #endregion
        #region EjecutarSQL
        /// <summary>
        /// A connection failure reconnects and runs the statement again, while a timeout reconnects
        /// without running it again.
        /// </summary>
        public int EjecutarSQL(Object pDataIN, out Object pDataOUT, out string pStError)
        {
            try
            {
                Object[] MyData = (Object[])pDataIN;
                Object[] MyRes;

                int retVal = com.EjecutarSQL(MyData, out MyRes, out pStError);
                pDataOUT = MyRes;

                return retVal;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                // The cast and out variables are declared again because those in the try block are
                // out of scope inside the catch.
                Object[] MyData = (Object[])pDataIN;
                Object[] MyRes;

                int retVal = com.EjecutarSQL(MyData, out MyRes, out pStError);
                pDataOUT = MyRes;

                return retVal;
            }
            catch (System.TimeoutException ex)
            {
                // El servidor pudo ejecutar la sentencia antes del timeout: se reconecta sin repetirla
                InicializaServer();
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        #endregion

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Close on a faulted WCF channel throws, so a faulted channel is aborted instead; the cast
        /// works because WCF channel proxies implement IClientChannel.
        /// </summary>
        public void Dispose()
        {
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
    }
}
