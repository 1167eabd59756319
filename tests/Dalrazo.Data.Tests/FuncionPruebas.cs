/*
 * Tests Funcion, which turns a delegate type into a callable database routine. Each theory runs
 * twice: once through the Oracle managed connection and once on a plain MySqlConnector connection
 * labelled "OleDb". The delegate's name, or its Nombre attribute, gives the routine. Its
 * parameters after the transaction are the arguments, with out and ref parameters read back, and
 * an IEnumerable of an interface gives one element per row. Every call goes through Ejecutar,
 * which supplies the transaction.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Xunit;

namespace Dalrazo.Data.Tests
{
    public class FuncionPruebas
    {
        /// <summary>
        /// Rows are read into this interface through properties named like the columns; ALTA is
        /// nullable so that a NULL date can be read.
        /// </summary>
        public interface ICliente
        {
            int ID { get; }
            string NOMBRE { get; }
            DateTime? ALTA { get; }
        }

        /// <summary>
        /// The Nombre attribute supplies the routine name in place of the delegate's name, and the
        /// return value is declared as NUMBER(10).
        /// </summary>
        [Nombre("sumar")]
        [return: NUMBER(10)]
        public delegate int Sumar(IDbTransaction p_transaccion, int p_a, int p_b);

        /// <summary>
        /// Without a Nombre attribute the delegate's own name is used. The out parameters receive
        /// values, and the ref parameter is both sent and read back.
        /// </summary>
        public delegate void calcular(IDbTransaction p_transaccion, string p_nombre, [NUMBER(5)] short? p_corto, [VARCHAR2(64)] out string p_saludo, ref int? p_doble, out DateTime? p_fecha);

        public delegate void fallar(IDbTransaction p_transaccion);

        public delegate IEnumerable<ICliente> listar_clientes(IDbTransaction p_transaccion);

        /// <summary> La conexión de cada factoría: el Oracle gestionado (OracleClient) y cualquier otra (OleDb). </summary>
        public static IEnumerable<object[]> Conexiones()
        {
            yield return new object[] { "OracleClient" };
            yield return new object[] { "OleDb" };
        }

        private static IDbConnection Conexion(string p_factoria)
        {
            // Any label other than "OracleClient" gets the direct MySqlConnector connection.
            return p_factoria == "OracleClient" ? ConexionOracleManagedDataAccess.Conectar(Entorno.Usuario, Entorno.Password, Entorno.Bd) : Entorno.ConexionMySql();
        }

        [Theory, MemberData(nameof(Conexiones))]
        public void FuncionAlmacenadaDevuelveSuValor(string p_factoria)
        {
            var v_conexion = Conexion(p_factoria);
            var v_sumar = Funcion.Crear<Sumar>(v_conexion);

            // 2 + (-3) gives -1, and Ejecutar returns the lambda's result.
            Assert.Equal(-1, v_conexion.Ejecutar(p_transaccion => v_sumar(p_transaccion, 2, -3)));
        }

        [Theory, MemberData(nameof(Conexiones))]
        public void ProcedimientoDevuelveParametrosDeSalidaYNulos(string p_factoria)
        {
            var v_conexion = Conexion(p_factoria);
            var v_calcular = Funcion.Crear<calcular>(v_conexion);
            string v_saludo = null;
            // Two ref variables keep the result of the first call (7) apart from the second call,
            // whose null input must end as null.
            int? v_doble = 5, v_dobleNulo = 5;
            DateTime? v_fecha = DateTime.Now;

            v_conexion.Ejecutar(p_transaccion =>
            {
                v_calcular(p_transaccion, "Ana", -3, out v_saludo, ref v_doble, out v_fecha);
                // The second call sends a null short, and this call's outputs overwrite v_saludo
                // and v_fecha: the greeting stays "Hola Ana" and the date comes back null.
                v_calcular(p_transaccion, "Ana", null, out v_saludo, ref v_dobleNulo, out v_fecha);
            });

            Assert.Equal("Hola Ana", v_saludo);
            Assert.Equal(7, v_doble);
            Assert.Null(v_dobleNulo);
            Assert.Null(v_fecha);
        }

        [Theory, MemberData(nameof(Conexiones))]
        public void ErrorDeLaBaseDeDatosLlegaAlLlamador(string p_factoria)
        {
            var v_conexion = Conexion(p_factoria);
            var v_fallar = Funcion.Crear<fallar>(v_conexion);

            // The message raised inside the routine must reach the caller; any exception type is
            // accepted because the two connections throw different ones.
            var v_error = Assert.ThrowsAny<Exception>(() => v_conexion.Ejecutar(p_transaccion => v_fallar(p_transaccion)));
            Assert.Contains("Fallo provocado", v_error.Message);
        }

        [Theory, MemberData(nameof(Conexiones))]
        public void ProcedimientoDevuelveUnElementoPorFila(string p_factoria)
        {
            var v_conexion = Conexion(p_factoria);
            var v_listar = Funcion.Crear<listar_clientes>(v_conexion);
            // The same delegate built with Config.SinTraza must run the routine without writing
            // its rows to the trace.
            var v_listarSinTraza = Funcion.Crear<listar_clientes>(v_conexion, Funcion.Config.SinTraza);
            ICliente[] v_clientes = null;

            var v_traza = Entorno.Traza(() => v_clientes = v_conexion.Ejecutar(p_transaccion => v_listar(p_transaccion).ToArray()));
            var v_trazaSinFilas = Entorno.Traza(() => v_conexion.Ejecutar(p_transaccion => v_listarSinTraza(p_transaccion).ToArray()));

            // Rows keep the routine's order; the apostrophe in "O'Brien" and the NULL date of the
            // second row must both come through unchanged.
            Assert.Equal(new[] { 1, 2, 3 }, v_clientes.Select(p => p.ID));
            Assert.Equal("O'Brien", v_clientes[1].NOMBRE);
            Assert.Equal(new DateTime(2024, 1, 15, 10, 30, 0), v_clientes[0].ALTA);
            Assert.Null(v_clientes[1].ALTA);
            // A traced row appears with its values separated by tabs, so "\tLuis\t" is found only
            // in the trace of the first delegate.
            Assert.Contains("\tLuis\t", v_traza);
            Assert.DoesNotContain("\tLuis\t", v_trazaSinFilas);
        }

        [Theory, MemberData(nameof(Conexiones))]
        public void ConsultaSqlSustituyeLosParametrosEscapados(string p_factoria)
        {
            var v_conexion = Conexion(p_factoria);
            // The lambda's parameter names become the @p_nombre and @p_desde placeholders. The
            // "O'Brien" argument checks that a quote in a value is escaped, not cut short.
            var v_clientes = Funcion.CrearSql<IEnumerable<ICliente>, string, DateTime>(v_conexion, (p_nombre, p_desde) => "SELECT ID, NOMBRE, ALTA FROM cliente WHERE NOMBRE <> @p_nombre AND ALTA >= @p_desde ORDER BY ID");
            // An IEnumerable of IDataRecord gives the raw records, read here by column position.
            var v_registros = Funcion.CrearSql<IEnumerable<IDataRecord>, string, int>(v_conexion, (p_nombre, p_desde) => "SELECT NOMBRE FROM cliente WHERE NOMBRE = @p_nombre AND ID >= @p_desde");

            var v_ids = v_conexion.Ejecutar(p_transaccion => v_clientes(p_transaccion, "O'Brien", new DateTime(2024, 1, 15, 10, 30, 0)).Select(p => p.ID).ToArray());
            var v_nombres = v_conexion.Ejecutar(p_transaccion => v_registros(p_transaccion, "O'Brien", 1).Select(p => p.GetString(0)).ToArray());

            // Excluding "O'Brien" and the rows dated before the given moment leaves only ID 1.
            Assert.Equal(new[] { 1 }, v_ids);
            Assert.Equal(new[] { "O'Brien" }, v_nombres);
        }
    }
}
