// Stand-in of the Kactus application server: the calls of IBridgeService, served from memory with no database.
using System;
using System.Collections.Generic;
using System.ServiceModel;
using KNmPreahBD.ServiceReference;

namespace KactusServer
{
    public class ServidorKactus : IBridgeService
    {
        private static readonly Dictionary<string, List<object>> proveedores = new Dictionary<string, List<object>>();
        private static readonly Dictionary<string, object> parametros = new Dictionary<string, object>();

        public string Usuario;

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = null;
            if (pDataIN == null || pDataIN.Length < 2 || string.IsNullOrEmpty(pDataIN[0] as string) || string.IsNullOrEmpty(pDataIN[1] as string))
            {
                pStError = "Usuario o clave vacios";
                return 1;
            }
            Usuario = (string)pDataIN[0];
            pDataOUT = new object[] { Usuario };
            pStError = "";
            return 0;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            lock (proveedores)
            {
                if (!proveedores.ContainsKey(ProviderName))
                {
                    proveedores[ProviderName] = new List<object>();
                }
                proveedores[ProviderName].AddRange((object[])Delta);
            }
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            List<object> filas = Filas(ProviderName);
            object[] registros = (Count >= 0 ? filas.GetRange(0, Math.Min(Count, filas.Count)) : filas).ToArray();
            RecsOut = registros.Length;
            return registros;
        }

        public object AS_GetProviderNames()
        {
            lock (proveedores)
            {
                return new List<object>(proveedores.Keys).ToArray();
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            return Filas(ProviderName)[Convert.ToInt32(Row)];
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Filas(ProviderName);
            lock (proveedores)
            {
                parametros[ProviderName] = new object[] { CommandText, Params };
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Filas(ProviderName);
            lock (proveedores)
            {
                object valor;
                parametros.TryGetValue(ProviderName, out valor);
                return valor;
            }
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Filas(ProviderName);
            return Data;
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
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            pDataOUT = Array.ConvertAll(pArrPrograma, programa => (object)(programa + ".exe"));
        }

        public int GenerarRMT(object[] pDataIN)
        {
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = pDataIN;
            pStError = "";
            return 0;
        }

        private static List<object> Filas(string ProviderName)
        {
            lock (proveedores)
            {
                List<object> filas;
                if (!proveedores.TryGetValue(ProviderName, out filas))
                {
                    throw new FaultException("No existe el proveedor " + ProviderName);
                }
                return new List<object>(filas);
            }
        }
    }
}
