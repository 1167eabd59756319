using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Diagnostics;
using System.Linq;

namespace Dalrazo.Data
{
   // ~ Instancia de conexión a la base de datos //
   #region ConexionBd

   /// <summary> Conexión a la base de datos. </summary>
   public static class ConexionBd
   {
      #region Controladores

      /// <summary> Controladores disponibles para conectar con la base de datos. </summary>
      private static Dictionary<string, Func<string, string, string, Action<string>, IDbConnection>> controladores;

      /// <summary> Constructor. </summary>
      static ConexionBd()
      {
         // Provider names are matched case-insensitively, so the "controlador" setting may use any
         // casing. The managed Oracle driver is registered under the name UtilidadesConexion gives it.
         controladores = new Dictionary<string, Func<string, string, string, Action<string>, IDbConnection>>(StringComparer.OrdinalIgnoreCase);
         controladores.Add("oramanagedda", ConexionOracleManagedDataAccess.Conectar);

         // With no providers the Aggregate below is never reached. Aggregate without a seed throws
         // on an empty sequence, so this guard must stay ahead of it.
         if (!controladores.Any())
            Trace.WriteLine("No hay controladores disponibles para conectar con la base de datos.");
         else
            Trace.WriteLine($"Controladores disponibles:\n{controladores.Keys.Select(p_controlador => $"    {p_controlador}").Aggregate((a, b) => $"{a}\n{b}")}");
      }

      #endregion

      #region Funciones públicas

      /// <summary> Se conecta a la base de datos. </summary>
      /// <param name="p_usuario"> Nombre de usuario. </param>
      /// <param name="p_password"> Contraseña. </param>
      /// <param name="p_bd"> Cadena de conexión a la base de datos. </param>
      /// <param name="p_error"> Acción a realizar en caso de error. </param>
      /// <returns> Conexión a la base de datos. En caso de error se informa del mismo a través de 'p_error' y se devuelve null. </returns>
      public static IDbConnection Conectar(string p_usuario, string p_password, string p_bd, Action<string> p_error = null)
      {
         // Errors go to the console when the caller passes no handler, so every failure path below
         // can call p_error without a null check.
         p_error = p_error ?? Console.WriteLine;

         // Buscar controlador disponible para conectar con la base de datos
         var v_controlador = ConfigurationManager.AppSettings["controlador"];

         Func<string, string, string, Action<string>, IDbConnection> v_funcConectar = null;
         // With no "controlador" setting, the first registered provider is used. Dictionary order
         // is not guaranteed, so this is only predictable when exactly one provider is registered.
         if (string.IsNullOrEmpty(v_controlador))
         {
            v_funcConectar = controladores.Values.FirstOrDefault();
            // Reached when no provider is registered. The caller gets null, not an exception.
            if (v_funcConectar == null)
            {
               Trace.WriteLine("Ningún controlador disponible");
               p_error("Ningún controlador disponible");
               return null;
            }
         }
         else
         {
            // An unknown provider name is reported through p_error and returns null, not an
            // exception.
            if (!controladores.TryGetValue(v_controlador, out v_funcConectar))
            {
               Trace.WriteLine($"\"{v_controlador}\" no disponible. Comprueba que esté instalado en tu proyecto.");
               p_error($"\"{v_controlador}\" no disponible. Comprueba que esté instalado en tu proyecto.");
               return null;
            }
         }

         // Conectar con la base de datos con el controlador indicado
         var v_conexion = v_funcConectar(p_usuario, p_password, p_bd, p_error);

         // Only successful connections are traced. A failed provider has already reported its
         // error through p_error.
         Trace.WriteLineIf(v_conexion != null, $"Conectado a {p_usuario}@{p_bd}");

         return v_conexion;
      }

      /// <summary> Se conecta a la base de datos. </summary>
      /// <param name="p_usuario"> Nombre de usuario. </param>
      /// <param name="p_password"> Contraseña. </param>
      /// <param name="p_bd"> Cadena de conexión a la base de datos. </param>
      /// <param name="p_error"> Acción a realizar en caso de error. </param>
      /// <returns> Conexión a la base de datos. En caso de error se informa del mismo a través de 'p_error' y se finaliza el programa. </returns>
      public static IDbConnection ConectarOSalir(string p_usuario, string p_password, string p_bd, Action<string> p_error = null)
      {
         p_error = p_error ?? Console.WriteLine;

         // Passing the already defaulted p_error means Conectar reports the error itself, and this
         // method only adds the exit.
         var v_conexion = Conectar(p_usuario, p_password, p_bd, p_error);
         if (v_conexion == null)
         {
            Trace.WriteLine($"Imposible conectar con la base de datos.");
            // Exit code 2 marks a failed connection. The return after it is only there for the
            // compiler, because Exit does not return.
            Environment.Exit(2);
            return null;
         }

         return v_conexion;
      }

      #endregion

      #region Funciones privadas

      /// <summary>
      /// Calls to this method are compiled only when the LLAMADAS_BD symbol is defined. Without it,
      /// callers skip the whole check, including the NLS changes.
      /// </summary>
      [Conditional("LLAMADAS_BD")]
      public static void ComprobarConfiguracionConexion(IDbConnection p_conexion)
      {
         // The parameter names are quoted and joined into an IN list. Aggregate throws if the list
         // is empty, so callers must pass at least one name.
         Funcion._Func<IDbTransaction, string, IEnumerable<string>, IEnumerable<INlsXXXParameter>> v_selectParametros =
            Funcion.CrearSql<IEnumerable<INlsXXXParameter>, string, IEnumerable<string>>(p_conexion, (p_tabla, p_parametros) => $"SELECT PARAMETER, VALUE FROM {p_tabla} WHERE PARAMETER IN ({p_parametros.Select(p_parametro => $"'{p_parametro}'").Aggregate((a, b) => $"{a}, {b}")}) ORDER BY PARAMETER");

         #region NLS_XXX_PARAMETERS

         #region Modificación inicial (pero se hará cuando se ejecute la select de la transacción. Ver función Ejecutar)

         string[] v_parametros =
         {
            // Relacionados con SET_NLS en DBMS_SESSION
            "NLS_CALENDAR",
            "NLS_COMP",
            "NLS_CURRENCY",
            "NLS_DATE_FORMAT",
            "NLS_DATE_LANGUAGE",
            "NLS_DUAL_CURRENCY",
            "NLS_ISO_CURRENCY",
            "NLS_LANGUAGE",
            "NLS_LENGTH_SEMANTICS",
            "NLS_NCHAR_CONV_EXCP",
            "NLS_NUMERIC_CHARACTERS",
            "NLS_SORT",
            "NLS_TERRITORY",
            "NLS_TIMESTAMP_FORMAT",
            "NLS_TIMESTAMP_TZ_FORMAT",
            "NLS_TIME_FORMAT",
            "NLS_TIME_TZ_FORMAT",
         };

         // Only the application settings whose key exactly matches one of the names above are
         // applied. The match is case-sensitive, because Intersect uses the default string
         // comparer.
         var v_parametrosAModificar = ConfigurationManager.AppSettings.AllKeys.Intersect(v_parametros);
         INlsXXXParameter[] v_valoresInit;
         // When no NLS keys are configured, both the initial read and the changes are skipped, so
         // the session keeps the server's values.
         if (v_parametrosAModificar.Any())
         {
            Trace.WriteLine($"Valores predeterminados de \"nls_session_parameters\"");
            v_valoresInit = UtilidadesBd.Ejecutar(p_conexion, p_transaccion => v_selectParametros(p_transaccion, "nls_session_parameters", v_parametrosAModificar).ToArray());

            Trace.WriteLine($"Modificando parámetros \"nls_session_parameters\"");
            UtilidadesBd.Ejecutar(p_conexion, p_transaccion =>
            {
               foreach (var v_nombreParametro in v_parametrosAModificar)
               {
                  // A key that is present but has an empty value is skipped, so it cannot reset
                  // the parameter to an empty string.
                  if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings[v_nombreParametro]))
                  {
                     try
                     {
                        DBMS_SESSION__SET_NLS(p_transaccion, v_nombreParametro, ConfigurationManager.AppSettings[v_nombreParametro]);
                     }
                     catch
                     {
                        Trace.WriteLine($"No se pudo cambiar el valor de \"{v_nombreParametro}\"");
                     }
                  }
               }
            });
         }

         var v_trazaNls_ = ConfigurationManager.AppSettings["traza_nls_*_parameters"];
         // Tracing is enabled only by the value "si", in any casing. Any other value, or a missing
         // key, turns it off.
         if (!string.IsNullOrEmpty(v_trazaNls_) && string.Equals(v_trazaNls_, "si", StringComparison.OrdinalIgnoreCase))
         {
            Trace.WriteLine($"Valores de \"nls_session_parameters\"");
            v_valoresInit = UtilidadesBd.Ejecutar(p_conexion, p_transaccion => v_selectParametros(p_transaccion, "nls_session_parameters", v_parametros).ToArray());

            var v_sortValueInit = v_valoresInit.FirstOrDefault(p_parametro => p_parametro.PARAMETER == "NLS_SORT")?.VALUE;
            // A missing NLS_SORT row gives null, which also fails this comparison and triggers the
            // warning.
            if (!string.Equals(v_sortValueInit, "binary", StringComparison.OrdinalIgnoreCase))
            {
               var v_mensaje = $"El cliente no está bien configurado. El valor del parámetro \"NLS_SORT\" no es \"binary\".";
               Trace.WriteLine(v_mensaje);
            }

            Trace.WriteLine($"Valores de \"nls_instance_parameters\"");
            UtilidadesBd.Ejecutar(p_conexion, p_transaccion => v_selectParametros(p_transaccion, "nls_instance_parameters", v_parametros).ToArray());

            Trace.WriteLine($"Valores de \"nls_database_parameters\"");
            UtilidadesBd.Ejecutar(p_conexion, p_transaccion => v_selectParametros(p_transaccion, "nls_database_parameters", v_parametros).ToArray());
         }

         #endregion

         #endregion
      }

      /// <summary> Ejecuta un procedimiento almacenado en Oracle del paquete oficial DBMS_SESSION.SET_NLS </summary>
      /// <param name="p_param"> Nombre del parámetro. </param>
      /// <param name="p_value"> Valor del parámetro. </param>
      [Conditional("LLAMADAS_BD")]
      [DebuggerStepThrough]
      private static void DBMS_SESSION__SET_NLS(IDbTransaction p_transaccion, string p_param, string p_value)
      {
         // Se comprueba que se haya indicado la transacción
         if (p_transaccion == null)
            throw new ArgumentNullException(nameof(p_transaccion), "La transacción no puede ser nula");

         // Se prepara la sentencia
         using (var v_comando = p_transaccion.Connection.CreateCommand())
         {
            v_comando.Connection = p_transaccion.Connection;
            v_comando.Transaction = p_transaccion;
            v_comando.CommandType = CommandType.Text;
            // Single quotes in the value are doubled, so a value such as O'X is sent as 'O''X'.
            // The parameter name is inserted as is, so it must come from the fixed list.
            v_comando.CommandText = $"ALTER SESSION SET {p_param}='{p_value?.Replace("'", "''")}'";

            Trace.WriteLine($">>> ALTER SESSION SET {p_param}='{p_value}'");

            // Se lleva a cabo la petición a la base de datos
            var v_cronometro = Stopwatch.StartNew();
            try
            {
               v_comando.ExecuteNonQuery();
            }
            catch (Exception v_ex)
            {
               Trace.WriteLine($"Se ha producido el siguiente error: {Environment.NewLine}{v_ex.Message}{v_ex.StackTrace}");
               // The error is traced and then rethrown. The caller's catch decides whether to
               // continue with the next parameter.
               throw;
            }
            v_cronometro.Stop();

            Trace.WriteLine($"<<< ALTER SESSION SET {p_param}='{p_value}'   // Tiempo transcurrido: {v_cronometro.Elapsed.ToString()}");
         }
      }

      #endregion
   }

   #endregion
}
