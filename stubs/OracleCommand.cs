// Stand-in for Oracle's managed client (Oracle.ManagedDataAccess): commands and parameters run on
// MariaDB through MySqlConnector. Only the members the library uses.
using System;
using System.Collections;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using MySqlConnector;
using Oracle.ManagedDataAccess.Types;

namespace Oracle.ManagedDataAccess.Client
{
    /// <summary> Tipos de parámetro de Oracle: sólo el cursor. Un parámetro nuevo no es cursor. </summary>
    public enum OracleDbType
    {
        RefCursor = 1,
    }

    public class OracleParameter : IDbDataParameter
    {
        public OracleDbType OracleDbType { get; set; }
        public DbType DbType { get; set; }
        public ParameterDirection Direction { get; set; } = ParameterDirection.Input;
        public bool IsNullable { get { return true; } }
        public string ParameterName { get; set; }
        public string SourceColumn { get; set; }
        public DataRowVersion SourceVersion { get; set; }
        public object Value { get; set; }
        public byte Precision { get; set; }
        public byte Scale { get; set; }
        public int Size { get; set; }
    }

    public class OracleParameterCollection : ArrayList, IDataParameterCollection
    {
        public object this[string p_nombre]
        {
            get { return this[IndexOf(p_nombre)]; }
            set { this[IndexOf(p_nombre)] = value; }
        }

        public bool Contains(string p_nombre) { return IndexOf(p_nombre) >= 0; }
        public int IndexOf(string p_nombre) { return Array.FindIndex(ToArray(), p => ((OracleParameter)p).ParameterName == p_nombre); }
        public void RemoveAt(string p_nombre) { RemoveAt(IndexOf(p_nombre)); }
    }

    /// <summary>
    /// Los textos se ejecutan tal cual, salvo ALTER SESSION SET NLS_X='v', que guarda el valor para la sesión
    /// (vista nls_session_parameters). Los procedimientos se ejecutan con sus parámetros por nombre; el de
    /// salida de tipo RefCursor no se envía: el procedimiento se lee y ese parámetro recibe el cursor de sus filas.
    /// </summary>
    public class OracleCommand : IDbCommand
    {
        private static readonly Regex alterSession = new Regex(@"^\s*ALTER\s+SESSION\s+SET\s+(\w+)\s*=\s*'(.*)'\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);

        private readonly OracleParameterCollection parametros = new OracleParameterCollection();
        private MySqlCommand comando;

        internal OracleCommand(OracleConnection p_conexion)
        {
            Connection = p_conexion;
        }

        public IDbConnection Connection { get; set; }
        public IDbTransaction Transaction { get; set; }
        public string CommandText { get; set; }
        /// <summary>
        /// The value set here is never passed to the MySqlCommand built in Preparar, so it has no
        /// effect in this stub, unlike ODP.NET, where it limits how long a command may run.
        /// </summary>
        public int CommandTimeout { get; set; }
        public CommandType CommandType { get; set; } = CommandType.Text;
        public IDataParameterCollection Parameters { get { return parametros; } }
        public UpdateRowSource UpdatedRowSource { get; set; }

        public IDbDataParameter CreateParameter() { return new OracleParameter(); }
        /// <summary>
        /// Cancel and ExecuteScalar throw NotSupportedException in this stub, unlike ODP.NET's
        /// OracleCommand, which cancels a running command and returns the first column of the first
        /// row.
        /// </summary>
        public void Cancel() { throw new NotSupportedException(); }
        public void Prepare() { throw new NotSupportedException(); }
        public object ExecuteScalar() { throw new NotSupportedException(); }
        public IDataReader ExecuteReader() { return ExecuteReader(CommandBehavior.Default); }
        public IDataReader ExecuteReader(CommandBehavior p_comportamiento) { return Preparar(CommandType, CommandText, parametros.Cast<OracleParameter>().ToArray()).ExecuteReader(p_comportamiento); }

        public int ExecuteNonQuery()
        {
            var v_alter = alterSession.Match(CommandText);
            if (CommandType == CommandType.Text && v_alter.Success)
            {
                var v_parametros = new[]
                {
                    new OracleParameter { ParameterName = "parametro", DbType = DbType.String, Value = v_alter.Groups[1].Value.ToUpperInvariant() },
                    new OracleParameter { ParameterName = "valor", DbType = DbType.String, Value = v_alter.Groups[2].Value.Replace("''", "'") },
                };
                return Preparar(CommandType.Text, "REPLACE INTO nls_sesion (SESION, PARAMETER, VALUE) VALUES (CONNECTION_ID(), @parametro, @valor)", v_parametros).ExecuteNonQuery();
            }

            var v_cursor = parametros.Cast<OracleParameter>().FirstOrDefault(p => p.OracleDbType == OracleDbType.RefCursor && p.Direction == ParameterDirection.Output);
            if (CommandType == CommandType.StoredProcedure && v_cursor != null)
            {
                // Oracle enlaza por posición: el procedimiento se llama con los demás parámetros en su orden
                var v_entrada = parametros.Cast<OracleParameter>().Where(p => p != v_cursor).ToArray();
                var v_llamada = string.Format("CALL {0}({1})", CommandText, string.Join(", ", v_entrada.Select((p, i) => "@p" + i)));
                for (int i = 0; i < v_entrada.Length; i++)
                    v_entrada[i] = new OracleParameter { ParameterName = "p" + i, DbType = v_entrada[i].DbType, Value = v_entrada[i].Value };
                v_cursor.Value = new OracleRefCursor(Preparar(CommandType.Text, v_llamada, v_entrada).ExecuteReader());
                return -1;
            }

            var v_todos = parametros.Cast<OracleParameter>().ToArray();
            var v_resultado = Preparar(CommandType, CommandText, v_todos).ExecuteNonQuery();
            for (int i = 0; i < v_todos.Length; i++)
            {
                if (v_todos[i].Direction != ParameterDirection.Input)
                    v_todos[i].Value = comando.Parameters[i].Value;
            }
            return v_resultado;
        }

        public void Dispose()
        {
            if (comando != null)
                comando.Dispose();
        }

        private MySqlCommand Preparar(CommandType p_tipo, string p_texto, OracleParameter[] p_parametros)
        {
            Dispose();
            var v_transaccion = (OracleTransaction)Transaction;
            comando = new MySqlCommand(p_texto, ((OracleConnection)Connection).conexion, v_transaccion == null ? null : v_transaccion.transaccion) { CommandType = p_tipo };
            foreach (var v_parametro in p_parametros)
            {
                comando.Parameters.Add(new MySqlParameter
                {
                    ParameterName = v_parametro.ParameterName,
                    DbType = v_parametro.DbType,
                    Direction = v_parametro.Direction,
                    Size = v_parametro.Size,
                    Precision = v_parametro.Precision,
                    Scale = v_parametro.Scale,
                    Value = v_parametro.Value,
                });
            }
            return comando;
        }
    }
}
