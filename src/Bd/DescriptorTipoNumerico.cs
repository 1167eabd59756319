using System.Data;
using Dalrazo.Data.Bd.Expresiones;
using Dalrazo.Data.Bd.Sentencias;

namespace Dalrazo.Data.Bd
{
    internal class DescriptorTipoNumerico
    {
        /// <summary>
        /// Inicializa un parámetro de acceso a bases de datos con los atributos deseados.
        /// </summary>
        /// <param name="p_parametroBd">Parámetro a inicializar</param>
        /// <param name="p_decorable">Atributos que indican al generador qué tipo de parámetro usar</param>
        /// <param name="p_dbType">Tipo de base de datos del parámetro</param>
        /// <returns>Código que inicializa el tipo de parámetro deseado</returns>
        public static ISentencia InicializacionParametroBd(Variable p_parametroBd, IDecorable p_decorable, DbType p_dbType)
        {
            // DbType is emitted as its integer value. Precision and Scale are set only when a
            // SizeAttribute is present, and always after DbType.
            ISentencia sentencia = Sentencia.Asignacion(Expresion.Propiedad(p_parametroBd, "DbType", typeof(IDataParameter)), Expresion.Entero((int)p_dbType));
            SizeAttribute atributoSize = p_decorable.ObtenerAtributo<SizeAttribute>();
            if (atributoSize != null)
            {
                sentencia = sentencia.Luego(
                        Sentencia.Asignacion(Expresion.Propiedad(p_parametroBd, "Precision", typeof(IDbDataParameter)), Expresion.Entero(atributoSize.NumericPrecision)))
                    .Luego(Sentencia.Asignacion(Expresion.Propiedad(p_parametroBd, "Scale", typeof(IDbDataParameter)), Expresion.Entero(atributoSize.NumericScale)));
            }
            return sentencia;
        }
    }
}
