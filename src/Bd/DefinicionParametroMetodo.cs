using System;

namespace Dalrazo.Data.Bd
{
    /// <summary>
    /// Información de un parámetro de un método.
    /// </summary>
    class DefinicionParametroMetodo
    {
        /// <summary>
        /// Parámetro de lista vacía.
        /// </summary>
        public static readonly DefinicionParametroMetodo[] ParametrosVacios= new DefinicionParametroMetodo[0];
      

        /// <summary>
        /// Crea un nuevo objeto DefinicionParametroMetodo.
        /// </summary>
        /// <param name="p_nombre">Nombre del parámetro</param>
        /// <param name="p_tipo">Tipo del parámetro</param>
        /// <param name="p_deEntrada">Indica si el parámetro es de entrada</param>
        /// <param name="p_deSalida">Indica si el parámetro es de salida</param>
        public DefinicionParametroMetodo(string p_nombre, Type p_tipo, bool p_deEntrada, bool p_deSalida)
        {
            // DeEntrada and DeSalida become the In and Out parameter attributes when the method is
            // generated.
            Nombre = p_nombre;
            Tipo = p_tipo;
            DeEntrada = p_deEntrada;
            DeSalida = p_deSalida;
        }

        /// <summary>
        /// Proporciona el nombre del parámetro.
        /// </summary>
        public string Nombre { get; private set; }

        /// <summary>
        /// Proporciona el tipo del parámetro.
        /// </summary>
        public Type Tipo { get; private set; }

        /// <summary>
        /// Proporciona un valor que indica si el parámetro es de entrada.
        /// </summary>
        public bool DeEntrada { get; private set; }

        /// <summary>
        /// Proporciona un valor que indica si el parámetro es de salida.
        /// </summary>
        public bool DeSalida { get; private set; }
    }
}
