/*
 * Builds a new T[] in IL, stores each element by index, and leaves the array reference on the
 * stack as the result.
 */
using System;
using System.Reflection.Emit;

namespace Dalrazo.Data.Bd.Expresiones
{
    /// <summary>
    /// Expresion para un array nuevo con los elementos indicados
    /// </summary>
    internal class ValorArray<T> : IExpresion
    {
        IExpresion[] elementos;

        public Type Tipo
        {
            get { return typeof(T[]); }
        }

        public ValorArray(IExpresion[] p_elementos)
        {
            this.elementos = p_elementos;
        }

        public void Obtener(ILGenerator p_codigo)
        {
            p_codigo.Emit(OpCodes.Ldc_I4, elementos.Length);
            p_codigo.Emit(OpCodes.Newarr, typeof(T));
            for (int i = 0; i < elementos.Length; i++)
            {
                // Dup keeps a copy of the array under each store, because Stelem consumes one
                // array, the index and the value. With two elements the array is still on the
                // stack after both stores.
                p_codigo.Emit(OpCodes.Dup);
                p_codigo.Emit(OpCodes.Ldc_I4, i);
                elementos[i].Obtener(p_codigo);
                p_codigo.Emit(OpCodes.Stelem, typeof(T));
            }
        }
    }
}
