/*
 * Wraps an IL local that can be read and assigned; a LocalBuilder passed in is used directly,
 * otherwise the local is declared on the first Establecer, so reading before any assignment
 * throws.
 */
using System;
using System.Reflection.Emit;

namespace Dalrazo.Data.Bd.Expresiones
{
    /// <summary>
    /// Expresion para un valor-direccion variable
    /// </summary>
    internal class Variable : IExpresion, IAsignable
    {
        LocalBuilder builder;

        public Type Tipo { get; private set; }

        public Variable(Type p_tipo)
        {
            this.Tipo = p_tipo;
        }

        public Variable(LocalBuilder p_builder)
        {
            builder = p_builder;
            this.Tipo = p_builder.LocalType;
        }

        public void Obtener(ILGenerator p_codigo)
        {
            if (builder == null) throw new InvalidOperationException();
            p_codigo.Emit(OpCodes.Ldloc, builder);
        }

        public void Establecer(IExpresion p_valor, ILGenerator p_codigo)
        {
            if (builder == null) builder = p_codigo.DeclareLocal(this.Tipo);
            // The value must be on the stack before stloc, because stloc pops the top of the stack
            // into the local.
            p_valor.Obtener(p_codigo);
            p_codigo.Emit(OpCodes.Stloc, builder);
        }
    }
}
