using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using System.Resources;
using System.Runtime.Serialization;

namespace Dalrazo.Data
{
    /// <summary>
    /// Excepción que informa de un error en la fachada de acceso a datos.
    /// </summary>
    [Serializable]
    public class DalrazoException : Exception
    {
        /// <summary>
        /// Gestiona los recursos que contiene los mensajes de error mostrados por la aplicación.
        /// </summary>
        private static readonly Dictionary<string, ResourceManager> recursos = new Dictionary<string, ResourceManager>();

        /// <summary>
        /// Función donde se ha producido la excepción.
        /// </summary>
        public string Funcion { get; private set; }

        /// <summary>
        /// Recurso donde se encuentra el idioma que el usuario podrá leer en su lengua.
        /// </summary>
        public string Recurso { get; private set; }
      /// <summary>
      /// Crea una nueva instancia de la excepción a apartir del ensamblado que está ejecutándose.
      /// </summary>
      /// <param name="p_mensaje">Mensaje de error.</param>
      /// <param name="p_funcion">Función de la fachada en donde se ha producido la excepción.</param>
      /// <param name="p_ensamblado">Ensamblado desde donde se invoca a la excepción</param>
      /// <returns>Una nueva excepción de tipo DalrazoException </returns>
      public static DalrazoException Crear(string p_mensaje,  string p_funcion, Assembly p_ensamblado)
      {
         // The text is resolved like this. A message "#id:text" looks up "id" in the resource
         // named after the function. "text" is used if the lookup yields nothing.
         string identificador, valor;
         // Se obtiene el mensaje (valor)
         Interpretar(p_mensaje, out identificador, out valor);
         // With no identifier or no assembly, no resource is looked up. The parsed text is used as
         // it is, even when it is null or empty.
         if (string.IsNullOrEmpty(identificador) || p_ensamblado == null)
            return new DalrazoException(valor, p_funcion);
         else
         {
            // For example, the function "Bussines.FuncionGenerica" gives the resource name
            // "Bussines".
            string nombreGestor = ObtenerNombreRecurso(p_funcion);
            ResourceManager recurso;
            // Managers are cached by resource name only. The first assembly that asks for a name
            // decides which manifest that name reads from, for every later call. The cache is
            // shared by all threads, so it is read and filled under its lock.
            lock (recursos)
            if (!recursos.TryGetValue(nombreGestor, out recurso))
            {
               string namespaceActual = p_ensamblado.GetName().Name;
               // The base name is the assembly's simple name plus the resource name, for example
               // "MiEnsamblado.Bussines".
               recurso = new ResourceManager(namespaceActual + "." + nombreGestor, p_ensamblado);
               recursos.Add(nombreGestor, recurso);
            }

            try
            {
               // GetString returns null for an unknown key. Only a non-empty translation replaces
               // the fallback text.
               string valorNuevo = recurso.GetString(identificador);
               if(!string.IsNullOrEmpty(valorNuevo))
                  valor = valorNuevo;
            }
            catch (MissingManifestResourceException)
            {
               // El recurso no existe, se utilizará el mensaje sin traducir
            }
            DalrazoException excepcion = new DalrazoException(valor, p_funcion);
            return excepcion;
         }
      }

        /// <summary>
        /// Inicializa una nueva instancia de la clase.
        /// </summary>
        /// <param name="p_mensaje">Mensaje de la excepción.</param>
        /// <param name="p_funcion">Función en la que se ha producido el error.</param>
        public DalrazoException(string p_mensaje, string p_funcion) : base(p_mensaje)
        {
            Funcion = p_funcion;
        }

        /// <summary>
        /// Inicializa una nueva instancia de la clase.
        /// </summary>
        /// <param name="p_mensaje">Mensaje de la excepción.</param>
        /// <param name="p_funcion">Función en la que se ha producido el error.</param>
        /// <param name="p_origen">Excepción origen.</param>
        public DalrazoException(string p_mensaje, string p_funcion, Exception p_origen) : base(p_mensaje, p_origen)
        {
            Funcion = p_funcion;
        }

        /// <summary>
        /// Inicializa una nueva instancia de la clase.
        /// </summary>
        /// <param name="p_info">Información de serialización.</param>
        /// <param name="p_contexto">Contexto de serialización.</param>
        protected DalrazoException(SerializationInfo p_info, StreamingContext p_contexto) : base(p_info, p_contexto)
        { }

      /// <summary>
      /// Proporciona el nombre del recurso a partir de la función, utilizado para obtener el mensaje.
      /// </summary>
      private static string ObtenerNombreRecurso(String p_funcion)
      {
         string res;
         // Only the text before the first dot is kept, so "A.B.C" gives "A". p_funcion must not be
         // null here.
         if (p_funcion.Contains("."))
            // Puede haber funciones agrupadas por clase (p.e. Bussines.FuncionGenerica) que agrupan un recurso (Bussines)
            res = p_funcion.Substring(0, p_funcion.IndexOf('.'));
         else
            res = p_funcion;
         return res;
      }


      /// <summary>
      /// Si el mensaje es de la forma #xx:yyyyyy entonces 
      ///  --> p_recurso será xx y p_mensaje será yyyyyy
      /// En caso contrario 
      ///  --> p_mensaje contendrá el texto
      /// </summary>
      /// <param name="p_mensajeRecibido">Mensaje recibido</param>
      /// <param name="p_recurso">Identificador del recurso</param>
      /// <param name="p_mensaje">Texto del mensaje</param>
      private static void Interpretar(string p_mensajeRecibido, out string p_recurso, out string p_mensaje)
        {
            // Some examples: "#E01:Sin datos" gives recurso "E01" and mensaje "Sin datos". "#E01"
            // gives recurso "E01" and mensaje "". "#:x" gives an empty recurso, which Crear treats
            // as no identifier. Only the first colon splits the message, so the text may contain
            // more colons.
            if (!string.IsNullOrEmpty(p_mensajeRecibido))
            {
                if (p_mensajeRecibido.StartsWith("#"))
                {
                    int separador = p_mensajeRecibido.IndexOf(':');
                    if (separador == -1)
                    {
                        p_recurso = p_mensajeRecibido.Substring(1);
                        p_mensaje = "";
                    }
                    else
                    {
                        p_recurso = p_mensajeRecibido.Substring(1, separador - 1);
                        p_mensaje = p_mensajeRecibido.Substring(separador + 1);
                    }
                }
                else
                {
                    p_recurso = null;
                    p_mensaje = p_mensajeRecibido;
                }
            }
            else
            {
                p_recurso = null;
                p_mensaje = p_mensajeRecibido;
            }
        }
    }
}
