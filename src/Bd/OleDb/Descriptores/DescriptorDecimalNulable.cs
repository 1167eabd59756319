using System;
using System.Data;
using Dalrazo.Data.Bd.Expresiones;
using Dalrazo.Data.Bd.Sentencias;

namespace Dalrazo.Data.Bd.OleDb.Descriptores
{
    /// <summary>
    /// Descriptor para el tipo nulable C# decimal?
    /// </summary>
    internal class DescriptorDecimalNulable : IDescriptorTipo
    {
        /// <summary>
        /// Tipo al que está asociado el descriptor
        /// </summary>
        public Type Tipo
        {
            // This returns the nullable type decimal? that the descriptor handles.
            get { return typeof(decimal?); }
        }

        /// <summary>
        /// Convierte una expresión de base de datos a valor en .NET
        /// </summary>
        /// <param name="p_valorBd">expresion con valor en base de datos</param>
        /// <returns>expresion equivalente al valor en .NET</returns>
        public IExpresion ComoValorNet(IExpresion p_valorBd)
        {
            // Null handling is delegated to DescriptorNulable, and the non-null case uses
            // Convert.ToDecimal(object).
            return DescriptorNulable<decimal>.Convertir(p_valorBd, typeof(Convert).GetMethod("ToDecimal", new[] { typeof(object) }));
        }

        /// <summary>
        /// Convierte una dirección de una variable .NET a una expresión de base de datos
        /// </summary>
        /// <param name="p_valor">dirección de la variable .NET</param>
        /// <returns>expresión</returns>
        public IExpresion ComoValorBd(IDireccionable p_valor)
        {
            // The conversion of a decimal? to a database value is delegated to DescriptorNulable.
            return DescriptorNulable<decimal>.ConvertirBd(p_valor);
        }

        /// <summary>
        /// Sentencia de inicialización de un parámetro de base de datos asociado a un valor con el descriptor
        /// </summary>
        /// <param name="p_parametroBd">parametro al que hay que inicializar</param>
        /// <param name="p_decorable">información adicional sobre el parámetro</param>
        /// <returns>sentencia de inicialización del parámetro</returns>
        public ISentencia InicializacionParametroBd(Variable p_parametroBd, IDecorable p_decorable)
        {
            // The parameter is declared as DbType.Decimal, matching the non-nullable decimal
            // descriptor.
            return DescriptorTipoNumerico.InicializacionParametroBd(p_parametroBd, p_decorable, DbType.Decimal);
        }

        /// <summary>
        /// Formato que hay que utilizar para un valor literal en código C#
        /// </summary>
        public string FormatoLiteral
        {
            // The literal uses default formatting and is culture-dependent.
            get { return "{0}"; }
        }
    }
}
