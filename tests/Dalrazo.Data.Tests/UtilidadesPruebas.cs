/*
 * Tests three helpers. Ejecutar and EjecutarConsulta run a lambda in a transaction on a
 * MySqlConnector connection, commit or roll back, and restore the connection's open or closed
 * state. DalrazoException.Crear picks a message from the assembly's resources. Two
 * ConvertNamedParametersToPositionalParameters methods rewrite named parameters as positional
 * ones. Rows of the movimiento table are written and counted through the small Sql helper.
 */
using System;
using System.Data;
using System.Linq;
using Dalrazo.Data.Bd.OleDb;
using MySqlConnector;
using Xunit;

namespace Dalrazo.Data.Tests
{
    public class UtilidadesPruebas
    {
        /// <summary> Ejecuta el texto sql en la transacción con el identificador como parámetro @id. </summary>
        private static int Sql(IDbTransaction p_transaccion, string p_sql, int p_id)
        {
            // The cast holds because Entorno.ConexionMySql gives a MySqlConnection. The
            // transaction is set on the command because MySqlConnector rejects a command without
            // it while the connection has a transaction open.
            var v_comando = (MySqlCommand)p_transaccion.Connection.CreateCommand();
            v_comando.Transaction = (MySqlTransaction)p_transaccion;
            v_comando.CommandText = p_sql;
            v_comando.Parameters.AddWithValue("id", p_id);
            // For INSERT and DELETE, ExecuteScalar yields null, which Convert.ToInt32 turns into
            // 0.
            return Convert.ToInt32(v_comando.ExecuteScalar());
        }

        private static int Contar(IDbTransaction p_transaccion, int p_id)
        {
            return Sql(p_transaccion, "SELECT COUNT(*) FROM movimiento WHERE ID = @id", p_id);
        }

        private static void Insertar(IDbTransaction p_transaccion, int p_id)
        {
            Sql(p_transaccion, "INSERT INTO movimiento VALUES (@id)", p_id);
        }

        [Fact]
        public void EjecutarConfirmaODeshaceLaTransaccion()
        {
            var v_conexion = Entorno.ConexionMySql();
            // Clears every row except ID 0, so each run starts from the same table contents.
            v_conexion.Ejecutar(p_transaccion => Sql(p_transaccion, "DELETE FROM movimiento WHERE ID <> @id", 0));
            v_conexion.Ejecutar(p_transaccion => Insertar(p_transaccion, 1));
            var v_error = Assert.Throws<InvalidOperationException>(() => v_conexion.Ejecutar(p_transaccion =>
            {
                Insertar(p_transaccion, 2);
                throw new InvalidOperationException("fallo");
            }));
            // The connection started closed, so Ejecutar closes it again even after the exception.
            Assert.Equal(ConnectionState.Closed, v_conexion.State);

            v_conexion.Open();
            // ID 1 was committed and ID 2 rolled back, so the counts are 1 and 0.
            Assert.Equal(1, v_conexion.Ejecutar(p_transaccion => Contar(p_transaccion, 1)));
            Assert.Equal(0, v_conexion.EjecutarConsulta(p_transaccion => Contar(p_transaccion, 2)));
            Assert.Throws<InvalidOperationException>(() => v_conexion.Ejecutar<int>(p_transaccion =>
            {
                Insertar(p_transaccion, 3);
                throw new InvalidOperationException("fallo");
            }));
            // The typed Ejecutar also rolls back when the lambda throws, so ID 3 is never stored.
            Assert.Equal(0, v_conexion.Ejecutar(p_transaccion => Contar(p_transaccion, 3)));
            // The test opened the connection itself, so Ejecutar leaves it open, after both
            // success and failure.
            Assert.Equal(ConnectionState.Open, v_conexion.State);
            v_conexion.Ejecutar(p_transaccion => Insertar(p_transaccion, -1));
            Assert.Equal(ConnectionState.Open, v_conexion.State);
        }

        [Fact]
        public void DalrazoExceptionTomaElTextoDelRecurso()
        {
            var v_ensamblado = typeof(UtilidadesPruebas).Assembly;

            // A "#code:text" message whose code has an entry under the given resource name takes
            // that entry's text.
            Assert.Equal("Cliente no encontrado", DalrazoException.Crear("#E01:Sin datos", "Errores.Buscar", v_ensamblado).Message);
            // An unknown code, or a resource name with no match, falls back to the text after the
            // colon; a message without the "#" prefix is kept whole.
            Assert.Equal("Sin datos", DalrazoException.Crear("#E99:Sin datos", "Errores.Buscar", v_ensamblado).Message);
            Assert.Equal("Sin datos", DalrazoException.Crear("#E01:Sin datos", "Otros", v_ensamblado).Message);
            Assert.Equal("Texto: libre", DalrazoException.Crear("Texto: libre", "Errores", v_ensamblado).Message);
        }

        [Theory]
        [InlineData(typeof(OleDbCommandExtensions))]
        [InlineData(typeof(Bd.OracleClient.OleDbCommandExtensions))]
        public void ParametrosNombradosPasanAPosicionales(Type p_extensiones)
        {
            // The command has no parameter for @z, and 'a@b' is inside quotes, so neither should
            // be replaced.
            var v_comando = new MySqlCommand("SELECT @x, @y, @x, @z, 'a@b' INTO @s");
            v_comando.Parameters.AddWithValue("x", 1);
            v_comando.Parameters.AddWithValue("y", "b");
            var v_salida = v_comando.Parameters.Add(new MySqlParameter("s", null) { Direction = ParameterDirection.Output });

            p_extensiones.GetMethod("ConvertNamedParametersToPositionalParameters").Invoke(null, new object[] { v_comando });

            // Each @x use becomes its own "?", so positions and parameters stay one-to-one.
            Assert.Equal("SELECT ?, ?, ?, @z, 'a@b' INTO ?", v_comando.CommandText);
            // The repeated x becomes a second parameter with the same value, 1, pushing the output
            // parameter s from index 2 to index 3.
            Assert.Equal(new object[] { 1, "b", 1, null }, v_comando.Parameters.Cast<MySqlParameter>().Select(p => p.Value));
            // The input copies are renamed by position, while the output parameter keeps its name
            // and stays the same object, so its value can still be read after the call.
            Assert.Equal(new[] { "@parameter0", "@parameter1", "@parameter2", "s" }, v_comando.Parameters.Cast<MySqlParameter>().Select(p => p.ParameterName));
            Assert.Same(v_salida, v_comando.Parameters[3]);
        }
    }
}
