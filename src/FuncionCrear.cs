/*
 * Creates delegates that call stored functions and procedures, or run SQL text built by a caller
 * lambda, and caches each one so it is generated only once. A factory is chosen from the
 * connection: the Oracle managed client for an OracleConnection, OleDb for any other connection.
 * Crear builds the call from the delegate type alone. CrearSql wraps the caller's SQL lambda in a
 * closure that builds the text on each call and passes it to a cached delegate taking the
 * transaction and the text. The descriptor table lists the .NET types that can be passed to the
 * database or read from it, and each descriptor supplies the format used to write its values as
 * SQL literals.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Dalrazo.Data.Bd;
using Dalrazo.Data.Bd.OleDb;
using Dalrazo.Data.Bd.OleDb.Descriptores;
using Dalrazo.Data.Bd.OracleClient;
using Oracle.ManagedDataAccess.Client;

namespace Dalrazo.Data
{
    public static partial class Funcion
    {
        /// <summary>
        /// Delegados genéricos de las funciones. Los nombres de sus parámetros son los de los campos de los enumeradores generados.
        /// </summary>
        public delegate TResultado _Func<TArg1, TArg2, TResultado>(TArg1 p_arg1, TArg2 p_arg2);
        /// <summary>
        /// The two-argument CrearSql below returns the three-argument form: the transaction first,
        /// then its two values.
        /// </summary>
        public delegate TResultado _Func<TArg1, TArg2, TArg3, TResultado>(TArg1 p_arg1, TArg2 p_arg2, TArg3 p_arg3);
        public delegate TResultado _Func<TArg1, TArg2, TArg3, TArg4, TArg5, TArg6, TArg7, TArg8, TArg9, TArg10, TArg11, TArg12, TArg13, TArg14, TArg15, TArg16, TArg17, TArg18, TArg19, TArg20, TArg21, TArg22, TArg23, TArg24, TArg25, TArg26, TArg27, TArg28, TArg29, TArg30, TArg31, TArg32, TArg33, TArg34, TArg35, TArg36, TArg37, TArg38, TArg39, TArg40, TArg41, TArg42, TArg43, TArg44, TArg45, TArg46, TArg47, TArg48, TArg49, TArg50, TArg51, TArg52, TArg53, TArg54, TArg55, TArg56, TArg57, TArg58, TArg59, TArg60, TArg61, TArg62, TArg63, TResultado>(TArg1 p_arg1, TArg2 p_arg2, TArg3 p_arg3, TArg4 p_arg4, TArg5 p_arg5, TArg6 p_arg6, TArg7 p_arg7, TArg8 p_arg8, TArg9 p_arg9, TArg10 p_arg10, TArg11 p_arg11, TArg12 p_arg12, TArg13 p_arg13, TArg14 p_arg14, TArg15 p_arg15, TArg16 p_arg16, TArg17 p_arg17, TArg18 p_arg18, TArg19 p_arg19, TArg20 p_arg20, TArg21 p_arg21, TArg22 p_arg22, TArg23 p_arg23, TArg24 p_arg24, TArg25 p_arg25, TArg26 p_arg26, TArg27 p_arg27, TArg28 p_arg28, TArg29 p_arg29, TArg30 p_arg30, TArg31 p_arg31, TArg32 p_arg32, TArg33 p_arg33, TArg34 p_arg34, TArg35 p_arg35, TArg36 p_arg36, TArg37 p_arg37, TArg38 p_arg38, TArg39 p_arg39, TArg40 p_arg40, TArg41 p_arg41, TArg42 p_arg42, TArg43 p_arg43, TArg44 p_arg44, TArg45 p_arg45, TArg46 p_arg46, TArg47 p_arg47, TArg48 p_arg48, TArg49 p_arg49, TArg50 p_arg50, TArg51 p_arg51, TArg52 p_arg52, TArg53 p_arg53, TArg54 p_arg54, TArg55 p_arg55, TArg56 p_arg56, TArg57 p_arg57, TArg58 p_arg58, TArg59 p_arg59, TArg60 p_arg60, TArg61 p_arg61, TArg62 p_arg62, TArg63 p_arg63);
        public delegate TResultado _Func<TArg1, TArg2, TArg3, TArg4, TArg5, TArg6, TArg7, TArg8, TArg9, TArg10, TArg11, TArg12, TArg13, TArg14, TArg15, TArg16, TArg17, TArg18, TArg19, TArg20, TArg21, TArg22, TArg23, TArg24, TArg25, TArg26, TArg27, TArg28, TArg29, TArg30, TArg31, TArg32, TArg33, TArg34, TArg35, TArg36, TArg37, TArg38, TArg39, TArg40, TArg41, TArg42, TArg43, TArg44, TArg45, TArg46, TArg47, TArg48, TArg49, TArg50, TArg51, TArg52, TArg53, TArg54, TArg55, TArg56, TArg57, TArg58, TArg59, TArg60, TArg61, TArg62, TArg63, TArg64, TResultado>(TArg1 p_arg1, TArg2 p_arg2, TArg3 p_arg3, TArg4 p_arg4, TArg5 p_arg5, TArg6 p_arg6, TArg7 p_arg7, TArg8 p_arg8, TArg9 p_arg9, TArg10 p_arg10, TArg11 p_arg11, TArg12 p_arg12, TArg13 p_arg13, TArg14 p_arg14, TArg15 p_arg15, TArg16 p_arg16, TArg17 p_arg17, TArg18 p_arg18, TArg19 p_arg19, TArg20 p_arg20, TArg21 p_arg21, TArg22 p_arg22, TArg23 p_arg23, TArg24 p_arg24, TArg25 p_arg25, TArg26 p_arg26, TArg27 p_arg27, TArg28 p_arg28, TArg29 p_arg29, TArg30 p_arg30, TArg31 p_arg31, TArg32 p_arg32, TArg33 p_arg33, TArg34 p_arg34, TArg35 p_arg35, TArg36 p_arg36, TArg37 p_arg37, TArg38 p_arg38, TArg39 p_arg39, TArg40 p_arg40, TArg41 p_arg41, TArg42 p_arg42, TArg43 p_arg43, TArg44 p_arg44, TArg45 p_arg45, TArg46 p_arg46, TArg47 p_arg47, TArg48 p_arg48, TArg49 p_arg49, TArg50 p_arg50, TArg51 p_arg51, TArg52 p_arg52, TArg53 p_arg53, TArg54 p_arg54, TArg55 p_arg55, TArg56 p_arg56, TArg57 p_arg57, TArg58 p_arg58, TArg59 p_arg59, TArg60 p_arg60, TArg61 p_arg61, TArg62 p_arg62, TArg63 p_arg63, TArg64 p_arg64);

        /// <summary>
        /// Elemento de las filas de una consulta leídas como IDataRecord: da acceso al registro actual del lector.
        /// </summary>
        public interface IProxyDataRecord
        {
            /// <summary>
            /// The IDataRecord branch of CrearSql maps each proxy to this record with a lazy
            /// Select, so the record is read while the caller enumerates.
            /// </summary>
            IDataRecord DataRecord { get; }
        }

        /// <summary>
        /// Descriptores de los tipos de .NET que pueden pasarse a la base de datos o leerse de ella.
        /// </summary>
        private static readonly IDictionary<Type, IDescriptorTipo> descriptores = new Dictionary<Type, IDescriptorTipo>
        {
            { typeof(bool), new DescriptorBoolean() },
            { typeof(bool?), new DescriptorBooleanNulable() },
            { typeof(DateTime), new DescriptorDateTime() },
            { typeof(DateTime?), new DescriptorDateTimeNulable() },
            { typeof(decimal), new DescriptorDecimal() },
            { typeof(decimal?), new DescriptorDecimalNulable() },
            { typeof(double), new DescriptorDouble() },
            { typeof(double?), new DescriptorDoubleNulable() },
            { typeof(short), new DescriptorInt16() },
            { typeof(short?), new DescriptorInt16Nulable() },
            { typeof(int), new DescriptorInt32() },
            { typeof(int?), new DescriptorInt32Nulable() },
            { typeof(long), new DescriptorInt64() },
            { typeof(long?), new DescriptorInt64Nulable() },
            { typeof(float), new DescriptorSingle() },
            { typeof(float?), new DescriptorSingleNulable() },
            { typeof(ushort), new DescriptorUInt16() },
            { typeof(ushort?), new DescriptorUInt16Nulable() },
            { typeof(uint), new DescriptorUInt32() },
            { typeof(uint?), new DescriptorUInt32Nulable() },
            { typeof(ulong), new DescriptorUInt64() },
            { typeof(ulong?), new DescriptorUInt64Nulable() },
            { typeof(string), new DescriptorString() },
        };

        /// <summary>
        /// Parámetros nombrados (@nombre) del texto sql. El nombre queda en el grupo 1.
        /// </summary>
        private static readonly Regex parametroNombradoSql = new Regex(@"@(\w*)");

        /// <summary>
        /// Escritura de un valor como literal sql: NULL, o el formato literal de su descriptor con las comillas simples del texto duplicadas.
        /// </summary>
        private static readonly Dictionary<Type, Func<object, string>> escapaValorSql = descriptores.ToDictionary(
            p_descriptor => p_descriptor.Key,
            p_descriptor => (Func<object, string>)(p_valor => p_valor == null
                ? "NULL"
                : string.Format(CultureInfo.InvariantCulture, p_descriptor.Value.FormatoLiteral, p_valor is string ? ((string)p_valor).Replace("'", "''") : p_valor)));

        /// <summary>
        /// Delegados creados por conexión, delegado y traza.
        /// </summary>
        private static readonly Dictionary<ClaveCache, Delegate> cache = new Dictionary<ClaveCache, Delegate>();

        /// <summary>
        /// Crea el delegado que invoca la función o procedimiento almacenado con el nombre del tipo delegado o de su atributo Nombre.
        /// El primer parámetro del delegado es la transacción (IDbTransaction).
        /// </summary>
        public static TDelegado Crear<TDelegado>(IDbConnection p_conexion, Config p_config = null) where TDelegado : class
        {
            // A null connection is rejected first, because its runtime type both picks the factory
            // and names the cache entry.
            if (p_conexion == null) throw new ArgumentNullException("p_conexion");
            // A null config becomes Config.Predeterminada, whose Traza is part of the cache key.
            p_config = p_config ?? Config.Predeterminada;
            // The cache is keyed by the class name of the connection, not by the object, so every
            // connection of the same class shares one delegate per delegate type and trace
            // setting.
            var v_tipoConexion = p_conexion.GetType().FullName;
            // Only OracleConnection takes the Oracle branch; every other connection type, whatever
            // its provider, goes to the OleDb factory.
            var v_factoria = p_conexion is OracleConnection
                ? FactoriaMetodosOracleClient.CrearFactoria(descriptores, v_tipoConexion)
                : FactoriaMetodosOleDb.CrearFactoria(descriptores, v_tipoConexion);
            // CrearFactoria runs on every call, but generating the delegate with v_factoria is
            // deferred into the lambda, so on a cache hit nothing new is generated. The cast
            // through object is needed because TDelegado is constrained only to class, while the
            // cache holds Delegate.
            return (TDelegado)(object)ObtenerDelegado(v_tipoConexion, typeof(TDelegado), p_config, () => v_factoria(typeof(TDelegado), p_config));
        }

        /// <summary>
        /// Versión SQL con dos argumentos. Ver la versión de 63 argumentos.
        /// </summary>
        public static _Func<IDbTransaction, TArg1, TArg2, TResultado> CrearSql<TResultado, TArg1, TArg2>(IDbConnection p_conexion, _Func<TArg1, TArg2, string> p_sql, Config p_config = null)
        {
            if (p_conexion == null) throw new ArgumentNullException("p_conexion");
            p_config = p_config ?? Config.Predeterminada;
            Delegate v_delegado;
            // Only the exact type IEnumerable<IDataRecord> takes this branch; any other result
            // type, including another collection of records, goes to the general branch.
            if (typeof(TResultado) == typeof(IEnumerable<IDataRecord>))
            {
                // The generated delegate yields IProxyDataRecord elements and is cached under its
                // delegate type, a key that does not include p_sql. A later CrearSql with a
                // different lambda but the same key gets the delegate built for the first lambda.
                v_delegado = CrearSql<IEnumerable<IProxyDataRecord>>(p_conexion, p_sql, typeof(_Func<IDbTransaction, string, IEnumerable<IProxyDataRecord>>), p_config);
                return (p_transaccion, p_arg1, p_arg2) =>
                {
                    // Parameter names are read on every call. In Programa they are p_nombre and
                    // p_precioMaximo, the same names as @p_nombre and @p_precioMaximo in the text.
                    // ResuelveParametros receives these parameters with the text and the argument
                    // values.
                    var v_parametros = p_sql.Method.GetParameters();
                    // The text is rebuilt from the actual arguments on each call, so it can change
                    // between calls while the generated delegate stays the same.
                    var v_sql = p_sql(p_arg1, p_arg2);
                    v_sql = ResuelveParametros(v_sql, v_parametros, p_arg1, p_arg2);
                    var v_delegada = (_Func<IDbTransaction, string, IEnumerable<IProxyDataRecord>>)v_delegado;
                    // Select is lazy, so rows are read only as the caller enumerates, and each
                    // element is the DataRecord of its proxy.
                    var v_resultado = v_delegada(p_transaccion, v_sql).Select(p => p.DataRecord);
                    // The compiler cannot see that TResultado is IEnumerable<IDataRecord>, so the
                    // cast goes through object; the branch test above makes it succeed.
                    return (TResultado)(object)v_resultado;
                };
            }
            else
            {
                // The generated delegate returns TResultado directly; in Programa this is
                // IEnumerable<IProducto>, built from the row columns ID, NOMBRE and PRECIO.
                v_delegado = CrearSql<TResultado>(p_conexion, p_sql, typeof(_Func<IDbTransaction, string, TResultado>), p_config);
                return (p_transaccion, p_arg1, p_arg2) =>
                {
                    // As in the other branch, the lambda's parameter names, its text and its
                    // arguments are combined by ResuelveParametros before the text reaches the
                    // database.
                    var v_parametros = p_sql.Method.GetParameters();
                    var v_sql = p_sql(p_arg1, p_arg2);
                    v_sql = ResuelveParametros(v_sql, v_parametros, p_arg1, p_arg2);
                    var v_delegada = (_Func<IDbTransaction, string, TResultado>)v_delegado;
                    return v_delegada(p_transaccion, v_sql);
                };
            }
        }

        /// <summary>
        /// Crea con la factoría de la conexión el delegado de tipo p_tipoDelegado (transacción y texto sql) que lee las filas de la consulta.
        /// </summary>
        private static Delegate CrearSql<TResultado>(IDbConnection p_conexion, Delegate p_sql, Type p_tipoDelegado, Config p_config)
        {
            // Factory selection is the same as in Crear, but uses the SQL factories, which take
            // the caller lambda as well as the delegate type.
            var v_tipoConexion = p_conexion.GetType().FullName;
            var v_factoria = p_conexion is OracleConnection
                ? FactoriaMetodosOracleClient.CrearFactoriaSql(descriptores, v_tipoConexion)
                : FactoriaMetodosOleDb.CrearFactoriaSql(descriptores, v_tipoConexion);
            // The key here is the delegate type built from TResultado, so different SQL lambdas
            // with the same result type and connection class share one entry.
            return ObtenerDelegado(v_tipoConexion, p_tipoDelegado, p_config, () => v_factoria(p_sql, p_tipoDelegado, p_config));
        }

        /// <summary>
        /// Returns the cached delegate for the key, or creates one with p_crear and stores it.
        /// Every creation path in this class goes through here.
        /// </summary>
        private static Delegate ObtenerDelegado(string p_tipoConexion, Type p_tipoDelegado, Config p_config, Func<Delegate> p_crear)
        {
            // Only Traza is taken from the config, so two configs that differ in anything else
            // share an entry, and the first config used for a key shapes the cached delegate.
            var v_clave = new ClaveCache { TipoConexion = p_tipoConexion, TipoDelegado = p_tipoDelegado, Traza = p_config.Traza };
            // Lookup and insertion happen under one lock, so two threads cannot both create the
            // same key, which Add would reject with an exception. Generation also runs inside the
            // lock, so a slow generation blocks all other callers.
            lock (cache)
            {
                Delegate v_delegado;
                if (!cache.TryGetValue(v_clave, out v_delegado))
                {
                    v_delegado = p_crear();
                    cache.Add(v_clave, v_delegado);
                }
                // Every later call with an equal key gets this same instance back.
                return v_delegado;
            }
        }
    }
}
