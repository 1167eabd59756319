using System;
using System.Data;
using System.Diagnostics;

namespace Dalrazo.Data
{
    /// <summary>
    /// Clase que contiene métodos de utilidades para operar contra una base de datos.
    /// </summary>
    public static class UtilidadesBd
    {
        /// <summary>
        /// Define una acción ejecutada dentro de una transacción sin retorno de valor.
        /// </summary>
        /// <param name="p_transaccion">Transacción asociada a la conexión actual</param>
        public delegate void Accion(IDbTransaction p_transaccion);


        /// <summary>
        /// Define una función que retorna un valor que será ejecutada dentro de una transacción.
        /// </summary>
        /// <typeparam name="TResultado">Tipo  de valor que retorna la función.</typeparam>
        /// <param name="p_transaccion">Transacción asociada a la conexión actual</param>
        /// <returns>El valor calculado por la función.</returns>
        public delegate TResultado Consulta<TResultado>(IDbTransaction p_transaccion);


        /// <summary>
        /// Ejecuta una acción en el seno de una transacción. Utilizará la conexión actual, pero será una conexión
        /// nueva si no hay una conexión activa.
        /// </summary>
        /// <param name="p_conexion">Conexión actual</param>
        /// <param name="p_accion">Acción a ejecutar dentro de la transacción</param>
        public static void Ejecutar(this IDbConnection p_conexion, Accion p_accion)
        {
            if (p_conexion == null)
                throw new ArgumentNullException(nameof(p_conexion));
            if (p_accion == null)
                throw new ArgumentNullException(nameof(p_accion));
            // This is true when the caller already opened the connection. In that case the caller
            // owns it and it is left open afterwards.
            bool estabaAbierta = (p_conexion.State & ConnectionState.Open) == ConnectionState.Open;
            if (!estabaAbierta)
            {
                Trace.WriteLine("Abriendo conexión con la base de datos...");
                // A connection opened here is closed in the finally block, whatever the outcome.
                p_conexion.Open();
            }

            try
            {
                //Commit o Rollback
                Trace.WriteLine("Iniciando nueva transacción...");
                // BeginTransaction sits outside the inner try. If it throws, no rollback is
                // attempted, but the finally block still closes a connection opened here.
                IDbTransaction transaccion = p_conexion.BeginTransaction();
                try
                {
                    //Realiza una acción y las actualiza en la base de datos (en caso de exito) o 
                    //Las deshace (en caso de error)
                    p_accion(transaccion);
                }
                catch
                {
                    // The rollback happens before the rethrow, so the caller sees the original
                    // exception. If Rollback itself throws, that exception replaces the original.
                    transaccion.Rollback();
                    Trace.WriteLine("Rollback! Se han deshecho los cambios!");
                    throw;
                }

                // The commit is reached only after the action returns normally. A failing Commit
                // propagates as it is.
                transaccion.Commit();
                Trace.WriteLine("Commit! Se han hecho permanentes los cambios");
            }
            finally
            {
                if (!estabaAbierta)
                {
                    p_conexion.Close();
                    Trace.WriteLine("Se ha cerrado la conexión con la base de datos...");
                }
            }
        }


        /// <summary>
        /// Ejecuta una función dentro de una transacción que retorna un valor.
        /// Utilizará la conexión actual, pero será una conexión nueva si no hay una conexión activa.
        /// </summary>
        /// <typeparam name="TResultado">Tipo del valor retornado por la función.</typeparam>
        /// <param name="p_conexion">Conexión actual</param>
        /// <param name="p_consulta">Función a ejecutar dentro de la transacción</param>
        /// <returns>Un valor del tipo TRESULTADO.</returns>
        public static TResultado EjecutarConsulta<TResultado>(this IDbConnection p_conexion, Consulta<TResultado> p_consulta)
        {
            // This is an alias for Ejecutar<TResultado>, with the same connection and transaction
            // rules.
            return p_conexion.Ejecutar(p_consulta);
        }

        /// <summary>
        /// Ejecuta una función dentro de una transacción que retorna un valor.
        /// Utilizará la conexión actual, pero será una conexión nueva si no hay una conexión activa.
        /// </summary>
        /// <typeparam name="TResultado">Tipo del valor retornado por la función.</typeparam>
        /// <param name="p_conexion">Conexión actual</param>
        /// <param name="p_consulta">Función a ejecutar dentro de la transacción</param>
        /// <returns>Un valor del tipo TRESULTADO.</returns>
        public static TResultado Ejecutar<TResultado>(this IDbConnection p_conexion, Consulta<TResultado> p_consulta)
        {
            if (p_conexion == null)
                throw new ArgumentNullException(nameof(p_conexion));
            if (p_consulta == null)
                throw new ArgumentNullException(nameof(p_consulta));

            bool estabaAbierta = (p_conexion.State & ConnectionState.Open) == ConnectionState.Open;
            if (!estabaAbierta)
            {
                p_conexion.Open();
                Trace.WriteLine("Abriendo conexión con la base de datos...");
            }

            // The result is returned only after a successful commit. Every failure path rethrows,
            // so it is never read unassigned.
            TResultado resultado;
            try
            {
                IDbTransaction transaccion = p_conexion.BeginTransaction();
                Trace.WriteLine("Iniciando nueva transacción...");
                try
                {
                    resultado = p_consulta(transaccion);
                }
                catch
                {
                    transaccion.Rollback();
                    Trace.WriteLine("Rollback! Se han deshecho los cambios!");
                    throw;
                }

                transaccion.Commit();
                Trace.WriteLine("Commit! Se han hecho permanentes los cambios");
            }
            finally
            {
                if (!estabaAbierta)
                {
                    p_conexion.Close();
                    Trace.WriteLine("Se ha cerrado la conexión con la base de datos...");
                }
            }

            return resultado;
        }
    }
}
