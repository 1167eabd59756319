using System;
using System.Reflection.Emit;

namespace Dalrazo.Data.Bd
{
    /// <summary>
    /// Especifica el comportamiento para un metodo de colaboracion con la bd
    /// </summary>
    internal interface IMetodo
    {
        /// <summary>
        /// Devuelve el tipo de resultado del metodo
        /// </summary>
        Type Resultado { get; }

        /// <summary>
        /// Devuelve los parametros del metodo en su orden correcto
        /// </summary>
        DefinicionParametroMetodo[] Parametros { get; }

        /// <summary>
        /// Genera la tarea del metodo en su tipo mediante el material TypeBuilder indicado
        /// </summary>
        MethodBuilder Generar(TypeBuilder p_tipo);
    }
}
