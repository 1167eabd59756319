/*
 * Emits a return from the method being generated, pushing a value first when one is given.
 */
using System.Reflection.Emit;
using Dalrazo.Data.Bd.Expresiones;

namespace Dalrazo.Data.Bd.Sentencias {
    internal class Return : ISentencia {
        private IExpresion valor;

        public Return(IExpresion p_valor) {
            this.valor = p_valor;
        }

        public void Generar(ILGenerator p_codigo) {
            // A null value gives a bare ret, as for a void method.
            if(valor != null) {
                valor.Obtener(p_codigo);
            }
            p_codigo.Emit(OpCodes.Ret);

        }
    }
}
