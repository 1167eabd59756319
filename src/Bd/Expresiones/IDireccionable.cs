using System.Reflection.Emit;

namespace Dalrazo.Data.Bd.Expresiones
{
    /// <summary>
    /// Expresion que puede ser tratada como una direccion
    /// </summary>
    internal interface IDireccionable : IExpresion
    {
        /// <summary>
        /// Emits code that pushes the address of the expression instead of its value.
        /// </summary>
        void ObtenerDireccion(ILGenerator p_codigo);
    }
}
