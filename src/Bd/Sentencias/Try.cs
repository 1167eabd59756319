/*
 * Emits a statement inside an IL exception block, opening the block before the body and closing it
 * after.
 */
using System.Reflection.Emit;
using Dalrazo.Data.Bd.Expresiones;

namespace Dalrazo.Data.Bd.Sentencias {
    internal class Try : ISentencia {
        private ISentencia cuerpo;

        public Try(ISentencia p_cuerpo) {
            this.cuerpo = p_cuerpo;
        }

        public void Generar(ILGenerator p_codigo) {
            p_codigo.BeginExceptionBlock();
            // The body's IL becomes the protected region.
            cuerpo.Generar(p_codigo);
            p_codigo.EndExceptionBlock();
        }
    }
}
