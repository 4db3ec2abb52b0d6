// Stand-in for the application server behind IKNmPcreaWCF, which can't be had here: it answers
// each call from what it was sent, and keeps the rows of AS_ApplyUpdates in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using KactusDiscovery;
using KNmPcreaBD.ServiceReference;

namespace AppServer
{
    [ServiceBehavior(IncludeExceptionDetailInFaults = true)]
    public class AppServer : IKNmPcreaWCF
    {
        /// <summary>
        /// Rows by provider name, shared by every session and every host of the process.
        /// </summary>
        private static readonly Dictionary<string, List<object>> proveedores = new Dictionary<string, List<object>>();

        public static void Main(string[] args)
        {
            ServiceHost host = Abrir(int.Parse(args[0]));
            Console.WriteLine("AppServer listening on " + host.Description.Endpoints[0].Address);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Opens a host of the service on loopback at the address that ServiceWrapper builds.
        /// </summary>
        public static ServiceHost Abrir(int port)
        {
            ServiceHost host = new ServiceHost(typeof(AppServer));
            var endpoint = host.AddServiceEndpoint(typeof(IKNmPcreaWCF), new NetTcpBinding(SecurityMode.None),
                "net.tcp://localhost:" + port + "/" + typeof(IKNmPcreaWCF).Name);
            OperationKnownTypes.Apply(endpoint.Contract);
            host.Open();
            return host;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object[] filas = Delta as object[] ?? new object[] { Delta };
            if (filas.Length > 0)
            {
                lock (proveedores)
                {
                    if (!proveedores.ContainsKey(ProviderName))
                    {
                        proveedores[ProviderName] = new List<object>();
                    }
                    proveedores[ProviderName].AddRange(filas);
                }
            }
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            // The contract is given "" in place of a null CommandText.
            if (CommandText == null)
            {
                throw new FaultException("CommandText is null");
            }
            object[] filas;
            lock (proveedores)
            {
                if (!proveedores.ContainsKey(ProviderName))
                {
                    throw new FaultException("No rows for provider " + ProviderName);
                }
                filas = proveedores[ProviderName].Take(Count > 0 ? Count : int.MaxValue).ToArray();
            }
            RecsOut = filas.Length;
            return filas;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            return Data;
        }

        public object AS_GetProviderNames()
        {
            lock (proveedores)
            {
                return string.Join(",", proveedores.Keys);
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            return OwnerData;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            return Row;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Params = CommandText;
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = new object[] { pDataIN[0] };
            if (string.IsNullOrEmpty(pDataIN[0] as string))
            {
                pStError = "Usuario vacio";
                return 1;
            }
            pStError = "";
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Console.WriteLine("ActualizarSalidas " + pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            pDataOUT = pArrPrograma;
        }

        public int GenerarRMT(object[] pDataIN)
        {
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Console.WriteLine("AsignaEmpresa " + string.Join(",", pDataIN));
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = pDataIN;
            pStError = "";
            return 0;
        }
    }
}
