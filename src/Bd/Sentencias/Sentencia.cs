/*
 * Factory methods build statement objects for IL generation, and the Luego extensions chain
 * statements into Secuencia nodes. Nothing is emitted until Generar is called on the resulting
 * tree with an ILGenerator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dalrazo.Data.Bd.Expresiones;

namespace Dalrazo.Data.Bd.Sentencias
{
    /// <summary>
    /// Clase de utilidad para la generación de sentencias IL.
    /// </summary>
    internal static class Sentencia
    {
        public static ISentencia Asignacion(IAsignable p_asignable, IExpresion p_valor)
        {
            return new Asignacion(p_asignable, p_valor);
        }

        public static Catch Catch(Excepcion p_excepcion, ISentencia p_cuerpo)
        {
            return new Catch(p_excepcion, p_cuerpo);
        }

        /// <summary>
        /// The exception object is created first so the body delegate can refer to it, and the same
        /// object is given to the Catch that later opens the handler.
        /// </summary>
        public static Catch Catch<TExcepcion>(Func<Excepcion, ISentencia> p_cuerpo)
        {
            Excepcion ex = new Excepcion(typeof(TExcepcion));
            ISentencia cuerpo = p_cuerpo(ex);
            return new Catch(ex, cuerpo);
        }

        public static ConvertirValorBd<T> ConvertirValorBd<T>(IExpresion p_valor, System.Reflection.MethodInfo p_metodo) where T: struct
        {
            return new ConvertirValorBd<T>(p_valor, p_metodo);
        }

        public static Si Si(IExpresion p_condicion, ISentencia p_entonces)
        {
            return new Si(p_condicion, p_entonces, null);
        }

        public static Si Si(IExpresion p_condicion, ISentencia p_entonces, ISentencia p_sino)
        {
            return new Si(p_condicion, p_entonces, p_sino);
        }

        public static ISentencia Llamada(string p_nombre, Type p_tipo, params IExpresion[] p_parametros)
        {
            return new Llamada(null, p_nombre, p_tipo, p_parametros);
        }

        public static ISentencia Llamada(IExpresion p_receptor, string p_nombre, Type p_tipo, params IExpresion[] p_parametros)
        {
            return new Llamada(p_receptor, p_nombre, p_tipo, p_parametros);
        }

        public static ISentencia Nop()
        {
            return new Nop();
        }

        public static Rethrow Rethrow()
        {
            return new Rethrow();
        }

        public static Return Return()
        {
            return new Return(null);
        }

        public static Return Return(IExpresion p_valor)
        {
            return new Return(p_valor);
        }

        public static ISentencia Luego(this ISentencia p_primera, ISentencia p_segunda)
        {
            return new Secuencia(p_primera, p_segunda);
        }

        public static ISentencia Luego(this ISentencia p_primera, IEnumerable<ISentencia> p_continuacion)
        {
            // DefaultIfEmpty on an empty sequence yields just p_primera, and Aggregate folds from
            // the left: A followed by [B, C] gives Secuencia(Secuencia(A, B), C). An empty
            // continuation returns A itself.
            ISentencia resultado = 
                Enumerable.Empty<ISentencia>().DefaultIfEmpty(p_primera)
                    .Concat(p_continuacion)
                    .Aggregate((a, b) => a.Luego(b));
            return resultado;
        }

        public static ISentencia LuegoSi(this ISentencia p_primera, bool p_condicion, Func<ISentencia> p_segunda)
        {
            // p_segunda is only invoked when p_condicion is true, so otherwise the second
            // statement is never even built.
            return p_condicion ? new Secuencia(p_primera, p_segunda()) : p_primera;
        }

        public static Throw Throw(IExpresion p_excepcion)
        {
            return new Throw(p_excepcion);
        }

        public static Try Try(ISentencia p_cuerpo)
        {
            return new Try(p_cuerpo);
        }

        public static Try Try(ISentencia p_cuerpo, params Catch[] p_bloquesCatch)
        {
            // The catch blocks are chained after the body, and the whole sequence becomes a single
            // Try body, so each Catch is emitted inside the same exception block in the order
            // given. With no catches, Luego returns the body unchanged.
            ISentencia cuerpo = p_cuerpo.Luego(p_bloquesCatch);
            return new Try(cuerpo);
        }
    }
}
