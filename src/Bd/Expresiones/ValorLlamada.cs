using System;
using System.Reflection;
using System.Reflection.Emit;

namespace Dalrazo.Data.Bd.Expresiones
{
    /// <summary>
    /// Expresion para el valor devuelto por la llamada a un método, estático cuando no hay receptor
    /// </summary>
    internal class ValorLlamada : IExpresion
    {
        IExpresion receptor;
        IExpresion[] parametros;
        MethodInfo metodo;

        public Type Tipo
        {
            get { return metodo.ReturnType; }
        }

        public ValorLlamada(IExpresion p_receptor, IExpresion[] p_parametros, MethodInfo p_metodo)
        {
            this.receptor = p_receptor;
            this.parametros = p_parametros ?? new IExpresion[0];
            this.metodo = p_metodo;
        }

        public void Obtener(ILGenerator p_codigo)
        {
            if (receptor != null) receptor.Obtener(p_codigo);
            var tiposParametros = metodo.GetParameters();
            for (int i = 0; i < parametros.Length; i++)
            {
                parametros[i].Obtener(p_codigo);
                // Un valor pasado como referencia (object) se empaqueta
                if (parametros[i].Tipo.IsValueType && !tiposParametros[i].ParameterType.IsValueType)
                    p_codigo.Emit(OpCodes.Box, parametros[i].Tipo);
            }
            p_codigo.Emit(metodo.IsStatic ? OpCodes.Call : OpCodes.Callvirt, metodo);
        }
    }
}
