using System;
using System.Reflection.Emit;
using Dalrazo.Data.Bd.Expresiones;

namespace Dalrazo.Data.Bd.Sentencias
{
    class ConvertirValorBd<T> : ISentencia where T : struct
    {
        // Parámetros del constructor
        private IExpresion valor;
        private System.Reflection.MethodInfo metodo;

        public ConvertirValorBd(IExpresion p_valor, System.Reflection.MethodInfo p_metodo)
        {
            valor = p_valor;
            metodo = p_metodo;
        }

        public void Generar(ILGenerator p_codigo)
        {
            // The precondition is that the database value is already on the stack. DBNull becomes
            // a T? with no value. Any other value goes through metodo, which must take that object
            // and return T, and that T is wrapped in T?.
            Label vaDBNull = p_codigo.DefineLabel();
            Label vaNT = p_codigo.DefineLabel();

            // Compara el valor de la pila con DBNull
            p_codigo.Emit(OpCodes.Dup);
            p_codigo.Emit(OpCodes.Ldsfld, typeof(DBNull).GetField("Value"));
            p_codigo.Emit(OpCodes.Ceq);
            p_codigo.Emit(OpCodes.Brfalse_S, vaDBNull);
            // On the DBNull path the original value is discarded before the empty T? is loaded.
            p_codigo.Emit(OpCodes.Pop);
            System.Reflection.Emit.LocalBuilder local = p_codigo.DeclareLocal(typeof(T?));
            p_codigo.Emit(OpCodes.Ldloca, local);
            p_codigo.Emit(OpCodes.Initobj, typeof(T?));
            p_codigo.Emit(OpCodes.Ldloc, local);
            p_codigo.Emit(OpCodes.Br_S, vaNT);
            p_codigo.MarkLabel(vaDBNull);
            p_codigo.Emit(OpCodes.Call, metodo);
            p_codigo.Emit(OpCodes.Newobj, typeof(T?).GetConstructor(new Type[] { typeof(T) }));
            p_codigo.MarkLabel(vaNT);
        }
    }
}
