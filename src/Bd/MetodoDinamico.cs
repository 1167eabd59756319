using System;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using Dalrazo.Data.Bd.Expresiones;
using Dalrazo.Data.Bd.Sentencias;

namespace Dalrazo.Data.Bd
{
    /// <summary>
    /// Metodo dinámico.
    /// </summary>
    class MetodoDinamico : IDecorable
    {
        // Información del método
        private readonly MethodInfo info;

        // Cuerpo del método
        private readonly Func<This, ISentencia> cuerpo;

        /// <summary>
        /// Inicializa un nuevo método dinámico.
        /// </summary>
        /// <param name="p_info">Información del método original</param>
        /// <param name="p_cuerpo">Generador del cuerpo del método</param>
        public MetodoDinamico(MethodInfo p_info, Func<This, ISentencia> p_cuerpo)
        {
            info = p_info;
            cuerpo = p_cuerpo;
        }

        /// <summary>
        /// Proporciona el primer atributo requerido. Versión genérica.
        /// </summary>
        /// <typeparam name="T">Tipo del atributo</typeparam>
        /// <returns>El primer atributo que encuentra. Null si no encuentra ninguno</returns>
        public T ObtenerAtributo<T>()
        {
            object atributo = this.info.GetCustomAttributes(typeof(T), false).SingleOrDefault();
            return (T) atributo;
        }

        /// <summary>
        /// Genera el método dinámico
        /// </summary>
        public DynamicMethod Generar()
        {
            var parametros = info.GetParameters().Select(p_info => p_info.ParameterType).ToArray();
            // The method is owned by MetodoDinamico with skipVisibility false, so the emitted code
            // obeys normal access checks.
            DynamicMethod metodo = new DynamicMethod(info.Name, info.ReturnType, parametros, typeof(MetodoDinamico), false);

            // Parameter positions start at 1, because position 0 denotes the return value.
            int posicion = 1;
            foreach (ParameterInfo parametro in info.GetParameters())
            {
                metodo.DefineParameter(posicion, (parametro.IsIn ? ParameterAttributes.In : ParameterAttributes.None) | (parametro.IsOut ? ParameterAttributes.Out : ParameterAttributes.None), parametro.Name);
                posicion++;
            }
      
            ILGenerator codigo = metodo.GetILGenerator();
            // The body gets a null This because a DynamicMethod here has no instance.
            cuerpo(null).Generar(codigo);

            return metodo;
        }

        public Delegate GenerarDelegado(Type p_tipo)
        {
            // p_tipo must be a delegate type whose signature matches info.
            Delegate resultado = Generar().CreateDelegate(p_tipo);
            
            return resultado;
        }
    }
}
