using System;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using AppServer;
using Xunit;

namespace KBpCatbeBD.Tests
{
    /// <summary>
    /// Drives KBpCatbe as the COM caller does, against the app server stand-in started for each
    /// test on a free loopback port.
    /// </summary>
    public class KBpCatbeTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own server on a free
        /// port (0) with a freshly loaded database.
        /// </summary>
        private readonly Servidor servidor = new Servidor(0);
        private object salida;
        private string error;
        private int registros;
        /// <summary>
        /// DBNull.Value stands for "no parameters". AS_GetRecords and AS_Execute write back through
        /// this field.
        /// </summary>
        private object parametros = DBNull.Value;
        private object propietario;

        public void Dispose()
        {
            servidor.Detener();
        }

        /// <summary>
        /// When kbp is given, the login is repeated on an object that is already connected.
        /// Otherwise a new object is made. On return, salida and error hold the login's outputs.
        /// </summary>
        private KBpCatbe Conectar(KBpCatbe kbp = null)
        {
            kbp = kbp ?? new KBpCatbe();
            kbp.Set_Appserver("localhost", servidor.Puerto.ToString());
            Assert.Equal(0, kbp.ProgramLogin(new object[] { "admin", "clave123" }, out salida, out error));
            return kbp;
        }

        [Fact]
        public void ProgramLogin_AceptaElUsuarioRechazaLaClaveYReportaLaConexion()
        {
            KBpCatbe kbp = Conectar();
            Assert.Equal(new object[] { "admin" }, salida);
            Assert.Equal(1, kbp.ProgramLogin(new object[] { "admin", "mala" }, out salida, out error));
            Assert.NotEmpty(error);

            // Logging in a second time on the same object must leave exactly one established
            // connection to the server's port.
            Conectar(kbp);
            Assert.Single(IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpConnections(), c => c.RemoteEndPoint.Port == servidor.Puerto && c.State == TcpState.Established);

            // With the server stopped, a login returns 0 with salida 0 and a non-empty error, not
            // 1. That is why the client checks error as well as the result.
            servidor.Detener();
            kbp.Set_Appserver("localhost", servidor.Puerto.ToString());
            Assert.Equal(0, kbp.ProgramLogin(new object[] { "admin", "clave123" }, out salida, out error));
            Assert.Equal(0, salida);
            Assert.NotEmpty(error);
        }

        [Fact]
        public void Lectura_ProveedoresRegistrosParametrosFilaYDatos()
        {
            KBpCatbe kbp = Conectar();
            Assert.Contains("EMPLEADOS", ((string)kbp.AS_GetProviderNames()).Split(','));

            // Count 2 limits the rows returned, and registros reports how many came back.
            object[] filas = (object[])kbp.AS_GetRecords("EMPLEADOS", 2, out registros, 0, null, ref parametros, ref propietario);
            Assert.Equal(2, filas.Length);
            Assert.Equal(2, registros);

            // A single value that is not an array is bound as @p1. After the call, parametros is
            // expected to be "".
            parametros = "Luis Pérez";
            filas = (object[])kbp.AS_GetRecords("EMPLEADOS", -1, out registros, 0, "SELECT CARGO FROM EMPLEADOS WHERE NOMBRE = @p1", ref parametros, ref propietario);
            Assert.Equal(new object[] { new object[] { "Contador" } }, filas);
            Assert.Equal("", parametros);

            Assert.Equal(new object[] { "CODIGO", "NOMBRE", "CARGO", "SALARIO" }, kbp.AS_GetParams("EMPLEADOS", ref propietario));
            // Row 3 is looked up by the first column. SQLite integers come back as long (3L) and
            // NULL columns come back as null.
            Assert.Equal(new object[] { 3L, "Marta Ruiz", null, null }, kbp.AS_RowRequest("EMPLEADOS", 3, 0, ref propietario));
            Assert.Equal(new object[] { "" }, kbp.AS_DataRequest("EMPLEADOS", DBNull.Value));
        }

        [Fact]
        public void Escritura_AplicaCambiosYEjecutaComandos()
        {
            KBpCatbe kbp = Conectar();
            object fila = new object[] { 4, "Sara Díaz", "Auxiliar", 1800000.0 };
            // When every row of the delta is applied, DBNull.Value is expected. The code 4 is sent
            // as an int and read back as 4L.
            Assert.Equal(DBNull.Value, kbp.AS_ApplyUpdates("EMPLEADOS", new object[] { fila }, 0, out registros, ref propietario));
            Assert.Equal(new object[] { 4L, "Sara Díaz", "Auxiliar", 1800000.0 }, kbp.AS_RowRequest("EMPLEADOS", 4, 0, ref propietario));

            parametros = new object[] { "Gerente", 3 };
            // Codes 3 (Marta Ruiz) and 4 (the row added above) match CODIGO >= 3. The 2 affected
            // rows replace the parameters in parametros.
            kbp.AS_Execute("EMPLEADOS", "UPDATE EMPLEADOS SET CARGO = @p1 WHERE CODIGO >= @p2", ref parametros, ref propietario);
            Assert.Equal(2, parametros);
        }

        [Fact]
        public void LlamadasAlServidor_SqlFechaGenericSalidasRutasYRmt()
        {
            KBpCatbe kbp = Conectar();
            Assert.Equal(0, kbp.EjecutarSQL(new object[] { "SELECT RUTA FROM PROGRAMAS WHERE CODIGO = @p1", "NOMINA" }, out salida, out error));
            Assert.Equal(new object[] { new object[] { @"C:\Programas\Nomina.exe" } }, salida);
            // A missing table gives result 1 and an error message that names the table.
            Assert.Equal(1, kbp.EjecutarSQL(new object[] { "SELECT * FROM NOEXISTE" }, out salida, out error));
            Assert.Contains("NOEXISTE", error);

            Assert.InRange(kbp.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));

            kbp.AsignaEmpresa(new object[] { "EMP01" });
            // The result is the input's length (1). The output puts the logged-in user and the
            // assigned company in front of the input.
            Assert.Equal(1, kbp.Generic(new object[] { "x" }, out salida));
            Assert.Equal(new object[] { "admin", "EMP01", "x" }, salida);

            kbp.ActualizarSalidas("NOMINA");
            kbp.EjecutarSQL(new object[] { "SELECT SALIDAS FROM PROGRAMAS WHERE CODIGO = @p1", "NOMINA" }, out salida, out error);
            // One call to ActualizarSalidas on a fresh database leaves SALIDAS at 1.
            Assert.Equal(new object[] { new object[] { 1L } }, salida);

            kbp.BuscarPathProgramaArreglo(new object[] { "NOMINA", "OTRO" }, "-p", "A", "admin", out salida);
            // A program code that is not found leaves null in its slot. The parameters are added
            // to the path after a space.
            Assert.Equal(new object[] { @"C:\Programas\Nomina.exe -p", null }, salida);

            // The first RMT in a fresh database gets number 1.
            Assert.Equal(1, kbp.GenerarRMT(new object[] { "a", "b" }));
        }

        [Fact]
        public void FallaDelServidor_LlegaComoCOMExceptionConSuTexto()
        {
            KBpCatbe kbp = Conectar();
            // A server fault reaches the caller as a COMException whose message is exactly the
            // fault text.
            COMException ex = Assert.Throws<COMException>(() => kbp.AS_GetRecords("NOEXISTE", -1, out registros, 0, "", ref parametros, ref propietario));
            Assert.Equal("Proveedor desconocido: NOEXISTE", ex.Message);
        }

        [Fact]
        public void ConexionPerdida_ReintentaTrasIniciarSesionOReportaElMensaje()
        {
            KBpCatbe kbp = Conectar();
            // The server is restarted on the same port with a new database, so the object's old
            // connection is gone.
            servidor.Detener();
            Servidor reiniciado = new Servidor(servidor.Puerto);
            try
            {
                // The first call after the restart fails with a message asking the user to log in
                // again.
                COMException ex = Assert.Throws<COMException>(() => kbp.Generic(new object[] { "x" }, out salida));
                Assert.EndsWith("por favor ingrese nuevamente", ex.Message);

                // The next call succeeds. The 3 rows are the seed rows of the restarted database.
                kbp.AS_GetRecords("EMPLEADOS", -1, out registros, 0, "", ref parametros, ref propietario);
                Assert.Equal(3, registros);
            }
            finally
            {
                reiniciado.Detener();
            }
        }

        [Fact]
        public void Dispose_CierraElCanalOLoAbortaSiSePerdioLaConexion()
        {
            KBpCatbe kbp = Conectar();
            kbp.Dispose();
            COMException ex = Assert.Throws<COMException>(() => kbp.Generic(new object[] { "x" }, out salida));
            // The COMException message starts with the full name of ObjectDisposedException.
            Assert.StartsWith(typeof(ObjectDisposedException).FullName, ex.Message);

            kbp = Conectar();
            servidor.Detener();
            // Dispose after a lost connection must not throw; the test fails if it does.
            Assert.Throws<COMException>(() => kbp.Generic(new object[] { "x" }, out salida));
            kbp.Dispose();
        }
    }
}
