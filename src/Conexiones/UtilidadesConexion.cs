/*
 * Maps provider names to connection validators: the static constructor fills a case-insensitive
 * table once, and ObtenerValidador looks a name up, using oledb when none is given and returning
 * null for unknown names.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace Dalrazo.Data.Conexiones
{
    /// <summary>
    /// Takes user, password and database name; the OLE DB and ODP.NET validators return null for a
    /// blank database name and throw when the open fails.
    /// </summary>
    public delegate IDbConnection ValidadorConexion(string usuario, string password, string bd);

    /// <summary>
    /// Clase utilidad para trabajar con las conexiones
    /// </summary>
    public static class UtilidadesConexion
    {
        static IDictionary<string, ValidadorConexion> validadores;

        static UtilidadesConexion()
        {
            // With this comparer, ODP.NET and odp.net find the same entry.
            var dic = new Dictionary<string, ValidadorConexion>(StringComparer.InvariantCultureIgnoreCase);

            dic.Add("oledb", ConexionOleDb.ValidarConexionOleDb);

            dic.Add("oraoledb", ConexionOraOleDb.ValidarConexionOraOleDb);

            dic.Add("odp.net", ConexionOdpNet.ValidarConexionOdpNet);
            dic.Add("odpnet", ConexionOdpNet.ValidarConexionOdpNet);

            dic.Add("oramanagedda", ConexionOraManagedDA.ValidarConexionOraManagedDA);

            validadores = dic;
        }

        public static ValidadorConexion ObtenerValidador(string proveedor)
        {
            if (String.IsNullOrEmpty(proveedor))
                proveedor = "oledb";

            ValidadorConexion validador;

            if (validadores.TryGetValue(proveedor, out validador))
                return validador;

            return null;
        }

    }
}
