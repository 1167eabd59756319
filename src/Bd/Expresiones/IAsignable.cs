using System.Reflection.Emit;

namespace Dalrazo.Data.Bd.Expresiones
{
    /// <summary>
    /// Expresion que permite dar un valor
    /// </summary>
    internal interface IAsignable
    {
        /// <summary>
        /// Emits code that evaluates the given expression and stores its result into this target.
        /// </summary>
        void Establecer(IExpresion p_valor, ILGenerator p_codigo);
    }
}
