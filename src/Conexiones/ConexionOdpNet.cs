/*
 * Validates Oracle credentials through ODP.NET by opening a connection once; a blank database name
 * returns null, a failed open disposes the connection and rethrows, and success returns it closed.
 */
using System;
using System.Data;
using Oracle.DataAccess.Client;

namespace Dalrazo.Data.Conexiones
{

    internal static class ConexionOdpNet
    {
        public static IDbConnection ValidarConexionOdpNet(string usuario, string password, string bd)
        {
            if (String.IsNullOrEmpty(bd))
                return null;

            OracleConnectionStringBuilder sb = new OracleConnectionStringBuilder();
            sb.UserID = usuario;
            sb.Password = password;
            sb.DataSource = bd;

            IDbConnection conexion = new OracleConnection(sb.ConnectionString);
            try
            {
                conexion.Open();
            }
            catch (Exception)
            {
                conexion.Dispose();

                throw;
            }
            // Closing instead of disposing keeps the object usable, so the caller can open it
            // again.
            conexion.Close();

            return conexion;
        }
    }
}
