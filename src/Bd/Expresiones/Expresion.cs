/*
 * Factory methods that build IExpresion trees for IL generation. A call only builds an object, and
 * no code is emitted until the caller passes an ILGenerator to Obtener or Establecer on the
 * result. Methods and constructors are looked up by reflection from the Tipo of the argument
 * expressions, in argument order. Nulo holds no state, so one shared instance serves every caller.
 */
using System;
using System.Reflection;

namespace Dalrazo.Data.Bd.Expresiones
{
    /// <summary>
    /// Clase de utilidad para la generación de expresiones IL.
    /// </summary>
    internal static class Expresion
    {
        public static readonly IExpresion Nulo = new ConstanteNulo();

        public static This This(Type p_tipo)
        {
            return new This(p_tipo);
        }

        public static IExpresion Entero(int p_valor)
        {
            return new ConstanteEntero(p_valor);
        }

        public static IExpresion Texto(string p_valor)
        {
            return new ConstanteTexto(p_valor);
        }

        public static ValorCampo Campo(IExpresion p_objeto, Campo p_campo)
        {
            return new ValorCampo(p_objeto, p_campo);
        }

        public static ValorPropiedad Propiedad(IExpresion p_objeto, string p_nombre, Type p_tipo)
        {
            // A property name that is not found is not detected here; the ValorPropiedad holds
            // null and fails only when it is used later.
            return new ValorPropiedad(p_objeto, p_tipo.GetProperty(p_nombre));
        }

        public static ValorPropiedad Propiedad(string p_nombre, Type p_tipo)
        {
            // Without an object expression the property is static, and ValorLlamada loads no
            // receiver.
            return new ValorPropiedad(null, p_tipo.GetProperty(p_nombre));
        }

        public static ValorParametro Parametro(ParameterInfo p_info)
        {
            // Position counts from zero and leaves out any this argument; the next overload takes
            // an explicit index for when the IL argument number is different.
            return Parametro(p_info, p_info.Position);
        }

        public static ValorParametro Parametro(ParameterInfo p_info, int p_posicion)
        {
            // Un parámetro out es de salida, uno ref de entrada y salida y el resto de entrada.
            var direccion = !p_info.ParameterType.IsByRef ? Direccion.Entrada : p_info.IsOut ? Direccion.Salida : Direccion.Entrada | Direccion.Salida;
            // For example, out int gives Salida, ref int gives Entrada|Salida, and plain int gives
            // Entrada. ValorParametro then removes the ByRef wrapper from the type.
            return new ValorParametro(p_posicion, p_info.Name, p_info.ParameterType, direccion, p_info);
        }

        public static ValorParametro Parametro(int p_posicion, string p_nombre, Type p_tipo, Direccion p_direccion, ICustomAttributeProvider p_atributos)
        {
            return new ValorParametro(p_posicion, p_nombre, p_tipo, p_direccion, p_atributos);
        }

        public static IExpresion Instancia(Type p_tipo, params IExpresion[] p_parametros)
        {
            // Public and non-public constructors are searched, and the parameter types must fit
            // the Tipo of each argument in order. If no constructor matches, constructor is null.
            var constructor = p_tipo.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, System.Array.ConvertAll(p_parametros, p_valor => p_valor.Tipo), null);
            return new ValorInstancia(p_tipo, constructor, p_parametros);
        }

        public static IExpresion Instancia(Constructor p_constructor, params IExpresion[] p_parametros)
        {
            return new ValorInstancia(p_constructor.Resultado, p_constructor.builder, p_parametros);
        }

        public static IExpresion Llamada(string p_nombre, Type p_tipo, params IExpresion[] p_parametros)
        {
            return Llamada(null, p_nombre, p_tipo, p_parametros);
        }

        public static IExpresion Llamada(IExpresion p_receptor, string p_nombre, Type p_tipo, params IExpresion[] p_parametros)
        {
            // Only public methods are searched, by the arguments' Tipo. A null result is not
            // checked here and shows up later, when Tipo is read or code is emitted.
            var metodo = p_tipo.GetMethod(p_nombre, System.Array.ConvertAll(p_parametros, p_valor => p_valor.Tipo));
            return new ValorLlamada(p_receptor, p_parametros, metodo);
        }

        public static IExpresion Igual(IExpresion p_izquierda, IExpresion p_derecha)
        {
            return new ValorIgual(p_izquierda, p_derecha);
        }

        public static IExpresion No(IExpresion p_valor)
        {
            return new ValorNo(p_valor);
        }

        /// <summary>
        /// The element type comes from T, not from the elements' Tipo, so each element must already
        /// be something Stelem can store as T.
        /// </summary>
        public static IExpresion Array<T>(params IExpresion[] p_elementos)
        {
            return new ValorArray<T>(p_elementos);
        }

        public static IExpresion ComoReferencia(IExpresion p_valor)
        {
            // Only value types are boxed; a reference passes through unchanged, and the result is
            // always typed object.
            return new ValorBoxing(p_valor);
        }

        public static IExpresion ComoValorNet(IExpresion p_valorBd, IDescriptorTipo p_descriptor)
        {
            // The type's descriptor decides which expression turns the database value into its
            // .NET type.
            return p_descriptor.ComoValorNet(p_valorBd);
        }
    }
}
