using System.Data;

namespace Dalrazo.Data.Bd.Expresiones
{
    /// <summary>
    /// Expresion para el primer argumento del método, la transacción de tipo IDbTransaction
    /// </summary>
    internal class ParametroTransaccion : ValorParametro
    {
        public ParametroTransaccion()
            : base(0, "p_transaccion", typeof(IDbTransaction), Direccion.Entrada, null)
        {
        }
    }
}
