/*
 * Emits nothing, standing for an empty statement.
 */
using System.Reflection.Emit;

namespace Dalrazo.Data.Bd.Sentencias {
    internal class Nop : ISentencia {

        public void Generar(ILGenerator p_codigo) {
        }
    }
}
