// Operations of the app server stand-in (see Servidor.cs): each answer is computed from its input
// and the in-memory database, whose tables but USUARIOS play the providers.
using System;
using System.Collections.Generic;
using System.Linq;
using KBpCatbeBD.ServiceReference;
using Microsoft.Data.Sqlite;

namespace AppServer
{
    /// <summary>
    /// One client session: its user, once logged in, and its company.
    /// </summary>
    internal class Servicio : IKBpCatbeWCF
    {
        private readonly SqliteConnection baseDatos;
        private object empresa;

        public object Usuario { get; private set; }

        public Servicio(SqliteConnection baseDatos)
        {
            this.baseDatos = baseDatos;
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            if (pDataIN != null && pDataIN.Length >= 2)
            {
                using (SqliteDataReader lector = Ejecutar("SELECT CODIGO FROM USUARIOS WHERE CODIGO = @p1 AND CLAVE = @p2", pDataIN[0], pDataIN[1]))
                {
                    if (lector.Read())
                    {
                        Usuario = pDataIN[0];
                        pDataOUT = new object[] { Usuario };
                        pStError = "";
                        return 0;
                    }
                }
            }
            pDataOUT = new object[0];
            pStError = "Usuario o clave no válidos";
            return 1;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            empresa = pDataIN[0];
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            pDataOUT = new object[] { Usuario, empresa }.Concat(pDataIN).ToArray();
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Ejecutar("UPDATE PROGRAMAS SET SALIDAS = SALIDAS + 1 WHERE CODIGO = @p1", pStCodProg).Dispose();
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            pDataOUT = new object[pArrPrograma.Length];
            for (int i = 0; i < pArrPrograma.Length; i++)
            {
                using (SqliteDataReader lector = Ejecutar("SELECT RUTA FROM PROGRAMAS WHERE CODIGO = @p1", pArrPrograma[i]))
                {
                    if (lector.Read())
                        pDataOUT[i] = lector.GetString(0) + " " + pStParams;
                }
            }
        }

        public int GenerarRMT(object[] pDataIN)
        {
            using (SqliteDataReader lector = Ejecutar("INSERT INTO RMT (DATOS) VALUES (@p1) RETURNING NUMERO", string.Join(",", pDataIN)))
            {
                lector.Read();
                return lector.GetInt32(0);
            }
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            try
            {
                using (SqliteDataReader lector = Ejecutar((string)pDataIN[0], pDataIN.Skip(1).ToArray()))
                {
                    pDataOUT = lector.FieldCount > 0 ? Filas(lector, -1) : new object[] { lector.RecordsAffected };
                }
                pStError = "";
                return 0;
            }
            catch (SqliteException ex)
            {
                pDataOUT = new object[0];
                pStError = ex.Message;
                return 1;
            }
        }

        public object AS_GetProviderNames()
        {
            return string.Join(",", Tablas());
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            return Columnas(Tabla(ProviderName));
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            string tabla = Tabla(ProviderName);
            using (SqliteDataReader lector = Ejecutar(string.IsNullOrEmpty(CommandText) ? "SELECT * FROM \"" + tabla + "\"" : CommandText, Params))
            {
                object[] filas = Filas(lector, Count);
                RecsOut = filas.Length;
                return filas;
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            string tabla = Tabla(ProviderName);
            using (SqliteDataReader lector = Ejecutar("SELECT * FROM \"" + tabla + "\" WHERE \"" + Columnas(tabla)[0] + "\" = @p1", Row))
            {
                return Filas(lector, 1).FirstOrDefault();
            }
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            string tabla = Tabla(ProviderName);
            List<object> fallidas = new List<object>();
            foreach (object[] fila in (object[])Delta)
            {
                try
                {
                    string marcas = string.Join(", ", Enumerable.Range(1, fila.Length).Select(i => "@p" + i));
                    Ejecutar("INSERT OR REPLACE INTO \"" + tabla + "\" VALUES (" + marcas + ")", fila).Dispose();
                }
                catch (SqliteException)
                {
                    fallidas.Add(fila);
                }
            }
            ErrorCount = fallidas.Count;
            return fallidas.Count == 0 ? null : fallidas.ToArray();
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            using (SqliteDataReader lector = Ejecutar(CommandText, Params as object[]))
            {
                Params = lector.RecordsAffected;
            }
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            return Data;
        }

        /// <summary>
        /// Runs sql with valores bound as @p1, @p2, ...
        /// </summary>
        private SqliteDataReader Ejecutar(string sql, params object[] valores)
        {
            SqliteCommand comando = new SqliteCommand(sql, baseDatos);
            for (int i = 0; valores != null && i < valores.Length; i++)
                comando.Parameters.AddWithValue("@p" + (i + 1), valores[i] ?? DBNull.Value);
            return comando.ExecuteReader();
        }

        /// <summary>
        /// At most cuantas rows (all when -1), each an object[] with null for NULL.
        /// </summary>
        private static object[] Filas(SqliteDataReader lector, int cuantas)
        {
            List<object> filas = new List<object>();
            while (filas.Count != cuantas && lector.Read())
            {
                object[] fila = new object[lector.FieldCount];
                for (int i = 0; i < fila.Length; i++)
                    fila[i] = lector.IsDBNull(i) ? null : lector.GetValue(i);
                filas.Add(fila);
            }
            return filas.ToArray();
        }

        private List<string> Tablas()
        {
            List<string> tablas = new List<string>();
            using (SqliteDataReader lector = Ejecutar("SELECT name FROM sqlite_master WHERE type = 'table' AND name <> 'USUARIOS' ORDER BY rowid"))
            {
                while (lector.Read())
                    tablas.Add(lector.GetString(0));
            }
            return tablas;
        }

        /// <summary>
        /// The provider's table, found among the tables, so that only a table's own name goes into SQL.
        /// </summary>
        private string Tabla(string proveedor)
        {
            return Tablas().Find(t => string.Equals(t, proveedor, StringComparison.OrdinalIgnoreCase))
                ?? throw new ArgumentException("Proveedor desconocido: " + proveedor);
        }

        private object[] Columnas(string tabla)
        {
            using (SqliteDataReader lector = Ejecutar("SELECT * FROM \"" + tabla + "\" LIMIT 0"))
            {
                return Enumerable.Range(0, lector.FieldCount).Select(i => (object)lector.GetName(i)).ToArray();
            }
        }
    }
}
