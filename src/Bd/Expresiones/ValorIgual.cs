/*
 * Compares two IL values with Ceq, leaving 1 if they are equal and 0 if not.
 */
using System;
using System.Reflection.Emit;

namespace Dalrazo.Data.Bd.Expresiones
{
    /// <summary>
    /// Expresion que compara dos valores
    /// </summary>
    internal class ValorIgual : IExpresion
    {
        IExpresion izquierda;
        IExpresion derecha;

        public Type Tipo
        {
            get { return typeof(bool); }
        }

        public ValorIgual(IExpresion p_izquierda, IExpresion p_derecha)
        {
            this.izquierda = p_izquierda;
            this.derecha = p_derecha;
        }

        public void Obtener(ILGenerator p_codigo)
        {
            // Left is pushed before right. Ceq compares the raw stack values, so references are
            // compared by identity, not by Equals.
            izquierda.Obtener(p_codigo);
            derecha.Obtener(p_codigo);
            p_codigo.Emit(OpCodes.Ceq);
        }
    }
}
