namespace Dalrazo.Data.Bd
{
    /// <summary>
    /// Indica que un objeto es aplicable con atributos
    /// </summary>
    internal interface IDecorable
    {
        /// <summary>
        /// Obtiene un atributo aplicado al objeto concreto
        /// </summary>
        T ObtenerAtributo<T>();
    }
}
