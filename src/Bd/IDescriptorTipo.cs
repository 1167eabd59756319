using System;
using System.Reflection.Emit;
using Dalrazo.Data.Bd.Expresiones;
using Dalrazo.Data.Bd.Sentencias;

namespace Dalrazo.Data.Bd
{
    /// <summary>
    /// Especifica el comportamiento para un descriptor de tipo
    /// </summary>
    /// <remarks>
    /// Su cometido es permitir la serializacion y deserializacion de tipo para un proveedor de bd concreto
    /// </remarks>
    internal interface IDescriptorTipo
    {
        /// <summary>
        /// Obtiene el tipo de Net que se maneja
        /// </summary>
        Type Tipo { get; }

        /// <summary>
        /// Obtiene el formato para convertir un literal de Net en un literal de Bd
        /// </summary>
        /// <remarks>
        /// En el formato
        ///		A = valor
        ///		D = Día
        ///		M = Mes
        ///		Y = Año
        ///		h = Hora
        ///		m = Minuto
        ///		s = Segundo
        ///		f = Fraccion de segundo
        ///		z = Zona
        /// </remarks>
        string FormatoLiteral { get; }

        /// <summary>
        /// Obtiene la sentencia para transformar un parametro Net en uno Bd
        /// </summary>
        ISentencia InicializacionParametroBd(Variable p_parametroBd, IDecorable p_decorable);

        /// <summary>
        /// Obtiene la expresion para transformar un valor Bd en uno Net
        /// </summary>
        IExpresion ComoValorNet(IExpresion p_valorBd);

        /// <summary>
        /// Obtiene la expresion para transformar un valor Net en uno Bd
        /// </summary>
        IExpresion ComoValorBd(IDireccionable p_valor);
    }
}
