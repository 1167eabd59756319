using System.Reflection.Emit;

namespace Dalrazo.Data.Bd.Sentencias
{
	/// <summary>
	/// Especifica el comportamiento de una sentencia
	/// </summary>
    internal interface ISentencia
	{
		/// <summary>
		/// Genera la instruccion IL de la sentencia en el generador indicado
		/// </summary>
		void Generar(ILGenerator p_codigo);
	}
}
