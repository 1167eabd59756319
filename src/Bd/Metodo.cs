/*
 * Describes a method of a generated type. Generar defines it with the parameter types taken from
 * Parametros, then names and flags each parameter, then emits the body that the stored delegate
 * builds from a This expression for the type. Sobrecarga wraps the same description so that
 * generating it also maps it onto an inherited or interface method.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using Dalrazo.Data.Bd.Expresiones;
using Dalrazo.Data.Bd.Sentencias;

namespace Dalrazo.Data.Bd
{
    /// <summary>
    /// Método a generar en el código.
    /// </summary>
    class Metodo : IMetodo
    {
        // Propiedades
        public Type Resultado { get; private set; }
        public DefinicionParametroMetodo[] Parametros { get; private set; }

        // Elementos internos
        private string nombre;
        private MethodAttributes atributos;
        private Func<This, ISentencia> cuerpo;
        
        public Metodo(string p_nombre, MethodAttributes p_atributos, Type p_resultado, DefinicionParametroMetodo[] p_parametros, Func<This, ISentencia> p_cuerpo)
        {
            nombre = p_nombre;
            atributos = p_atributos;
            Resultado = p_resultado;
            Parametros = p_parametros;
            cuerpo = p_cuerpo;
        }

        public MethodBuilder Generar(TypeBuilder p_tipo)
        {
            var tiposParametros = Parametros.Select(p_parametro => p_parametro.Tipo).ToArray();

            var metodo = p_tipo.DefineMethod(nombre, atributos, Resultado, tiposParametros);

            // DefineParameter counts from 1 because position 0 is the return value; for example,
            // the second entry of Parametros becomes position 2.
            int posicion = 1;
            foreach (DefinicionParametroMetodo parametro in Parametros)
            {
                // The two flags are OR-ed together, so an entry marked both in and out gets In |
                // Out, and one marked neither gets None.
                metodo.DefineParameter(posicion, (parametro.DeEntrada ? ParameterAttributes.In : ParameterAttributes.None) | (parametro.DeSalida ? ParameterAttributes.Out : ParameterAttributes.None), parametro.Nombre);
                posicion++;
            }

            var codigo = metodo.GetILGenerator();
            var esto = Expresion.This(p_tipo);
            cuerpo(esto).Generar(codigo);

            return metodo;
        }

        /// <summary>
        /// Sobrecarga un método como una implementación de otro.
        /// </summary>
        /// <param name="p_info">Información del método original</param>
        /// <returns>Método sobrecargado</returns>
        public MetodoSobrecargado Sobrecarga(MethodInfo p_info)
        {
            MetodoSobrecargado resultado = new MetodoSobrecargado(p_info, this);
            return resultado;
        }
    }
}
