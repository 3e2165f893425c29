using System;
using System.Runtime.InteropServices;
using Xunit;

namespace KNmParEnBD.Tests
{
    /// <summary>
    /// Each job of KNmParEn, through its own ServiceWrapper channel to the stand-in server.
    /// </summary>
    public class KNmParEnTests : IClassFixture<Servidor>
    {
        private readonly Servidor servidor;

        public KNmParEnTests(Servidor servidor)
        {
            this.servidor = servidor;
        }

        /// <summary>
        /// Asserts a successful login, so every test built on it fails at once if the server is
        /// unreachable or the ADMIN credentials in the seed data change.
        /// </summary>
        private static KNmParEn Conectado(int puerto)
        {
            KNmParEn cliente = new KNmParEn();
            cliente.Set_Appserver("localhost", puerto.ToString());
            object datos;
            string error;
            Assert.Equal(1, cliente.ProgramLogin(new object[] { "ADMIN", "admin123" }, out datos, out error));
            return cliente;
        }

        private static object[] Sql(KNmParEn cliente, params object[] entrada)
        {
            object datos;
            string error;
            Assert.Equal(1, cliente.EjecutarSQL(entrada, out datos, out error));
            return (object[])datos;
        }

        private static object[] Registros(KNmParEn cliente, string proveedor, int cantidad, out int devueltos, string sql, ref object parametros)
        {
            object propietario = null;
            return (object[])cliente.AS_GetRecords(proveedor, cantidad, out devueltos, 0, sql, ref parametros, ref propietario);
        }

        [Fact]
        public void ProgramLogin_DevuelveElUsuarioOElError()
        {
            KNmParEn cliente = new KNmParEn();
            cliente.Set_Appserver("localhost", servidor.Puerto.ToString());
            object datos;
            string error;
            Assert.Equal(1, cliente.ProgramLogin(new object[] { "ADMIN", "admin123" }, out datos, out error));
            Assert.Equal(new object[] { "ADMIN", "Administrador" }, datos);
            Assert.Equal(0, cliente.ProgramLogin(new object[] { "ADMIN", "mala" }, out datos, out error));
            Assert.Equal("Usuario o clave no válidos", error);
            // Passing a bare string where the array of login values is expected surfaces as a
            // COMException rather than as a 0 return.
            Assert.Throws<COMException>(() => cliente.ProgramLogin("ADMIN", out datos, out error));
            cliente.Dispose();
        }

        [Fact]
        public void AsignaEmpresa_LlegaAGeneric()
        {
            KNmParEn cliente = Conectado(servidor.Puerto);
            cliente.AsignaEmpresa(new object[] { "02" });
            object datos;
            Assert.Equal(1, cliente.Generic(new object[] { "a", 7 }, out datos));
            Assert.Equal(new object[] { "ADMIN", "02", "a", 7 }, datos);
            // The server's fault message reaches the caller unchanged as the COMException message.
            // The failed assignment keeps "02" in place, as the next Generic reply shows.
            COMException ex = Assert.Throws<COMException>(() => cliente.AsignaEmpresa(new object[] { "99" }));
            Assert.Equal("Empresa no existe: 99", ex.Message);
            // DBNull.Value in place of an array still reaches the server: the reply holds user,
            // company and one "", so DBNull arrives as a one-element array holding an empty
            // string.
            cliente.Generic(DBNull.Value, out datos);
            Assert.Equal(new object[] { "ADMIN", "02", "" }, datos);
            cliente.Dispose();
        }

        [Fact]
        public void BuscarFechaServidor_EsAhora()
        {
            KNmParEn cliente = Conectado(servidor.Puerto);
            Assert.InRange(cliente.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
            cliente.Dispose();
        }

        [Fact]
        public void EjecutarSQL_DevuelveFilasOElError()
        {
            KNmParEn cliente = Conectado(servidor.Puerto);
            Assert.Equal(new object[] { new object[] { "Empresa Filial" } }, Sql(cliente, "SELECT NOMBRE FROM EMPRESAS WHERE CODIGO = @p0", "02"));
            object datos;
            string error;
            // A misspelled statement gives 0 and SQLite's message instead of an exception, because
            // the server catches SqliteException in EjecutarSQL.
            Assert.Equal(0, cliente.EjecutarSQL(new object[] { "SELEC 1" }, out datos, out error));
            Assert.Contains("syntax error", error);
            cliente.Dispose();
        }

        [Fact]
        public void Programas_RutasSalidasYRMT()
        {
            KNmParEn cliente = Conectado(servidor.Puerto);
            object datos;
            // NM001 has a path, so "-e 01" is appended after a space. The unknown code XX gives ""
            // at its position.
            cliente.BuscarPathProgramaArreglo(new object[] { "NM001", "XX" }, "-e 01", "A", "ADMIN", out datos);
            Assert.Equal(new object[] { @"C:\Programas\Nomina.exe -e 01", "" }, datos);

            // SQLite returns integers as Int64, so the earlier count is widened before adding one.
            // The check passes only if the UPDATE ran exactly once.
            object salidas = ((object[])Sql(cliente, "SELECT SALIDAS FROM PROGRAMAS WHERE CODIGO = 'NM002'")[0])[0];
            cliente.ActualizarSalidas("NM002");
            Assert.Equal(Convert.ToInt64(salidas) + 1, ((object[])Sql(cliente, "SELECT SALIDAS FROM PROGRAMAS WHERE CODIGO = 'NM002'")[0])[0]);

            cliente.AsignaEmpresa(new object[] { "01" });
            // GenerarRMT returns how many values it was given, 2 here, and both rows are stored
            // under company "01" assigned just before.
            Assert.Equal(2, cliente.GenerarRMT(new object[] { "rmt-a", "rmt-b" }));
            Assert.Equal(new object[] { new object[] { "01", "rmt-a" }, new object[] { "01", "rmt-b" } },
                Sql(cliente, "SELECT EMPRESA, DATO FROM RMT WHERE DATO LIKE 'rmt-%' ORDER BY DATO"));
            cliente.Dispose();
        }

        [Fact]
        public void AS_GetProviderNames_ListaLasTablas()
        {
            KNmParEn cliente = Conectado(servidor.Puerto);
            // The server lists tables from sqlite_master ordered by name, which fixes this order.
            Assert.Equal(new object[] { "EMPLEADOS", "EMPRESAS", "PROGRAMAS", "RMT", "USUARIOS" }, cliente.AS_GetProviderNames());
            cliente.Dispose();
        }

        [Fact]
        public void AS_GetRecords_LimitaYEnviaParams()
        {
            KNmParEn cliente = Conectado(servidor.Puerto);
            int devueltos;
            object parametros = DBNull.Value;
            // Count 2 caps the rows at two, and RecsOut matches the rows returned. The DBNull
            // passed as Params comes back as "".
            Assert.Equal(2, Registros(cliente, "EMPLEADOS", 2, out devueltos, null, ref parametros).Length);
            Assert.Equal(2, devueltos);
            Assert.Equal("", parametros);

            // A single scalar Params still binds to @p0, so it reaches the server as one value.
            // Code 3 matches only one employee.
            parametros = 3L;
            object[] filas = Registros(cliente, "EMPLEADOS", -1, out devueltos, "SELECT NOMBRE FROM EMPLEADOS WHERE CODIGO = @p0", ref parametros);
            Assert.Equal(new object[] { new object[] { "Marta Ruiz" } }, filas);
            Assert.Equal("", parametros);
            cliente.Dispose();
        }

        [Fact]
        public void AS_ApplyUpdates_CuentaLosErrores()
        {
            KNmParEn cliente = Conectado(servidor.Puerto);
            int errores;
            object propietario = null;
            // When no row fails, the server returns null, which the client hands back as
            // DBNull.Value.
            Assert.Equal(DBNull.Value, cliente.AS_ApplyUpdates("EMPRESAS", new object[] { new object[] { "10", "Nueva" } }, 0, out errores, ref propietario));
            Assert.Equal(0, errores);

            // Rows are inserted one by one, so "11" goes in while "01", already a company, breaks
            // the unique key. Only that message comes back, and the count is 1.
            object respuesta = cliente.AS_ApplyUpdates("EMPRESAS", new object[] { new object[] { "11", "Otra" }, new object[] { "01", "Repetida" } }, 0, out errores, ref propietario);
            Assert.Equal(1, errores);
            Assert.Contains("UNIQUE", (string)Assert.Single((object[])respuesta));
            cliente.Dispose();
        }

        [Fact]
        public void AS_ParamsFilaDatosYExecute()
        {
            KNmParEn cliente = Conectado(servidor.Puerto);
            object propietario = null;
            // Columns come in table order. AS_RowRequest looks the row up by the first column, and
            // AS_DataRequest puts the row count (2 users) ahead of the sent data, with DBNull
            // again arriving as "".
            Assert.Equal(new object[] { "USUARIO", "CLAVE", "NOMBRE" }, cliente.AS_GetParams("USUARIOS", ref propietario));
            Assert.Equal(new object[] { "NOMINA", "nomina01", "Usuario de nomina" }, cliente.AS_RowRequest("USUARIOS", "NOMINA", 0, ref propietario));
            Assert.Equal(new object[] { 2L, "" }, cliente.AS_DataRequest("USUARIOS", DBNull.Value));

            object parametros = "01";
            // Afterwards Params holds the number of rows changed, 2 for company "01". A
            // self-assignment still counts every matched row.
            cliente.AS_Execute("EMPLEADOS", "UPDATE EMPLEADOS SET NOMBRE = NOMBRE WHERE EMPRESA = @p0", ref parametros, ref propietario);
            Assert.Equal(2, parametros);
            cliente.Dispose();
        }

        [Fact]
        public void PerdidaDeSesion_VuelveAEntrarOFalla()
        {
            // A server of its own, since killing the shared fixture's process would break the
            // other tests.
            using (Servidor propio = new Servidor())
            {
                KNmParEn cliente = Conectado(propio.Puerto);
                int devueltos;
                object parametros = DBNull.Value;

                propio.Detener();
                propio.Iniciar();
                // The restart reseeds the database and drops the session, yet reading succeeds and
                // Generic still shows ADMIN, so the client logged in again by itself.
                Assert.Equal(3, Registros(cliente, "EMPLEADOS", -1, out devueltos, "", ref parametros).Length);
                object datos;
                cliente.Generic(DBNull.Value, out datos);
                Assert.Equal("ADMIN", ((object[])datos)[0]);

                // SQL and updates are not sent again, as the server may have run them; the channel is rebuilt.
                propio.Detener();
                propio.Iniciar();
                Assert.Throws<COMException>(() => cliente.EjecutarSQL(new object[] { "INSERT INTO RMT VALUES ('01', 'x')" }, out object salida, out string error));
                propio.Detener();
                propio.Iniciar();
                int errores;
                object propietario = null;
                Assert.Throws<COMException>(() => cliente.AS_ApplyUpdates("RMT", new object[] { new object[] { "01", "y" } }, 0, out errores, ref propietario));
                // The query works, which shows the channel was rebuilt, and RMT is empty, so
                // neither the insert nor the update was sent again.
                Assert.Empty(Sql(cliente, "SELECT * FROM RMT"));

                propio.Detener();
                // With the server down and not restarted, the call fails with COMException.
                Assert.Throws<COMException>(() => Registros(cliente, "EMPLEADOS", -1, out devueltos, "", ref parametros));
            }
        }

        [Fact]
        public void Dispose_CierraElCanal()
        {
            KNmParEn cliente = Conectado(servidor.Puerto);
            cliente.Dispose();
            // Any call after Dispose fails with COMException.
            Assert.Throws<COMException>(() => cliente.BuscarFechaServidor());
        }
    }
}
