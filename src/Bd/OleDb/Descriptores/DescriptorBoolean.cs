using System;
using System.Data;
using Dalrazo.Data.Bd.Expresiones;
using Dalrazo.Data.Bd.Sentencias;

namespace Dalrazo.Data.Bd.OleDb.Descriptores
{
    /// <summary>
    /// Descriptor para el tipo C# bool
    /// </summary>
    internal class DescriptorBoolean : IDescriptorTipo
    {
        /// <summary>
        /// Tipo al que está asociado el descriptor
        /// </summary>
        public Type Tipo
        {
            // Maps the descriptor to System.Boolean.
            get { return typeof(Boolean); }
        }

        /// <summary>
        /// Formato que hay que utilizar para un valor literal en código C#
        /// </summary>
        public string FormatoLiteral
        {
            // The literal is the value's default string form with no quoting.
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
            // The parameter is declared as DbType.Boolean.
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
            //Convert.ToBoolean(expBd)
            return Expresion.Llamada("ToBoolean", typeof (Convert), p_valorBd);
        }

        /// <summary>
        /// Convierte una dirección de una variable .NET a una expresión de base de datos
        /// </summary>
        /// <param name="p_valor">dirección de la variable .NET</param>
        /// <returns>expresión</returns>
        public IExpresion ComoValorBd(IDireccionable p_valor)
        {
            // The bool is boxed to object so it can be assigned as a parameter value.
            return new ValorBoxing(p_valor);
        }
    }
}
