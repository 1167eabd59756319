using System;
using System.Data;
using Dalrazo.Data.Bd.Expresiones;
using Dalrazo.Data.Bd.Sentencias;

namespace Dalrazo.Data.Bd.OleDb.Descriptores
{
    /// <summary>
    /// Descriptor para el tipo C# string
    /// </summary>
    internal class DescriptorString : IDescriptorTipo
    {
        /// <summary>
        /// Tipo al que está asociado el descriptor
        /// </summary>
        public Type Tipo
        {
            // Maps the descriptor to System.String. Strings are reference types, so no separate
            // nullable descriptor is needed.
            get { return typeof(string); }
        }

        /// <summary>
        /// Formato que hay que utilizar para un valor literal en código C#
        /// </summary>
        public string FormatoLiteral
        {
            // The value is wrapped in single quotes as is. Quotes inside the value are not doubled
            // by this format.
            get { return @"'{0}'"; }
        }

        /// <summary>
        /// Sentencia de inicialización de un parámetro de base de datos asociado a un valor con el descriptor
        /// </summary>
        /// <param name="p_parametroBd">parametro al que hay que inicializar</param>
        /// <param name="p_decorable">información adicional sobre el parámetro</param>
        /// <returns>sentencia de inicialización del parámetro</returns>
        public ISentencia InicializacionParametroBd(Variable p_parametroBd, IDecorable p_decorable)
        {
            //parametro.DbType=DbType.String
            ISentencia sentencia =
                Sentencia.Asignacion(
                    Expresion.Propiedad(p_parametroBd, "DbType", typeof (IDataParameter)),
                    Expresion.Entero((int)DbType.String)
                    );
            // Size is set only when the member carries a SizeAttribute. Without one, the parameter
            // size is left to the provider.
            var atributoSize = p_decorable.ObtenerAtributo<SizeAttribute>();
            if (atributoSize != null)
            {
                // The Size assignment is chained after the DbType assignment, so both run in that
                // order.
                sentencia = Sentencia.Luego(sentencia,
                    Sentencia.Asignacion(
                        Expresion.Propiedad(p_parametroBd, "Size", typeof (IDbDataParameter)),
                        Expresion.Entero(atributoSize.StringLength)
                        )
                    );
            }
            // The statement returned is either that single
            // assignment or both assignments.
            return sentencia;
        }

        /// <summary>
        /// Convierte una expresión de base de datos a valor en .NET
        /// </summary>
        /// <param name="p_valorBd">expresion con valor en base de datos</param>
        /// <returns>expresion equivalente al valor en .NET</returns>
        public IExpresion ComoValorNet(IExpresion p_valorBd)
        {
            // Reading a string goes through ValorBdAString instead of a Convert call.
            return new ValorBdAString(p_valorBd);
        }

        /// <summary>
        /// Convierte una dirección de una variable .NET a una expresión de base de datos
        /// </summary>
        /// <param name="p_valor">dirección de la variable .NET</param>
        /// <returns>expresión</returns>
        public IExpresion ComoValorBd(IDireccionable p_valor)
        {
            // Writing a string goes through ValorStringABd instead of plain boxing.
            return new ValorStringABd(p_valor);
        }
    }
}
