// Plays the COM caller's part: the desktop database client that creates KBpCatbe and calls it as
// its application server when it starts.
using System;
using KBpCatbeBD;

namespace Cliente
{
    public class Program
    {
        /// <summary>
        /// Arguments: host port user password.
        /// </summary>
        public static void Main(string[] args)
        {
            // Leaving the using block disposes the object; the tests show that any call made after
            // Dispose fails with a COMException.
            using (KBpCatbe servidor = new KBpCatbe())
            {
                // Set_Appserver has to come before ProgramLogin; args holds host, port, user and
                // password in that order.
                servidor.Set_Appserver(args[0], args[1]);
                object datosSalida;
                string error;
                int resultado = servidor.ProgramLogin(new object[] { args[2], args[3] }, out datosSalida, out error);
                Console.WriteLine("ProgramLogin: " + resultado + " " + error);
                // Both checks are needed: the tests show that a login to an unreachable server
                // returns 0 and still fills error.
                if (resultado == 1 || !string.IsNullOrEmpty(error))
                    return;

                Console.WriteLine("BuscarFechaServidor: " + servidor.BuscarFechaServidor());
                string proveedores = (string)servidor.AS_GetProviderNames();
                Console.WriteLine("AS_GetProviderNames: " + proveedores);
                object parametros = DBNull.Value;
                object datosPropietario = null;
                int registros;
                // Reads all rows (-1) of the first provider in the comma-separated list; the tests
                // show that an empty command text returns the provider's whole table.
                object[] filas = (object[])servidor.AS_GetRecords(proveedores.Split(',')[0], -1, out registros, 0, "", ref parametros, ref datosPropietario);
                Console.WriteLine("AS_GetRecords: " + registros + " filas");
                // Each row is an object[]; string.Join writes its null columns as empty text.
                foreach (object[] fila in filas)
                    Console.WriteLine(string.Join(" | ", fila));
            }
        }
    }
}
