using System.Linq;
using System.Reflection;

namespace Dalrazo.Data.Bd
{
    /// <summary>
    /// Fachada para acceder a los atributos de un ICustomAttributeProvider como IDecorable.
    /// </summary>
    class FachadaICustomAttributeProvider : IDecorable
    {
        // Repositorio de atributos
        private ICustomAttributeProvider atributos;

        /// <summary>
        /// Crea un nuevo objeto.
        /// </summary>
        /// <param name="p_atributos">Repositorio de atributos</param>
        public FachadaICustomAttributeProvider(ICustomAttributeProvider p_atributos)
        {
            atributos = p_atributos;
        }

        /// <summary>
        /// Proporciona el primer atributo requerido. Versión genérica.
        /// </summary>
        /// <typeparam name="T">Tipo del atributo</typeparam>
        /// <returns>El primer atributo que encuentra. Null si no encuentra ninguno</returns>
        public T ObtenerAtributo<T>()
        {
            // SingleOrDefault throws InvalidOperationException if the attribute appears more than
            // once. With none, it yields null, so T is expected to be a reference type.
            object atributo = this.atributos.GetCustomAttributes(typeof(T), false).SingleOrDefault();
            return (T) atributo;
        }
    }
}
