using System;
using System.Reflection.Emit;

namespace Dalrazo.Data.Bd.Expresiones
{
    /// <summary>
    /// Expresion que convierte un valor texto de Net en uno de Bd
    /// </summary>
    /// <remarks>
    /// Su finalidad es transformar los textos vacios '' que corresponden con un valor NULL en un '' no NULL
    /// (null equivale a '' en Bd)
    /// </remarks>
    internal class ValorStringABd : IExpresion
    {
        IExpresion valor;

        public Type Tipo
        {
            get { return typeof(string); }
        }

        public ValorStringABd(IExpresion p_valor)
        {
            this.valor = p_valor;
        }

        /// <summary>
        /// Leaves exactly one string on the stack: the inner value when it is non-null, otherwise
        /// an empty string, so null text never reaches the database.
        /// </summary>
        public void Obtener(ILGenerator p_codigo)
        {
            Label onContinue = p_codigo.DefineLabel();

            valor.Obtener(p_codigo);				//	value|null
            p_codigo.Emit(OpCodes.Dup);				//	value|null,value|null
            // Brtrue consumes the duplicate; on the jump path the original value stays as the
            // result.
            p_codigo.Emit(OpCodes.Brtrue, onContinue);//	if(value != null) goto onContinue					value|null
            p_codigo.Emit(OpCodes.Pop);				//	""
            p_codigo.Emit(OpCodes.Ldstr, "");		//	""
            p_codigo.MarkLabel(onContinue);
        }
    }
}
