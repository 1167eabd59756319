using System;
using System.Data;
using System.Diagnostics;
using Oracle.ManagedDataAccess.Client;

namespace Dalrazo.Data
{
   /// <summary> Funciones necesarias para conectar con la base de datos OracleManagedDataAccess. </summary>
   public static class ConexionOracleManagedDataAccess
   {
      #region Funciones públicas

      /// <summary> Se conecta a la base de datos. </summary>
      /// <param name="p_usuario"> Nombre de usuario. </param>
      /// <param name="p_password"> Contraseña. </param>
      /// <param name="p_bd"> Cadena de conexión a la base de datos. </param>
      /// <param name="p_error"> Acción a realizar en caso de error. </param>
      /// <returns> Conexión a la base de datos. En caso de error se informa del mismo a través de 'p_error' y se devuelve null. </returns>
      public static IDbConnection Conectar(string p_usuario, string p_password, string p_bd, Action<string> p_error = null)
      {
         p_error = p_error ?? Console.WriteLine;

         Trace.WriteLine($"[{nameof(ConexionOracleManagedDataAccess)}] Conectando a la base de datos");

         if (string.IsNullOrEmpty(p_bd))
         {
            Trace.WriteLine("No se indicó base de datos");
            p_error("No se indicó base de datos");
            return null;
         }

         var v_builder = new OracleConnectionStringBuilder();
         v_builder.UserID = p_usuario;
         v_builder.Password = p_password;
         v_builder.DataSource = p_bd;

         return Conectar(v_builder.ConnectionString, p_error);
      }

      /// <summary> Se conecta a la base de datos. </summary>
      /// <param name="p_usuario"> Nombre de usuario. </param>
      /// <param name="p_password"> Contraseña. </param>
      /// <param name="p_bd"> Cadena de conexión a la base de datos. </param>
      /// <param name="p_error"> Acción a realizar en caso de error. </param>
      /// <returns> Conexión a la base de datos. En caso de error se informa del mismo a través de 'p_error' y se devuelve null. </returns>
      public static IDbConnection Conectar(string p_cadenaConexion, string p_usuario, string p_password, string p_bd, Action<string> p_error = null)
      {
         p_error = p_error ?? Console.WriteLine;

         Trace.WriteLine($"[{nameof(ConexionOracleManagedDataAccess)}] Conectando a la base de datos");

         // The caller's string is a composite format: {0} is the user, {1} the password and {2}
         // the database. Literal braces in it must be doubled.
         var v_conexionString = string.Format(p_cadenaConexion, p_usuario, p_password, p_bd);

         return Conectar(v_conexionString, p_error);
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

         var v_conexion = Conectar(p_usuario, p_password, p_bd, p_error);
         if (v_conexion == null)
         {
            Trace.WriteLine($"Imposible conectar con la base de datos.");
            Environment.Exit(2);
            return null;
         }

         return v_conexion;
      }

      /// <summary> Se conecta a la base de datos. </summary>
      /// <param name="p_usuario"> Nombre de usuario. </param>
      /// <param name="p_password"> Contraseña. </param>
      /// <param name="p_bd"> Cadena de conexión a la base de datos. </param>
      /// <param name="p_error"> Acción a realizar en caso de error. </param>
      /// <returns> Conexión a la base de datos. En caso de error se informa del mismo a través de 'p_error' y se finaliza el programa. </returns>
      public static IDbConnection ConectarOSalir(string p_cadenaConexion, string p_usuario, string p_password, string p_bd, Action<string> p_error = null)
      {
         p_error = p_error ?? Console.WriteLine;

         var v_conexion = Conectar(p_cadenaConexion, p_usuario, p_password, p_bd, p_error);
         if (v_conexion == null)
         {
            Trace.WriteLine($"Imposible conectar con la base de datos.");
            Environment.Exit(2);
            return null;
         }

         return v_conexion;
      }

      #endregion

      #region Funciones privadas

      private static IDbConnection Conectar(string p_cadenaConexion, Action<string> p_error)
      {
         // The connection is opened only as a test and then closed. The caller receives it closed
         // and must open it again before use.
         var v_conexion = new OracleConnection(p_cadenaConexion);

         try
         {
            v_conexion.Open();
         }
         catch (Exception v_ex)
         {
            Trace.WriteLine($"[{v_ex.GetType().Name}] {v_ex.Message}\n{v_ex.StackTrace}");
            // On failure the connection is disposed here, because it is never handed to the
            // caller.
            v_conexion.Dispose();
            p_error(v_ex.Message);
            return null;
         }
         v_conexion.Close();

         // This runs after Close, so the NLS check and its changes work through
         // UtilidadesBd.Ejecutar rather than through the session opened above.
         ConexionBd.ComprobarConfiguracionConexion(v_conexion);

         return v_conexion;
      }

      #endregion
   }
}
