using System;
using System.Reflection.Emit;

namespace Dalrazo.Data.Bd.Expresiones
{
    /// <summary>
    /// Expresion que convierte un valor en una referencia (object), empaquetándolo si es un tipo valor
    /// </summary>
    internal class ValorBoxing : IExpresion
    {
        IExpresion valor;

        public Type Tipo
        {
            get { return typeof(object); }
        }

        public ValorBoxing(IExpresion p_valor)
        {
            this.valor = p_valor;
        }

        public void Obtener(ILGenerator p_codigo)
        {
            valor.Obtener(p_codigo);
            if (valor.Tipo.IsValueType) p_codigo.Emit(OpCodes.Box, valor.Tipo);
        }
    }
}
