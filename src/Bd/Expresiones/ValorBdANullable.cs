/*
 * Converts a database value into T? in IL. It pushes the wrapped value and then emits the
 * statement built by Sentencia.ConvertirValorBd with the given conversion method.
 */
using System;
using System.Reflection;
using System.Reflection.Emit;
using Dalrazo.Data.Bd.Sentencias;

namespace Dalrazo.Data.Bd.Expresiones
{
    /// <summary>
    /// Expresion que convierte un valor de Bd en un nulable de Net
    /// </summary>
    internal class ValorBdANullable<T> : IExpresion where T : struct
    {
        IExpresion valor;
        MethodInfo metodoConversion;

        public Type Tipo
        {
            get { return typeof(T?); }
        }

        public ValorBdANullable(IExpresion p_valor, MethodInfo p_metodoConversion)
        {
            this.valor = p_valor;
            this.metodoConversion = p_metodoConversion;
        }

        public void Obtener(ILGenerator p_codigo)
        {
            // The value must already be on the stack when the conversion statement is generated,
            // so these two steps keep this order.
            valor.Obtener(p_codigo);
            Sentencia.ConvertirValorBd<T>(valor, metodoConversion).Generar(p_codigo);
        }
    }
}
