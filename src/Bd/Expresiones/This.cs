/*
 * Stands for the current instance inside a generated instance method; reading its value and taking
 * its address both emit ldarg.0, the argument slot that holds this.
 */
using System;
using System.Reflection.Emit;

namespace Dalrazo.Data.Bd.Expresiones
{
    /// <summary>
    /// Expresion para this
    /// </summary>
    internal class This : IExpresion, IDireccionable
    {
        /// <summary>
        /// Tipo is whatever the caller passes, and nothing checks it against the type being built.
        /// </summary>
        public Type Tipo { get; private set; }

        public This(Type p_tipo)
        {
            this.Tipo = p_tipo;
        }

        public void Obtener(ILGenerator p_codigo)
        {
            p_codigo.Emit(OpCodes.Ldarg_0);
        }
        public void ObtenerDireccion(ILGenerator p_codigo)
        {
            p_codigo.Emit(OpCodes.Ldarg_0);
        }
    }
}
