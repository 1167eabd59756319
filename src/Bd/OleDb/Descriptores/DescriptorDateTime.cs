using System;
using System.Data;
using Dalrazo.Data.Bd.Expresiones;
using Dalrazo.Data.Bd.Sentencias;

namespace Dalrazo.Data.Bd.OleDb.Descriptores
{
    /// <summary>
    /// Descriptor para el tipo C# DateTime
    /// </summary>
    internal class DescriptorDateTime : IDescriptorTipo
    {
        /// <summary>
        /// Tipo al que está asociado el descriptor
        /// </summary>
        public Type Tipo
        {
            // Maps the descriptor to System.DateTime.
            get { return typeof(DateTime); }
        }

        /// <summary>
        /// Formato que hay que utilizar para un valor literal en código C#
        /// </summary>
        public string FormatoLiteral
        {
            // The .NET format and the SQL mask must describe the same layout. For example, 5 March
            // 2021 14:07:09 renders as to_date('05/03/2021 14:07:09', 'dd/mm/yyyy hh24:mi:ss').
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
                Expresion.Propiedad(p_parametroBd, "DbType", typeof (IDataParameter)),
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
            //Convert.ToDateTime(expBd)
            return Expresion.Llamada("ToDateTime", typeof (Convert), p_valorBd);
        }

        /// <summary>
        /// Convierte una dirección de una variable .NET a una expresión de base de datos
        /// </summary>
        /// <param name="p_valor">dirección de la variable .NET</param>
        /// <returns>expresión</returns>
        public IExpresion ComoValorBd(IDireccionable p_valor)
        {
            // The DateTime is boxed to object for assignment as the parameter value.
            return new ValorBoxing(p_valor);
        }
    }
}
