/*
 * Negates a boolean in IL by comparing it with zero.
 */
using System;
using System.Reflection.Emit;

namespace Dalrazo.Data.Bd.Expresiones
{
    /// <summary>
    /// Expresion que niega un valor lógico
    /// </summary>
    internal class ValorNo : IExpresion
    {
        IExpresion valor;

        public Type Tipo
        {
            get { return typeof(bool); }
        }

        public ValorNo(IExpresion p_valor)
        {
            this.valor = p_valor;
        }

        public void Obtener(ILGenerator p_codigo)
        {
            valor.Obtener(p_codigo);
            // Ceq with 0 gives 1 only for an input of 0; an input of 1, or any other nonzero
            // value, gives 0.
            p_codigo.Emit(OpCodes.Ldc_I4_0);
            p_codigo.Emit(OpCodes.Ceq);
        }
    }
}
