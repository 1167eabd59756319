/*
 * Emits a rethrow, which IL only permits inside a catch handler.
 */
using System.Reflection.Emit;

namespace Dalrazo.Data.Bd.Sentencias {
    internal class Rethrow : ISentencia {

        public void Generar(ILGenerator p_codigo) {
            p_codigo.Emit(OpCodes.Rethrow);
        }
    }
}
