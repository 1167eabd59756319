using System.Reflection;
using Dalrazo.Data.Bd.Expresiones;
using Dalrazo.Data.Bd.Sentencias;

namespace Dalrazo.Data.Bd
{
    internal static class DescriptorNulable<T> where T : struct
    {
        /// <summary>
        /// Proporciona un nulable del tipo indicado a partir de su valor numérico de la base de datos.
        /// </summary>
        /// <param name="p_valorBd">Valor de la base de datos</param>
        /// <param name="p_metodoConversion">Método de coversión.</param>
        /// <returns>Expresión que realiza la conversión.</returns>
        public static IExpresion Convertir(IExpresion p_valorBd, MethodInfo p_metodoConversion)
        {
            // These only build expression nodes. No IL is emitted until the expression is
            // generated.
            return new ValorBdANullable<T>(p_valorBd, p_metodoConversion);
        }

        /// <summary>
        /// Proporciona un valor de la base de datos a partir de un nulable del tipo indicado.
        /// </summary>
        /// <param name="p_valor">Valor nulable</param>
        /// <returns>Expresión que realiza la conversión.</returns>
        public static IExpresion ConvertirBd(IDireccionable p_valor)
        {
            return new ValorNullableABd<T>(p_valor);
        }
    }
}
