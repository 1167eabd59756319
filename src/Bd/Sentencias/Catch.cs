/*
 * Emits one catch handler for excepcion.Tipo. ILGenerator accepts BeginCatchBlock only inside an
 * open exception block, so a Catch must be generated within a Try's body, as Sentencia.Try
 * arranges.
 */
using System.Reflection.Emit;
using Dalrazo.Data.Bd.Expresiones;

namespace Dalrazo.Data.Bd.Sentencias
{
    class Catch : ISentencia
    {
        // Parámetros del constructor
        private Excepcion excepcion;
        private ISentencia cuerpo;

        public Catch(Excepcion p_excepcion, ISentencia p_cuerpo)
        {
            excepcion = p_excepcion;
            cuerpo = p_cuerpo;
        }

        public void Generar(ILGenerator p_codigo)
        {
            p_codigo.BeginCatchBlock(excepcion.Tipo);
            excepcion.Inicializar(p_codigo);
            cuerpo.Generar(p_codigo);
        }
    }
}
