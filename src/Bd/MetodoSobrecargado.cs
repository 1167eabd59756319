using System;
using System.Reflection;
using System.Reflection.Emit;

namespace Dalrazo.Data.Bd
{
    /// <summary>
    /// Método sobrecargado.
    /// </summary>
    class MetodoSobrecargado : IMetodo
    {
        // Información del método sobrecargado
        private MethodInfo methodInfo;
        
        // Método base
        private IMetodo metodo;

        /// <summary>
        /// Tipo de retorno del método.
        /// </summary>
        public Type Resultado { get { return metodo.Resultado; } }

        /// <summary>
        /// Lista de parámetros del método.
        /// </summary>
        public DefinicionParametroMetodo[] Parametros { get { return metodo.Parametros; } }

        /// <summary>
        /// Inicializa un nuevo método sobrecargado.
        /// </summary>
        /// <param name="p_info">Información del método original</param>
        /// <param name="p_metodo">Método dinámico </param>
        public MetodoSobrecargado(MethodInfo p_info, Metodo p_metodo)
        {
            methodInfo = p_info;
            metodo = p_metodo;
        }

        /// <summary>
        /// Genera un método a nivel de código.
        /// </summary>
        /// <param name="p_tipo">Tipo padre del método</param>
        /// <returns>Método creado</returns>
        public MethodBuilder Generar(TypeBuilder p_tipo)
        {
            // The method must be defined before DefineMethodOverride maps it onto p_info. p_info
            // is the base or interface method being implemented. This mapping has to be in place
            // before the type is created.
            var metodoDinamico = metodo.Generar(p_tipo);

            // Sobrecarga
            p_tipo.DefineMethodOverride(metodoDinamico, methodInfo);

            return metodoDinamico;
        }
    }
}
