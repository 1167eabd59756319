/*
 * Delegates validation to ConexionOracleManagedDataAccess.Conectar, passing null as its fourth
 * argument, and returns the connection it produces.
 */
using System;
using System.Data;

namespace Dalrazo.Data.Conexiones
{
    internal static class ConexionOraManagedDA
    {
        public static IDbConnection ValidarConexionOraManagedDA(string p_usuario, string p_password, string p_bd)
        {
            IDbConnection conexion = ConexionOracleManagedDataAccess.Conectar(p_usuario, p_password, p_bd, null);
            return conexion;
        }
    }
}
