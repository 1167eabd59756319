/*
 * Reads, writes or takes the address of a field through the FieldBuilder held by Campo. The object
 * expression is evaluated again on every access.
 */
using System;
using System.Reflection.Emit;

namespace Dalrazo.Data.Bd.Expresiones
{
    /// <summary>
    /// Expresion para un campo de un objeto
    /// </summary>
    internal class ValorCampo : IDireccionable, IAsignable
    {
        IExpresion objeto;
        Campo campo;

        public Type Tipo
        {
            get { return campo.Tipo; }
        }

        public ValorCampo(IExpresion p_objeto, Campo p_campo)
        {
            this.objeto = p_objeto;
            this.campo = p_campo;
        }

        public void Obtener(ILGenerator p_codigo)
        {
            objeto.Obtener(p_codigo);
            p_codigo.Emit(OpCodes.Ldfld, campo.builder);
        }

        public void ObtenerDireccion(ILGenerator p_codigo)
        {
            objeto.Obtener(p_codigo);
            // Ldflda leaves a managed pointer, which lets struct methods such as HasValue on a
            // nullable field run on the field itself rather than on a copy.
            p_codigo.Emit(OpCodes.Ldflda, campo.builder);
        }

        public void Establecer(IExpresion p_valor, ILGenerator p_codigo)
        {
            // Stfld expects the object below the value on the stack, so the object is pushed
            // first.
            objeto.Obtener(p_codigo);
            p_valor.Obtener(p_codigo);
            p_codigo.Emit(OpCodes.Stfld, campo.builder);
        }
    }
}
