/*
 * Pushes a null reference in generated IL and reports object as its type, so it fits where a
 * reference is expected.
 */
using System;
using System.Reflection.Emit;

namespace Dalrazo.Data.Bd.Expresiones
{
    /// <summary>
    /// Expresion para la referencia nula
    /// </summary>
    internal class ConstanteNulo : IExpresion
    {
        public Type Tipo
        {
            get { return typeof(object); }
        }

        public void Obtener(ILGenerator p_codigo)
        {
            p_codigo.Emit(OpCodes.Ldnull);
        }
    }
}
