using System;
using System.Reflection.Emit;

namespace Dalrazo.Data.Bd.Expresiones
{
    /// <summary>
    /// Especificar el comportamiento de una expresion de valor
    /// </summary>
    /// <remarks>
    /// Una sentencia de valor evalua una operacion y devuelve un valor o direccion
    /// </remarks>
    internal interface IExpresion
    {
        /// <summary>
        /// Tipo de la expresion (aquel de su valor o direccion)
        /// </summary>
        Type Tipo { get; }

        /// <summary>
        /// Obtiene el valor de la expresion
        /// </summary>
        /// <param name="p_codigo">Generador de codigo</param>
        void Obtener(ILGenerator p_codigo);
    }
}
