/*
 * Joins two statements into one by emitting the first one's IL and then the second's, so longer
 * sequences are built by nesting.
 */
using System.Reflection.Emit;

namespace Dalrazo.Data.Bd.Sentencias {
    internal class Secuencia : ISentencia {
        private ISentencia primera;
        private ISentencia segunda;

        public Secuencia(ISentencia p_primera, ISentencia p_segunda) {
            this.primera = p_primera;
            this.segunda = p_segunda;
        }

        public void Generar(ILGenerator p_codigo) {
            // The IL runs in the order it is emitted.
            this.primera.Generar(p_codigo);
            this.segunda.Generar(p_codigo);
        }
    }
}
