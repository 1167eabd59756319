using System;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using System.Threading;

namespace Dalrazo.Data.Bd
{
    class Ensamblado
    {
        // Elementos internos
        public AssemblyBuilder builder;
        private string nombre;
        private string nombreFichero;
        private AssemblyBuilderAccess acceso;
        private List<Modulo> modulos;

        public Ensamblado(string p_nombre, AssemblyBuilderAccess p_acceso)
        {
            AppDomain dominio = Thread.GetDomain();
            AssemblyName nombreEnsamblado = new AssemblyName();
            nombreEnsamblado.Name = p_nombre;
            nombreEnsamblado.Version = new System.Version(1, 0, 0, 0);

            builder = dominio.DefineDynamicAssembly(nombreEnsamblado, p_acceso);

            nombre = p_nombre;
            acceso = p_acceso;

            modulos = new List<Modulo>();
        }

        public Modulo DefinirModulo(string p_nombre)
        {
            // The module is defined on the assembly builder at once; adding it to the list only
            // schedules its types for Generar.
            Modulo modulo = new Modulo(this, nombreFichero, p_nombre);
            modulos.Add(modulo);
            return modulo;
        }

        public void Generar()
        {
            foreach (var modulo in modulos)
                modulo.Generar();
        }
    }
}
