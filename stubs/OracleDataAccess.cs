// Stand-in for Oracle's unmanaged client (Oracle.DataAccess): the managed stand-in's connection and
// connection string under this client's type names.
namespace Oracle.DataAccess.Client
{
    public class OracleConnectionStringBuilder : Oracle.ManagedDataAccess.Client.OracleConnectionStringBuilder
    {
    }

    public class OracleConnection : Oracle.ManagedDataAccess.Client.OracleConnection
    {
        public OracleConnection(string p_cadenaConexion)
            : base(p_cadenaConexion)
        {
        }
    }
}
