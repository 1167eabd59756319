/*
 * Holds a string fixed at construction and emits it as an inline literal, so the generated code
 * pushes that same string each time it runs.
 */
using System;
using System.Reflection.Emit;

namespace Dalrazo.Data.Bd.Expresiones
{
    /// <summary>
    /// Expresion para un texto constante
    /// </summary>
    internal class ConstanteTexto : IExpresion
    {
        string valor;

        public Type Tipo
        {
            get { return typeof(string); }
        }

        public ConstanteTexto(string p_valor)
        {
            this.valor = p_valor;
        }

        public void Obtener(ILGenerator p_codigo)
        {
            p_codigo.Emit(OpCodes.Ldstr, valor);
        }
    }
}
