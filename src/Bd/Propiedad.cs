/*
 * Describes a property with only a get accessor. Generar defines the property using the getter's
 * return type and parameter types, generates the getter on the same type, and links it as the get
 * method.
 */
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using Dalrazo.Data.Bd.Expresiones;
using Dalrazo.Data.Bd.Sentencias;

namespace Dalrazo.Data.Bd
{
    class Propiedad
    {
        // Elementos internos
        private string nombre;
        private PropertyAttributes atributos;
        private IMetodo metodoGet;

        public Propiedad(string p_nombre, PropertyAttributes p_atributos, IMetodo p_metodoGet)
        {
            nombre = p_nombre;
            atributos = p_atributos;
            metodoGet = p_metodoGet;
        }

        public void Generar(TypeBuilder p_tipo)
        {
            var tiposParametros = metodoGet.Parametros.Select(p => p.Tipo).ToArray();
            var propiedad = p_tipo.DefineProperty(nombre, atributos, metodoGet.Resultado, tiposParametros);

            // The getter is generated here rather than through Tipo's method list, so it only
            // needs to be handed to this Propiedad.
            var get = metodoGet.Generar(p_tipo);
            propiedad.SetGetMethod(get);
        }
    }
}
