namespace Dalrazo.Data.Bd.Expresiones
{
    /// <summary>
    /// Especificar el comportamiento de una expresion de parametro
    /// </summary>
    /// <remarks>
    /// Una sentencia de parametro evalua un valor o direccion que sera util para un metodo de manera que para parametros de salida la direccion
    /// se autoactualiza con el valor final que proporciona el metodo, ademas se conoce la posicion del parametro en el metodo para calcularla automaticamente
    /// </remarks>
    internal interface IParametro : IExpresion, IDireccionable
    {
        /// <summary>
        /// Posicion del parametro desde 0 hasta n de izquierda a derecha
        /// </summary>
        int Posicion { get; }

        /// <summary>
        /// Nombre del parametro 
        /// </summary>
        string Nombre { get; }

        /// <summary>
        /// Direccion del parametro
        /// </summary>
        Direccion Direccion { get; }

        /// <summary>
        /// Indica si el parametro es de entrada
        /// </summary>
        bool DeEntrada { get; }

        /// <summary>
        /// Indica si el parametro es de salida
        /// </summary>
        bool DeSalida { get; }

        /// <summary>
        /// Indica si el parametro es de entrada y de salida
        /// </summary>
        bool DeEntradaSalida { get; }
    }
}
