using System.Reflection;
using System.Reflection.Emit;
using Dalrazo.Data.Bd.Expresiones;
using Dalrazo.Data.Bd.Sentencias;

namespace Dalrazo.Data.Bd
{
    static class DescriptorTipo
    {
        /// <summary>
        /// Inicializa un parámetro de acceso a bases de datos con los atributos deseados.
        /// </summary>
        /// <param name="p_parametroBd">Parámetro a inicializar</param>
        /// <param name="p_atributos">Atributos que indican al generador qué tipo de parámetro usar</param>
        /// <returns>Código que inicializa el tipo de parámetro deseado</returns>
        public static ISentencia InicializacionParametroBd(this IDescriptorTipo p_descriptor, Variable p_parametroBd, ICustomAttributeProvider p_atributos)
        {
            // This adapts reflection attributes to IDecorable, so the descriptor reads them the
            // same way as for generated members.
            var decorable = new FachadaICustomAttributeProvider(p_atributos);
            ISentencia sentencia = p_descriptor.InicializacionParametroBd(p_parametroBd, decorable);
            return sentencia;
        }
    }
}
