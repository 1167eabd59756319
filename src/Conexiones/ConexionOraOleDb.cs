/*
 * Validates Oracle credentials through OLE DB with the OraOLEDB.Oracle.1 provider; a blank
 * database name returns null, a failed open disposes the connection and rethrows the original
 * error, and success returns the connection closed.
 */
using System;
using System.Data;
using System.Data.OleDb;

namespace Dalrazo.Data.Conexiones
{
    internal static class ConexionOraOleDb
    {
        public static IDbConnection ValidarConexionOraOleDb(string usuario, string password, string bd)
        {
            if (String.IsNullOrEmpty(bd))
                return null;

            OleDbConnectionStringBuilder sb = new OleDbConnectionStringBuilder();
            sb.Provider = "OraOLEDB.Oracle.1";
            sb["user id"] = usuario;
            sb["password"] = password;
            sb.DataSource = bd;

            OleDbConnection conexion = new OleDbConnection(sb.ConnectionString);
            try
            {
                conexion.Open();
            }
            catch (Exception)
            {
                conexion.Dispose();

                throw;
            }
            conexion.Close();

            return conexion;
        }
    }
}
