/*
 * Tests how database connections are picked and opened. UtilidadesConexion.ObtenerValidador maps a
 * client name to a delegate that returns a closed connection, or null when it cannot connect. The
 * Oracle managed connection sends each failure to an error callback. ConexionBd follows the
 * "controlador" setting. A separate example program is run to check its exit code. Tests that
 * change App.config settings through Entorno.Configurar remove them in a finally block, so later
 * tests see the defaults again.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using Dalrazo.Data.Conexiones;
using Xunit;

namespace Dalrazo.Data.Tests
{
    public class ConexionesPruebas
    {
        [Fact]
        public void ValidadoresDevuelvenLaConexionCerradaONull()
        {
            // Each of these names must give a validator whose connection comes back already
            // closed, not left open.
            foreach (var v_nombre in new[] { "odp.net", "odpnet", "oramanagedda" })
            {
                var v_conexion = UtilidadesConexion.ObtenerValidador(v_nombre)(Entorno.Usuario, Entorno.Password, Entorno.Bd);
                Assert.Equal(ConnectionState.Closed, v_conexion.State);
            }
            // A null name gives the same delegate as "oledb", so "oledb" is the default;
            // Assert.Equal compares the two delegates.
            Assert.Equal(UtilidadesConexion.ObtenerValidador("oledb"), UtilidadesConexion.ObtenerValidador(null));
            Assert.Null(UtilidadesConexion.ObtenerValidador("desconocido"));
            // With an empty database, these validators return null instead of throwing.
            foreach (var v_nombre in new[] { "oledb", "oraoledb", "odp.net" })
                Assert.Null(UtilidadesConexion.ObtenerValidador(v_nombre)(Entorno.Usuario, Entorno.Password, ""));
        }

        [Fact]
        public void ConexionOracleManagedDataAccessConectaONotificaElError()
        {
            var v_errores = new List<string>();

            // The first overload builds the connection string itself; the second takes a format
            // whose {0}, {1} and {2} receive the user, password and data source.
            Assert.Equal(ConnectionState.Closed, ConexionOracleManagedDataAccess.Conectar(Entorno.Usuario, Entorno.Password, Entorno.Bd, v_errores.Add).State);
            Assert.NotNull(ConexionOracleManagedDataAccess.Conectar("User Id={0};Password={1};Data Source={2}", Entorno.Usuario, Entorno.Password, Entorno.Bd, v_errores.Add));
            // Both successful calls must leave the error list empty, so the indexes checked below
            // belong to the two failures that follow.
            Assert.Empty(v_errores);
            Assert.Null(ConexionOracleManagedDataAccess.Conectar(Entorno.Usuario, "mala", Entorno.Bd, v_errores.Add));
            Assert.Null(ConexionOracleManagedDataAccess.Conectar(Entorno.Usuario, Entorno.Password, "", v_errores.Add));
            // Errors arrive in call order: the server's refusal of the wrong password comes first,
            // then the fixed message for the empty data source.
            Assert.Contains("Access denied", v_errores[0]);
            Assert.Equal("No se indicó base de datos", v_errores[1]);
        }

        [Fact]
        public void ConexionBdUsaElControladorConfigurado()
        {
            var v_errores = new List<string>();
            // The finally block removes the "controlador" setting even when an assert fails, so
            // the other tests are not left with an unknown controller.
            try
            {
                Assert.NotNull(ConexionBd.Conectar(Entorno.Usuario, Entorno.Password, Entorno.Bd, v_errores.Add));
                Entorno.Configurar("controlador", "OraManagedDA");
                Assert.NotNull(ConexionBd.Conectar(Entorno.Usuario, Entorno.Password, Entorno.Bd, v_errores.Add));
                Entorno.Configurar("controlador", "desconocido");
                Assert.Null(ConexionBd.Conectar(Entorno.Usuario, Entorno.Password, Entorno.Bd, v_errores.Add));
            }
            finally
            {
                Entorno.Configurar("controlador", null);
            }
            // Only the unknown controller reports an error, and its text names the controller that
            // was asked for.
            Assert.Equal(new[] { "\"desconocido\" no disponible. Comprueba que esté instalado en tu proyecto." }, v_errores);
        }

        [Fact]
        public void ConectarOSalirTerminaConCodigo2()
        {
            var v_ejemplo = Process.Start(new ProcessStartInfo("mono", $"\"{Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Ejemplo.exe")}\" {Entorno.Usuario} mala {Entorno.Bd}") { UseShellExecute = false, RedirectStandardOutput = true });
            // Standard output is read to the end before WaitForExit, so the child cannot block on
            // a full output pipe while the test waits for it to exit.
            var v_salida = v_ejemplo.StandardOutput.ReadToEnd();
            v_ejemplo.WaitForExit();

            Assert.Contains("Access denied", v_salida);
            // A failed connection must make the example print the server error and end with exit
            // code 2.
            Assert.Equal(2, v_ejemplo.ExitCode);
        }

        [Fact]
        public void ComprobacionNlsCambiaYTrazaLosParametros()
        {
            string v_traza;
            try
            {
                Entorno.Configurar("NLS_DATE_FORMAT", "YYYY-MM-DD");
                Entorno.Configurar("NLS_SORT", "SPANISH");
                Entorno.Configurar("traza_nls_*_parameters", "Si");
                // Only what Conectar writes to Trace is captured; the three settings turn on the
                // session changes and the dump of the NLS views.
                v_traza = Entorno.Traza(() => ConexionOracleManagedDataAccess.Conectar(Entorno.Usuario, Entorno.Password, Entorno.Bd));
            }
            finally
            {
                Entorno.Configurar("NLS_DATE_FORMAT", null);
                Entorno.Configurar("NLS_SORT", null);
                Entorno.Configurar("traza_nls_*_parameters", null);
            }

            // Each configured NLS value is sent as an ALTER SESSION command and traced with a ">>>
            // " prefix; the session parameters dump then shows it as name, tab, value.
            Assert.Contains(">>> ALTER SESSION SET NLS_DATE_FORMAT='YYYY-MM-DD'", v_traza);
            Assert.Contains("    NLS_DATE_FORMAT\tYYYY-MM-DD", v_traza);
            // An NLS_SORT other than binary produces a warning in the trace rather than an error.
            Assert.Contains("El valor del parámetro \"NLS_SORT\" no es \"binary\"", v_traza);
            Assert.Contains("Valores de \"nls_database_parameters\"", v_traza);
        }
    }
}
