/*
 * Creates an object in IL with Newobj after pushing each constructor argument in order. Tipo is
 * the type passed in, not one read from the constructor.
 */
using System;
using System.Reflection;
using System.Reflection.Emit;

namespace Dalrazo.Data.Bd.Expresiones
{
    /// <summary>
    /// Expresion para un objeto nuevo creado con el constructor indicado
    /// </summary>
    internal class ValorInstancia : IExpresion
    {
        ConstructorInfo constructor;
        IExpresion[] parametros;

        public Type Tipo { get; private set; }

        public ValorInstancia(Type p_tipo, ConstructorInfo p_constructor, IExpresion[] p_parametros)
        {
            this.Tipo = p_tipo;
            this.constructor = p_constructor;
            this.parametros = p_parametros;
        }

        public void Obtener(ILGenerator p_codigo)
        {
            // Arguments are emitted as they are, without boxing, so each must already have the
            // type the constructor parameter expects.
            foreach (var parametro in parametros)
                parametro.Obtener(p_codigo);
            p_codigo.Emit(OpCodes.Newobj, constructor);
        }
    }
}
