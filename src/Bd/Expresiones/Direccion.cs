using System;

namespace Dalrazo.Data.Bd.Expresiones
{
    /// <summary>
    /// Flags, so Entrada | Salida (3) marks an input-output parameter.
    /// </summary>
    [Flags]
    internal enum Direccion
    {
        Entrada = 1,    // Parametro de entrada
        Salida = 2,     // Parametro de salida
    }
}
