/*
 * Emits a method call used as a statement. It looks the method up by reflection, has ValorLlamada
 * emit the receiver, arguments and call, then drops any result.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using Dalrazo.Data.Bd.Expresiones;

namespace Dalrazo.Data.Bd.Sentencias {
    internal class Llamada : ISentencia {
        private IExpresion receptor;
        private String nombre;
        private Type tipo;
        private IExpresion[] parametros;

        public Llamada(IExpresion p_receptor, String p_nombre, Type p_tipo, IExpresion[] p_parametros) {
            this.receptor = p_receptor;
            this.nombre = p_nombre;
            this.tipo = p_tipo;
            this.parametros = p_parametros;
        }

        public void Generar(ILGenerator p_codigo) {
            // Null parameters mean a lookup with no arguments; otherwise each expression's Tipo
            // picks the overload.
            var tiposParametros = parametros == null ? Type.EmptyTypes : (parametros.Select(p_valor => p_valor.Tipo).ToArray());
            var metodo = tipo.GetMethod(nombre, tiposParametros);
            var valor = new ValorLlamada(receptor, parametros, metodo);
            valor.Obtener(p_codigo);
            // A statement must leave the evaluation stack as it found it, so a non-void result is
            // popped.
            if (metodo.ReturnType != typeof(void)) {
                p_codigo.Emit(OpCodes.Pop);
            }
        }
    }
}
