using System;
using System.Reflection.Emit;

namespace Dalrazo.Data.Bd.Expresiones
{
    /// <summary>
    /// Expresion que convierte un valor de Bd en un texto de Net
    /// </summary>
    /// <remarks>
    /// Convert.ToString da '' para DBNull (null equivale a '' en Bd)
    /// </remarks>
    internal class ValorBdAString : IExpresion
    {
        IExpresion valor;

        public Type Tipo
        {
            get { return typeof(string); }
        }

        public ValorBdAString(IExpresion p_valor)
        {
            this.valor = p_valor;
        }

        public void Obtener(ILGenerator p_codigo)
        {
            valor.Obtener(p_codigo);
            p_codigo.Emit(OpCodes.Call, typeof(Convert).GetMethod("ToString", new[] { typeof(object) }));
        }
    }
}
