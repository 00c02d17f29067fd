/*
 * Serves the IKNmLICCSWCF contract over net.tcp with one service instance per session.
 * ProgramLogin sets that instance's sesionIniciada flag. Every other operation goes through
 * Atender, which writes a console line and throws a FaultException until that flag is set. The
 * provider operations read and change one static dictionary of string lists, always under a lock
 * on that dictionary, so data written in one session is seen by all others for as long as the
 * process runs. Each answer is computed from the inputs, for example a substring filter over the
 * stored lines, rather than fixed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;

namespace KNmLICCSBD.Servidor
{
    /// <summary>
    /// Stand-in del servidor de aplicaciones: atiende el contrato IKNmLICCSWCF por net.tcp y
    /// calcula cada respuesta con lo que recibe. Los proveedores son una tabla en memoria,
    /// comun a todas las sesiones mientras corre el proceso.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class KNmLICCSWCF : ServiceReference.IKNmLICCSWCF
    {
        private static readonly Dictionary<string, List<string>> proveedores = new Dictionary<string, List<string>>();

        private bool sesionIniciada;

        public static void Main(string[] args)
        {
            int puerto = args.Length > 0 ? int.Parse(args[0]) : 8523;
            ServiceHost host = Abrir(puerto);
            Console.WriteLine("Escuchando en " + host.Description.Endpoints[0].Address);
            Thread.Sleep(Timeout.Infinite);
        }

        public static ServiceHost Abrir(int puerto)
        {
            ServiceHost host = new ServiceHost(typeof(KNmLICCSWCF));
            host.AddServiceEndpoint(typeof(ServiceReference.IKNmLICCSWCF), new NetTcpBinding(SecurityMode.None), "net.tcp://127.0.0.1:" + puerto + "/IKNmLICCSWCF");
            host.Open();
            return host;
        }

        // Escribe la linea de consola de la operacion y exige la sesion iniciada
        private void Atender(string operacion, params object[] argumentos)
        {
            Console.WriteLine(operacion + "(" + string.Join(", ", argumentos.Select(Texto)) + ")");
            if (!sesionIniciada)
                throw new FaultException("Sesion no iniciada");
        }

        private static string Texto(object valor)
        {
            object[] arreglo = valor as object[];
            return arreglo == null ? Convert.ToString(valor) : "[" + string.Join(", ", arreglo.Select(Texto)) + "]";
        }

        // Registros del proveedor; la tabla se usa siempre bajo lock
        private static List<string> Registros(string ProviderName)
        {
            List<string> registros;
            if (!proveedores.TryGetValue(ProviderName, out registros))
            {
                registros = new List<string>();
                proveedores[ProviderName] = registros;
            }
            return registros;
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Console.WriteLine("ProgramLogin(" + Texto(pDataIN) + ")");
            string usuario = pDataIN.Length > 0 ? Convert.ToString(pDataIN[0]) : "";
            string clave = pDataIN.Length > 1 ? Convert.ToString(pDataIN[1]) : "";
            if (usuario == "" || clave == "")
            {
                pDataOUT = new object[0];
                pStError = "Usuario o clave no validos";
                return 1;
            }
            sesionIniciada = true;
            pDataOUT = new object[] { usuario };
            pStError = "";
            return 0;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Atender("AS_ApplyUpdates", ProviderName, Delta, MaxErrors, OwnerData);
            string lineas = Delta as string;
            if (lineas == null)
            {
                ErrorCount = 1;
                return Delta;
            }
            lock (proveedores)
                Registros(ProviderName).AddRange(lineas.Split('\n').Where(l => l != ""));
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Atender("AS_GetRecords", ProviderName, Count, Options, CommandText, Params, OwnerData);
            string filtro = Convert.ToString(Params[0]);
            List<string> encontrados;
            lock (proveedores)
                encontrados = Registros(ProviderName).Where(r => r.Contains(filtro)).ToList();
            if (Count != -1)
                encontrados = encontrados.Take(Count).ToList();
            RecsOut = encontrados.Count;
            return string.Join("\n", encontrados);
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Atender("AS_DataRequest", ProviderName, Data);
            string filtro = Convert.ToString(Data[0]);
            lock (proveedores)
                return Registros(ProviderName).Count(r => r.Contains(filtro));
        }

        public object AS_GetProviderNames()
        {
            Atender("AS_GetProviderNames");
            lock (proveedores)
                return string.Join("\n", proveedores.Keys);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Atender("AS_GetParams", ProviderName, OwnerData);
            lock (proveedores)
                return Registros(ProviderName).Count;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Atender("AS_RowRequest", ProviderName, Row, RequestType, OwnerData);
            string inicio = Convert.ToString(Row);
            lock (proveedores)
                return Registros(ProviderName).FirstOrDefault(r => r.StartsWith(inicio));
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Atender("AS_Execute", ProviderName, CommandText, Params, OwnerData);
            lock (proveedores)
                Params = Registros(ProviderName).RemoveAll(r => r.Contains(CommandText));
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Atender("Generic", (object)pDataIN);
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Atender("BuscarFechaServidor");
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Atender("ActualizarSalidas", pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Atender("BuscarPathProgramaArreglo", pArrPrograma, pStParams, pStTipUsua, pStCodUsua);
            pDataOUT = pArrPrograma.Select(p => (object)Path.Combine(Environment.CurrentDirectory, p + ".exe")).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Atender("GenerarRMT", (object)pDataIN);
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Atender("AsignaEmpresa", (object)pDataIN);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Atender("EjecutarSQL", (object)pDataIN);
            if (Convert.ToString(pDataIN[0]) == "")
            {
                pDataOUT = new object[0];
                pStError = "Sentencia vacia";
                return 1;
            }
            pDataOUT = pDataIN;
            pStError = "";
            return 0;
        }
    }
}
