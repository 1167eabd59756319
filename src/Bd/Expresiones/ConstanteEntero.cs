/*
 * Pushes a fixed int onto the IL evaluation stack each time Obtener is called.
 */
using System;
using System.Reflection.Emit;

namespace Dalrazo.Data.Bd.Expresiones
{
    /// <summary>
    /// Expresion para un entero constante
    /// </summary>
    internal class ConstanteEntero : IExpresion
    {
        int valor;

        public Type Tipo
        {
            get { return typeof(int); }
        }

        public ConstanteEntero(int p_valor)
        {
            this.valor = p_valor;
        }

        public void Obtener(ILGenerator p_codigo)
        {
            // Ldc_I4 carries a full 32-bit operand, so any int value, including negatives, fits in
            // one instruction.
            p_codigo.Emit(OpCodes.Ldc_I4, valor);
        }
    }
}
