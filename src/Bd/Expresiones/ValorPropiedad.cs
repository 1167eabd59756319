/*
 * Reads or writes a property in IL by calling its getter or setter through ValorLlamada.
 * ValorLlamada handles the static case when there is no object and boxes value-type arguments
 * passed to object parameters.
 */
using System;
using System.Reflection;
using System.Reflection.Emit;

namespace Dalrazo.Data.Bd.Expresiones
{
    /// <summary>
    /// Expresion para una propiedad de un objeto, o estática cuando no hay objeto
    /// </summary>
    internal class ValorPropiedad : IExpresion, IAsignable
    {
        IExpresion objeto;
        PropertyInfo propiedad;

        public Type Tipo
        {
            get { return propiedad.PropertyType; }
        }

        public ValorPropiedad(IExpresion p_objeto, PropertyInfo p_propiedad)
        {
            this.objeto = p_objeto;
            this.propiedad = p_propiedad;
        }

        public void Obtener(ILGenerator p_codigo)
        {
            new ValorLlamada(objeto, new IExpresion[0], propiedad.GetGetMethod()).Obtener(p_codigo);
        }

        public void Establecer(IExpresion p_valor, ILGenerator p_codigo)
        {
            // GetSetMethod returns only a public setter, so for a property without one the
            // ValorLlamada gets a null method.
            new ValorLlamada(objeto, new[] { p_valor }, propiedad.GetSetMethod()).Obtener(p_codigo);
        }
    }
}
