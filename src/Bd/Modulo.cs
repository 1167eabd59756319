/*
 * Owns one module of the dynamic assembly and the types defined in it. Each Tipo gets its
 * TypeBuilder when it is defined and is built only when Generar runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;

namespace Dalrazo.Data.Bd
{
    class Modulo
    {
        // Elementos internos
        public ModuleBuilder builder;
        private Ensamblado ensamblado;
        private string nombre;
        private List<Tipo> tipos;

        public Modulo(Ensamblado p_ensamblado, string p_nombreFichero, string p_nombre)
        {
            // With no file name the module lives only in memory; with one, it is given that file
            // name and emits symbol information.
            if (string.IsNullOrEmpty(p_nombreFichero))
                builder = p_ensamblado.builder.DefineDynamicModule(p_nombre);
            else
                builder = p_ensamblado.builder.DefineDynamicModule(p_nombre, p_nombreFichero, true);

            ensamblado = p_ensamblado;
            nombre = p_nombre;

            tipos = new List<Tipo>();
        }

        public Tipo DefinirTipo(string p_nombre, TypeAttributes p_atributos, Type p_padre, Type[] p_interfaces, Action<Type> p_callback)
        {
            Tipo tipo = new Tipo(this, p_nombre, p_atributos, p_padre, p_interfaces, p_callback);
            tipos.Add(tipo);
            return tipo;
        }

        public void Generar()
        {
            // Count is read again on each pass, so a type added to the list during generation is
            // still generated.
            for (int i = 0; i < tipos.Count(); i++)
            {
                Tipo tipo = tipos[i];
                tipo.Generar();
            }
        }
    }
}
