using System;
using System.Configuration;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using MySqlConnector;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Dalrazo.Data.Tests
{
    /// <summary> Cuenta y base de datos de las pruebas (App.config), y ayudas comunes. </summary>
    public static class Entorno
    {
        public static readonly string Usuario = ConfigurationManager.AppSettings["usuario"];
        public static readonly string Password = ConfigurationManager.AppSettings["password"];
        public static readonly string Bd = ConfigurationManager.AppSettings["bd"];

        /// <summary> Conexión de MySqlConnector a la misma base de datos (servidor:puerto/base de datos). </summary>
        public static IDbConnection ConexionMySql()
        {
            var v_partes = Bd.Split(':', '/');
            return new MySqlConnection($"Server={v_partes[0]};Port={v_partes[1]};Database={v_partes[2]};User ID={Usuario};Password={Password}");
        }

        /// <summary> Cambia un ajuste de la aplicación en la configuración que Mono guarda ya leída; null lo quita. </summary>
        public static void Configurar(string p_clave, string p_valor)
        {
            var v_sistema = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
            var v_ajustes = ((Configuration)v_sistema.GetType().GetProperty("Configuration", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(v_sistema)).AppSettings.Settings;
            v_ajustes.Remove(p_clave);
            if (p_valor != null)
                v_ajustes.Add(p_clave, p_valor);
        }

        /// <summary> Ejecuta la acción y devuelve lo que escribe en la traza. </summary>
        public static string Traza(Action p_accion)
        {
            var v_texto = new StringWriter();
            var v_escucha = new TextWriterTraceListener(v_texto);
            Trace.Listeners.Add(v_escucha);
            try
            {
                p_accion();
            }
            finally
            {
                Trace.Listeners.Remove(v_escucha);
            }
            return v_texto.ToString();
        }
    }
}
