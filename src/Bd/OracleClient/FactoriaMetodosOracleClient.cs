/*
 * Builds delegate implementations at runtime that call Oracle stored procedures or SQL text
 * through ADO.NET, always on the transaction passed as the delegate's first argument. Crear reads
 * the delegate type's Invoke signature. An IEnumerable<T> return leads to a row item class and an
 * enumerator class, emitted into a collectible dynamic assembly, that run the query lazily on the
 * first MoveNext. Any other return leads to a single method that runs the procedure, copies output
 * parameters back and returns the procedure's return value. CrearSql takes the enumerable path
 * with SQL text passed at call time. Parameter values and most column values are converted through
 * the IDescriptorTipo registered for their CLR type in the shared dictionary, and progress is
 * written to System.Diagnostics.Trace.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Dalrazo.Data.Bd.Expresiones;
using Dalrazo.Data.Bd.Sentencias;
using System.Reflection;
using System.Linq;
using System.Reflection.Emit;
using System.Collections;
using System.Diagnostics;
using System.Globalization;
using System.Runtime.InteropServices;
using Oracle.ManagedDataAccess.Client;

namespace Dalrazo.Data.Bd.OracleClient
{
    /// <summary>
    /// Holds no state of its own. Each factory returned here closes over the descriptor dictionary,
    /// and every call to the factory builds a new generated method; nothing in this class caches
    /// the result.
    /// </summary>
    internal static class FactoriaMetodosOracleClient
    {
        #region Metodos públicos

        /// <summary>
        /// Returns a closure that the caller invokes once per delegate type. The dictionary is
        /// captured as a reference and looked up only while generating, so descriptors added to it
        /// before a later call are used by that call.
        /// </summary>
        public static Func<Type, Funcion.Config, Delegate> CrearFactoria(IDictionary<Type, IDescriptorTipo> p_tipos, string p_tipoConexion)
        {
            return (p_tipoDelegado, p_config) => Crear(p_tipos, p_tipoDelegado, p_config, p_tipoConexion);
        }

        #endregion

        #region Private methods
        /// <summary>
        /// The database object name comes from a NombreAttribute on the delegate type when one is
        /// present, otherwise from the type's simple name. It becomes both the command text and the
        /// label in trace lines. Example: a delegate type ObtenerClientes without the attribute
        /// calls the procedure ObtenerClientes.
        /// </summary>
        private static Delegate Crear(IDictionary<Type, IDescriptorTipo> p_tipos, Type p_tipoDelegado, Funcion.Config p_config, string p_tipoConexion)
        {
            MethodInfo v_especificacionMetodo = p_tipoDelegado.GetMethod("Invoke");
            // SingleOrDefault throws InvalidOperationException if more than one NombreAttribute is
            // found. With inherit set to false, only attributes declared directly on the delegate
            // type count.
            var v_nombreFuncion = p_tipoDelegado.GetCustomAttributes(typeof(NombreAttribute), false).SingleOrDefault() as NombreAttribute;
            var v_nombre = v_nombreFuncion != null ? v_nombreFuncion.Nombre : p_tipoDelegado.Name;
            Type v_tipoResultado = v_especificacionMetodo.ReturnType;
            ParameterInfo[] v_parametros = v_especificacionMetodo.GetParameters();

            // Only a closed IEnumerable<T> return takes the enumerator path. List<T>, arrays and
            // the non-generic IEnumerable have a different generic definition, or none, so they
            // fall through to the non-query path as if they were a scalar return value. Example:
            // Func<IDbTransaction, int, IEnumerable<IFila>> streams rows, while
            // Func<IDbTransaction, int, decimal> reads the procedure's return value.
            var v_metodo =
                (v_tipoResultado.IsGenericType && v_tipoResultado.GetGenericTypeDefinition() == typeof(IEnumerable<>))
                    ? CrearMetodoEnumerable(p_tipos, v_nombre, p_tipoDelegado, v_especificacionMetodo, v_tipoResultado, v_parametros, p_config)
                    : CrearMetodoNonQuery(p_tipos, v_nombre, v_especificacionMetodo, v_parametros, p_config);

            // The delegate is produced only after the chosen path has finished emitting. For
            // enumerables that includes finalizing the dynamic assembly in Generar, so the
            // enumerator type already exists here.
            var v_delegado = v_metodo.GenerarDelegado(p_tipoDelegado);

            return v_delegado;
        }

        /// <summary>
        /// Same closure pattern as CrearFactoria, with one extra leading delegate argument. The SQL
        /// text itself reaches the command at call time, as the generated delegate's second
        /// argument.
        /// </summary>
        public static Func<Delegate, Type, Funcion.Config, Delegate> CrearFactoriaSql(IDictionary<Type, IDescriptorTipo> p_tipos, string p_tipoConexion)
        {
            return (p_sql, p_tipoDelegado, p_config) => CrearSql(p_tipos, p_sql, p_tipoDelegado, p_config, p_tipoConexion);
        }

        /// <summary>
        /// Only enumerable results are supported here; any other return type throws
        /// NotImplementedException before anything is emitted. No NombreAttribute lookup is done on
        /// this path. Trace labels use the delegate type name with a _Sql suffix, which is added in
        /// CrearMetodoEnumerableSql.
        /// </summary>
        private static Delegate CrearSql(IDictionary<Type, IDescriptorTipo> p_tipos, Delegate p_sql, Type p_tipoDelegado, Funcion.Config p_config, string p_tipoConexion)
        {
            var v_especificacionMetodo = p_tipoDelegado.GetMethod("Invoke");
            var v_tipoResultado = v_especificacionMetodo.ReturnType;
            var v_parametros = v_especificacionMetodo.GetParameters();

            MetodoDinamico v_metodo;
            if (v_tipoResultado.IsGenericType && v_tipoResultado.GetGenericTypeDefinition() == typeof(IEnumerable<>))
                v_metodo = CrearMetodoEnumerableSql(p_tipos, p_tipoDelegado, v_especificacionMetodo, v_tipoResultado, v_parametros, p_config);
            else
                throw new NotImplementedException();

            var v_delegado = v_metodo.GenerarDelegado(p_tipoDelegado);

            return v_delegado;
        }

        /// <summary>
        /// Resolves the conversion descriptor for a CLR type. Ref and out parameters arrive as
        /// by-ref types such as Int32&amp;, so their element type is used instead; an out int
        /// therefore shares the descriptor registered for int. A type with no entry makes the
        /// dictionary indexer throw, and that surfaces while the delegate is being generated rather
        /// than when it runs.
        /// </summary>
        private static IDescriptorTipo ObtenerDescriptor(IDictionary<Type, IDescriptorTipo> p_tipos, Type p_tipo)
        {
            if (p_tipo.IsByRef)
                p_tipo = p_tipo.GetElementType();

            var v_descriptor = p_tipos[p_tipo];

            return v_descriptor;
        }

        /// <summary>
        /// Emits two types into a fresh assembly and returns a method that only constructs the
        /// enumerator. No database work happens until the caller starts iterating.
        /// </summary>
        private static MetodoDinamico CrearMetodoEnumerable(IDictionary<Type, IDescriptorTipo> p_tipos, string p_nombreFuncion, Type p_tipoDelegado, MethodInfo p_especificacionMetodo, Type p_tipoResultado, ParameterInfo[] p_parametros, Funcion.Config p_config)
        {
            // RunAndCollect lets the runtime unload the assembly once nothing references its
            // types. Every call creates its own assembly and module, named after the delegate
            // type.
            var v_ensamblado = new Ensamblado(p_tipoDelegado.Name + "_Ensamblado", AssemblyBuilderAccess.RunAndCollect);
            var v_modulo = v_ensamblado.DefinirModulo(p_tipoDelegado.Name + "_Modulo");

            MetodoDinamico v_metodoDinamico = null;

            // Type creation is driven by callbacks. CrearTipoElemento hands the finished item type
            // to the outer lambda, which builds the enumerator. The enumerator's callback then
            // creates the MetodoDinamico. v_metodoDinamico therefore stays null until that
            // innermost callback has run, and it must have run by the time Generar returns.
            CrearTipoElemento(v_modulo, p_tipoDelegado, p_tipoResultado, p_config, p_tipoElemento =>
            CrearTipoEnumerador(p_tipos, v_modulo, p_nombreFuncion, p_tipoDelegado, p_parametros, p_tipoResultado, p_tipoElemento, p_config, p_tipoEnumerador =>
            {
                // ParametroTransaccion takes the place of the delegate's first parameter in the
                // constructor call. All other parameters are forwarded as they are.
                var v_transaccion = new ParametroTransaccion();

                // DefaultIfEmpty on an empty sequence yields a one-element sequence holding
                // v_transaccion, and the remaining delegate parameters follow it in order.
                // Example: for (IDbTransaction t, int id, string filtro) the enumerator
                // constructor receives [transaction, id, filtro], which matches the enumerator's
                // field layout.
                var v_parametros = Enumerable.Empty<IParametro>()
                  .DefaultIfEmpty(v_transaccion)
                  .Concat(p_especificacionMetodo.GetParameters().Skip(1).Select(p_info => Expresion.Parametro(p_info)).Cast<IParametro>())
                  .ToArray();

                // The generated delegate body is a single return of a new enumerator. Calling the
                // delegate only copies arguments into fields; database errors appear on the first
                // MoveNext.
                v_metodoDinamico = new MetodoDinamico(p_especificacionMetodo,
                    p_this => Sentencia.Return(Expresion.Instancia(p_tipoEnumerador, v_parametros)));
            }));

            // Generar finalizes the module's types. The MetodoDinamico it returns refers to the
            // enumerator type received through the callback, so it is handed back only after this
            // step.
            v_ensamblado.Generar();

            return v_metodoDinamico;
        }

        /// <summary>
        /// Emits the enumerator class returned by a stored-procedure delegate. It implements
        /// IEnumerable&lt;T&gt; as well as IEnumerator&lt;T&gt;, so the same object serves as the
        /// sequence. foreach calls GetEnumerator, which builds a second, fresh instance, and all
        /// database work happens in that instance's MoveNext. The fields mirror the delegate's
        /// parameters, followed by a state flag (0 before execution, 1 after), the current item,
        /// the command, the Oracle ref cursor and the data reader.
        /// </summary>
        private static void CrearTipoEnumerador(IDictionary<Type, IDescriptorTipo> p_tipos, Modulo p_modulo, string p_nombreFuncion, Type p_tipoDelegado, ParameterInfo[] p_parametros, Type p_tipoResultado, Type p_tipoElemento, Funcion.Config p_config, Action<Type> p_callback)
        {
            // Both interfaces are closed over the single element type T from the delegate's
            // IEnumerable<T>, for example IEnumerator<IFila> and IEnumerable<IFila>.
            var v_interfazEnumerator = typeof(IEnumerator<>).MakeGenericType(p_tipoResultado.GetGenericArguments());
            var v_interfazEnumerable = typeof(IEnumerable<>).MakeGenericType(p_tipoResultado.GetGenericArguments());
            var v_interfacesEnumerador = new[]
            {
                v_interfazEnumerator,
                typeof(IEnumerator),
                v_interfazEnumerable,
                typeof(IEnumerable),
                typeof(IDisposable)
            };
            // The callback receives this type once it is created. That is how
            // CrearMetodoEnumerable learns the concrete enumerator type it must instantiate.
            var v_enumerador = p_modulo.DefinirTipo(p_tipoDelegado.Name + "_Enumerador", TypeAttributes.Public | TypeAttributes.Sealed | TypeAttributes.AutoClass, typeof(object), v_interfacesEnumerador, p_callback);

            // Adds one private field per delegate parameter, named after the parameter with a
            // trailing underscore and typed exactly like it, including the transaction at index 0.
            // MoveNext relies on this order: it reads the transaction from v_campos[0] and the
            // procedure arguments from the rest. Example: parameters t and id give fields t_ and
            // id_.
            Campo[] v_campos =
                p_parametros.Select(p_parametro => v_enumerador.DefinirCampo(p_parametro.Name + "_", p_parametro.ParameterType, FieldAttributes.Private))
                .ToArray();

            // estado_ separates the first MoveNext, which builds and executes the command, from
            // later calls, which only read the next row.
            var v_estado = v_enumerador.DefinirCampo("estado_", typeof(int), FieldAttributes.Private);

            var v_tipoObjeto = p_tipoResultado.GetGenericArguments()[0];
            var v_current = v_enumerador.DefinirCampo("current_", v_tipoObjeto, FieldAttributes.Private);
            var v_comando = v_enumerador.DefinirCampo("command_", typeof(IDbCommand), FieldAttributes.Private);
            // The ref cursor is held in a field of its own so that Dispose can release it
            // separately from the data reader obtained from it. Its type is looked up by
            // assembly-qualified name in Oracle.ManagedDataAccess.
            var v_oracleRefCursor = v_enumerador.DefinirCampo("oracleRefCursor_", Type.GetType("Oracle.ManagedDataAccess.Types.OracleRefCursor,Oracle.ManagedDataAccess"), FieldAttributes.Private);
            var v_dataReader = v_enumerador.DefinirCampo("dataReader_", typeof(IDataReader), FieldAttributes.Private);

            // The constructor's parameter list matches the delegate's parameters one for one. Each
            // argument is read at Position + 1 because argument 0 of an instance constructor is
            // this. After copying the arguments it sets the state to 0 and clears current,
            // command, cursor and reader. Every new instance, including those made by
            // GetEnumerator, therefore starts before execution.
            var v_constructor = new Constructor(
                MethodAttributes.Public | MethodAttributes.HideBySig,
                CallingConventions.Standard,
                v_enumerador.builder,
                p_parametros.Select(p_parametro => p_parametro.ParameterType).ToArray(),
                p_this =>
                    Sentencia.Luego(
                      Sentencia.Luego(
                        Sentencia.Luego(
                          Sentencia.Luego(
                            Sentencia.Luego(
                              Sentencia.Luego(
                                Sentencia.Luego(
                                  Sentencia.Nop(),
                                  p_parametros.Zip(
                                                v_campos,
                                                (p_parametro, p_campo) =>
                                                Sentencia.Asignacion(Expresion.Campo(p_this, p_campo),
                                                    Expresion.Parametro(p_parametro, p_parametro.Position + 1)))),
                                Sentencia.Asignacion(Expresion.Campo(p_this, v_estado), Expresion.Entero(0))),
                              Sentencia.Asignacion(Expresion.Campo(p_this, v_current), Expresion.Nulo)),
                            Sentencia.Asignacion(Expresion.Campo(p_this, v_comando), Expresion.Nulo)),
                          Sentencia.Asignacion(Expresion.Campo(p_this, v_oracleRefCursor), Expresion.Nulo)),
                        Sentencia.Asignacion(Expresion.Campo(p_this, v_dataReader), Expresion.Nulo)),
                      Sentencia.Return())
            );

            v_enumerador.Insertar(v_constructor);

            // Implements the non-generic IEnumerator.Current. It is emitted as a private method
            // and tied to the interface getter through Sobrecarga, because a second get_Current
            // with the generic return type also exists. Both getters return the same current_
            // field, which is null before the first successful MoveNext.
            v_enumerador.Insertar(
                new Propiedad("Current", System.Reflection.PropertyAttributes.None,
                    new Metodo(
                            "get_Current",
                            MethodAttributes.Private | MethodAttributes.Final | MethodAttributes.HideBySig | MethodAttributes.SpecialName | MethodAttributes.Virtual | MethodAttributes.NewSlot,
                            typeof(object),
                            DefinicionParametroMetodo.ParametrosVacios,
                            p_this =>
                                Sentencia.Return(Expresion.Campo(p_this, v_current)))
                                .Sobrecarga(typeof(IEnumerator).GetProperty("Current").GetGetMethod())));

            // Reset throws NotSupportedException. Reading the rows again needs a new enumerator
            // from GetEnumerator, which runs the procedure again.
            v_enumerador.Insertar(
                new Metodo("Reset",
                    MethodAttributes.Public | MethodAttributes.HideBySig | MethodAttributes.Final | MethodAttributes.Virtual | MethodAttributes.NewSlot,
                    typeof(void),
                    DefinicionParametroMetodo.ParametrosVacios,
                    p_this =>
                    Sentencia.Luego(
                        Sentencia.Throw(Expresion.Instancia(typeof(NotSupportedException))),
                        Sentencia.Return())
                )
                );

            // Implements the generic IEnumerator<T>.Current, the getter that foreach uses. It
            // returns current_ without conversion because that field is already typed as T.
            v_enumerador.Insertar(
                new Propiedad("Current", System.Reflection.PropertyAttributes.None,
                    new Metodo(
                            "get_Current",
                            MethodAttributes.Private | MethodAttributes.Final | MethodAttributes.HideBySig | MethodAttributes.SpecialName | MethodAttributes.Virtual | MethodAttributes.NewSlot,
                            v_tipoObjeto,
                            DefinicionParametroMetodo.ParametrosVacios,
                            p_this =>
                                Sentencia.Return(Expresion.Campo(p_this, v_current)))
                                .Sobrecarga(v_interfazEnumerator.GetProperty("Current").GetGetMethod())));

            // MoveNext is emitted by a separate method. It needs every field defined above and the
            // item type passed in as p_tipoElemento.
            CrearMetodo__IEnumerator_MoveNext(p_tipos, p_nombreFuncion, p_tipoResultado, p_parametros, p_tipoElemento, v_enumerador, v_campos, v_estado, v_current, v_comando, v_oracleRefCursor, v_dataReader, p_config);

            // The non-generic IEnumerable.GetEnumerator throws NotSupportedException, so the
            // sequence can only be enumerated through IEnumerable<T>.
            v_enumerador.Insertar(
                new Metodo("GetEnumerator",
                    MethodAttributes.Public | MethodAttributes.HideBySig | MethodAttributes.Final | MethodAttributes.Virtual | MethodAttributes.NewSlot,
                    typeof(System.Collections.IEnumerator),
                    DefinicionParametroMetodo.ParametrosVacios,
                    p_this =>
                    Sentencia.Luego(
                        Sentencia.Throw(Expresion.Instancia(typeof(NotSupportedException))),
                        Sentencia.Return())
                )
                );

            // The generic GetEnumerator builds a new enumerator from this instance's parameter
            // fields. Each foreach over the same sequence therefore runs the procedure again on
            // the same transaction, and each returned instance owns its own command, cursor and
            // reader. foreach never advances the object that the delegate returned.
            v_enumerador.Insertar(
                new Metodo("GetEnumerator",
                    MethodAttributes.Public | MethodAttributes.HideBySig | MethodAttributes.Final | MethodAttributes.Virtual | MethodAttributes.NewSlot,
                    v_interfazEnumerator,
                    DefinicionParametroMetodo.ParametrosVacios,
                    p_this =>
                    Sentencia.Return(Expresion.Instancia(v_constructor, v_campos.Select(p_campo => Expresion.Campo(p_this, p_campo)).ToArray())))
                    .Sobrecarga(v_interfazEnumerable.GetMethod("GetEnumerator"))
                );

            // Releases the cursor, then the reader, then the command. Each is disposed only if it
            // is set, and is nulled afterwards, so a repeated Dispose, or a Dispose before the
            // first MoveNext, disposes nothing twice. It always writes "<<< name()" to Trace,
            // whatever the config's Traza flag. Example: disposing an ObtenerClientes enumerator
            // writes "<<< ObtenerClientes()".
            v_enumerador.Insertar(
                new Metodo("Dispose",
                    MethodAttributes.Public | MethodAttributes.HideBySig | MethodAttributes.Final | MethodAttributes.Virtual | MethodAttributes.NewSlot,
                    typeof(void),
                    DefinicionParametroMetodo.ParametrosVacios,
                    p_this =>
                    Sentencia.Luego(
                      Sentencia.Luego(
                        Sentencia.Luego(
                          Sentencia.Luego(
                            Sentencia.Si(
                              Expresion.No(Expresion.Igual(Expresion.Campo(p_this, v_oracleRefCursor), Expresion.Nulo)),
                              Sentencia.Luego(
                                Sentencia.Llamada(Expresion.Campo(p_this, v_oracleRefCursor), "Dispose", typeof(IDisposable)),
                                Sentencia.Asignacion(Expresion.Campo(p_this, v_oracleRefCursor), Expresion.Nulo))),
                            Sentencia.Si(
                              Expresion.No(Expresion.Igual(Expresion.Campo(p_this, v_dataReader), Expresion.Nulo)),
                              Sentencia.Luego(
                                Sentencia.Llamada(Expresion.Campo(p_this, v_dataReader), "Dispose", typeof(IDisposable)),
                                Sentencia.Asignacion(Expresion.Campo(p_this, v_dataReader), Expresion.Nulo)))),
                          Sentencia.Si(
                            Expresion.No(Expresion.Igual(Expresion.Campo(p_this, v_comando), Expresion.Nulo)),
                            Sentencia.Luego(
                              Sentencia.Llamada(Expresion.Campo(p_this, v_comando), "Dispose", typeof(IDisposable)),
                              Sentencia.Asignacion(Expresion.Campo(p_this, v_comando), Expresion.Nulo)))),
                        Sentencia.Llamada("WriteLine", typeof(Trace), Expresion.Texto(string.Format("<<< {0}()", p_nombreFuncion)))),
                      Sentencia.Return())
                ));
        }

        /// <summary>
        /// Emits MoveNext for the stored-procedure enumerator. On the first call (estado_ is 0) it
        /// creates a command on the transaction's connection and adds each argument after the
        /// transaction without a ParameterName, so the procedure's parameters are matched by order.
        /// It then appends an output ref cursor parameter last, runs ExecuteNonQuery and keeps the
        /// cursor and its data reader in fields. On every call, the first one included, it reads
        /// one row, converts each column through its property's descriptor and stores a newly built
        /// item in current_. Returning false leaves the reader open until Dispose.
        /// </summary>
        private static void CrearMetodo__IEnumerator_MoveNext(IDictionary<Type, IDescriptorTipo> p_tipos, string p_nombreFuncion, Type p_tipoResultado, ParameterInfo[] p_parametros, Type p_tipoElemento, Tipo p_enumerador, Campo[] p_campos, Campo p_estado, Campo p_current, Campo p_comando, Campo p_oracleRefCursor, Campo p_dataReader, Funcion.Config p_config)
        {
            // These Variables become locals of the generated MoveNext and live for one call only.
            // Anything needed on a later call is also copied into a field.
            var v_comando = new Variable(typeof(IDbCommand));
            var v_transaccion = new Variable(typeof(IDbTransaction));
            var v_coleccionParametros = new Variable(typeof(IDataParameterCollection));
            var v_oracleCursor = new Variable(Type.GetType("Oracle.ManagedDataAccess.Types.OracleRefCursor,Oracle.ManagedDataAccess"));
            var v_dataReader = new Variable(typeof(IDataReader));
            var v_crono = new Variable(typeof(Stopwatch));

            // The element properties come from T in IEnumerable<T>, for example Id and Nombre of
            // IFila. Their order sets both the column ordinals read and the item constructor's
            // parameter order, since CrearTipoElemento uses the same GetProperties call.
            var v_propiedades = p_tipoResultado.GetGenericArguments().SelectMany(p_interfazElemento => p_interfazElemento.GetProperties()).ToArray();

            // Typed as OracleParameter rather than IDataParameter so that the generated code can
            // set the provider-specific OracleDbType property to RefCursor.
            var v_parametroDataReader = new Variable(Type.GetType("Oracle.ManagedDataAccess.Client.OracleParameter,Oracle.ManagedDataAccess"));

            // Pairs each delegate parameter after the transaction with its field, a fresh
            // IDataParameter local and its descriptor. The descriptor is looked up now, so a
            // parameter type without one fails during generation. Example: (t, id, fecha) yields
            // two entries, one bound from id_ and one from fecha_.
            var v_parametros =
                p_parametros.Skip(1).Zip(p_campos.Skip(1), (p_parametro, p_campo) => new { Parametro = p_parametro, Campo = p_campo, ParametroBd = new Variable(typeof(IDataParameter)), Descriptor = ObtenerDescriptor(p_tipos, p_parametro.ParameterType) }).ToArray();

            // Holds the descriptor and column ordinal for each element property. Posicion is the
            // zero-based index into the reader row, so property i is always read from column i.
            var v_propiedades_ =
                v_propiedades.Select((p_propiedad, p_indice) => new { Descriptor = ObtenerDescriptor(p_tipos, p_propiedad.PropertyType), Posicion = p_indice }).ToArray();

            // Holds the result of Read so the method can return false before building an item.
            var v_resultado = new Variable(typeof(bool));

            // On later calls the else branch copies command_ and dataReader_ back into the locals,
            // because the row-mapping code reads the local reader. Read is wrapped so that any
            // exception is rethrown as the library's own exception type, carrying the message and
            // the procedure name. The call line with its argument values is written whenever there
            // are arguments, whatever the Traza flag. A "Sin trazas" line is written when Traza is
            // off. The column header, the dash rule and the per-row values are written only when
            // Traza is on. Example header for Id and Nombre: "    Id\tNombre", then "
            // --\t------".
            p_enumerador.Insertar(
                new Metodo("MoveNext",
                    MethodAttributes.Public | MethodAttributes.HideBySig | MethodAttributes.Final | MethodAttributes.Virtual | MethodAttributes.NewSlot,
                    typeof(bool),
                    DefinicionParametroMetodo.ParametrosVacios,
                    p_this =>
                        Sentencia.Luego(
                          Sentencia.Luego(
                            Sentencia.LuegoSi(
                              Sentencia.Luego(
                                Sentencia.Luego(
                                  Sentencia.Si(Expresion.Igual(Expresion.Campo(p_this, p_estado), Expresion.Entero(0)),
                                    Sentencia.Luego(
                                      Sentencia.LuegoSi(
                                        Sentencia.LuegoSi(
                                          Sentencia.Luego(
                                            Sentencia.Luego(
                                              Sentencia.Luego(
                                                Sentencia.Luego(
                                                  Sentencia.Luego(
                                                    Sentencia.Luego(
                                                      Sentencia.LuegoSi(
                                                        Sentencia.LuegoSi(
                                                          Sentencia.LuegoSi(
                                                            Sentencia.Luego(
                                                              Sentencia.Luego(
                                                                Sentencia.Luego(
                                                                  Sentencia.Luego(
                                                                    Sentencia.Luego(
                                                                      Sentencia.Luego(
                                                                        Sentencia.Luego(
                                                                          Sentencia.Luego(
                                                                            Sentencia.Luego(
                                                                              Sentencia.Luego(
                                                                                Sentencia.Luego(
                                                                                  Sentencia.Luego(
                                                                                    Sentencia.Asignacion(v_transaccion, Expresion.Campo(p_this, p_campos[0])),
                                                                                    Sentencia.Asignacion(v_comando,
                                                                                      Expresion.Llamada(
                                                                                        Expresion.Propiedad(v_transaccion, "Connection", typeof(IDbTransaction)),
                                                                                        "CreateCommand",
                                                                                        typeof(IDbConnection)))),
                                                                                  Sentencia.Asignacion(Expresion.Propiedad(v_comando, "Connection", typeof(IDbCommand)), Expresion.Propiedad(v_transaccion, "Connection", typeof(IDbTransaction)))),
                                                                                Sentencia.Asignacion(Expresion.Propiedad(v_comando, "Transaction", typeof(IDbCommand)), v_transaccion)),
                                                                              Sentencia.Asignacion(Expresion.Propiedad(v_comando, "CommandType", typeof(IDbCommand)), Expresion.Entero((int)CommandType.StoredProcedure))),
                                                                            Sentencia.Asignacion(Expresion.Propiedad(v_comando, "CommandText", typeof(IDbCommand)), Expresion.Texto(p_nombreFuncion))),
                                                                          Sentencia.Asignacion(v_coleccionParametros, Expresion.Propiedad(v_comando, "Parameters", typeof(IDbCommand)))),
                                                                        v_parametros.Select(p_parametro =>
                                                                          Sentencia.Luego(
                                                                            Sentencia.Luego(
                                                                              Sentencia.Luego(
                                                                                Sentencia.Asignacion(p_parametro.ParametroBd, Expresion.Llamada(v_comando, "CreateParameter", typeof(IDbCommand))),
                                                                                Sentencia.Llamada(v_coleccionParametros, "Add", typeof(IList), p_parametro.ParametroBd)),
                                                                              DescriptorTipo.InicializacionParametroBd(p_parametro.Descriptor, p_parametro.ParametroBd, p_parametro.Parametro)),
                                                                            Sentencia.Asignacion(Expresion.Propiedad(p_parametro.ParametroBd, "Value", typeof(IDataParameter)), p_parametro.Descriptor.ComoValorBd(Expresion.Campo(p_this, p_parametro.Campo)))))),
                                                                      Sentencia.Asignacion(v_parametroDataReader, Expresion.Llamada(v_comando, "CreateParameter", typeof(IDbCommand)))),
                                                                    Sentencia.Asignacion(Expresion.Propiedad(v_parametroDataReader, "OracleDbType", Type.GetType("Oracle.ManagedDataAccess.Client.OracleParameter,Oracle.ManagedDataAccess")), Expresion.Entero((int)OracleDbType.RefCursor))),
                                                                  Sentencia.Asignacion(Expresion.Propiedad(v_parametroDataReader, "Direction", typeof(IDataParameter)), Expresion.Entero((int)ParameterDirection.Output))),
                                                                Sentencia.Llamada(v_coleccionParametros, "Add", typeof(IList), v_parametroDataReader)),
                                                              Sentencia.Asignacion(Expresion.Campo(p_this, p_comando), v_comando)),
                                                            p_parametros.Skip(1).Any(),
                                                            () => Sentencia.Llamada("WriteLine", typeof(Trace),
                                                                  Expresion.Llamada("Format", typeof(string),
                                                                    Expresion.Propiedad("InvariantCulture", typeof(CultureInfo)),
                                                                    Expresion.Texto(string.Format(">>> {0}({1})", p_nombreFuncion,
                                                                        p_parametros.Skip(1).Select((p_parametro, p_indice) => p_parametro.IsDefined(typeof(OutAttribute), false) ? p_parametro.Name : string.Format(ObtenerDescriptor(p_tipos, p_parametro.ParameterType).FormatoLiteral, "{" + p_indice + "}")).Aggregate((a, b) => a + ", " + b))),
                                                                    Expresion.Array<object>(
                                                                        p_campos.Skip(1).Select(p_campo => Expresion.ComoReferencia(Expresion.Campo(p_this, p_campo))).ToArray())))),
                                                          !p_parametros.Skip(1).Any(),
                                                          () => Sentencia.Llamada("WriteLine", typeof(Trace), Expresion.Texto(string.Format(">>> {0}()", p_nombreFuncion)))),
                                                        !p_config.Traza,
                                                        () => Sentencia.Llamada("WriteLine", typeof(Trace), Expresion.Texto(">>> Sin trazas"))),
                                                      Sentencia.Llamada(v_comando, "ExecuteNonQuery", typeof(IDbCommand))),
                                                    Sentencia.Asignacion(v_oracleCursor, Expresion.Propiedad(v_parametroDataReader, "Value", typeof(IDataParameter)))),
                                                  Sentencia.Asignacion(Expresion.Campo(p_this, p_oracleRefCursor), v_oracleCursor)),
                                                Sentencia.Asignacion(v_dataReader, Expresion.Llamada(v_oracleCursor, "GetDataReader", Type.GetType("Oracle.ManagedDataAccess.Types.OracleRefCursor,Oracle.ManagedDataAccess")))),
                                              Sentencia.Asignacion(Expresion.Campo(p_this, p_dataReader), v_dataReader)),
                                            Sentencia.Asignacion(v_crono, Expresion.Llamada("StartNew", typeof(Stopwatch)))),
                                          p_config.Traza,
                                          () => Sentencia.Llamada("WriteLine", typeof(Trace),
                                                Expresion.Texto(string.Format("    {0}", v_propiedades.Select((propertyInfo, index) => propertyInfo.Name).Aggregate((a, b) => a + "\t" + b))))),
                                        p_config.Traza,
                                        () => Sentencia.Llamada("WriteLine", typeof(Trace),
                                              Expresion.Texto(string.Format("    {0}", v_propiedades.Select((propertyInfo, index) => new string('-', propertyInfo.Name.Length)).Aggregate((a, b) => a + "\t" + b))))),
                                      Sentencia.Asignacion(Expresion.Campo(p_this, p_estado), Expresion.Entero(1))),
                                    Sentencia.Luego(
                                      Sentencia.Asignacion(v_comando, Expresion.Campo(p_this, p_comando)),
                                      Sentencia.Asignacion(v_dataReader, Expresion.Campo(p_this, p_dataReader)))),
                                  Sentencia.Try(
                                    Sentencia.Asignacion(v_resultado, Expresion.Llamada(Expresion.Campo(p_this, p_dataReader), "Read", typeof(IDataReader))),
                                    new[] { Sentencia.Catch<Exception>(p_excepcion => Sentencia.Throw(Expresion.Instancia(typeof(DalrazoException), Expresion.Propiedad(p_excepcion, "Message", typeof(Exception)), Expresion.Texto(p_nombreFuncion)))) })),
                                Sentencia.Si(Expresion.No(v_resultado), Sentencia.Return(Expresion.Entero(0)))),
                              p_config.Traza,
                              () => Sentencia.Llamada("WriteLine", typeof(Trace),
                                    Expresion.Llamada("Format", typeof(string),
                                      Expresion.Propiedad("InvariantCulture", typeof(CultureInfo)),
                                      Expresion.Texto(string.Format("    {0}", v_propiedades.Select((propertyInfo, index) => "{" + index + "}").Aggregate((a, b) => a + "\t" + b))),
                                      Expresion.Array<object>(
                                          v_propiedades.Select((p_propiedad, p_indice) => Expresion.Llamada(v_dataReader, "get_Item", typeof(IDataRecord), Expresion.Entero(p_indice))).ToArray())))),
                            Sentencia.Asignacion(Expresion.Campo(p_this, p_current),
                               Expresion.Instancia(
                                   p_tipoElemento,
                                   v_propiedades_.Select(p_propiedad =>
                                      Expresion.ComoValorNet(Expresion.Llamada(v_dataReader, "get_Item", typeof(IDataRecord), Expresion.Entero(p_propiedad.Posicion)), p_propiedad.Descriptor)
                           ).ToArray()))),
                          Sentencia.Return(Expresion.Entero(1)))
                )
            );

        }

        /// <summary>
        /// Emits the row item class: a sealed class implementing T, with one private field and one
        /// read-only property per property of T, filled once through its constructor. Example: for
        /// IFila { int Id; string Nombre } it emits a class whose constructor takes (int, string),
        /// with fields _Id and _Nombre. The callback receives the created type so the enumerator's
        /// MoveNext can construct it.
        /// </summary>
        private static void CrearTipoElemento(Modulo p_modulo, Type p_tipoDelegado, Type p_tipoResultado, Funcion.Config p_config, Action<Type> p_callback)
        {
            // GetGenericArguments of IEnumerable<T> has a single entry, so the class implements
            // exactly T. GetProperties on an interface type does not return properties declared on
            // the interfaces it extends, so only T's own properties are covered.
            var v_interfazElemento = p_tipoResultado.GetGenericArguments();
            // Only Sealed is given, without Public, so the emitted class is not public and callers
            // reach it through T alone.
            var v_tipo = p_modulo.DefinirTipo(p_tipoDelegado.Name + "_Item", TypeAttributes.Sealed, typeof(object), v_interfazElemento, p_callback);

            var v_propiedades = v_interfazElemento.SelectMany(p_tipoElemento => p_tipoElemento.GetProperties()).ToArray();
            // Field order follows property order. The constructor below assigns argument i+1 to
            // field i, which keeps the column order used in MoveNext.
            var v_campos = v_propiedades.Select(p_propiedad => v_tipo.DefinirCampo("_" + p_propiedad.Name, p_propiedad.PropertyType, FieldAttributes.Private)).ToArray();

            // The constructor's parameter types are taken from the properties in order. Argument 0
            // is this, which is why each parameter is read at index p_indice + 1.
            v_tipo.Insertar(new Constructor(
                    MethodAttributes.Public | MethodAttributes.HideBySig | MethodAttributes.SpecialName | MethodAttributes.RTSpecialName,
                    CallingConventions.HasThis,
                    v_tipo.builder,
                    v_propiedades.Select(p_propiedad => p_propiedad.PropertyType).ToArray(),
                    p_this =>
                      Sentencia.Luego(
                        Sentencia.Luego(
                                Sentencia.Nop(),
                                v_campos.Select((p_campo, p_indice) =>
                                  new { Parametro = Expresion.Parametro(p_indice + 1, p_campo.Nombre, p_campo.Tipo, Direccion.Entrada, null), Campo = Expresion.Campo(p_this, p_campo) }).Select(p_par => Sentencia.Asignacion(p_par.Campo, p_par.Parametro))),
                        Sentencia.Return())
                    )
                );

            // Each getter is public, virtual, final and new-slot, and carries the interface
            // property's getter name. The runtime can therefore match it to the interface getter
            // by name and signature without an explicit mapping.
            v_tipo.Insertar(
                v_propiedades.Zip(v_campos, (p_info, p_campo) => new { Nombre = p_info.Name, Campo = p_campo }).Select(p_par =>
                    new Propiedad(p_par.Nombre, System.Reflection.PropertyAttributes.None,
                        new Metodo("get_" + p_par.Nombre,
                            MethodAttributes.Public | MethodAttributes.HideBySig | MethodAttributes.Final | MethodAttributes.Virtual | MethodAttributes.NewSlot | MethodAttributes.SpecialName,
                            p_par.Campo.Tipo,
                            DefinicionParametroMetodo.ParametrosVacios,
                            p_this => Sentencia.Return(Expresion.Campo(p_this, p_par.Campo)))))
            );
        }

        /// <summary>
        /// Same two-type emission as CrearMetodoEnumerable, but for SQL text. The delegate needs at
        /// least two parameters, the transaction and then the SQL string; otherwise
        /// InvalidOperationException is thrown before any type is defined. Example: (IDbTransaction
        /// t, string sql, int id) returning IEnumerable&lt;IFila&gt; runs sql with one parameter
        /// named id.
        /// </summary>
        private static MetodoDinamico CrearMetodoEnumerableSql(IDictionary<Type, IDescriptorTipo> p_tipos, Type p_tipoDelegado, MethodInfo p_especificacionMetodo, Type p_tipoResultado, ParameterInfo[] p_parametros, Funcion.Config p_config)
        {
            if (p_parametros.Length < 2)
                throw new InvalidOperationException("No puede crearse función si no tiene al menos los parámetros transacción y sql de tipo IDbTransaction y string respectivamente");

            // The _Sql suffix labels the trace lines only; the command text comes from the sql
            // argument at run time. Example: the delegate type BuscarFilas traces as
            // BuscarFilas_Sql.
            var v_nombreFuncion = string.Format("{0}_Sql", p_tipoDelegado.Name);

            // Assembly, module and type names still use the plain delegate type name, just as on
            // the stored-procedure path.
            var v_ensamblado = new Ensamblado(p_tipoDelegado.Name + "_Ensamblado", AssemblyBuilderAccess.RunAndCollect);
            var v_modulo = v_ensamblado.DefinirModulo(p_tipoDelegado.Name + "_Modulo");

            MetodoDinamico v_metodoDinamico = null;

            // Same callback chain as the stored-procedure path. v_metodoDinamico is assigned only
            // in the innermost callback and must be set by the time Generar returns.
            CrearTipoElemento(v_modulo, p_tipoDelegado, p_tipoResultado, p_config, p_tipoElemento =>
            CrearTipoEnumeradorSql(p_tipos, v_modulo, v_nombreFuncion, p_tipoDelegado, p_parametros, p_tipoResultado, p_tipoElemento, p_config, p_tipoEnumerador =>
            {
                var v_transaccion = new ParametroTransaccion();

                // The constructor arguments are built the same way as for stored procedures, so
                // the SQL text lands in the enumerator's second field.
                var v_parametros = Enumerable.Empty<IParametro>()
                  .DefaultIfEmpty(v_transaccion)
                  .Concat(p_especificacionMetodo.GetParameters().Skip(1).Select(p_info => Expresion.Parametro(p_info)).Cast<IParametro>())
                  .ToArray();

                v_metodoDinamico = new MetodoDinamico(
                    p_especificacionMetodo,
                    p_this => Sentencia.Return(Expresion.Instancia(p_tipoEnumerador, v_parametros))
                );
            }));

            v_ensamblado.Generar();

            return v_metodoDinamico;
        }

        /// <summary>
        /// Emits the same enumerator shape as CrearTipoEnumerador, minus the ref cursor field. Here
        /// the reader comes straight from ExecuteReader, so Dispose has only the reader and the
        /// command to release. The field for the sql parameter sits at index 1, and MoveNext uses
        /// it as the command text.
        /// </summary>
        private static void CrearTipoEnumeradorSql(IDictionary<Type, IDescriptorTipo> p_tipos, Modulo p_modulo, string p_nombreFuncion, Type p_tipoDelegado, ParameterInfo[] p_parametros, Type p_tipoResultado, Type p_tipoElemento, Funcion.Config p_config, Action<Type> p_callback)
        {
            var v_interfazEnumerator = typeof(IEnumerator<>).MakeGenericType(p_tipoResultado.GetGenericArguments());
            var v_interfazEnumerable = typeof(IEnumerable<>).MakeGenericType(p_tipoResultado.GetGenericArguments());
            var v_interfacesEnumerador = new[]
            {
                v_interfazEnumerator,
                typeof(IEnumerator),
                v_interfazEnumerable,
                typeof(IEnumerable),
                typeof(IDisposable)
            };
            var v_enumerador = p_modulo.DefinirTipo(p_tipoDelegado.Name + "_Enumerador", TypeAttributes.Public | TypeAttributes.Sealed | TypeAttributes.AutoClass, typeof(object), v_interfacesEnumerador, p_callback);

            Campo[] v_campos =
                p_parametros.Select(p_parametro => v_enumerador.DefinirCampo(p_parametro.Name + "_", p_parametro.ParameterType, FieldAttributes.Private))
                .ToArray();

            var v_estado = v_enumerador.DefinirCampo("estado_", typeof(int), FieldAttributes.Private);

            var v_tipoObjeto = p_tipoResultado.GetGenericArguments()[0];
            var v_current = v_enumerador.DefinirCampo("current_", v_tipoObjeto, FieldAttributes.Private);
            var v_comando = v_enumerador.DefinirCampo("command_", typeof(IDbCommand), FieldAttributes.Private);
            var v_dataReader = v_enumerador.DefinirCampo("dataReader_", typeof(IDataReader), FieldAttributes.Private);

            // Mirrors the stored-procedure constructor: arguments are copied from index Position +
            // 1, the state is reset to 0 and the other reference fields are cleared.
            var v_constructor = new Constructor(
                MethodAttributes.Public | MethodAttributes.HideBySig,
                CallingConventions.Standard,
                v_enumerador.builder,
                p_parametros.Select(p_parametro => p_parametro.ParameterType).ToArray(),
                p_this =>
                    Sentencia.Luego(
                      Sentencia.Luego(
                      Sentencia.Luego(
                      Sentencia.Luego(
                      Sentencia.Luego(
                      Sentencia.Luego(
                      Sentencia.Nop(),
                      p_parametros.Zip(
                                  v_campos,
                                  (p_parametro, p_campo) =>
                                  Sentencia.Asignacion(Expresion.Campo(p_this, p_campo),
                                      Expresion.Parametro(p_parametro, p_parametro.Position + 1)))),
                      Sentencia.Asignacion(Expresion.Campo(p_this, v_estado), Expresion.Entero(0))),
                      Sentencia.Asignacion(Expresion.Campo(p_this, v_current), Expresion.Nulo)),
                      Sentencia.Asignacion(Expresion.Campo(p_this, v_comando), Expresion.Nulo)),
                      Sentencia.Asignacion(Expresion.Campo(p_this, v_dataReader), Expresion.Nulo)),
                      Sentencia.Return())
            );

            v_enumerador.Insertar(v_constructor);

            // The two Current getters match those of the stored-procedure enumerator. Both read
            // current_, and each is tied to its own interface through Sobrecarga.
            v_enumerador.Insertar(
                new Propiedad("Current", System.Reflection.PropertyAttributes.None,
                    new Metodo(
                            "get_Current",
                            MethodAttributes.Private | MethodAttributes.Final | MethodAttributes.HideBySig | MethodAttributes.SpecialName | MethodAttributes.Virtual | MethodAttributes.NewSlot,
                            typeof(object),
                            DefinicionParametroMetodo.ParametrosVacios,
                            p_this =>
                                Sentencia.Return(Expresion.Campo(p_this, v_current)))
                                .Sobrecarga(typeof(IEnumerator).GetProperty("Current").GetGetMethod())));

            v_enumerador.Insertar(
                new Metodo("Reset",
                    MethodAttributes.Public | MethodAttributes.HideBySig | MethodAttributes.Final | MethodAttributes.Virtual | MethodAttributes.NewSlot,
                    typeof(void),
                    DefinicionParametroMetodo.ParametrosVacios,
                    p_this =>
                    Sentencia.Luego(
                      Sentencia.Throw(Expresion.Instancia(typeof(NotSupportedException))),
                      Sentencia.Return())
                )
                );

            v_enumerador.Insertar(
                new Propiedad("Current", System.Reflection.PropertyAttributes.None,
                    new Metodo(
                            "get_Current",
                            MethodAttributes.Private | MethodAttributes.Final | MethodAttributes.HideBySig | MethodAttributes.SpecialName | MethodAttributes.Virtual | MethodAttributes.NewSlot,
                            v_tipoObjeto,
                            DefinicionParametroMetodo.ParametrosVacios,
                            p_this =>
                                Sentencia.Return(Expresion.Campo(p_this, v_current)))
                                .Sobrecarga(v_interfazEnumerator.GetProperty("Current").GetGetMethod())));

            // No cursor field is passed, since ExecuteReader yields the reader directly.
            CrearMetodo__IEnumerator_MoveNextSql(p_tipos, p_nombreFuncion, p_tipoResultado, p_parametros, p_tipoElemento, v_enumerador, v_campos, v_estado, v_current, v_comando, v_dataReader, p_config);

            // The non-generic GetEnumerator throws NotSupportedException here too. The generic one
            // below builds a fresh instance, so each enumeration runs the SQL again.
            v_enumerador.Insertar(
                new Metodo("GetEnumerator",
                    MethodAttributes.Public | MethodAttributes.HideBySig | MethodAttributes.Final | MethodAttributes.Virtual | MethodAttributes.NewSlot,
                    typeof(System.Collections.IEnumerator),
                    DefinicionParametroMetodo.ParametrosVacios,
                    p_this =>
                    Sentencia.Luego(
                      Sentencia.Throw(Expresion.Instancia(typeof(NotSupportedException))),
                      Sentencia.Return())
                )
                );

            v_enumerador.Insertar(
                new Metodo("GetEnumerator",
                    MethodAttributes.Public | MethodAttributes.HideBySig | MethodAttributes.Final | MethodAttributes.Virtual | MethodAttributes.NewSlot,
                    v_interfazEnumerator,
                    DefinicionParametroMetodo.ParametrosVacios,
                    p_this =>
                    Sentencia.Return(Expresion.Instancia(v_constructor, v_campos.Select(p_campo => Expresion.Campo(p_this, p_campo)).ToArray())))
                    .Sobrecarga(v_interfazEnumerable.GetMethod("GetEnumerator"))
                );

            // Disposes the reader before the command, each only if set, then writes "<<<
            // name_Sql()" to Trace whatever the Traza flag.
            v_enumerador.Insertar(
                new Metodo("Dispose",
                    MethodAttributes.Public | MethodAttributes.HideBySig | MethodAttributes.Final | MethodAttributes.Virtual | MethodAttributes.NewSlot,
                    typeof(void),
                    DefinicionParametroMetodo.ParametrosVacios,
                    p_this =>
                    Sentencia.Luego(
                      Sentencia.Luego(
                        Sentencia.Luego(
                          Sentencia.Si(
                            Expresion.No(Expresion.Igual(Expresion.Campo(p_this, v_dataReader), Expresion.Nulo)),
                            Sentencia.Luego(
                              Sentencia.Llamada(Expresion.Campo(p_this, v_dataReader), "Dispose", typeof(IDisposable)),
                              Sentencia.Asignacion(Expresion.Campo(p_this, v_dataReader), Expresion.Nulo))),
                          Sentencia.Si(
                            Expresion.No(Expresion.Igual(Expresion.Campo(p_this, v_comando), Expresion.Nulo)),
                            Sentencia.Luego(
                              Sentencia.Llamada(Expresion.Campo(p_this, v_comando), "Dispose", typeof(IDisposable)),
                              Sentencia.Asignacion(Expresion.Campo(p_this, v_comando), Expresion.Nulo)))),
                        Sentencia.Llamada("WriteLine", typeof(Trace), Expresion.Texto(string.Format("<<< {0}()", p_nombreFuncion)))),
                      Sentencia.Return())
                )
                );
        }

        /// <summary>
        /// Emits MoveNext for the SQL enumerator. On the first call it creates a command with
        /// CommandType.Text and the sql field as its text, and adds one named parameter for each
        /// delegate parameter after the sql string. It then calls
        /// OleDbCommandExtensions.ConvertNamedParametersToPositionalParameters on the finished
        /// command and keeps the reader from ExecuteReader in dataReader_. Exceptions from Read
        /// propagate as thrown. Rows become items either from converted columns or, for
        /// IEnumerable&lt;Funcion.IProxyDataRecord&gt;, from the reader itself.
        /// </summary>
        private static void CrearMetodo__IEnumerator_MoveNextSql(IDictionary<Type, IDescriptorTipo> p_tipos, string p_nombreFuncion, Type p_tipoResultado, ParameterInfo[] p_parametros, Type p_tipoElemento, Tipo p_enumerador, Campo[] p_campos, Campo p_estado, Campo p_current, Campo p_comando, Campo p_dataReader, Funcion.Config p_config)
        {
            var v_comando = new Variable(typeof(IDbCommand));
            var v_transaccion = new Variable(typeof(IDbTransaction));
            // v_sql carries the command text read from the second field into CommandText, as
            // given.
            var v_sql = new Variable(typeof(string));
            var v_coleccionParametros = new Variable(typeof(IDataParameterCollection));
            var v_crono = new Variable(typeof(Stopwatch));

            var v_propiedades = p_tipoResultado.GetGenericArguments().SelectMany(p_interfazElemento => p_interfazElemento.GetProperties()).ToArray();

            var v_dataReader = new Variable(typeof(IDataReader));

            // The entries here still include the sql parameter at index 0, since only the
            // transaction is skipped; that is why the binding loop skips one more. Descriptors are
            // looked up for all entries, so string needs a registered descriptor on this path.
            // Example: (t, sql, id, nombre) gives entries sql, id and nombre, and only id and
            // nombre become command parameters. The call trace is built from p_parametros.Skip(1),
            // so it shows the SQL text as its first value.
            var v_parametros =
                p_parametros.Skip(1).Zip(p_campos.Skip(1), (p_parametro, p_campo) => new { Parametro = p_parametro, Campo = p_campo, ParametroBd = new Variable(typeof(IDataParameter)), Descriptor = ObtenerDescriptor(p_tipos, p_parametro.ParameterType) }).ToArray();

            var v_resultado = new Variable(typeof(bool));

            // Each parameter gets its C# name as ParameterName before its descriptor initializes
            // it. The positional conversion runs only after every parameter has been added, so it
            // sees the complete list. The call line is written whatever the Traza flag; the column
            // header, the dash rule and the per-row values are written only when it is on. On
            // later calls the else branch reloads the command and reader locals from their fields
            // before reading.
            p_enumerador.Insertar(
                new Metodo("MoveNext",
                    MethodAttributes.Public | MethodAttributes.HideBySig | MethodAttributes.Final | MethodAttributes.Virtual | MethodAttributes.NewSlot,
                    typeof(bool),
                    DefinicionParametroMetodo.ParametrosVacios,
                    p_this =>
                        Sentencia.Luego(
                          Sentencia.LuegoSi(
                            Sentencia.LuegoSi(
                              Sentencia.LuegoSi(
                                Sentencia.Luego(
                                  Sentencia.Luego(
                                    Sentencia.Si(Expresion.Igual(Expresion.Campo(p_this, p_estado), Expresion.Entero(0)),
                                      Sentencia.Luego(
                                        Sentencia.LuegoSi(
                                          Sentencia.LuegoSi(
                                            Sentencia.Luego(
                                              Sentencia.Luego(
                                                Sentencia.Luego(
                                                  Sentencia.LuegoSi(
                                                    Sentencia.LuegoSi(
                                                      Sentencia.Luego(
                                                        Sentencia.Luego(
                                                          Sentencia.Luego(
                                                            Sentencia.Luego(
                                                              Sentencia.Luego(
                                                                Sentencia.Luego(
                                                                  Sentencia.Luego(
                                                                    Sentencia.Luego(
                                                                      Sentencia.Luego(
                                                                        Sentencia.Luego(
                                                                          Sentencia.Asignacion(v_transaccion, Expresion.Campo(p_this, p_campos[0])),
                                                                          Sentencia.Asignacion(v_sql, Expresion.Campo(p_this, p_campos[1]))),
                                                                        Sentencia.Asignacion(v_comando,
                                                                          Expresion.Llamada(
                                                                            Expresion.Propiedad(v_transaccion, "Connection", typeof(IDbTransaction)),
                                                                            "CreateCommand",
                                                                            typeof(IDbConnection)))),
                                                                      Sentencia.Asignacion(Expresion.Propiedad(v_comando, "Connection", typeof(IDbCommand)), Expresion.Propiedad(v_transaccion, "Connection", typeof(IDbTransaction)))),
                                                                    Sentencia.Asignacion(Expresion.Propiedad(v_comando, "Transaction", typeof(IDbCommand)), v_transaccion)),
                                                                  Sentencia.Asignacion(Expresion.Propiedad(v_comando, "CommandType", typeof(IDbCommand)), Expresion.Entero((int)CommandType.Text))),
                                                                Sentencia.Asignacion(Expresion.Propiedad(v_comando, "CommandText", typeof(IDbCommand)), v_sql)),
                                                              Sentencia.Asignacion(v_coleccionParametros, Expresion.Propiedad(v_comando, "Parameters", typeof(IDbCommand)))),
                                                            v_parametros.Skip(1).Select(p_parametro =>
                                                              Sentencia.Luego(
                                                                Sentencia.Luego(
                                                                  Sentencia.Luego(
                                                                    Sentencia.Luego(
                                                                      Sentencia.Asignacion(p_parametro.ParametroBd, Expresion.Llamada(v_comando, "CreateParameter", typeof(IDbCommand))),
                                                                      Sentencia.Llamada(v_coleccionParametros, "Add", typeof(IList), p_parametro.ParametroBd)),
                                                                    Sentencia.Asignacion(Expresion.Propiedad(p_parametro.ParametroBd, "ParameterName", typeof(IDataParameter)), Expresion.Texto(p_parametro.Parametro.Name))),
                                                                  DescriptorTipo.InicializacionParametroBd(p_parametro.Descriptor, p_parametro.ParametroBd, p_parametro.Parametro)),
                                                                Sentencia.Asignacion(Expresion.Propiedad(p_parametro.ParametroBd, "Value", typeof(IDataParameter)), p_parametro.Descriptor.ComoValorBd(Expresion.Campo(p_this, p_parametro.Campo)))))),
                                                          Sentencia.Llamada("ConvertNamedParametersToPositionalParameters", typeof(OleDbCommandExtensions), v_comando)),
                                                        Sentencia.Asignacion(Expresion.Campo(p_this, p_comando), v_comando)),
                                                      p_parametros.Skip(1).Any(),
                                                      () => Sentencia.Llamada("WriteLine", typeof(Trace),
                                                            Expresion.Llamada("Format", typeof(string),
                                                              Expresion.Propiedad("InvariantCulture", typeof(CultureInfo)),
                                                              Expresion.Texto(string.Format(">>> {0}({1})", p_nombreFuncion,
                                                                  p_parametros.Skip(1).Select((p_parametro, p_indice) => p_parametro.IsDefined(typeof(OutAttribute), false) ? p_parametro.Name : string.Format(ObtenerDescriptor(p_tipos, p_parametro.ParameterType).FormatoLiteral, "{" + p_indice + "}")).Aggregate((a, b) => a + ", " + b))),
                                                              Expresion.Array<object>(
                                                                  p_campos.Skip(1).Select(p_campo => Expresion.ComoReferencia(Expresion.Campo(p_this, p_campo))).ToArray())))),
                                                    !p_parametros.Skip(1).Any(),
                                                    () => Sentencia.Llamada("WriteLine", typeof(Trace), Expresion.Texto(string.Format(">>> {0}()", p_nombreFuncion)))),
                                                  Sentencia.Asignacion(v_dataReader, Expresion.Llamada(v_comando, "ExecuteReader", typeof(IDbCommand)))),
                                                Sentencia.Asignacion(Expresion.Campo(p_this, p_dataReader), v_dataReader)),
                                              Sentencia.Asignacion(v_crono, Expresion.Llamada("StartNew", typeof(Stopwatch)))),
                                            p_config.Traza,
                                            () => Sentencia.Llamada("WriteLine", typeof(Trace),
                                              Expresion.Texto(string.Format("    {0}", v_propiedades.Select((propertyInfo, index) => propertyInfo.Name).Aggregate((a, b) => a + "\t" + b))))),
                                          p_config.Traza,
                                          () => Sentencia.Llamada("WriteLine", typeof(Trace),
                                            Expresion.Texto(string.Format("    {0}", v_propiedades.Select((propertyInfo, index) => new string('-', propertyInfo.Name.Length)).Aggregate((a, b) => a + "\t" + b))))),
                                        Sentencia.Asignacion(Expresion.Campo(p_this, p_estado), Expresion.Entero(1))),
                                      Sentencia.Luego(
                                        Sentencia.Asignacion(v_comando, Expresion.Campo(p_this, p_comando)),
                                        Sentencia.Asignacion(v_dataReader, Expresion.Campo(p_this, p_dataReader)))),
                                    Sentencia.Asignacion(v_resultado, Expresion.Llamada(Expresion.Campo(p_this, p_dataReader), "Read", typeof(IDataReader)))),
                                  Sentencia.Si(Expresion.No(v_resultado), Sentencia.Return(Expresion.Entero(0)))),
                                p_config.Traza,
                                () => Sentencia.Llamada("WriteLine", typeof(Trace),
                                  Expresion.Llamada("Format", typeof(string),
                                    Expresion.Propiedad("InvariantCulture", typeof(CultureInfo)),
                                    Expresion.Texto(string.Format("    {0}", v_propiedades.Select((propertyInfo, index) => "{" + index + "}").Aggregate((a, b) => a + "\t" + b))),
                                    Expresion.Array<object>(
                                        v_propiedades.Select((p_propiedad, p_indice) => Expresion.Llamada(v_dataReader, "get_Item", typeof(IDataRecord), Expresion.Entero(p_indice))).ToArray())))),
                              p_tipoResultado != typeof(IEnumerable<Funcion.IProxyDataRecord>),
                              () =>
                              {
                                  // Built inside the lambda paired with the non-proxy condition,
                                  // so its descriptor lookups for element properties belong to
                                  // that case alone. The proxy-record case builds its item from
                                  // the reader and uses no per-property descriptor.
                                  var v_propiedades_ = v_propiedades.Select((p_propiedad, p_indice) => new { Descriptor = ObtenerDescriptor(p_tipos, p_propiedad.PropertyType), Posicion = p_indice }).ToArray();

                                  // Uses the same column-to-constructor mapping as the
                                  // stored-procedure MoveNext. Example: for IFila { Id, Nombre }
                                  // the item is built from ComoValorNet of reader[0] with Id's
                                  // descriptor and ComoValorNet of reader[1] with Nombre's
                                  // descriptor.
                                  return Sentencia.Asignacion(Expresion.Campo(p_this, p_current),
                                      Expresion.Instancia(
                                          p_tipoElemento,
                                          v_propiedades_.Select(p_propiedad =>
                                              Expresion.ComoValorNet(Expresion.Llamada(v_dataReader, "get_Item", typeof(IDataRecord), Expresion.Entero(p_propiedad.Posicion)), p_propiedad.Descriptor)
                                          ).ToArray()));
                              }),
                            p_tipoResultado == typeof(IEnumerable<Funcion.IProxyDataRecord>),
                            () => Sentencia.Asignacion(Expresion.Campo(p_this, p_current),
                                Expresion.Instancia(
                                    p_tipoElemento,
                                    v_dataReader))),
                          Sentencia.Return(Expresion.Entero(1)))
                )
            );

        }

        /// <summary>
        /// Builds a synchronous procedure call. It binds named parameters, executes, copies out
        /// values back into out and ref parameters, and returns the procedure's return value when the
        /// delegate is not void.
        /// </summary>
        private static MetodoDinamico CrearMetodoNonQuery(IDictionary<Type, IDescriptorTipo> p_tipos, string p_nombreFuncion, MethodInfo p_metodo, ParameterInfo[] p_parametros, Funcion.Config p_config)
        {
            // ParametroTransaccion takes the place of the delegate's first argument. The command
            // is created from its Connection and assigned to it as Transaction.
            var v_transaccion = new ParametroTransaccion();
            // Each remaining delegate parameter becomes an IParametro expression carrying its name
            // and direction, plus a fresh IDataParameter local and its descriptor. The descriptor
            // comes from ObtenerDescriptor, so ref and out types resolve to their element type.
            var v_parametros = p_parametros.Skip(1).Select(p_parametro =>
                new { Parametro = Expresion.Parametro(p_parametro), ParametroBd = new Variable(typeof(IDataParameter)), Descriptor = ObtenerDescriptor(p_tipos, p_parametro.ParameterType) }).ToArray();

            // Output and input-output parameters are copied back to the caller after the call.
            var v_parametrosDeSalida = v_parametros.Where(p_parametro => p_parametro.Parametro.DeSalida || p_parametro.Parametro.DeEntradaSalida);

            //Resultado del método
            Variable v_resultado = null;
            // These three stay null for void delegates, and every step that would use them is
            // guarded by the same ReturnType check. Example: for a decimal return, v_resultado is
            // a decimal local filled from the return-value parameter after execution.
            IDescriptorTipo v_descriptorResultado = null;
            Variable v_parametroResultado = null;
            if (!p_metodo.ReturnType.Equals(typeof(void)))
            {
                v_descriptorResultado = ObtenerDescriptor(p_tipos, p_metodo.ReturnType);
                v_resultado = new Variable(p_metodo.ReturnType);
                v_parametroResultado = new Variable(typeof(IDataParameter));
            }

            var v_comando = new Variable(typeof(IDbCommand));
            var v_coleccionParametros = new Variable(typeof(IDataParameterCollection));
            // The stopwatch starts before the command is created and stops after it is disposed.
            // The elapsed time in the closing trace line therefore covers parameter setup and
            // output conversion as well as ExecuteNonQuery.
            var v_crono = new Variable(typeof(Stopwatch));

            // The body runs in this order: entry trace, stopwatch start, command creation, then a
            // try block. The try configures the command, adds the return-value parameter first
            // when there is one, and adds each named parameter with its direction; input and
            // in-out parameters also get a value. It then executes, copies output values back into
            // the out and ref arguments and converts the return value. Execution errors are traced
            // with type, message and stack, followed by "!!! name()", and rethrown. Any failure
            // inside the try disposes the command before rethrowing. On success the command is
            // disposed, each output is traced as "    name = value" and the closing line is
            // written.
            var v_metodo = new MetodoDinamico(p_metodo, p_this =>
                Sentencia.Luego(
                  Sentencia.LuegoSi(
                    Sentencia.LuegoSi(
                      Sentencia.Luego(
                        Sentencia.Luego(
                          Sentencia.Luego(
                            Sentencia.Luego(
                              Sentencia.Luego(
                                Sentencia.Luego(
                                  Sentencia.Luego(
                                    Sentencia.LuegoSi(
                                      Sentencia.LuegoSi(
                                        Sentencia.Nop(),
                                        v_parametros.Any(),
                                        () => Sentencia.Llamada("WriteLine", typeof(Trace),
                                              Expresion.Llamada("Format", typeof(string),
                                                Expresion.Propiedad("InvariantCulture", typeof(CultureInfo)),
                                                Expresion.Texto(string.Format(">>> {0}({1})", p_nombreFuncion,
                                                    v_parametros.Select((p_parametro, p_indice) =>
                                                        !p_parametro.Parametro.DeSalida && !p_parametro.Parametro.DeEntradaSalida
                                                            ? string.Format(p_parametro.Descriptor.FormatoLiteral, "{" + p_indice + "}")
                                                            : p_parametro.Parametro.Nombre + (p_parametro.Parametro.DeEntradaSalida ? ":=" + string.Format(p_parametro.Descriptor.FormatoLiteral, "{" + p_indice + "}") : ""))
                                                    .Aggregate((a, b) => a + ", " + b))),
                                                Expresion.Array<object>(v_parametros.Select(p_parametro => p_parametro.Parametro.DeEntrada || p_parametro.Parametro.DeEntradaSalida ? p_parametro.Descriptor.ComoValorBd(p_parametro.Parametro) : Expresion.Nulo).ToArray())))),
                                      !v_parametros.Any(),
                                      () => Sentencia.Llamada("WriteLine", typeof(Trace), Expresion.Texto(string.Format(">>> {0}()", p_nombreFuncion)))),
                                    Sentencia.Asignacion(v_crono, Expresion.Llamada("StartNew", typeof(Stopwatch)))),
                                  Sentencia.Asignacion(v_comando, Expresion.Llamada(Expresion.Propiedad(v_transaccion, "Connection", typeof(IDbTransaction)), "CreateCommand", typeof(IDbConnection)))),
                                Sentencia.Try(
                                  Sentencia.Luego(
                                    Sentencia.LuegoSi(
                                      Sentencia.Luego(
                                        Sentencia.Luego(
                                          Sentencia.Luego(
                                            Sentencia.LuegoSi(
                                              Sentencia.Luego(
                                                Sentencia.Luego(
                                                  Sentencia.Luego(
                                                    Sentencia.Luego(
                                                      Sentencia.Asignacion(Expresion.Propiedad(v_comando, "Connection", typeof(IDbCommand)), Expresion.Propiedad(v_transaccion, "Connection", typeof(IDbTransaction))),
                                                      Sentencia.Asignacion(Expresion.Propiedad(v_comando, "Transaction", typeof(IDbCommand)), v_transaccion)),
                                                    Sentencia.Asignacion(Expresion.Propiedad(v_comando, "CommandType", typeof(IDbCommand)), Expresion.Entero((int)CommandType.StoredProcedure))),
                                                  Sentencia.Asignacion(Expresion.Propiedad(v_comando, "CommandText", typeof(IDbCommand)), Expresion.Texto(p_nombreFuncion))),
                                                Sentencia.Asignacion(v_coleccionParametros, Expresion.Propiedad(v_comando, "Parameters", typeof(IDbCommand)))),
                                              !p_metodo.ReturnType.Equals(typeof(void)),
                                              () => Sentencia.Luego(
                                                      Sentencia.Luego(
                                                        Sentencia.Luego(
                                                          Sentencia.Asignacion(v_parametroResultado, Expresion.Llamada(v_comando, "CreateParameter", typeof(IDbCommand))),
                                                          Sentencia.Llamada(v_coleccionParametros, "Add", typeof(IList), v_parametroResultado)),
                                                        DescriptorTipo.InicializacionParametroBd(v_descriptorResultado, v_parametroResultado, p_metodo.ReturnParameter)),
                                                      Sentencia.Asignacion(Expresion.Propiedad(v_parametroResultado, "Direction", typeof(IDataParameter)), Expresion.Entero((int)ParameterDirection.ReturnValue)))),
                                            v_parametros.Select(p_parametro =>
                                              Sentencia.LuegoSi(
                                                Sentencia.Luego(
                                                  Sentencia.Luego(
                                                    Sentencia.Luego(
                                                      Sentencia.Luego(
                                                        Sentencia.Asignacion(p_parametro.ParametroBd, Expresion.Llamada(v_comando, "CreateParameter", typeof(IDbCommand))),
                                                        Sentencia.Llamada(v_coleccionParametros, "Add", typeof(IList), p_parametro.ParametroBd)),
                                                      Sentencia.Asignacion(Expresion.Propiedad(p_parametro.ParametroBd, "ParameterName", typeof(IDataParameter)), Expresion.Texto(p_parametro.Parametro.Nombre))),
                                                    p_parametro.Descriptor.InicializacionParametroBd(p_parametro.ParametroBd, p_parametro.Parametro)),
                                                  Sentencia.Asignacion(Expresion.Propiedad(p_parametro.ParametroBd, "Direction", typeof(IDataParameter)), Expresion.Entero((int)ObtenerDireccionParametroBd(p_parametro.Parametro)))),
                                                p_parametro.Parametro.DeEntrada || p_parametro.Parametro.DeEntradaSalida,
                                                () => Sentencia.Asignacion(Expresion.Propiedad(p_parametro.ParametroBd, "Value", typeof(IDataParameter)), p_parametro.Descriptor.ComoValorBd(p_parametro.Parametro))))),
                                          Sentencia.Try(
                                            Sentencia.Llamada(v_comando, "ExecuteNonQuery", typeof(IDbCommand)),
                                            new[] { Sentencia.Catch<Exception>(p_excepcion =>
                                              Sentencia.Luego(
                                                Sentencia.Luego(
                                                  Sentencia.Llamada("WriteLine", typeof(Trace), Expresion.Llamada("Format", typeof(string), Expresion.Texto(string.Format("Error {{0}} al ejecutar {0}:\n{{1}}\n{{2}}", p_nombreFuncion)), Expresion.Llamada(p_excepcion, "GetType", typeof(object)), Expresion.Propiedad(p_excepcion, "Message", typeof(Exception)), Expresion.Propiedad(p_excepcion, "StackTrace", typeof(Exception)))),
                                                  Sentencia.Llamada("WriteLine", typeof(Trace), Expresion.Texto(string.Format("!!! {0}()", p_nombreFuncion)))),
                                                Sentencia.Rethrow())) })),
                                        v_parametrosDeSalida.Select(p_parametro => Sentencia.Asignacion(p_parametro.Parametro, Expresion.ComoValorNet(Expresion.Propiedad(p_parametro.ParametroBd, "Value", typeof(IDataParameter)), p_parametro.Descriptor)))),
                                      !p_metodo.ReturnType.Equals(typeof(void)),
                                      () => Sentencia.Asignacion(v_resultado, Expresion.ComoValorNet(Expresion.Propiedad(v_parametroResultado, "Value", typeof(IDataParameter)), v_descriptorResultado))),
                                    Sentencia.Catch<Exception>(p_excepcion =>
                                      Sentencia.Luego(
                                        Sentencia.Luego(
                                          Sentencia.Llamada(v_comando, "Dispose", typeof(IDisposable)),
                                          Sentencia.Asignacion(v_comando, Expresion.Nulo)),
                                        Sentencia.Rethrow()))))),
                              Sentencia.Llamada(v_comando, "Dispose", typeof(IDisposable))),
                            Sentencia.Asignacion(v_comando, Expresion.Nulo)),
                          Sentencia.Llamada(v_crono, "Stop", typeof(Stopwatch))),
                        v_parametrosDeSalida.Select(p_parametro => Sentencia.Llamada("WriteLine", typeof(Trace),
                          Expresion.Llamada("Format", typeof(string),
                            Expresion.Propiedad("InvariantCulture", typeof(CultureInfo)),
                            Expresion.Texto(string.Format("    {0} = {1}", p_parametro.Parametro.Nombre, string.Format(p_parametro.Descriptor.FormatoLiteral, "{0}"))),
                            Expresion.Array<object>(Expresion.ComoReferencia(Expresion.ComoValorNet(Expresion.Propiedad(p_parametro.ParametroBd, "Value", typeof(IDataParameter)), p_parametro.Descriptor))))))),
                      !p_metodo.ReturnType.Equals(typeof(void)),
                      () => Sentencia.Llamada("WriteLine", typeof(Trace),
                            Expresion.Llamada("Format", typeof(string),
                              Expresion.Propiedad("InvariantCulture", typeof(CultureInfo)),
                              Expresion.Texto(string.Format("<<< {0}() = {1}   // Tiempo transcurrido: {{1}}", p_nombreFuncion, string.Format(v_descriptorResultado.FormatoLiteral, "{0}"))),
                              Expresion.Array<object>(
                                Expresion.ComoReferencia(Expresion.ComoValorNet(Expresion.Propiedad(v_parametroResultado, "Value", typeof(IDataParameter)), v_descriptorResultado)),
                                Expresion.ComoReferencia(Expresion.Propiedad(v_crono, "Elapsed", typeof(Stopwatch))))))),
                    p_metodo.ReturnType.Equals(typeof(void)),
                    () => Sentencia.Llamada("WriteLine", typeof(Trace),
                          Expresion.Llamada("Format", typeof(string),
                            Expresion.Texto(string.Format("<<< {0}()   // Tiempo transcurrido: {{0}}", p_nombreFuncion)),
                            Expresion.ComoReferencia(Expresion.Propiedad(v_crono, "Elapsed", typeof(Stopwatch)))))),
                  Sentencia.Return(v_resultado)));

            // The returned method writes its trace lines whatever the config's Traza flag. Worked
            // through with a FormatoLiteral of {0} for every type: parameters (id in, nombre out,
            // saldo ref) give ">>> F({0}, nombre, saldo:={2})", formatted with [id, null, saldo].
            // A decimal-returning F closes with "<<< F() = {0}   // Tiempo transcurrido: {1}",
            // formatted with the return value and the elapsed TimeSpan. A void F closes with "<<<
            // F()   // Tiempo transcurrido: {0}".
            return v_metodo;
        }

        /// <summary>
        /// Maps the expression layer's direction flags to ADO.NET directions: Entrada gives Input,
        /// Salida gives Output, and both flags together give InputOutput. Any other value,
        /// including no flag at all, also gives InputOutput.
        /// </summary>
        private static ParameterDirection ObtenerDireccionParametroBd(IParametro p_parametro)
        {
            switch (p_parametro.Direccion)
            {
                case Expresiones.Direccion.Entrada: return ParameterDirection.Input;
                case Expresiones.Direccion.Salida: return ParameterDirection.Output;
                // Direccion values combine with |, so this case matches a parameter that is both
                // input and output.
                case Expresiones.Direccion.Entrada | Expresiones.Direccion.Salida: return ParameterDirection.InputOutput;
                default: return ParameterDirection.InputOutput;
            }
        }

        #endregion

    }
}
