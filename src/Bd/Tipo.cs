/*
 * Collects the members of one generated type. Its TypeBuilder is defined on the module when the
 * Tipo is constructed, and DefinirCampo defines fields immediately, while Insertar only stores
 * constructors, properties and methods for Generar to emit. Generar must run after every Insertar,
 * because the type is created at the end and no members can be added after that.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using Dalrazo.Data.Bd.Expresiones;
using Dalrazo.Data.Bd.Sentencias;

namespace Dalrazo.Data.Bd
{
    class Tipo
    {
        // Elementos internos
        public TypeBuilder builder;
        private Modulo modulo;
        private string nombre;
        private TypeAttributes atributos;
        private Type padre;
        private Type[] interfaces;
        private List<Campo> campos;
        private List<Constructor> constructores;
        private List<Propiedad> propiedades;
        private List<IMetodo> metodos;

        /// <summary>
        /// Receives the created runtime Type once Generar has built it; when null, the type is
        /// created without notifying anyone.
        /// </summary>
        private Action<Type> callback; 

        public Tipo(Modulo p_modulo, string p_nombre, TypeAttributes p_atributos, Type p_padre, Type[] p_interfaces, Action<Type> p_callback)
        {
            builder = p_modulo.builder.DefineType(p_nombre, p_atributos, p_padre, p_interfaces);

            modulo = p_modulo;
            nombre = p_nombre;
            atributos = p_atributos;
            padre = p_padre;
            interfaces = p_interfaces;

            campos = new List<Campo>();
            constructores = new List<Constructor>();
            propiedades = new List<Propiedad>();
            metodos = new List<IMetodo>();

            callback = p_callback;
        }

        public Campo DefinirCampo(string p_nombre, Type p_tipoCampo, FieldAttributes p_atributos)
        {
            Campo campo = new Campo(this, p_nombre, p_tipoCampo, p_atributos);
            campos.Add(campo);
            return campo;
        }

        /// <summary>
        /// Constructors are emitted first, then properties with their getters, then methods, all
        /// before CreateType. The callback, if there is one, is the only way the finished Type
        /// leaves this class.
        /// </summary>
        public void Generar()
        {
            // Genera los constructores
            foreach (var constructor in constructores)
                constructor.Generar(builder);

            // Genera las propiedades
            foreach (var propiedad in propiedades)
                propiedad.Generar(builder);

            // Genera los métodos
            foreach (var metodo in metodos)
                metodo.Generar(builder);

            // Construye el tipo
            if (callback == null)
                builder.CreateType();
            else
                callback(builder.CreateType());
        }

        public void Insertar(Constructor p_constructor)
        {
            constructores.Add(p_constructor);
        }

        public void Insertar(Propiedad p_propiedad)
        {
            propiedades.Add(p_propiedad);
        }

        public void Insertar(IEnumerable<Propiedad> p_propiedades)
        {
            propiedades.AddRange(p_propiedades);
        }

        /// <summary>
        /// Accepts both Metodo and MetodoSobrecargado, so an override is added here like any other
        /// method.
        /// </summary>
        public void Insertar(IMetodo p_metodo)
        {
            metodos.Add(p_metodo);
        }
    }
}
