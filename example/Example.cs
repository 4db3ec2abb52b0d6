// Does the desktop program's part: connects a KNmPcrea to the application server, logs in, stores
// the rows given on the command line and reads them back, then calls each other member once.
// Usage: Example.exe HOST PORT USER PASSWORD ROW...
using System;
using System.Linq;
using System.Runtime.InteropServices;
using KNmPcreaBD;

namespace Example
{
    public static class Example
    {
        public static int Main(string[] args)
        {
            // Rows are the arguments from the fifth on, boxed as objects. For example,
            // "Example.exe h 9000 ana clave a b" gives { "a", "b" }, and with no ROW arguments the
            // array is empty.
            object[] filas = args.Skip(4).ToArray<object>();
            using (KNmPcrea pcrea = new KNmPcrea())
            {
                // Needs at least four arguments: with fewer, reading args[0] to args[3] throws
                // IndexOutOfRangeException. The tests expect a call made before Set_Appserver to
                // fail with a COMException naming NullReferenceException, so this goes first.
                pcrea.Set_Appserver(args[0], args[1]);

                object dataOut;
                string error;
                // A result of 1 means the login was refused and error holds the reason. The
                // program then exits with 1 without making any other call.
                if (pcrea.ProgramLogin(new object[] { args[2], args[3] }, out dataOut, out error) == 1)
                {
                    Console.WriteLine("ProgramLogin: " + error);
                    return 1;
                }
                Console.WriteLine("ProgramLogin: " + Texto(dataOut));

                int cuenta = 0;
                // owner and parametros are captured by the lambdas below and passed by ref. Each
                // call can overwrite them, so every later call sees what an earlier one left.
                object owner = args[2];
                object parametros = DBNull.Value;
                // AppServer stores nothing for an empty array. So with no ROW arguments, the
                // AS_GetRecords call below fails for the unknown provider and is printed as a
                // COMException.
                Llamar("AS_ApplyUpdates", () => pcrea.AS_ApplyUpdates("Filas", filas, 0, out cuenta, ref owner));
                // AppServer returns every stored row when Count is zero or less. It keeps rows for
                // the life of its process, so rows from earlier runs against the same server come
                // back too.
                Llamar("AS_GetRecords", () => pcrea.AS_GetRecords("Filas", -1, out cuenta, 0, null, ref parametros, ref owner));
                Llamar("AS_GetProviderNames", () => pcrea.AS_GetProviderNames());

                Llamar("Generic", () => pcrea.Generic(filas, out dataOut) + " " + Texto(dataOut));
                Llamar("BuscarFechaServidor", () => pcrea.BuscarFechaServidor());
                // Void members are wrapped to return "done", because Llamar takes a Func<object>.
                Llamar("ActualizarSalidas", () => { pcrea.ActualizarSalidas(args[2]); return "done"; });
                Llamar("BuscarPathProgramaArreglo", () => { pcrea.BuscarPathProgramaArreglo(filas, "", "", args[2], out dataOut); return dataOut; });
                Llamar("GenerarRMT", () => pcrea.GenerarRMT(filas));
                Llamar("AsignaEmpresa", () => { pcrea.AsignaEmpresa(filas); return "done"; });
                Llamar("EjecutarSQL", () => pcrea.EjecutarSQL(filas, out dataOut, out error) + " " + Texto(dataOut));
                Llamar("AS_DataRequest", () => pcrea.AS_DataRequest("Filas", filas));
                Llamar("AS_GetParams", () => pcrea.AS_GetParams("Filas", ref owner));
                Llamar("AS_RowRequest", () => pcrea.AS_RowRequest("Filas", args[2], 0, ref owner));
                Llamar("AS_Execute", () => { pcrea.AS_Execute("Filas", args[2], ref parametros, ref owner); return parametros; });
            }
            return 0;
        }

        /// <summary>
        /// Prints one line naming the call, with its result or the message of its COMException.
        /// </summary>
        private static void Llamar(string nombre, Func<object> llamada)
        {
            // Only COMException is caught. Any other exception ends Main, for example the
            // InvalidCastException the tests expect from AS_DataRequest when given a string.
            try
            {
                Console.WriteLine(nombre + ": " + Texto(llamada()));
            }
            catch (COMException e)
            {
                Console.WriteLine(nombre + ": COMException " + e.Message);
            }
        }

        private static string Texto(object valor)
        {
            object[] valores = valor as object[];
            // An array prints as its items joined by commas, so { "a", 1 } gives "a,1". Null gives
            // an empty string.
            return valores != null ? string.Join(",", valores) : Convert.ToString(valor);
        }
    }
}
