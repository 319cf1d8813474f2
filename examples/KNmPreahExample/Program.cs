/*
 * Logs in to an application server, stores two rows under the provider "empleados", reads them
 * back and prints them, then prints the server's date. args[0] names the server and is passed to
 * Set_Appserver with the service name. args[1] and args[2] are the user and key for ProgramLogin,
 * and any nonzero login result ends the program after printing the error.
 */
using System;
using KNmPreahBD;

namespace KNmPreahExample
{
    public class Program
    {
        static void Main(string[] args)
        {
            // The using block disposes the client when the block ends, including on the early
            // return after a failed login.
            using (KNmPreah servidor = new KNmPreah())
            {
                servidor.Set_Appserver(args[0], "KNmPreahWCF");
                object datosSalida;
                string error;
                int resultado = servidor.ProgramLogin(new object[] { args[1], args[2] }, out datosSalida, out error);
                Console.WriteLine("ProgramLogin: " + resultado + " " + error);
                if (resultado != 0)
                {
                    return;
                }
                int errores, registros;
                object propietario = null;
                object parametros = DBNull.Value;
                // Each row is an object[] of column values, and the whole array goes to
                // AS_ApplyUpdates as its Delta.
                object[] filas = { new object[] { 1, "Ana" }, new object[] { 2, "Luis" } };
                servidor.AS_ApplyUpdates("empleados", filas, -1, out errores, ref propietario);
                // With the server in stubs/KactusServer, a negative Count returns every stored
                // row, because that server slices only when Count is 0 or more.
                object[] leidas = (object[])servidor.AS_GetRecords("empleados", -1, out registros, 0, null, ref parametros, ref propietario);
                Console.WriteLine("AS_GetRecords: RecsOut " + registros);
                // The foreach casts each element to object[], so an element that is not an array
                // throws InvalidCastException.
                foreach (object[] fila in leidas)
                {
                    Console.WriteLine("  " + string.Join(", ", fila));
                }
                Console.WriteLine("BuscarFechaServidor: " + servidor.BuscarFechaServidor());
            }
        }
    }
}
