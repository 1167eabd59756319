using System.Reflection.Emit;
using Dalrazo.Data.Bd.Expresiones;

namespace Dalrazo.Data.Bd.Sentencias
{
    class Si : ISentencia
    {
        // Parámetros del constructor
        private IExpresion condicion;
        private ISentencia entonces;
        private ISentencia sino;

        public Si(IExpresion p_condicion, ISentencia p_entonces, ISentencia p_sino)
        {
            condicion = p_condicion;
            entonces = p_entonces;
            sino = p_sino;
        }

        public void Generar(ILGenerator p_codigo)
        {
            // The labels are defined anew on each emission, so the same node can be generated more
            // than once.
            if(sino == null)
            {
                Label vaFin = p_codigo.DefineLabel();

                // Realiza la carga de la expresión
                condicion.Obtener(p_codigo);

                // Salta al fin del bloque si la condición es falsa
                p_codigo.Emit(OpCodes.Brfalse, vaFin);

                // Genera el bloque entonces
                entonces.Generar(p_codigo);

                // Marca el final
                p_codigo.MarkLabel(vaFin);
            }
            else
            {
                // The condition must leave a boolean or integer on the stack. Zero jumps to the
                // sino block. The then-block jumps past it to vaFin.
                Label vaSino = p_codigo.DefineLabel();
                Label vaFin = p_codigo.DefineLabel();

                // Realiza la carga de la expresión
                condicion.Obtener(p_codigo);

                // Salta al bloque si no es verdadero
                p_codigo.Emit(OpCodes.Brfalse, vaSino);

                // Genera el bloque entonces
                entonces.Generar(p_codigo);

                // Sale del bloque
                p_codigo.Emit(OpCodes.Br, vaFin);

                // Marca el bloque sino
                p_codigo.MarkLabel(vaSino);

                // Realiza la carga del bloque sino
                sino.Generar(p_codigo);

                // Marca el final
                p_codigo.MarkLabel(vaFin);
            }
        }
    }
}
