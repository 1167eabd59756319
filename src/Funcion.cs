/*
 * Turns a delegate that builds SQL text from up to 63 typed arguments into a callable that also
 * takes a transaction. At each call, that callable rebuilds the text, writes each named parameter
 * in as an escaped literal, and runs it. Execution goes through an inner executor obtained once,
 * at creation, from a CrearSql<TResultado> overload taking the connection, the delegate, a target
 * delegate type and a Config. Config only carries the tracing flag. ClaveCache is a value-equality
 * key of connection type name, delegate type and tracing flag. When the requested result is
 * IEnumerable<IDataRecord>, the executor works with proxy records that are unwrapped row by row.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Dalrazo.Data
{
    /// <summary>
    /// Representa una función "pura" programada en las capas inferiores programadas en Oracle y a la
    /// que somos capaces de invocar desde nuestro código .NET.
    /// <para>
    /// Esta función no maneja ningún efecto lateral y es capaz de realizar la invocación por ella misma.
    /// De esta forma simplificamos su invocación frente a los patrones de invocación basados en creación de
    /// objetos a partir de clases abstractas y conducciones de eventos.
    /// </para>
    /// </summary>
    public static partial class Funcion
    {
        /// <summary>
        /// Configuración de la función que será invocada y sus invocaciones subyacentes.
        /// </summary>
        public class Config
        {
            /// <summary>
            /// The constructor is private, so outside Config the only instances are Predeterminada
            /// (tracing on) and SinTraza (tracing off). A null config given to CrearSql falls back
            /// to Predeterminada.
            /// </summary>
            private Config(bool p_traza)
            {
                this.Traza = p_traza;
            }

            /// <summary>
            /// Indicador de si activamos o desactivamos trazas sobre el proceso de invocación de la función.
            /// </summary>
            public bool Traza { get; private set; }

            /// <summary>
            /// Configuración predeterminada.
            /// </summary>
            public static readonly Config Predeterminada = new Config(true);

            /// <summary>
            /// Configuración sin trazas.
            /// </summary>
            public static readonly Config SinTraza = new Config(false);
        }

        /// <summary>
        /// Two keys are equal only when connection type name, delegate type and tracing flag all
        /// match. The hash XORs the three members' hashes, so equal keys give equal hashes.
        /// </summary>
        private struct ClaveCache
        {
            public string TipoConexion;
            public Type TipoDelegado;
            public bool Traza;
            public override bool Equals(object p_otro)
            {
                // Null, or a boxed value of any other type, never equals this key.
                if (p_otro == null || GetType() != p_otro.GetType())
                {
                    return false;
                }
                var v_comparar = (ClaveCache)p_otro;
                // The connection type name uses ordinal string equality, where null equals null.
                // Delegate types match by reference or by Equals.
                return 
                    string.Equals(this.TipoConexion, v_comparar.TipoConexion) &&
                    (this.TipoDelegado == v_comparar.TipoDelegado || object.Equals(this.TipoDelegado, v_comparar.TipoDelegado)) &&
                    this.Traza == v_comparar.Traza;
            }
            public override int GetHashCode()
            {
                return TipoConexion.GetHashCode() ^ TipoDelegado.GetHashCode() ^ Traza.GetHashCode();
            }
        }

        /// <summary>
        /// Método de utilidad que podremos invocar para crear una versión SQL a partir de un delegado con firma sin transacción.
        /// Este método accederá en tiempo de ejecución mediante reflection a todos los parámetros del delegado.
        /// </summary>
        public static _Func<IDbTransaction, TArg1, TArg2, TArg3, TArg4, TArg5, TArg6, TArg7, TArg8, TArg9, TArg10, TArg11, TArg12, TArg13, TArg14, TArg15, TArg16, TArg17, TArg18, TArg19, TArg20, TArg21, TArg22, TArg23, TArg24, TArg25, TArg26, TArg27, TArg28, TArg29, TArg30, TArg31, TArg32, TArg33, TArg34, TArg35, TArg36, TArg37, TArg38, TArg39, TArg40, TArg41, TArg42, TArg43, TArg44, TArg45, TArg46, TArg47, TArg48, TArg49, TArg50, TArg51, TArg52, TArg53, TArg54, TArg55, TArg56, TArg57, TArg58, TArg59, TArg60, TArg61, TArg62, TArg63, TResultado>
            CrearSql<TResultado, TArg1, TArg2, TArg3, TArg4, TArg5, TArg6, TArg7, TArg8, TArg9, TArg10, TArg11, TArg12, TArg13, TArg14, TArg15, TArg16, TArg17, TArg18, TArg19, TArg20, TArg21, TArg22, TArg23, TArg24, TArg25, TArg26, TArg27, TArg28, TArg29, TArg30, TArg31, TArg32, TArg33, TArg34, TArg35, TArg36, TArg37, TArg38, TArg39, TArg40, TArg41, TArg42, TArg43, TArg44, TArg45, TArg46, TArg47, TArg48, TArg49, TArg50, TArg51, TArg52, TArg53, TArg54, TArg55, TArg56, TArg57, TArg58, TArg59, TArg60, TArg61, TArg62, TArg63>(
            IDbConnection p_conexion,
            _Func<TArg1, TArg2, TArg3, TArg4, TArg5, TArg6, TArg7, TArg8, TArg9, TArg10, TArg11, TArg12, TArg13, TArg14, TArg15, TArg16, TArg17, TArg18, TArg19, TArg20, TArg21, TArg22, TArg23, TArg24, TArg25, TArg26, TArg27, TArg28, TArg29, TArg30, TArg31, TArg32, TArg33, TArg34, TArg35, TArg36, TArg37, TArg38, TArg39, TArg40, TArg41, TArg42, TArg43, TArg44, TArg45, TArg46, TArg47, TArg48, TArg49, TArg50, TArg51, TArg52, TArg53, TArg54, TArg55, TArg56, TArg57, TArg58, TArg59, TArg60, TArg61, TArg62, TArg63, string> p_sql,
            Config p_config = null)
        {
            // The connection is checked eagerly, when the callable is created, not on its first
            // use.
            if (p_conexion == null) throw new ArgumentNullException("p_conexion");
            p_config = p_config ?? Config.Predeterminada;
            Delegate v_delegado;
            // This needs an exact type match, so a TResultado such as List<IDataRecord> or
            // IEnumerable<IProxyDataRecord> takes the else branch.
            if (typeof(TResultado) == typeof(IEnumerable<IDataRecord>))
            {
                // The inner executor is built once here and returns proxy records. Every call of
                // the returned lambda reuses it.
                v_delegado = CrearSql<IEnumerable<IProxyDataRecord>>(p_conexion, p_sql, typeof(_Func<IDbTransaction, string, IEnumerable<IProxyDataRecord>>), p_config);
                return (p_transaccion, p_arg1, p_arg2, p_arg3, p_arg4, p_arg5, p_arg6, p_arg7, p_arg8, p_arg9, p_arg10, p_arg11, p_arg12, p_arg13, p_arg14, p_arg15, p_arg16, p_arg17, p_arg18, p_arg19, p_arg20, p_arg21, p_arg22, p_arg23, p_arg24, p_arg25, p_arg26, p_arg27, p_arg28, p_arg29, p_arg30, p_arg31, p_arg32, p_arg33, p_arg34, p_arg35, p_arg36, p_arg37, p_arg38, p_arg39, p_arg40, p_arg41, p_arg42, p_arg43, p_arg44, p_arg45, p_arg46, p_arg47, p_arg48, p_arg49, p_arg50, p_arg51, p_arg52, p_arg53, p_arg54, p_arg55, p_arg56, p_arg57, p_arg58, p_arg59, p_arg60, p_arg61, p_arg62, p_arg63) =>
                {
                    // Reflection runs on every call. The parameter names of the method behind
                    // p_sql are what the placeholders in the SQL text are matched against, in
                    // declaration order.
                    var v_parametros = p_sql.Method.GetParameters();
                    // The raw SQL text comes from the caller's delegate, fed the same arguments
                    // that are later written into it.
                    var v_sql = p_sql(p_arg1, p_arg2, p_arg3, p_arg4, p_arg5, p_arg6, p_arg7, p_arg8, p_arg9, p_arg10, p_arg11, p_arg12, p_arg13, p_arg14, p_arg15, p_arg16, p_arg17, p_arg18, p_arg19, p_arg20, p_arg21, p_arg22, p_arg23, p_arg24, p_arg25, p_arg26, p_arg27, p_arg28, p_arg29, p_arg30, p_arg31, p_arg32, p_arg33, p_arg34, p_arg35, p_arg36, p_arg37, p_arg38, p_arg39, p_arg40, p_arg41, p_arg42, p_arg43, p_arg44, p_arg45, p_arg46, p_arg47, p_arg48, p_arg49, p_arg50, p_arg51, p_arg52, p_arg53, p_arg54, p_arg55, p_arg56, p_arg57, p_arg58, p_arg59, p_arg60, p_arg61, p_arg62, p_arg63);
                    // The arguments are boxed into an object array in the same order as
                    // v_parametros, so an index found by name also selects the value.
                    v_sql = ResuelveParametros(v_sql, v_parametros, p_arg1, p_arg2, p_arg3, p_arg4, p_arg5, p_arg6, p_arg7, p_arg8, p_arg9, p_arg10, p_arg11, p_arg12, p_arg13, p_arg14, p_arg15, p_arg16, p_arg17, p_arg18, p_arg19, p_arg20, p_arg21, p_arg22, p_arg23, p_arg24, p_arg25, p_arg26, p_arg27, p_arg28, p_arg29, p_arg30, p_arg31, p_arg32, p_arg33, p_arg34, p_arg35, p_arg36, p_arg37, p_arg38, p_arg39, p_arg40, p_arg41, p_arg42, p_arg43, p_arg44, p_arg45, p_arg46, p_arg47, p_arg48, p_arg49, p_arg50, p_arg51, p_arg52, p_arg53, p_arg54, p_arg55, p_arg56, p_arg57, p_arg58, p_arg59, p_arg60, p_arg61, p_arg62, p_arg63);
                    var v_delegada = (_Func<IDbTransaction, string, IEnumerable<IProxyDataRecord>>)v_delegado;
                    // Select is lazy: each proxy is unwrapped to its DataRecord only as the caller
                    // enumerates the result.
                    var v_resultado = v_delegada(p_transaccion, v_sql).Select(p => p.DataRecord);
                    // The cast goes through object because the compiler cannot relate
                    // IEnumerable<IDataRecord> to the open type TResultado.
                    return (TResultado)(object)v_resultado;
                };
            }
            else
            {
                // In every other case the executor already returns TResultado, so its result is
                // handed back unchanged.
                v_delegado = CrearSql<TResultado>(p_conexion, p_sql, typeof(_Func<IDbTransaction, string, TResultado>), p_config);
                return (p_transaccion, p_arg1, p_arg2, p_arg3, p_arg4, p_arg5, p_arg6, p_arg7, p_arg8, p_arg9, p_arg10, p_arg11, p_arg12, p_arg13, p_arg14, p_arg15, p_arg16, p_arg17, p_arg18, p_arg19, p_arg20, p_arg21, p_arg22, p_arg23, p_arg24, p_arg25, p_arg26, p_arg27, p_arg28, p_arg29, p_arg30, p_arg31, p_arg32, p_arg33, p_arg34, p_arg35, p_arg36, p_arg37, p_arg38, p_arg39, p_arg40, p_arg41, p_arg42, p_arg43, p_arg44, p_arg45, p_arg46, p_arg47, p_arg48, p_arg49, p_arg50, p_arg51, p_arg52, p_arg53, p_arg54, p_arg55, p_arg56, p_arg57, p_arg58, p_arg59, p_arg60, p_arg61, p_arg62, p_arg63) =>
                {
                    var v_parametros = p_sql.Method.GetParameters();
                    var v_sql = p_sql(p_arg1, p_arg2, p_arg3, p_arg4, p_arg5, p_arg6, p_arg7, p_arg8, p_arg9, p_arg10, p_arg11, p_arg12, p_arg13, p_arg14, p_arg15, p_arg16, p_arg17, p_arg18, p_arg19, p_arg20, p_arg21, p_arg22, p_arg23, p_arg24, p_arg25, p_arg26, p_arg27, p_arg28, p_arg29, p_arg30, p_arg31, p_arg32, p_arg33, p_arg34, p_arg35, p_arg36, p_arg37, p_arg38, p_arg39, p_arg40, p_arg41, p_arg42, p_arg43, p_arg44, p_arg45, p_arg46, p_arg47, p_arg48, p_arg49, p_arg50, p_arg51, p_arg52, p_arg53, p_arg54, p_arg55, p_arg56, p_arg57, p_arg58, p_arg59, p_arg60, p_arg61, p_arg62, p_arg63);
                    v_sql = ResuelveParametros(v_sql, v_parametros, p_arg1, p_arg2, p_arg3, p_arg4, p_arg5, p_arg6, p_arg7, p_arg8, p_arg9, p_arg10, p_arg11, p_arg12, p_arg13, p_arg14, p_arg15, p_arg16, p_arg17, p_arg18, p_arg19, p_arg20, p_arg21, p_arg22, p_arg23, p_arg24, p_arg25, p_arg26, p_arg27, p_arg28, p_arg29, p_arg30, p_arg31, p_arg32, p_arg33, p_arg34, p_arg35, p_arg36, p_arg37, p_arg38, p_arg39, p_arg40, p_arg41, p_arg42, p_arg43, p_arg44, p_arg45, p_arg46, p_arg47, p_arg48, p_arg49, p_arg50, p_arg51, p_arg52, p_arg53, p_arg54, p_arg55, p_arg56, p_arg57, p_arg58, p_arg59, p_arg60, p_arg61, p_arg62, p_arg63);
                    var v_delegada = (_Func<IDbTransaction, string, TResultado>)v_delegado;
                    return v_delegada(p_transaccion, v_sql);
                };
            }
        }

        /// <summary>
        /// Replaces each match of parametroNombradoSql with a literal for the argument whose
        /// parameter name equals the match's first group. Example: a match naming p_id, where p_id
        /// is the second parameter, gives index 1. The code then takes p_args[1] and formats it
        /// with the escaper registered for p_id's declared type.
        /// </summary>
        private static string ResuelveParametros(string p_sql, System.Reflection.ParameterInfo[] p_parametros, params object[] p_args)
        {
            var v_sql = parametroNombradoSql.Replace(p_sql, v_match =>
            {
                // Name comparison is ordinal and case-sensitive. If two parameters shared a name,
                // the first one found would win.
                var v_indice = Array.FindIndex(p_parametros, p => p.Name == v_match.Groups[1].Value);
                // A placeholder that names no parameter aborts the whole call before any SQL is
                // executed.
                if (v_indice < 0) throw new InvalidOperationException(string.Format("El texto sql nombra {0}, que no es un parámetro de la función", v_match.Value));
                var v_parametroValor = p_args[v_indice];
                // The escaper is chosen by the declared type, not the runtime type. An argument
                // declared as object needs an escaper keyed on object, and a null argument still
                // goes to the escaper of its declared type.
                var v_parametroTipo = p_parametros[v_indice].ParameterType;
                Func<object, string> v_funcionEscapaSql;
                // A declared type with no entry in escapaValorSql throws InvalidOperationException
                // with no message, even if other placeholders could be resolved.
                if (escapaValorSql.TryGetValue(v_parametroTipo, out v_funcionEscapaSql))
                {
                    return v_funcionEscapaSql(v_parametroValor);
                }
                else throw new InvalidOperationException();
            });

            // Text with no matches comes back unchanged. Each literal is produced independently
            // per match, so a parameter named twice is written twice.
            return v_sql;
        }
    }
}
