/*
 * Wraps one field of a generated type and defines it on the owning Tipo's TypeBuilder as soon as
 * it is constructed, so its FieldBuilder is ready for emitted code before Tipo.Generar creates the
 * type.
 */
using System;
using System.Reflection;
using System.Reflection.Emit;

namespace Dalrazo.Data.Bd
{
    class Campo
    {
        // Propiedades
        public string Nombre { get; private set; }
        public Type Tipo { get { return tipoCampo; } }

        // Elementos internos
        public FieldBuilder builder;
        private Tipo tipo;
        private Type tipoCampo;
        private FieldAttributes atributos;
        
        public Campo(Tipo p_tipo, string p_nombre, Type p_tipoCampo, FieldAttributes p_atributos)
        {
            builder = p_tipo.builder.DefineField(p_nombre, p_tipoCampo, p_atributos);

            tipo = p_tipo;
            Nombre = p_nombre;
            tipoCampo = p_tipoCampo;
            atributos = p_atributos;
        }
    }
}
