/*
 * Validates Oracle credentials through OLE DB with the MSDAORA.1 provider, tracing before and
 * after the open; a blank database name returns null, a failed open disposes and rethrows, and
 * success returns it closed.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.Data.OleDb;

namespace Dalrazo.Data.Conexiones
{

    internal static class ConexionOleDb
    {
        public static IDbConnection ValidarConexionOleDb(string usuario, string password, string bd)
        {
            if (String.IsNullOrEmpty(bd))
                return null;

            OleDbConnectionStringBuilder sb = new OleDbConnectionStringBuilder();
            sb.Provider = "MSDAORA.1";
            // OleDbConnectionStringBuilder has no typed properties for these keys, so they are set
            // through the indexer.
            sb["user id"] = usuario;
            sb["password"] = password;
            sb.DataSource = bd;

            OleDbConnection conexion = new OleDbConnection(sb.ConnectionString);
            try
            {
                Trace.WriteLine("Conectando con la base de datos");
                conexion.Open();
                Trace.WriteLine("Conectado");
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
