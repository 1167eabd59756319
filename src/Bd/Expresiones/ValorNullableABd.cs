/*
 * Turns a T? stored at an addressable location into a database value: the boxed T when it has a
 * value, DBNull.Value when it does not.
 */
using System;
using System.Reflection.Emit;

namespace Dalrazo.Data.Bd.Expresiones
{
    /// <summary>
    /// Expresion que convierte un nulable de Net en un valor de Bd: su valor empaquetado o DBNull si no lo tiene
    /// </summary>
    internal class ValorNullableABd<T> : IExpresion where T : struct
    {
        IDireccionable valor;

        public Type Tipo
        {
            get { return typeof(object); }
        }

        public ValorNullableABd(IDireccionable p_valor)
        {
            this.valor = p_valor;
        }

        public void Obtener(ILGenerator p_codigo)
        {
            Label vaNulo = p_codigo.DefineLabel();
            Label vaFin = p_codigo.DefineLabel();

            // HasValue and Value are instance members of the struct, so they are called through
            // its address, which is why the input must be IDireccionable.
            valor.ObtenerDireccion(p_codigo);
            p_codigo.Emit(OpCodes.Call, typeof(T?).GetProperty("HasValue").GetGetMethod());
            p_codigo.Emit(OpCodes.Brfalse, vaNulo);
            valor.ObtenerDireccion(p_codigo);
            p_codigo.Emit(OpCodes.Call, typeof(T?).GetProperty("Value").GetGetMethod());
            // Boxing T rather than T? gives, for example, a boxed int. Both branches end at vaFin
            // with one object reference on the stack.
            p_codigo.Emit(OpCodes.Box, typeof(T));
            p_codigo.Emit(OpCodes.Br, vaFin);
            p_codigo.MarkLabel(vaNulo);
            p_codigo.Emit(OpCodes.Ldsfld, typeof(DBNull).GetField("Value"));
            p_codigo.MarkLabel(vaFin);
        }
    }
}
