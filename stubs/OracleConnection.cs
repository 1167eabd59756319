// Stand-in for Oracle's managed client (Oracle.ManagedDataAccess): plays the Oracle client and server
// by handing each call on to MariaDB through MySqlConnector. Only the members the library uses.
using System.Data;
using System.Data.Common;
using System.Text.RegularExpressions;
using MySqlConnector;

namespace Oracle.ManagedDataAccess.Client
{
    /// <summary> Cadena de conexión con las claves "User Id", "Password" y "Data Source". </summary>
    public class OracleConnectionStringBuilder : DbConnectionStringBuilder
    {
        public string UserID { get { return Leer("User Id"); } set { this["User Id"] = value; } }
        public string Password { get { return Leer("Password"); } set { this["Password"] = value; } }
        public string DataSource { get { return Leer("Data Source"); } set { this["Data Source"] = value; } }

        private string Leer(string p_clave)
        {
            object v_valor;
            return TryGetValue(p_clave, out v_valor) ? (string)v_valor : "";
        }
    }

    /// <summary> Conexión cuyo origen de datos (servidor:puerto/base de datos) es un servidor MariaDB. </summary>
    public class OracleConnection : IDbConnection
    {
        internal readonly MySqlConnection conexion;

        public OracleConnection(string p_cadenaConexion)
        {
            var v_cadena = new OracleConnectionStringBuilder { ConnectionString = p_cadenaConexion };
            var v_origen = Regex.Match(v_cadena.DataSource, @"^([^:/]*)(?::(\d+))?/(.*)$");
            var v_mysql = new MySqlConnectionStringBuilder { Server = v_origen.Groups[1].Value, Database = v_origen.Groups[3].Value, UserID = v_cadena.UserID, Password = v_cadena.Password };
            if (v_origen.Groups[2].Success)
                v_mysql.Port = uint.Parse(v_origen.Groups[2].Value);
            conexion = new MySqlConnection(v_mysql.ConnectionString);
            ConnectionString = p_cadenaConexion;
        }

        public string ConnectionString { get; set; }
        public int ConnectionTimeout { get { return conexion.ConnectionTimeout; } }
        public string Database { get { return conexion.Database; } }
        public ConnectionState State { get { return conexion.State; } }

        public void Open() { conexion.Open(); }
        public void Close() { conexion.Close(); }
        public void Dispose() { conexion.Dispose(); }
        public void ChangeDatabase(string p_baseDatos) { conexion.ChangeDatabase(p_baseDatos); }
        public IDbCommand CreateCommand() { return new OracleCommand(this); }
        public IDbTransaction BeginTransaction() { return new OracleTransaction(this, conexion.BeginTransaction()); }
        public IDbTransaction BeginTransaction(IsolationLevel p_nivel) { return new OracleTransaction(this, conexion.BeginTransaction(p_nivel)); }
    }

    /// <summary> Transacción cuya conexión es la OracleConnection que la inició. </summary>
    public class OracleTransaction : IDbTransaction
    {
        internal readonly MySqlTransaction transaccion;

        internal OracleTransaction(OracleConnection p_conexion, MySqlTransaction p_transaccion)
        {
            Connection = p_conexion;
            transaccion = p_transaccion;
        }

        public IDbConnection Connection { get; private set; }
        public IsolationLevel IsolationLevel { get { return transaccion.IsolationLevel; } }

        public void Commit() { transaccion.Commit(); }
        public void Rollback() { transaccion.Rollback(); }
        public void Dispose() { transaccion.Dispose(); }
    }
}
