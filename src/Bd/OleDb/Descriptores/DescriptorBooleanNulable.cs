using System;
using System.Data;
using Dalrazo.Data.Bd.Expresiones;
using Dalrazo.Data.Bd.Sentencias;

namespace Dalrazo.Data.Bd.OleDb.Descriptores
{
    /// <summary>
    /// Descriptor para el tipo nulable C# bool?
    /// </summary>
    internal class DescriptorBooleanNulable : IDescriptorTipo
    {
        /// <summary>
        /// Tipo al que está asociado el descriptor
        /// </summary>
        public Type Tipo
        {
            // This returns the nullable type bool? that the descriptor handles.
            get { return typeof(Boolean?); }
        }

        /// <summary>
        /// Formato que hay que utilizar para un valor literal en código C#
        /// </summary>
        public string FormatoLiteral
        {
            // The literal is written unquoted through the default formatting.
            get { return "{0}"; }
        }

        /// <summary>
        /// Sentencia de inicialización de un parámetro de base de datos asociado a un valor con el descriptor
        /// </summary>
        /// <param name="p_parametroBd">parametro al que hay que inicializar</param>
        /// <param name="p_decorable">información adicional sobre el parámetro</param>
        /// <returns>sentencia de inicialización del parámetro</returns>
        public ISentencia InicializacionParametroBd(Variable p_parametroBd, IDecorable p_decorable)
        {
            // The parameter is declared as DbType.Boolean, the same as for non-nullable bool.
            return Sentencia.Asignacion(
                Expresion.Propiedad(p_parametroBd, "DbType", typeof (IDataParameter)),
                Expresion.Entero((int)DbType.Boolean)
                );
        }

        /// <summary>
        /// Convierte una expresión de base de datos a valor en .NET
        /// </summary>
        /// <param name="p_valorBd">expresion con valor en base de datos</param>
        /// <returns>expresion equivalente al valor en .NET</returns>
        public IExpresion ComoValorNet(IExpresion p_valorBd)
        {
            // Null handling is delegated to DescriptorNulable. Convert.ToBoolean(object) is
            // resolved by exact signature, so the lookup depends on that overload existing.
            return DescriptorNulable<bool>.Convertir(p_valorBd, typeof(Convert).GetMethod("ToBoolean", new[]{typeof(object)}));
        }

        /// <summary>
        /// Convierte una dirección de una variable .NET a una expresión de base de datos
        /// </summary>
        /// <param name="p_valor">dirección de la variable .NET</param>
        /// <returns>expresión</returns>
        public IExpresion ComoValorBd(IDireccionable p_valor)
        {
            // The conversion of a bool? to a database value is delegated to DescriptorNulable.
            return DescriptorNulable<bool>.ConvertirBd(p_valor);
        }
    }
}
