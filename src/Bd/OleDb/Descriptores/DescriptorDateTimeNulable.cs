using System;
using System.Data;
using Dalrazo.Data.Bd.Expresiones;
using Dalrazo.Data.Bd.Sentencias;

namespace Dalrazo.Data.Bd.OleDb.Descriptores
{
    /// <summary>
    /// Descriptor para el tipo nulable C# DateTime?
    /// </summary>
    internal class DescriptorDateTimeNulable : IDescriptorTipo
    {
        /// <summary>
        /// Tipo al que está asociado el descriptor
        /// </summary>
        public Type Tipo
        {
            // This returns the nullable type DateTime? that the descriptor handles.
            get { return typeof(DateTime?); }
        }

        /// <summary>
        /// Formato que hay que utilizar para un valor literal en código C#
        /// </summary>
        public string FormatoLiteral
        {
            // This must stay identical to the DateTime literal so that both descriptors emit the
            // same to_date text.
            get { return @"to_date('{0:dd/MM/yyyy HH:mm:ss}', 'dd/mm/yyyy hh24:mi:ss')"; }
        }

        /// <summary>
        /// Sentencia de inicialización de un parámetro de base de datos asociado a un valor con el descriptor
        /// </summary>
        /// <param name="p_parametroBd">parametro al que hay que inicializar</param>
        /// <param name="p_decorable">información adicional sobre el parámetro</param>
        /// <returns>sentencia de inicialización del parámetro</returns>
        public ISentencia InicializacionParametroBd(Variable p_parametroBd, IDecorable p_decorable)
        {
            //parametro.DbType=DbType.DateTime
            return Sentencia.Asignacion(
                Expresion.Propiedad(p_parametroBd, "DbType", typeof(IDataParameter)),
                Expresion.Entero((int)DbType.DateTime)
                );
        }

        /// <summary>
        /// Convierte una expresión de base de datos a valor en .NET
        /// </summary>
        /// <param name="p_valorBd">expresion con valor en base de datos</param>
        /// <returns>expresion equivalente al valor en .NET</returns>
        public IExpresion ComoValorNet(IExpresion p_valorBd)
        {
            // Null handling is delegated to DescriptorNulable, and the non-null case uses
            // Convert.ToDateTime(object).
            return DescriptorNulable<DateTime>.Convertir(p_valorBd, typeof(Convert).GetMethod("ToDateTime", new[] { typeof(object) }));
        }

        /// <summary>
        /// Convierte una dirección de una variable .NET a una expresión de base de datos
        /// </summary>
        /// <param name="p_valor">dirección de la variable .NET</param>
        /// <returns>expresión</returns>
        public IExpresion ComoValorBd(IDireccionable p_valor)
        {
            // The conversion of a DateTime? to a database value is delegated to DescriptorNulable.
            return DescriptorNulable<DateTime>.ConvertirBd(p_valor);
        }
    }
}
