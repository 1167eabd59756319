/*
 * Emits code that evaluates an exception expression and throws the resulting object.
 */
using System.Reflection.Emit;
using Dalrazo.Data.Bd.Expresiones;

namespace Dalrazo.Data.Bd.Sentencias {
    internal class Throw : ISentencia {
        private IExpresion excepcion;
        
        public Throw(IExpresion p_excepcion) {
            this.excepcion = p_excepcion;
        }

        public void Generar(ILGenerator p_codigo) {
            // The exception object must be on the stack before throw pops it.
            excepcion.Obtener(p_codigo);
            p_codigo.Emit(OpCodes.Throw);
        }
    }
}
