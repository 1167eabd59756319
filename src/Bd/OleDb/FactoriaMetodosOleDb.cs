/*
 * Builds delegates at run time that call a database through IDbCommand, using the transaction
 * passed as each delegate's first argument. The factory closures read the delegate type's Invoke
 * signature. An IEnumerable<T> return produces a collectible assembly that holds two classes: an
 * item class implementing T, and an enumerator class that runs the command on its first MoveNext
 * and materializes one item per row by column position. Any other return produces one method that
 * calls a stored procedure with ExecuteNonQuery, then copies output, input-output and return
 * values back. The SQL-text variant takes the command text from the second argument and names its
 * parameters after those of a supplied delegate's method. Each argument and column is converted
 * through an IDescriptorTipo looked up by its .NET type, and Trace lines are written around each
 * call.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.InteropServices;
using Dalrazo.Data.Bd.Sentencias;
using Dalrazo.Data.Bd.Expresiones;
using System.Linq;
using PropertyAttributes = System.Reflection.PropertyAttributes;

namespace Dalrazo.Data.Bd.OleDb
{
	// Métodos auxiliares de FactoriaMetodosOleDb
	internal static class FactoriaMetodosOleDb
	{
		// Función CrearFactoria
		public static Func<Type, Funcion.Config, Delegate> CrearFactoria(IDictionary<Type, IDescriptorTipo> p_tipos, string p_tipoConexion)
		{
			// The closure captures the descriptor table, so every delegate it builds resolves
			// argument and column types against the same dictionary. Each call of the closure
			// builds a new delegate; nothing is cached here.
			return (p_tipoDelegado, p_config) => Crear(p_tipos, p_tipoDelegado, p_config, p_tipoConexion);
		}
		
		// Método Crear
		private static Delegate Crear(IDictionary<Type, IDescriptorTipo> p_tipos, Type p_tipoDelegado, Funcion.Config p_config, string p_tipoConexion)
		{
			// Invoke carries the delegate's signature, which becomes the signature of the
			// generated method.
			MethodInfo v_especificacionMetodo = p_tipoDelegado.GetMethod("Invoke");
			// Only a NombreAttribute declared directly on the delegate type counts, because the
			// inherit flag is false. SingleOrDefault yields null when there is none and throws if
			// more than one is found.
			NombreAttribute v_atributo = (NombreAttribute)p_tipoDelegado.GetCustomAttributes(typeof(NombreAttribute), false).SingleOrDefault();
			// This name becomes the stored procedure's CommandText and appears in every trace
			// line. Without the attribute it is the delegate type's own name.
			string v_nombreFuncion = v_atributo != null ? v_atributo.Nombre : p_tipoDelegado.Name;
			Type v_tipoResultado = v_especificacionMetodo.ReturnType;
			ParameterInfo[] v_parametros = v_especificacionMetodo.GetParameters();

			MetodoDinamico v_metodoDinamico;
			// Only the generic definition is tested. IEnumerable<X> gets a row-reading enumerator,
			// while any other return type, including void, a scalar or List<X>, takes the
			// non-query path that reads a return-value parameter.
			if(v_tipoResultado.IsGenericType && v_tipoResultado.GetGenericTypeDefinition() == typeof(IEnumerable<>))
				v_metodoDinamico = CrearMetodoEnumerable(p_tipos, v_nombreFuncion, p_tipoDelegado, v_especificacionMetodo, v_tipoResultado, v_parametros, p_config);
			else
				v_metodoDinamico = CrearMetodoNonQuery(p_tipos, v_nombreFuncion, v_especificacionMetodo, v_parametros, p_config);
			
			// The dynamic method was built from Invoke's own MethodInfo, and GenerarDelegado turns
			// it into an instance of the requested delegate type.
			Delegate v_delegado = v_metodoDinamico.GenerarDelegado(p_tipoDelegado);
			return v_delegado;
		}
		
		// Función CrearFactoriaSql
		public static Func<Delegate, Type, Funcion.Config, Delegate> CrearFactoriaSql(IDictionary<Type, IDescriptorTipo> p_tipos, string p_tipoConexion)
		{
			// Same shape as CrearFactoria, but the caller also passes a delegate. Only the
			// parameter names of that delegate's method are used, as names for the database
			// parameters of the SQL text command.
			return (p_sql, p_tipoDelegado, p_config) => CrearSql(p_tipos, p_sql, p_tipoDelegado, p_config, p_tipoConexion);
		}
		
		// Método CrearSql
		private static Delegate CrearSql(IDictionary<Type, IDescriptorTipo> p_tipos, Delegate p_sql, Type p_tipoDelegado, Funcion.Config p_config, string p_tipoConexion)
		{
			// No NombreAttribute is read here. The name shown in traces is built later from the
			// delegate type's name plus a _Sql suffix.
			MethodInfo v_especificacionMetodo = p_tipoDelegado.GetMethod("Invoke");
			Type v_tipoResultado = v_especificacionMetodo.ReturnType;
			ParameterInfo[] v_parametros = v_especificacionMetodo.GetParameters();
			
			MetodoDinamico v_metodoDinamico;
			// Only an IEnumerable<T> return is built on this path; the element type and enumerator
			// are generated as for stored procedures.
			if(v_tipoResultado.IsGenericType && v_tipoResultado.GetGenericTypeDefinition() == typeof(IEnumerable<>))
				v_metodoDinamico = CrearMetodoEnumerableSql(p_tipos, p_sql, p_tipoDelegado, v_especificacionMetodo, v_tipoResultado, v_parametros, p_config);
			else
				throw new NotImplementedException();
			
			Delegate v_delegado = v_metodoDinamico.GenerarDelegado(p_tipoDelegado);
			return v_delegado;
		}
		
		#region Métodos auxiliares
		// Método ObtenerDescriptor
		private static IDescriptorTipo ObtenerDescriptor(IDictionary<Type, IDescriptorTipo> p_tipos, Type p_tipo)
		{
			// The lookup key is the element type. A by-ref parameter type such as Int32& is looked
			// up as Int32, so ref and out arguments share the descriptor of their plain type.
			if(p_tipo.IsByRef)
				p_tipo = p_tipo.GetElementType();

			// A type with no entry makes the dictionary indexer throw. Every call to this method
			// runs while a delegate is being built, so a missing descriptor fails the build rather
			// than a later database call.
			IDescriptorTipo v_descriptor = p_tipos[p_tipo];
			return v_descriptor;
		}
		#endregion
		
		#region Métodos privados
		// Método CrearMetodoEnumerable
		private static MetodoDinamico CrearMetodoEnumerable(IDictionary<Type, IDescriptorTipo> p_tipos, string p_nombreFuncion, Type p_tipoDelegado, MethodInfo p_especificacionMetodo, Type p_tipoResultado, ParameterInfo[] p_parametros, Funcion.Config p_config)
		{
			// Each enumerable delegate gets its own assembly named after the delegate type.
			// RunAndCollect lets the runtime unload it once its types and the delegate are no
			// longer referenced.
			Ensamblado v_ensamblado = new Ensamblado(p_tipoDelegado.Name + "_Ensamblado", AssemblyBuilderAccess.RunAndCollect);
			Modulo v_modulo = v_ensamblado.DefinirModulo(p_tipoDelegado.Name + "_Modulo");
			// Assigned only inside the innermost callback, which receives the finished enumerator
			// type; it stays null until that callback has run.
			MetodoDinamico v_metodoDinamico = null;
			
			// The callbacks nest. CrearTipoElemento hands the item type to CrearTipoEnumerador,
			// whose own callback hands over the enumerator type, so the delegate body can
			// construct a class that exists only after both are defined.
			CrearTipoElemento(v_modulo, p_tipoDelegado, p_tipoResultado, p_config, p_tipoElemento =>
				CrearTipoEnumerador(p_tipos, v_modulo, p_nombreFuncion, p_tipoDelegado, p_parametros, p_tipoResultado, p_tipoElemento, p_config, p_tipoEnumerador => {
					// Método dinámico que sobrecarga al método del delegado usado para llamar a la función.
					ParametroTransaccion v_excluido = new ParametroTransaccion();
					// DefaultIfEmpty on an empty sequence yields exactly one element, so the array
					// starts with the transaction placeholder and then holds one expression per
					// remaining Invoke parameter. For Invoke(tx, a, b) it is [transaction, a, b],
					// matching the enumerator constructor's parameters in order.
					IParametro[] v_parametros = Enumerable.Empty<IParametro>()
						.DefaultIfEmpty(v_excluido)
						.Concat(p_especificacionMetodo.GetParameters().Skip(1).Select(p_info => Expresion.Parametro(p_info)).Cast<IParametro>())
						.ToArray();
					// The delegate itself does no database work; it only constructs the enumerator
					// with its arguments. The procedure runs when the caller first calls MoveNext.
					v_metodoDinamico = new MetodoDinamico(p_especificacionMetodo, p_this => 
						Sentencia.Return(
							Expresion.Instancia(p_tipoEnumerador, v_parametros)
						)
					);
				}
			));
		
			// The assembly is generated before the method is returned. The returned MetodoDinamico
			// is the one assigned by the callback.
			v_ensamblado.Generar();
			return v_metodoDinamico;
		}
		
		// Metodo CrearTipoEnumerador
		private static void CrearTipoEnumerador(IDictionary<Type, IDescriptorTipo> p_tipos, Modulo p_modulo, string p_nombreFuncion, Type p_tipoDelegado, ParameterInfo[] p_parametros, Type p_tipoResultado, Type p_tipoElemento, Funcion.Config p_config, Action<Type> p_callback)
		{
			// T comes from the result type's single generic argument. The enumerator class serves
			// as its own enumerable, implementing the generic and non-generic enumerator and
			// enumerable interfaces plus IDisposable.
			Type v_interfazEnumerador   = typeof(IEnumerator<>  ).MakeGenericType(p_tipoResultado.GetGenericArguments());
			Type v_interfazEnumerable   = typeof(IEnumerable<>  ).MakeGenericType(p_tipoResultado.GetGenericArguments());
			Type[] v_tiposDelegados     = new Type[] { v_interfazEnumerador, typeof(IEnumerator), v_interfazEnumerable, typeof(IEnumerable), typeof(IDisposable) };
			// The type is public, sealed and named after the delegate. The callback receives it so
			// the delegate body can construct it.
			Tipo  v_enumerador          = p_modulo.DefinirTipo(p_tipoDelegado.Name+"_Enumerador", TypeAttributes.Public | TypeAttributes.Sealed | TypeAttributes.AutoClass, typeof(object), v_tiposDelegados, p_callback);

			// One private field per Invoke parameter, named after it with a trailing underscore
			// and typed as declared. The transaction lands in the first field, and the constructor
			// fills the fields in the same order.
			Campo[] v_campos = p_parametros.Select(p_parametro => v_enumerador.DefinirCampo(p_parametro.Name+"_", p_parametro.ParameterType, FieldAttributes.Private)).ToArray();
			// estado_ is 0 until the command has been executed and 1 afterwards. MoveNext branches
			// on it to choose between running the procedure and reading the next row of the open
			// reader.
			Campo v_estado = v_enumerador.DefinirCampo("estado_", typeof(int), FieldAttributes.Private);
			// T is the interface named by the result type, not the generated item class, so
			// current_ and both Current getters are typed by the interface.
			Type v_tipoElemento = p_tipoResultado.GetGenericArguments()[0];
			Campo v_current = v_enumerador.DefinirCampo("current_", v_tipoElemento, FieldAttributes.Private);
			// The command and reader are kept in fields because they must survive between MoveNext
			// calls; Dispose releases them.
			Campo v_comando = v_enumerador.DefinirCampo("command_", typeof(IDbCommand), FieldAttributes.Private);
			Campo v_dataReader = v_enumerador.DefinirCampo("dataReader_", typeof(IDataReader), FieldAttributes.Private);

			// Constructor	
			Constructor v_constructor = new Constructor(MethodAttributes.Public | MethodAttributes.HideBySig, CallingConventions.Standard
				, v_enumerador.builder
				, p_parametros.Select(p_parametro => p_parametro.ParameterType).ToArray()
				, p_this => Sentencia.Luego(
					Sentencia.Luego(
						Sentencia.Luego(
							Sentencia.Luego(
								Sentencia.Luego(
									Sentencia.Luego(
										Sentencia.Nop()
										, p_parametros.Zip(v_campos, (p_parametro, p_campo) => Sentencia.Asignacion(Expresion.Campo(p_this, p_campo), Expresion.Parametro(p_parametro, p_parametro.Position+1)))
									)
									, Sentencia.Asignacion(Expresion.Campo(p_this, v_estado), Expresion.Entero(0))
								)
								, Sentencia.Asignacion(Expresion.Campo(p_this, v_current), Expresion.Nulo)
							)
							, Sentencia.Asignacion(Expresion.Campo(p_this, v_comando), Expresion.Nulo)
						)
						, Sentencia.Asignacion(Expresion.Campo(p_this, v_dataReader), Expresion.Nulo)
					)
					, Sentencia.Return()
				)
			);
			// The constructor copies each argument into its field, reading argument Position+1
			// because argument 0 of an instance constructor is this. It then sets estado_ to 0 and
			// current_, command_ and dataReader_ to null. In the members that follow, both Current
			// getters return current_ and are bound to the interface getters through Sobrecarga.
			// Reset and the non-generic GetEnumerator throw NotSupportedException. The generic
			// GetEnumerator returns a new instance built from this instance's fields, so each
			// enumeration starts again at estado_ 0 and runs the procedure anew. Dispose releases
			// the reader before the command, nulls both and writes a closing trace line.
			v_enumerador.Insertar(v_constructor);
			// Propiedad Current
			v_enumerador.Insertar(new Propiedad("Current", PropertyAttributes.None, new Metodo("get_Current", MethodAttributes.Private | MethodAttributes.Final | MethodAttributes.Virtual | MethodAttributes.HideBySig | MethodAttributes.NewSlot | MethodAttributes.SpecialName, typeof(object), DefinicionParametroMetodo.ParametrosVacios, p_this => Sentencia.Return(Expresion.Campo(p_this, v_current))).Sobrecarga(typeof(IEnumerator).GetProperty("Current").GetGetMethod())));
			// Método Reset
			v_enumerador.Insertar(new Metodo("Reset", MethodAttributes.Public | MethodAttributes.Final | MethodAttributes.Virtual | MethodAttributes.HideBySig | MethodAttributes.NewSlot, typeof(void), DefinicionParametroMetodo.ParametrosVacios, p_this => Sentencia.Luego(
				Sentencia.Throw(Expresion.Instancia(typeof(NotSupportedException)))
				, Sentencia.Return()
			)));
			// Propiedad Current de IEnumerator<TElemento>
			v_enumerador.Insertar(new Propiedad("Current", PropertyAttributes.None, new Metodo("get_Current", MethodAttributes.Private | MethodAttributes.Final | MethodAttributes.Virtual | MethodAttributes.HideBySig | MethodAttributes.NewSlot | MethodAttributes.SpecialName, v_tipoElemento, DefinicionParametroMetodo.ParametrosVacios, p_this => Sentencia.Return(Expresion.Campo(p_this, v_current))).Sobrecarga(v_interfazEnumerador.GetProperty("Current").GetGetMethod())));
			// Método MoveNext
			CrearMetodo__IEnumerator_MoveNext(p_tipos, p_nombreFuncion, p_tipoResultado, p_parametros, p_tipoElemento, v_enumerador, v_campos, v_estado, v_current, v_comando, v_dataReader, p_config);
			// Método GetEnumerator
			v_enumerador.Insertar(new Metodo("GetEnumerator", MethodAttributes.Public | MethodAttributes.Final | MethodAttributes.Virtual | MethodAttributes.HideBySig | MethodAttributes.NewSlot, typeof(IEnumerator), DefinicionParametroMetodo.ParametrosVacios, p_this => Sentencia.Luego(
				Sentencia.Throw(Expresion.Instancia(typeof(NotSupportedException)))
				, Sentencia.Return()
			)));
			// Método GetEnumerator de IEnumerable<TElemento>
			v_enumerador.Insertar(new Metodo("GetEnumerator", MethodAttributes.Public | MethodAttributes.Final | MethodAttributes.Virtual | MethodAttributes.HideBySig | MethodAttributes.NewSlot, v_interfazEnumerador, DefinicionParametroMetodo.ParametrosVacios, p_this => Sentencia.Return(Expresion.Instancia(v_constructor, v_campos.Select(p_campo => Expresion.Campo(p_this, p_campo)).ToArray()))).Sobrecarga(v_interfazEnumerable.GetMethod("GetEnumerator")));
			// Método Dispose
			v_enumerador.Insertar(new Metodo("Dispose", MethodAttributes.Public | MethodAttributes.Final | MethodAttributes.Virtual | MethodAttributes.HideBySig | MethodAttributes.NewSlot, typeof(void), DefinicionParametroMetodo.ParametrosVacios, p_this => Sentencia.Luego(
				Sentencia.Luego(
					Sentencia.Luego(
						Sentencia.Si(Expresion.No(Expresion.Igual(Expresion.Campo(p_this, v_dataReader), Expresion.Nulo)), Sentencia.Luego(
							Sentencia.Llamada(Expresion.Campo(p_this, v_dataReader), "Dispose", typeof(IDisposable))
							, Sentencia.Asignacion(Expresion.Campo(p_this, v_dataReader), Expresion.Nulo)
						))
						, Sentencia.Si(Expresion.No(Expresion.Igual(Expresion.Campo(p_this, v_comando), Expresion.Nulo)), Sentencia.Luego(
							Sentencia.Llamada(Expresion.Campo(p_this, v_comando), "Dispose", typeof(IDisposable))
							, Sentencia.Asignacion(Expresion.Campo(p_this, v_comando), Expresion.Nulo)
						))
					)
					, Sentencia.Llamada("WriteLine", typeof(Trace), Expresion.Texto(string.Format("<<< {0}()", p_nombreFuncion)))
				)
				, Sentencia.Return()
			)));
		}
		
		// Metodo CrearMetodo__IEnumerator_MoveNext
		private static void CrearMetodo__IEnumerator_MoveNext(IDictionary<Type, IDescriptorTipo> p_tipos, string p_nombreFuncion, Type p_tipoResultado, ParameterInfo[] p_parametros, Type p_tipoElemento, Tipo p_enumerador, Campo[] p_campos, Campo p_estado, Campo p_current, Campo p_comando, Campo p_dataReader, Funcion.Config p_config)
		{
			// Declaración de variables auxiliares
			Variable v_comando                   = new Variable(typeof(IDbCommand));
			// These are IL locals, so they live for one MoveNext call only. Whatever a later call
			// needs is copied into the command_ and dataReader_ fields. The transaction local is
			// loaded from the first field, and its Connection both creates the command and is
			// assigned to it.
			Variable v_transaccion               = new Variable(typeof(IDbTransaction));
			// Parameters are appended through the collection's IList Add, so they keep Invoke
			// order.
			Variable v_coleccionParametros       = new Variable(typeof(IDataParameterCollection));
			Variable v_crono                     = new Variable(typeof(Stopwatch));
			// Columns are the element interface's properties in GetProperties order.
			// CrearTipoElemento computes the list the same way, so reader column i feeds item
			// constructor argument i. With properties Id and Nombre, the trace header is "
			// Id\tNombre" followed by "    --\t------".
			PropertyInfo[] v_propiedades         = p_tipoResultado.GetGenericArguments().SelectMany(p_interfazElemento => p_interfazElemento.GetProperties()).ToArray();
			// On calls after the first this local is reloaded from dataReader_, since the row
			// trace and the item construction read it.
			Variable v_dataReader                = new Variable(typeof(IDataReader));
			// Pairs each Invoke parameter after the transaction with its field, a fresh
			// IDbDataParameter local and its descriptor. Both sequences come from the same
			// parameter list, so Zip loses nothing.
			var      v_parametros                = p_parametros.Skip(1).Zip(p_campos.Skip(1), (p_parametro, p_campo) => new { Parametro = p_parametro, Campo = p_campo, ParametroBd = new Variable(typeof(IDataParameter)), Descriptor = ObtenerDescriptor(p_tipos, p_parametro.ParameterType) } ).ToArray();
			// Column descriptors are looked up now, at build time, keyed by each property's type
			// and carrying its position in the reader.
			var      v_propiedades_              = v_propiedades.Select((p_propiedad, p_indice) => new { Descriptor = ObtenerDescriptor(p_tipos, p_propiedad.PropertyType), Posicion = p_indice }).ToArray();
			// Receives IDataReader.Read; a false value ends MoveNext with false.
			Variable v_resultado                 = new Variable(typeof(bool));

			// Preparation creates the command from the transaction's connection and enlists it in
			// the transaction. It sets StoredProcedure with the function name as text and adds one
			// parameter per argument in Invoke order, assigning no ParameterName here. Each
			// parameter is added before its descriptor initializes it, and its Value comes from
			// the field through ComoValorBd. The argument trace is built whenever there are
			// arguments, whatever Traza says. Each argument contributes its descriptor's
			// FormatoLiteral applied to the placeholder "{i}", while output arguments show their
			// name instead. The runtime String.Format then fills the placeholders from the boxed
			// fields.
			p_enumerador.Insertar(new Metodo("MoveNext", MethodAttributes.Public | MethodAttributes.Final | MethodAttributes.Virtual | MethodAttributes.HideBySig | MethodAttributes.NewSlot, typeof(bool), DefinicionParametroMetodo.ParametrosVacios, p_this => {
				// Preparación del comando que llama al procedimiento almacenado
				ISentencia v_preparacion = Sentencia.LuegoSi(
					Sentencia.Luego(
						Sentencia.Luego(
							Sentencia.Luego(
								Sentencia.Luego(
									Sentencia.Luego(
										Sentencia.Luego(
											Sentencia.Luego(
												Sentencia.Luego(
													Sentencia.Asignacion(v_transaccion, Expresion.Campo(p_this, p_campos[0]))
													, Sentencia.Asignacion(v_comando, Expresion.Llamada(Expresion.Propiedad(v_transaccion, "Connection", typeof(IDbTransaction)), "CreateCommand", typeof(IDbConnection)))
												)
												, Sentencia.Asignacion(Expresion.Propiedad(v_comando, "Connection", typeof(IDbCommand)), Expresion.Propiedad(v_transaccion, "Connection", typeof(IDbTransaction)))
											)
											, Sentencia.Asignacion(Expresion.Propiedad(v_comando, "Transaction", typeof(IDbCommand)), v_transaccion)
										)
										, Sentencia.Asignacion(Expresion.Propiedad(v_comando, "CommandType", typeof(IDbCommand)), Expresion.Entero((int)CommandType.StoredProcedure))
									)
									, Sentencia.Asignacion(Expresion.Propiedad(v_comando, "CommandText", typeof(IDbCommand)), Expresion.Texto(p_nombreFuncion))
								)
								, Sentencia.Asignacion(v_coleccionParametros, Expresion.Propiedad(v_comando, "Parameters", typeof(IDbCommand)))
							)
							, v_parametros.Select(p_parametro => Sentencia.Luego(
								Sentencia.Luego(
									Sentencia.Luego(
										Sentencia.Asignacion(p_parametro.ParametroBd, Expresion.Llamada(v_comando, "CreateParameter", typeof(IDbCommand)))
										, Sentencia.Llamada(v_coleccionParametros, "Add", typeof(IList), p_parametro.ParametroBd)
									)
									, DescriptorTipo.InicializacionParametroBd(p_parametro.Descriptor, p_parametro.ParametroBd, p_parametro.Parametro)
								)
								, Sentencia.Asignacion(Expresion.Propiedad(p_parametro.ParametroBd, "Value", typeof(IDataParameter)), p_parametro.Descriptor.ComoValorBd(Expresion.Campo(p_this, p_parametro.Campo)))
							))
						)
						, Sentencia.Asignacion(Expresion.Campo(p_this, p_comando), v_comando)
					)
					, p_parametros.Skip(1).Any()
					, () => Sentencia.Llamada("WriteLine", typeof(Trace), Expresion.Llamada("Format", typeof(string)
						, Expresion.Propiedad("InvariantCulture", typeof(CultureInfo))
						, Expresion.Texto(string.Format(">>> {0}({1})", p_nombreFuncion, p_parametros.Skip(1).Select((p_info, p_indice) => p_info.IsDefined(typeof(OutAttribute), false) ? p_info.Name : string.Format(ObtenerDescriptor(p_tipos, p_info.ParameterType).FormatoLiteral, "{" + p_indice + "}")).Aggregate((a, b) => a + ", " + b)))
						, Expresion.Array<object>(p_campos.Skip(1).Select(p_campo => Expresion.ComoReferencia(Expresion.Campo(p_this, p_campo))).ToArray())
					))
				);
				
				// Ejecución del comando
				ISentencia v_ejecucion = Sentencia.Luego(
					Sentencia.Luego(
						Sentencia.Luego(
							Sentencia.LuegoSi(
								Sentencia.LuegoSi(
									v_preparacion
									, !p_parametros.Skip(1).Any()
									, () => Sentencia.Llamada("WriteLine", typeof(Trace), Expresion.Texto(string.Format(">>> {0}()", p_nombreFuncion)))
								)
								, !p_config.Traza
								, () => Sentencia.Llamada("WriteLine", typeof(Trace), Expresion.Texto(">>> Sin trazas"))
							)
							, Sentencia.Try(
								Sentencia.Asignacion(v_dataReader, Expresion.Llamada(v_comando, "ExecuteReader", typeof(IDbCommand)))
								, Sentencia.Catch<Exception>(p_excepcion => Sentencia.Throw(Expresion.Instancia(typeof(DalrazoException), Expresion.Propiedad(p_excepcion, "Message", typeof(Exception)), Expresion.Texto(p_nombreFuncion))))
							)
						)
						, Sentencia.Asignacion(Expresion.Campo(p_this, p_dataReader), v_dataReader)
					)
					, Sentencia.Asignacion(v_crono, Expresion.Llamada("StartNew", typeof(Stopwatch)))
				);
				
				// Lectura del siguiente registro
				ISentencia v_lectura = Sentencia.Luego(
					Sentencia.Luego(
						Sentencia.Si(Expresion.Igual(Expresion.Campo(p_this, p_estado), Expresion.Entero(0))
							, Sentencia.Luego(
								Sentencia.LuegoSi(
									Sentencia.LuegoSi(
										v_ejecucion
										, p_config.Traza
										, () => Sentencia.Llamada("WriteLine", typeof(Trace), Expresion.Texto(string.Format("    {0}"
											, v_propiedades.Select(p_propiedad => p_propiedad.Name).Aggregate((a, b) => a + "\t" + b)
										)))
									)
									, p_config.Traza
									, () => Sentencia.Llamada("WriteLine", typeof(Trace), Expresion.Texto(string.Format("    {0}"
										, v_propiedades.Select(p_propiedad => new string('-', p_propiedad.Name.Length)).Aggregate((a, b) => a + "\t" + b)
									)))
								)
								, Sentencia.Asignacion(Expresion.Campo(p_this, p_estado), Expresion.Entero(1))
							)
							, Sentencia.Luego(
								Sentencia.Asignacion(v_comando, Expresion.Campo(p_this, p_comando))
								, Sentencia.Asignacion(v_dataReader, Expresion.Campo(p_this, p_dataReader))
							)
						)
						, Sentencia.Try(
							Sentencia.Asignacion(v_resultado, Expresion.Llamada(Expresion.Campo(p_this, p_dataReader), "Read", typeof(IDataReader)))
							, Sentencia.Catch<Exception>(p_excepcion => Sentencia.Throw(Expresion.Instancia(typeof(DalrazoException), Expresion.Propiedad(p_excepcion, "Message", typeof(Exception)), Expresion.Texto(p_nombreFuncion))))
						)
					)
					, Sentencia.Si(Expresion.No(v_resultado), Sentencia.Return(Expresion.Entero(0)))
				);
				
				// A call runs in this order. When estado_ is 0 it prepares and executes the
				// command, wrapping any ExecuteReader exception in a DalrazoException built from
				// the message and function name, writes the header lines if Traza is set, and sets
				// estado_ to 1; otherwise it reloads the locals. Read is wrapped the same way, and
				// false is returned once rows run out. Then the row is optionally traced, the item
				// is constructed from the columns by position through ComoValorNet, and true is
				// returned. With no arguments ">>> proc()" is written, and with Traza off ">>> Sin
				// trazas".
				return Sentencia.Luego(
					Sentencia.Luego(
						Sentencia.LuegoSi(
							v_lectura
							, p_config.Traza
							, () => Sentencia.Llamada("WriteLine", typeof(Trace), Expresion.Llamada("Format", typeof(string)
								, Expresion.Propiedad("InvariantCulture", typeof(CultureInfo))
								, Expresion.Texto(string.Format("    {0}", v_propiedades.Select((p_propiedad, p_indice) => "{" + p_indice + "}").Aggregate((a, b) => a + "\t" + b)))
								, Expresion.Array<object>(v_propiedades.Select((p_propiedad, p_indice) => Expresion.Llamada(v_dataReader, "get_Item", typeof(IDataRecord), Expresion.Entero(p_indice))).ToArray())
							))
						)
						, Sentencia.Asignacion(Expresion.Campo(p_this, p_current), Expresion.Instancia(p_tipoElemento, v_propiedades_.Select(p_propiedad => Expresion.ComoValorNet(Expresion.Llamada(v_dataReader, "get_Item", typeof(IDataRecord), Expresion.Entero(p_propiedad.Posicion)), p_propiedad.Descriptor)).ToArray()))
					)
					, Sentencia.Return(Expresion.Entero(1))
				);
			}));
		}
		
		// Método CrearTipoElemento
		private static void CrearTipoElemento(Modulo p_modulo, Type p_tipoDelegado, Type p_tipoResultado, Funcion.Config p_config, Action<Type> p_callback)
		{
			// Builds the row class: sealed, non-public, derived from object and implementing every
			// generic argument of the result type. Each interface property gets a private field
			// named with a leading underscore.
			Type[] v_tipoElementos  = p_tipoResultado.GetGenericArguments();
			// The callback receives the item type, which the enumerator uses to construct one
			// instance per row.
			Tipo v_tipo = p_modulo.DefinirTipo(p_tipoDelegado.Name+"_Item", TypeAttributes.Sealed, typeof(object), v_tipoElementos, p_callback);
			// If the interface lists Id and Nombre, the class gets fields _Id and _Nombre and a
			// constructor taking (Id, Nombre) in that order. Reader columns are matched to this
			// order, not by name.
			PropertyInfo[] v_propiedades = v_tipoElementos.SelectMany(p_tipoElemento => p_tipoElemento.GetProperties()).ToArray();

			Campo[] v_campos = v_propiedades.Select(p_propiedad => v_tipo.DefinirCampo("_" + p_propiedad.Name, p_propiedad.PropertyType, FieldAttributes.Private)).ToArray();
			// The constructor assigns parameter i+1 to field i, index 0 being this, and does
			// nothing else.
			v_tipo.Insertar(new Constructor(MethodAttributes.Public | MethodAttributes.HideBySig | MethodAttributes.SpecialName | MethodAttributes.RTSpecialName, CallingConventions.HasThis
				, v_tipo.builder
				, v_propiedades.Select(p_propiedad => p_propiedad.PropertyType).ToArray()
				, p_this => Sentencia.Luego(
					Sentencia.Luego(
						Sentencia.Nop()
						, v_campos.Select((p_campo, p_indice) => new { Parametro = Expresion.Parametro(p_indice+1, p_campo.Nombre, p_campo.Tipo, Direccion.Entrada, null), Campo = Expresion.Campo(p_this, p_campo) } ).Select(p_par => Sentencia.Asignacion(p_par.Campo, p_par.Parametro))
					)
					, Sentencia.Return()
				)
			));
			// Each getter is public, virtual and final, with the interface getter's name and
			// return type, which lets the runtime match it to that getter. It only returns its
			// field, and no setters are generated, so items are read-only once built.
			v_tipo.Insertar(v_propiedades.Zip(v_campos, (p_info, p_campo) => new { Nombre = p_info.Name, Campo = p_campo }).Select(p_par => new Propiedad(p_par.Nombre, PropertyAttributes.None, new Metodo("get_" + p_par.Nombre, MethodAttributes.Public | MethodAttributes.Final | MethodAttributes.Virtual | MethodAttributes.HideBySig | MethodAttributes.NewSlot | MethodAttributes.SpecialName, p_par.Campo.Tipo, DefinicionParametroMetodo.ParametrosVacios, p_this => Sentencia.Return(Expresion.Campo(p_this, p_par.Campo))))));
		}
		
		// Método CrearMetodoEnumerableSql
		private static MetodoDinamico CrearMetodoEnumerableSql(IDictionary<Type, IDescriptorTipo> p_tipos, Delegate p_sql, Type p_tipoDelegado, MethodInfo p_especificacionMetodo, Type p_tipoResultado, ParameterInfo[] p_parametros, Funcion.Config p_config)
		{
			// The first two Invoke parameters are reserved for the transaction and the SQL text.
			// Only their count is checked here, not their types.
			if(p_parametros.Length < 2)
				throw new InvalidOperationException("No puede crearse función si no tiene al menos los parámetros transacción y sql de tipo IDbTransaction y string respectivamente");
			
			// This name appears only in trace lines; the executed text is the SQL argument
			// supplied at call time.
			string v_nombreFuncion = string.Format("{0}_Sql", p_tipoDelegado.Name);
			// As on the stored procedure path, each delegate type gets its own collectible
			// assembly for the item and enumerator classes.
			Ensamblado v_ensamblado = new Ensamblado(p_tipoDelegado.Name + "_Ensamblado", AssemblyBuilderAccess.RunAndCollect);
			Modulo v_modulo = v_ensamblado.DefinirModulo(p_tipoDelegado.Name + "_Modulo");
			// Set only inside the innermost callback once the enumerator type exists.
			MetodoDinamico v_metodoDinamico = null;
			
			CrearTipoElemento(v_modulo, p_tipoDelegado, p_tipoResultado, p_config, p_tipoElemento =>
				CrearTipoEnumeradorSql(p_tipos, v_modulo, v_nombreFuncion, p_sql, p_tipoDelegado, p_parametros, p_tipoResultado, p_tipoElemento, p_config, p_tipoEnumerador => {
					// Método dinámico que sobrecarga al método del delegado usado para llamar a la función.
					ParametroTransaccion v_excluido = new ParametroTransaccion();
					// Same argument list as the stored procedure path. The placeholder stands for
					// the transaction, and the SQL string travels as the second constructor
					// argument like any other parameter.
					IParametro[] v_parametros = Enumerable.Empty<IParametro>()
						.DefaultIfEmpty(v_excluido)
						.Concat(p_especificacionMetodo.GetParameters().Skip(1).Select(p_info => Expresion.Parametro(p_info)).Cast<IParametro>())
						.ToArray();
					// The delegate body only constructs the enumerator; the SQL runs on the first
					// MoveNext.
					v_metodoDinamico = new MetodoDinamico(p_especificacionMetodo, p_this =>
						Sentencia.Return(
							Expresion.Instancia(p_tipoEnumerador, v_parametros)
						)
					);
				}
			));
		
			// The assembly is generated before the method built by the callback is returned.
			v_ensamblado.Generar();
			return v_metodoDinamico;
		}
		// Metodo CrearTipoEnumeradorSql
		private static void CrearTipoEnumeradorSql(IDictionary<Type, IDescriptorTipo> p_tipos, Modulo p_modulo, string p_nombreFuncion, Delegate p_sql, Type p_tipoDelegado, ParameterInfo[] p_parametros, Type p_tipoResultado, Type p_tipoElemento, Funcion.Config p_config, Action<Type> p_callback)
		{
			// Builds the same enumerator shape as CrearTipoEnumerador, with the same fields and
			// members. Only MoveNext differs: it takes its command text from the second field and
			// names its parameters.
			Type v_interfazEnumerador   = typeof(IEnumerator<>  ).MakeGenericType(p_tipoResultado.GetGenericArguments());
			Type v_interfazEnumerable   = typeof(IEnumerable<>  ).MakeGenericType(p_tipoResultado.GetGenericArguments());
			Type[] v_tiposDelegados     = new Type[] { v_interfazEnumerador, typeof(IEnumerator), v_interfazEnumerable, typeof(IEnumerable), typeof(IDisposable) };
			Tipo  v_enumerador          = p_modulo.DefinirTipo(p_tipoDelegado.Name+"_Enumerador", TypeAttributes.Public | TypeAttributes.Sealed | TypeAttributes.AutoClass, typeof(object), v_tiposDelegados, p_callback);

			// The second field holds the SQL text, and MoveNext reads it on every execution.
			Campo[] v_campos = p_parametros.Select(p_parametro => v_enumerador.DefinirCampo(p_parametro.Name+"_", p_parametro.ParameterType, FieldAttributes.Private)).ToArray();
			// 0 before execution and 1 afterwards, as on the stored procedure enumerator.
			Campo v_estado = v_enumerador.DefinirCampo("estado_", typeof(int), FieldAttributes.Private);
			Type v_tipoElemento = p_tipoResultado.GetGenericArguments()[0];
			Campo v_current = v_enumerador.DefinirCampo("current_", v_tipoElemento, FieldAttributes.Private);
			Campo v_comando = v_enumerador.DefinirCampo("command_", typeof(IDbCommand), FieldAttributes.Private);
			Campo v_dataReader = v_enumerador.DefinirCampo("dataReader_", typeof(IDataReader), FieldAttributes.Private);
			
			// Constructor
			Constructor v_constructor = new Constructor(MethodAttributes.Public | MethodAttributes.HideBySig, CallingConventions.Standard
				, v_enumerador.builder
				, p_parametros.Select(p_parametro => p_parametro.ParameterType).ToArray()
				, p_this => Sentencia.Luego(
					Sentencia.Luego(
						Sentencia.Luego(
							Sentencia.Luego(
								Sentencia.Luego(
									Sentencia.Luego(
										Sentencia.Nop()
										, p_parametros.Zip(v_campos, (p_parametro, p_campo) => Sentencia.Asignacion(Expresion.Campo(p_this, p_campo), Expresion.Parametro(p_parametro, p_parametro.Position+1)))
									)
									, Sentencia.Asignacion(Expresion.Campo(p_this, v_estado), Expresion.Entero(0))
								)
								, Sentencia.Asignacion(Expresion.Campo(p_this, v_current), Expresion.Nulo)
							)
							, Sentencia.Asignacion(Expresion.Campo(p_this, v_comando), Expresion.Nulo)
						)
						, Sentencia.Asignacion(Expresion.Campo(p_this, v_dataReader), Expresion.Nulo)
					)
					, Sentencia.Return()
				)
			);
			// The constructor, Current getters, Reset, both GetEnumerator methods and Dispose
			// behave as on the stored procedure enumerator. The generic GetEnumerator again
			// returns a fresh instance with the same field values, so each enumeration runs the
			// SQL again.
			v_enumerador.Insertar(v_constructor);
			// Propiedad Current
			v_enumerador.Insertar(new Propiedad("Current", PropertyAttributes.None, new Metodo("get_Current", MethodAttributes.Private | MethodAttributes.Final | MethodAttributes.Virtual | MethodAttributes.HideBySig | MethodAttributes.NewSlot | MethodAttributes.SpecialName, typeof(object), DefinicionParametroMetodo.ParametrosVacios, p_this => Sentencia.Return(Expresion.Campo(p_this, v_current))).Sobrecarga(typeof(IEnumerator).GetProperty("Current").GetGetMethod())));
			// Método Reset
			v_enumerador.Insertar(new Metodo("Reset", MethodAttributes.Public | MethodAttributes.Final | MethodAttributes.Virtual | MethodAttributes.HideBySig | MethodAttributes.NewSlot, typeof(void), DefinicionParametroMetodo.ParametrosVacios, p_this => Sentencia.Luego(
				Sentencia.Throw(Expresion.Instancia(typeof(NotSupportedException)))
				, Sentencia.Return()
			)));
			// Propiedad Current de IEnumerator<TElemento>
			v_enumerador.Insertar(new Propiedad("Current", PropertyAttributes.None, new Metodo("get_Current", MethodAttributes.Private | MethodAttributes.Final | MethodAttributes.Virtual | MethodAttributes.HideBySig | MethodAttributes.NewSlot | MethodAttributes.SpecialName, v_tipoElemento, DefinicionParametroMetodo.ParametrosVacios, p_this => Sentencia.Return(Expresion.Campo(p_this, v_current))).Sobrecarga(v_interfazEnumerador.GetProperty("Current").GetGetMethod())));
			// Método __IEnumerator_MoveNext
			CrearMetodo__IEnumerator_MoveNextSql(p_tipos, p_nombreFuncion, p_tipoResultado, p_parametros, p_sql, p_tipoElemento, v_enumerador, v_campos, v_estado, v_current, v_comando, v_dataReader, p_config);
			// Método GetEnumerator
			v_enumerador.Insertar(new Metodo("GetEnumerator", MethodAttributes.Public | MethodAttributes.Final | MethodAttributes.Virtual | MethodAttributes.HideBySig | MethodAttributes.NewSlot, typeof(IEnumerator), DefinicionParametroMetodo.ParametrosVacios, p_this => Sentencia.Luego(
				Sentencia.Throw(Expresion.Instancia(typeof(NotSupportedException)))
				, Sentencia.Return()
			)));
			// Método GetEnumerator de IEnumerable<TElemento>
			v_enumerador.Insertar(new Metodo("GetEnumerator", MethodAttributes.Public | MethodAttributes.Final | MethodAttributes.Virtual | MethodAttributes.HideBySig | MethodAttributes.NewSlot, v_interfazEnumerador, DefinicionParametroMetodo.ParametrosVacios, p_this => Sentencia.Return(Expresion.Instancia(v_constructor, v_campos.Select(p_campo => Expresion.Campo(p_this, p_campo)).ToArray()))).Sobrecarga(v_interfazEnumerable.GetMethod("GetEnumerator")));
			// Método Dispose
			v_enumerador.Insertar(new Metodo("Dispose", MethodAttributes.Public | MethodAttributes.Final | MethodAttributes.Virtual | MethodAttributes.HideBySig | MethodAttributes.NewSlot, typeof(void), DefinicionParametroMetodo.ParametrosVacios, p_this => Sentencia.Luego(
				Sentencia.Luego(
					Sentencia.Luego(
						Sentencia.Si(Expresion.No(Expresion.Igual(Expresion.Campo(p_this, v_dataReader), Expresion.Nulo)), Sentencia.Luego(
							Sentencia.Llamada(Expresion.Campo(p_this, v_dataReader), "Dispose", typeof(IDisposable))
							, Sentencia.Asignacion(Expresion.Campo(p_this, v_dataReader), Expresion.Nulo)
						))
						, Sentencia.Si(Expresion.No(Expresion.Igual(Expresion.Campo(p_this, v_comando), Expresion.Nulo)), Sentencia.Luego(
							Sentencia.Llamada(Expresion.Campo(p_this, v_comando), "Dispose", typeof(IDisposable))
							, Sentencia.Asignacion(Expresion.Campo(p_this, v_comando), Expresion.Nulo)
						))
					)
					, Sentencia.Llamada("WriteLine", typeof(Trace), Expresion.Texto(string.Format("<<< {0}()", p_nombreFuncion)))
				)
				, Sentencia.Return()
			)));
		}
		
		// Metodo CrearMetodo__IEnumerator_MoveNextSql
		private static void CrearMetodo__IEnumerator_MoveNextSql(IDictionary<Type, IDescriptorTipo> p_tipos, string p_nombreFuncion, Type p_tipoResultado, ParameterInfo[] p_parametros, Delegate p_sql, Type p_tipoElemento, Tipo p_enumerador, Campo[] p_campos, Campo p_estado, Campo p_current, Campo p_comando, Campo p_dataReader, Funcion.Config p_config)
		{
			// Declaración de variables auxiliares
			Variable v_comando                   = new Variable(typeof(IDbCommand));
			// The transaction local is loaded from the first field on execution and provides both
			// the connection and the command's Transaction.
			Variable v_transaccion               = new Variable(typeof(IDbTransaction));
			// Holds the SQL text read from the second field; it becomes CommandText with
			// CommandType.Text.
			Variable v_sql                       = new Variable(typeof(string));
			Variable v_coleccionParametros       = new Variable(typeof(IDataParameterCollection));
			Variable v_crono                     = new Variable(typeof(Stopwatch));
			// Column list computed from the element interface as on the stored procedure path. It
			// drives the header and row traces and, except in the proxy record case, the item
			// constructor arguments.
			PropertyInfo[] v_propiedades         = p_tipoResultado.GetGenericArguments().SelectMany(p_interfazElemento => p_interfazElemento.GetProperties()).ToArray();
			Variable v_dataReader                = new Variable(typeof(IDataReader));
			// Only the parameter names of the supplied delegate's method are used; the delegate
			// itself is never invoked here.
			ParameterInfo[] v_parametrosSql      = p_sql.Method.GetParameters();
			// Invoke parameters after the transaction still include the SQL string. They are
			// paired first with their fields, then by position with p_sql's parameters. With
			// Invoke(tx, sql, a, b) and p_sql(x, y, z), sql is named x, a is named y and b is
			// named z. Zip stops at the shorter list, so any surplus Invoke parameters get no
			// database parameter.
			var      v_parametros                = p_parametros.Skip(1).Zip(p_campos.Skip(1), (p_parametro, p_campo) => new { Parametro = p_parametro, Campo = p_campo, ParametroBd = new Variable(typeof(IDataParameter)), Descriptor = ObtenerDescriptor(p_tipos, p_parametro.ParameterType) }).Zip(v_parametrosSql, (p, p_parametroSql) => new { Parametro = p.Parametro, Nombre = p_parametroSql.Name, Campo = p.Campo, ParametroBd = p.ParametroBd, Descriptor = p.Descriptor }).ToArray();
			// Receives IDataReader.Read; false ends MoveNext with false.
			Variable v_resultado                 = new Variable(typeof(bool));

			// Unlike the stored procedure path, reader and execution errors here propagate
			// unwrapped.
			p_enumerador.Insertar(new Metodo("MoveNext", MethodAttributes.Public | MethodAttributes.Final | MethodAttributes.Virtual | MethodAttributes.HideBySig | MethodAttributes.NewSlot, typeof(bool), DefinicionParametroMetodo.ParametrosVacios, p_this => {
				// Preparación del comando con la sentencia sql
				ISentencia v_preparacion = Sentencia.Luego(
					Sentencia.Luego(
						Sentencia.Luego(
							Sentencia.Luego(
								Sentencia.Luego(
									Sentencia.Luego(
										Sentencia.Luego(
											Sentencia.Luego(
												Sentencia.Luego(
													Sentencia.Luego(
														Sentencia.Asignacion(v_transaccion, Expresion.Campo(p_this, p_campos[0]))
														, Sentencia.Asignacion(v_sql, Expresion.Campo(p_this, p_campos[1]))
													)
													, Sentencia.Asignacion(v_comando, Expresion.Llamada(Expresion.Propiedad(v_transaccion, "Connection", typeof(IDbTransaction)), "CreateCommand", typeof(IDbConnection)))
												)
												, Sentencia.Asignacion(Expresion.Propiedad(v_comando, "Connection", typeof(IDbCommand)), Expresion.Propiedad(v_transaccion, "Connection", typeof(IDbTransaction)))
											)
											, Sentencia.Asignacion(Expresion.Propiedad(v_comando, "Transaction", typeof(IDbCommand)), v_transaccion)
										)
										, Sentencia.Asignacion(Expresion.Propiedad(v_comando, "CommandType", typeof(IDbCommand)), Expresion.Entero((int)CommandType.Text))
									)
									, Sentencia.Asignacion(Expresion.Propiedad(v_comando, "CommandText", typeof(IDbCommand)), v_sql)
								)
								, Sentencia.Asignacion(v_coleccionParametros, Expresion.Propiedad(v_comando, "Parameters", typeof(IDbCommand)))
							)
							, v_parametros.Select(p_parametro => Sentencia.Luego(
								Sentencia.Luego(
									Sentencia.Luego(
										Sentencia.Luego(
											Sentencia.Asignacion(p_parametro.ParametroBd, Expresion.Llamada(v_comando, "CreateParameter", typeof(IDbCommand)))
											, Sentencia.Llamada(v_coleccionParametros, "Add", typeof(IList), p_parametro.ParametroBd)
										)
										, Sentencia.Asignacion(Expresion.Propiedad(p_parametro.ParametroBd, "ParameterName", typeof(IDataParameter)), Expresion.Texto(p_parametro.Nombre))
									)
									, DescriptorTipo.InicializacionParametroBd(p_parametro.Descriptor, p_parametro.ParametroBd, p_parametro.Parametro)
								)
								, Sentencia.Asignacion(Expresion.Propiedad(p_parametro.ParametroBd, "Value", typeof(IDataParameter)), p_parametro.Descriptor.ComoValorBd(Expresion.Campo(p_this, p_parametro.Campo)))
							))
						)
						, Sentencia.Llamada("ConvertNamedParametersToPositionalParameters", typeof(OleDbCommandExtensions), v_comando)
					)
					, Sentencia.Asignacion(Expresion.Campo(p_this, p_comando), v_comando)
				);
				
				// Ejecución del comando
				ISentencia v_ejecucion = Sentencia.Luego(
					Sentencia.LuegoSi(
						Sentencia.LuegoSi(
							Sentencia.Luego(
								Sentencia.Luego(
									Sentencia.Luego(
										Sentencia.LuegoSi(
											Sentencia.LuegoSi(
												v_preparacion
												, p_parametros.Skip(1).Any()
												, () => Sentencia.Llamada("WriteLine", typeof(Trace), Expresion.Llamada("Format", typeof(string)
													, Expresion.Propiedad("InvariantCulture", typeof(CultureInfo))
													, Expresion.Texto(string.Format(">>> {0}({1})", p_nombreFuncion, p_parametros.Skip(1).Select((p_info, p_indice) => p_info.IsDefined(typeof(OutAttribute), false) ? p_info.Name : string.Format(ObtenerDescriptor(p_tipos, p_info.ParameterType).FormatoLiteral, "{" + p_indice + "}")).Aggregate((a, b) => a + ", " + b)))
													, Expresion.Array<object>(p_campos.Skip(1).Select(p_campo => Expresion.ComoReferencia(Expresion.Campo(p_this, p_campo))).ToArray())
												))
											)
											, !p_parametros.Skip(1).Any()
											, () => Sentencia.Llamada("WriteLine", typeof(Trace), Expresion.Texto(string.Format(">>> {0}()", p_nombreFuncion)))
										)
										, Sentencia.Asignacion(v_dataReader, Expresion.Llamada(v_comando, "ExecuteReader", typeof(IDbCommand)))
									)
									, Sentencia.Asignacion(Expresion.Campo(p_this, p_dataReader), v_dataReader)
								)
								, Sentencia.Asignacion(v_crono, Expresion.Llamada("StartNew", typeof(Stopwatch)))
							)
							, p_config.Traza
							, () => Sentencia.Llamada("WriteLine", typeof(Trace), Expresion.Texto(string.Format("    {0}"
								, v_propiedades.Select(p_propiedad => p_propiedad.Name).Aggregate((a, b) => a + "\t" + b)
							)))
						)
						, p_config.Traza
						, () => Sentencia.Llamada("WriteLine", typeof(Trace), Expresion.Texto(string.Format("    {0}"
							, v_propiedades.Select(p_propiedad => new string('-', p_propiedad.Name.Length)).Aggregate((a, b) => a + "\t" + b)
						)))
					)
					, Sentencia.Asignacion(Expresion.Campo(p_this, p_estado), Expresion.Entero(1))
				);
				
				// Lectura del siguiente registro
				ISentencia v_lectura = Sentencia.Luego(
					Sentencia.Luego(
						Sentencia.Si(Expresion.Igual(Expresion.Campo(p_this, p_estado), Expresion.Entero(0))
							, v_ejecucion
							, Sentencia.Luego(
								Sentencia.Asignacion(v_comando, Expresion.Campo(p_this, p_comando))
								, Sentencia.Asignacion(v_dataReader, Expresion.Campo(p_this, p_dataReader))
							)
						)
						, Sentencia.Asignacion(v_resultado, Expresion.Llamada(Expresion.Campo(p_this, p_dataReader), "Read", typeof(IDataReader)))
					)
					, Sentencia.Si(Expresion.No(v_resultado), Sentencia.Return(Expresion.Entero(0)))
				);
				
				// This trace line reads every column of the current row. Like the header lines, it
				// is emitted only when the configuration traces.
				ISentencia v_traza = Sentencia.Llamada("WriteLine", typeof(Trace), Expresion.Llamada("Format", typeof(string)
					, Expresion.Propiedad("InvariantCulture", typeof(CultureInfo))
					, Expresion.Texto(string.Format("    {0}", v_propiedades.Select((p_propiedad, p_indice) => "{" + p_indice + "}").Aggregate((a, b) => a + "\t" + b)))
					, Expresion.Array<object>(v_propiedades.Select((p_propiedad, p_indice) => Expresion.Llamada(v_dataReader, "get_Item", typeof(IDataRecord), Expresion.Entero(p_indice))).ToArray())
				));
				
				// When estado_ is 0, a call sets CommandType.Text and adds each named parameter
				// with its descriptor setup and value. Only after all are added does it call
				// ConvertNamedParametersToPositionalParameters, then stores the command, traces
				// the arguments, executes the reader and stores it. Header lines follow when Traza
				// is set, and estado_ becomes 1. Otherwise the locals are reloaded from the
				// fields. When the result type is exactly IEnumerable<Funcion.IProxyDataRecord>,
				// the item is constructed from the reader itself. Every other element type is
				// built from the columns by position through ComoValorNet. Either way true is
				// returned.
				return Sentencia.Luego(
					Sentencia.LuegoSi(
						Sentencia.LuegoSi(
							Sentencia.LuegoSi(v_lectura, p_config.Traza, () => v_traza)
							, p_tipoResultado != typeof(IEnumerable<Funcion.IProxyDataRecord>)
							, () => Sentencia.Asignacion(Expresion.Campo(p_this, p_current), Expresion.Instancia(p_tipoElemento, v_propiedades.Select((p_propiedad, p_indice) => new { Descriptor = ObtenerDescriptor(p_tipos, p_propiedad.PropertyType), Posicion = p_indice } ).ToArray().Select(p_propiedad => Expresion.ComoValorNet(Expresion.Llamada(v_dataReader, "get_Item", typeof(IDataRecord), Expresion.Entero(p_propiedad.Posicion)), p_propiedad.Descriptor)).ToArray()))
						)
						, p_tipoResultado == typeof(IEnumerable<Funcion.IProxyDataRecord>)
						, () => Sentencia.Asignacion(Expresion.Campo(p_this, p_current), Expresion.Instancia(p_tipoElemento, v_dataReader))
					)
					, Sentencia.Return(Expresion.Entero(1))
				);
			}));
		}
		
		// Método CrearMetodoNonQuery
		private static MetodoDinamico CrearMetodoNonQuery(IDictionary<Type, IDescriptorTipo> p_tipos, string p_nombreFuncion, MethodInfo p_metodo, ParameterInfo[] p_parametros, Funcion.Config p_config)
		{
			// Declaración de variables auxiliares
			ParametroTransaccion v_transaccion   = new ParametroTransaccion();
			// Each Invoke parameter after the transaction becomes an IParametro expression with
			// its own IDbDataParameter local and descriptor, in Invoke order. The parameter's
			// direction decides whether a Value is sent and whether the value is copied back.
			var         v_parametros             = p_parametros.Skip(1).Select(p_parametro => new { Parametro = Expresion.Parametro(p_parametro), ParametroBd = new Variable(typeof(IDataParameter)), Descriptor = ObtenerDescriptor(p_tipos, p_parametro.ParameterType) }).ToArray();
			// Output and input-output parameters are copied back into the caller's by-ref
			// arguments after execution and traced afterwards.
			var         v_parametrosDeSalida     = v_parametros.Where(p_parametro => p_parametro.Parametro.DeSalida || p_parametro.Parametro.DeEntradaSalida).ToArray();
			// These three stay null for a void return.
			Variable       v_resultado           = null;
			IDescriptorTipo v_descriptorResultado  = null;
			Variable        v_parametroResultado  = null;
			// A non-void return type needs a descriptor as well. Its value comes from a
			// ReturnValue parameter, not from a result set.
			if(!p_metodo.ReturnType.Equals(typeof(void)))
			{
				v_descriptorResultado = ObtenerDescriptor(p_tipos, p_metodo.ReturnType);
				v_resultado           = new Variable(p_metodo.ReturnType);
				// For a non-void return, the closing trace is "<<< proc() = " plus the
				// descriptor's literal of {0}, then "   // Tiempo transcurrido: {1}", filled with
				// the converted return value and Stopwatch.Elapsed. A void call writes the same
				// line without the value.
				v_parametroResultado  = new Variable(typeof(IDataParameter));
			}
			// Created from the transaction's connection on each call and disposed before the
			// method returns, whether execution succeeds or throws.
			Variable v_comando                   = new Variable(typeof(IDbCommand));
			Variable v_coleccionParametros       = new Variable(typeof(IDataParameterCollection));
			// Started before the command is created and stopped after it is disposed, so the
			// reported time includes command setup, parameter binding and execution.
			Variable v_crono                     = new Variable(typeof(Stopwatch));
	
			// The command is bound to the transaction's connection and transaction and set to
			// StoredProcedure. For a non-void return, a ReturnValue parameter is created and added
			// before any other. Each argument then gets a parameter with its name, descriptor
			// setup and Direction, and a Value only if it is input or input-output. An
			// ExecuteNonQuery failure is traced with its type, message and stack trace plus a
			// "!!!" line, then rethrown unchanged. On success, output values and the return value
			// are converted through ComoValorNet into the by-ref arguments and the result local.
			return new MetodoDinamico(p_metodo, p_this => {
				// Preparación y ejecución del comando
				ISentencia v_ejecucion = Sentencia.LuegoSi(
					Sentencia.Luego(
						Sentencia.Luego(
							Sentencia.Luego(
								Sentencia.LuegoSi(
									Sentencia.Luego(
										Sentencia.Luego(
											Sentencia.Luego(
												Sentencia.Luego(
													Sentencia.Asignacion(Expresion.Propiedad(v_comando, "Connection", typeof(IDbCommand)), Expresion.Propiedad(v_transaccion, "Connection", typeof(IDbTransaction)))
													, Sentencia.Asignacion(Expresion.Propiedad(v_comando, "Transaction", typeof(IDbCommand)), v_transaccion)
												)
												, Sentencia.Asignacion(Expresion.Propiedad(v_comando, "CommandType", typeof(IDbCommand)), Expresion.Entero((int)CommandType.StoredProcedure))
											)
											, Sentencia.Asignacion(Expresion.Propiedad(v_comando, "CommandText", typeof(IDbCommand)), Expresion.Texto(p_nombreFuncion))
										)
										, Sentencia.Asignacion(v_coleccionParametros, Expresion.Propiedad(v_comando, "Parameters", typeof(IDbCommand)))
									)
									, !p_metodo.ReturnType.Equals(typeof(void))
									, () => Sentencia.Luego(
										Sentencia.Luego(
											Sentencia.Luego(
												Sentencia.Asignacion(v_parametroResultado, Expresion.Llamada(v_comando, "CreateParameter", typeof(IDbCommand)))
												, Sentencia.Llamada(v_coleccionParametros, "Add", typeof(IList), v_parametroResultado)
											)
											, DescriptorTipo.InicializacionParametroBd(v_descriptorResultado, v_parametroResultado, p_metodo.ReturnParameter)
										)
										, Sentencia.Asignacion(Expresion.Propiedad(v_parametroResultado, "Direction", typeof(IDataParameter)), Expresion.Entero((int)ParameterDirection.ReturnValue))
									)
								)
								, v_parametros.Select(p_parametro => Sentencia.LuegoSi(
									Sentencia.Luego(
										Sentencia.Luego(
											Sentencia.Luego(
												Sentencia.Luego(
													Sentencia.Asignacion(p_parametro.ParametroBd, Expresion.Llamada(v_comando, "CreateParameter", typeof(IDbCommand)))
													, Sentencia.Llamada(v_coleccionParametros, "Add", typeof(IList), p_parametro.ParametroBd)
												)
												, Sentencia.Asignacion(Expresion.Propiedad(p_parametro.ParametroBd, "ParameterName", typeof(IDataParameter)), Expresion.Texto(p_parametro.Parametro.Nombre))
											)
											, p_parametro.Descriptor.InicializacionParametroBd(p_parametro.ParametroBd, p_parametro.Parametro)
										)
										, Sentencia.Asignacion(Expresion.Propiedad(p_parametro.ParametroBd, "Direction", typeof(IDataParameter)), Expresion.Entero((int)ObtenerDireccionParametroBd(p_parametro.Parametro)))
									)
									, p_parametro.Parametro.DeEntrada || p_parametro.Parametro.DeEntradaSalida
									, () => Sentencia.Asignacion(Expresion.Propiedad(p_parametro.ParametroBd, "Value", typeof(IDataParameter)), p_parametro.Descriptor.ComoValorBd(p_parametro.Parametro))
								))
							)
							, Sentencia.Try(
								Sentencia.Llamada(v_comando, "ExecuteNonQuery", typeof(IDbCommand))
								, Sentencia.Catch<Exception>(p_excepcion => Sentencia.Luego(
									Sentencia.Luego(
										Sentencia.Llamada("WriteLine", typeof(Trace), Expresion.Llamada("Format", typeof(string), Expresion.Texto(string.Format("Error {{0}} al ejecutar {0}:\n{{1}}\n{{2}}", p_nombreFuncion)), Expresion.Llamada(p_excepcion, "GetType", typeof(object)), Expresion.Propiedad(p_excepcion, "Message", typeof(Exception)), Expresion.Propiedad(p_excepcion, "StackTrace", typeof(Exception))))
										, Sentencia.Llamada("WriteLine", typeof(Trace), Expresion.Texto(string.Format("!!! {0}()", p_nombreFuncion)))
									)
									, Sentencia.Rethrow()
								))
							)
						)
						, v_parametrosDeSalida.Select(p_parametro => Sentencia.Asignacion(p_parametro.Parametro, Expresion.ComoValorNet(Expresion.Propiedad(p_parametro.ParametroBd, "Value", typeof(IDataParameter)), p_parametro.Descriptor)))
					)
					, !p_metodo.ReturnType.Equals(typeof(void))
					, () => Sentencia.Asignacion(v_resultado, Expresion.ComoValorNet(Expresion.Propiedad(v_parametroResultado, "Value", typeof(IDataParameter)), v_descriptorResultado))
				);
				
				// The outer sequence traces the call, starts the stopwatch, creates the command,
				// and runs the block above inside a try whose catch disposes the command and
				// rethrows. It then disposes the command, stops the stopwatch, traces each output
				// value and finally traces the result with the elapsed time. For Invoke(tx, int a,
				// out int b, ref int c) the call template is ">>> proc(", a's literal of {0}, "b",
				// "c:=" plus c's literal of {2}, ")", formatted with [a, null, c].
				return Sentencia.Luego(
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
																Sentencia.Nop()
																, v_parametros.Any()
																, () => Sentencia.Llamada("WriteLine", typeof(Trace), Expresion.Llamada("Format", typeof(string)
																	, Expresion.Propiedad("InvariantCulture", typeof(CultureInfo))
																	, Expresion.Texto(string.Format(">>> {0}({1})", p_nombreFuncion, v_parametros.Select((p_parametro, p_indice) => p_parametro.Parametro.DeSalida || p_parametro.Parametro.DeEntradaSalida
																		? p_parametro.Parametro.Nombre + (p_parametro.Parametro.DeEntradaSalida ? ":=" + string.Format(p_parametro.Descriptor.FormatoLiteral, "{" + p_indice + "}") : "")
																		: string.Format(p_parametro.Descriptor.FormatoLiteral, "{" + p_indice + "}")).Aggregate((a, b) => a + ", " + b)))
																	, Expresion.Array<object>(v_parametros.Select(p_parametro => p_parametro.Parametro.DeEntrada || p_parametro.Parametro.DeEntradaSalida ? p_parametro.Descriptor.ComoValorBd(p_parametro.Parametro) : Expresion.Nulo).ToArray())
																))
															)
															, !v_parametros.Any()
															, () => Sentencia.Llamada("WriteLine", typeof(Trace), Expresion.Texto(string.Format(">>> {0}()", p_nombreFuncion)))
														)
														, Sentencia.Asignacion(v_crono, Expresion.Llamada("StartNew", typeof(Stopwatch)))
													)
													, Sentencia.Asignacion(v_comando, Expresion.Llamada(Expresion.Propiedad(v_transaccion, "Connection", typeof(IDbTransaction)), "CreateCommand", typeof(IDbConnection)))
												)
												, Sentencia.Try(
													Sentencia.Luego(
														v_ejecucion
														, Sentencia.Catch<Exception>(p_excepcion => Sentencia.Luego(
															Sentencia.Luego(
																Sentencia.Llamada(v_comando, "Dispose", typeof(IDisposable))
																, Sentencia.Asignacion(v_comando, Expresion.Nulo)
															)
															, Sentencia.Rethrow()
														))
													)
												)
											)
											, Sentencia.Llamada(v_comando, "Dispose", typeof(IDisposable))
										)
										, Sentencia.Asignacion(v_comando, Expresion.Nulo)
									)
									, Sentencia.Llamada(v_crono, "Stop", typeof(Stopwatch))
								)
								, v_parametrosDeSalida.Select(p_parametro => Sentencia.Llamada("WriteLine", typeof(Trace), Expresion.Llamada("Format", typeof(string), Expresion.Propiedad("InvariantCulture", typeof(CultureInfo)), Expresion.Texto(string.Format("    {0} = {1}", p_parametro.Parametro.Nombre, string.Format(p_parametro.Descriptor.FormatoLiteral, "{0}"))), Expresion.Array<object>(Expresion.ComoReferencia(Expresion.ComoValorNet(Expresion.Propiedad(p_parametro.ParametroBd, "Value", typeof(IDataParameter)), p_parametro.Descriptor))))))
							)
							, !p_metodo.ReturnType.Equals(typeof(void))
							, () => Sentencia.Llamada("WriteLine", typeof(Trace), Expresion.Llamada("Format", typeof(string), Expresion.Propiedad("InvariantCulture", typeof(CultureInfo)), Expresion.Texto(string.Format("<<< {0}() = {1}   // Tiempo transcurrido: {{1}}", p_nombreFuncion, string.Format(v_descriptorResultado.FormatoLiteral, "{0}"))), Expresion.Array<object>(Expresion.ComoReferencia(Expresion.ComoValorNet(Expresion.Propiedad(v_parametroResultado, "Value", typeof(IDataParameter)), v_descriptorResultado)), Expresion.ComoReferencia(Expresion.Propiedad(v_crono, "Elapsed", typeof(Stopwatch))))))
						)
						, p_metodo.ReturnType.Equals(typeof(void))
						, () => Sentencia.Llamada("WriteLine", typeof(Trace), Expresion.Llamada("Format", typeof(string), Expresion.Texto(string.Format("<<< {0}()   // Tiempo transcurrido: {{0}}", p_nombreFuncion)), Expresion.ComoReferencia(Expresion.Propiedad(v_crono, "Elapsed", typeof(Stopwatch)))))
					)
					, Sentencia.Return(v_resultado)
				);
			});
		}
		
		// Método ObtenerDireccionParametroBd
		private static ParameterDirection ObtenerDireccionParametroBd(IParametro p_parametro)
		{
			// Maps the parameter's Direccion to ADO.NET: Entrada becomes Input, Salida becomes
			// Output, and any other value falls to InputOutput. The non-query path assigns this to
			// every argument's Direction.
			switch(p_parametro.Direccion)
			{
				case Direccion.Entrada: return ParameterDirection.Input;
				case Direccion.Salida:  return ParameterDirection.Output;
				default:                return ParameterDirection.InputOutput;
			}
		}
		#endregion
	}
}
