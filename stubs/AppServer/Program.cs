// Stand-in for the application server: hosts the IKNmPefnaWCF service over net.tcp, keeping
// records in memory, so that KNmPefnaBD, its example and its tests have a server to talk to.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using KactusDiscovery;
using KNmPefnaBD.ServiceReference;

namespace AppServer
{
    // Mono sends a FaultException's own text to the client only with exception details included.
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class KNmPefnaService : IKNmPefnaWCF
    {
        private static readonly Dictionary<string, List<object[]>> records = new Dictionary<string, List<object[]>>();
        private static readonly Dictionary<string, object[]> lastParams = new Dictionary<string, object[]>();
        /// <summary>Milliseconds that the next AS_ApplyUpdates or EjecutarSQL waits after its work, before replying.</summary>
        public static int NextReplyDelay;
        private string user;
        private object company;

        private static void DelayReply()
        {
            Thread.Sleep(Interlocked.Exchange(ref NextReplyDelay, 0));
        }

        private void CheckLogin()
        {
            if (user == null)
            {
                throw new FaultException("Debe iniciar sesión");
            }
        }

        private List<object[]> Provider(string name)
        {
            CheckLogin();
            List<object[]> list;
            if (!records.TryGetValue(name, out list))
            {
                records[name] = list = new List<object[]>();
            }
            return list;
        }

        private void Print(string operation, object data)
        {
            CheckLogin();
            Console.WriteLine("{0} ({1}) {2} {3}", user, company, operation,
              data is object[] ? string.Join(",", (object[])data) : data);
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            lock (records)
            {
                Provider(ProviderName).AddRange(((object[])Delta).Cast<object[]>());
            }
            ErrorCount = 0;
            DelayReply();
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            lock (records)
            {
                List<object[]> list = Provider(ProviderName);
                object[] result = (Count == -1 ? list : list.Take(Count)).ToArray<object>();
                lastParams[ProviderName] = Params;
                RecsOut = result.Length;
                return result;
            }
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            CheckLogin();
            return Data;
        }

        public object AS_GetProviderNames()
        {
            lock (records)
            {
                CheckLogin();
                return string.Join(",", records.Keys);
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            lock (records)
            {
                CheckLogin();
                object[] result;
                return lastParams.TryGetValue(ProviderName, out result) ? result : null;
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            lock (records)
            {
                return Provider(ProviderName).FirstOrDefault(record => Equals(record[0], Row));
            }
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            object key = Params;
            lock (records)
            {
                OwnerData = Provider(ProviderName).RemoveAll(record => Equals(record[0], key));
            }
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = null;
            pStError = "";
            if (pDataIN.Length < 2 || string.IsNullOrEmpty(pDataIN[0] as string) || string.IsNullOrEmpty(pDataIN[1] as string))
            {
                pStError = "Usuario o clave no válidos";
                return 1;
            }
            user = (string)pDataIN[0];
            pDataOUT = new object[] { user };
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            CheckLogin();
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            CheckLogin();
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Print("ActualizarSalidas", pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            CheckLogin();
            string suffix = string.IsNullOrEmpty(pStParams) ? "" : " " + pStParams;
            pDataOUT = pArrPrograma.Select(code => (object)(code + ".exe" + suffix)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Print("GenerarRMT", pDataIN);
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Print("AsignaEmpresa", pDataIN);
            company = pDataIN[0];
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            CheckLogin();
            pDataOUT = null;
            pStError = "";
            if (string.IsNullOrEmpty(pDataIN[0] as string))
            {
                pStError = "Sentencia vacía";
                return 1;
            }
            pDataOUT = pDataIN;
            DelayReply();
            return 0;
        }
    }

    public static class Program
    {
        /// <summary>Opens the service at net.tcp://{hostPort}/{service}; Close the host to stop it.</summary>
        public static ServiceHost Open(string hostPort, string service)
        {
            var host = new ServiceHost(typeof(KNmPefnaService));
            var endpoint = host.AddServiceEndpoint(typeof(IKNmPefnaWCF), new NetTcpBinding(SecurityMode.None),
              "net.tcp://" + hostPort + "/" + service);
            KnownTypesSerializerBehavior.Apply(endpoint);
            host.Open();
            return host;
        }

        public static void Main(string[] args)
        {
            string hostPort = args.Length > 0 ? args[0] : "localhost:8523";
            string service = args.Length > 1 ? args[1] : "KNmPefnaWCF";
            ServiceHost host = Open(hostPort, service);
            Console.WriteLine("Listening on net.tcp://{0}/{1}; press Enter to stop", hostPort, service);
            if (Console.ReadLine() == null)
            {
                Thread.Sleep(Timeout.Infinite);
            }
            host.Close();
        }
    }
}
