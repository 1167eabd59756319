/*
 * Emits an assignment by passing the value expression, still unevaluated, to the target's
 * Establecer, which then emits both the target access and the value load.
 */
using System.Reflection.Emit;
using Dalrazo.Data.Bd.Expresiones;

namespace Dalrazo.Data.Bd.Sentencias
{
    class Asignacion : ISentencia
    {
        // Parámetros del constructor
        private IAsignable asignable;
        private IExpresion valor;

        public Asignacion(IAsignable p_asignable, IExpresion p_valor)
        {
            asignable = p_asignable;
            valor = p_valor;
        }

        public void Generar(ILGenerator p_codigo)
        {
            asignable.Establecer(valor, p_codigo);
        }
    }
}
