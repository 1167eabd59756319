/*
 * Holds a constructor description until Tipo.Generar calls Generar. Generar defines the
 * constructor on the TypeBuilder, hands a This expression for that type to the stored delegate,
 * and emits the statement the delegate returns as the constructor body.
 */
using System;
using System.Reflection;
using System.Reflection.Emit;
using Dalrazo.Data.Bd.Expresiones;
using Dalrazo.Data.Bd.Sentencias;

namespace Dalrazo.Data.Bd
{
    /// <summary>
    /// Constructor a generar en el código.
    /// </summary>
    class Constructor
    {
        // Propiedades
        public Type Resultado { get; set; }
        public Type[] Parametros { get; private set; }

        // Elementos internos
        public ConstructorBuilder builder;
        private MethodAttributes atributos;
        private CallingConventions convencionLlamada;
        private Func<This, ISentencia> cuerpo;
        
        public Constructor(MethodAttributes p_atributos, CallingConventions p_convencionLlamada, Type p_resultado, Type[] p_parametros, Func<This, ISentencia> p_cuerpo)
        {
            atributos = p_atributos;
            convencionLlamada = p_convencionLlamada;

            Resultado = p_resultado;
            Parametros = p_parametros;

            cuerpo = p_cuerpo;
        }

        /// <summary>
        /// builder is only set here, so it stays null until the owning type is generated. Each call
        /// defines another constructor on the given TypeBuilder and runs the body delegate again.
        /// </summary>
        public ConstructorBuilder Generar(TypeBuilder p_tipo)
        {
            builder = p_tipo.DefineConstructor(atributos, convencionLlamada, Parametros);

            var codigo = builder.GetILGenerator();
            var esto = Expresion.This(p_tipo);
            cuerpo(esto).Generar(codigo);

            return builder;
        }
    }
}
