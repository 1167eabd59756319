/*
 * Loads, stores and takes the address of an argument of the method being generated, whether it is
 * passed by value or by reference. The constructor removes the ByRef wrapper, so Tipo names the
 * value type that callers see, and porReferencia picks the IL instructions each operation needs.
 */
using System;
using System.Reflection;
using System.Reflection.Emit;

namespace Dalrazo.Data.Bd.Expresiones
{
    /// <summary>
    /// Expresion para un argumento del método que se genera
    /// </summary>
    /// <remarks>
    /// Un parámetro por referencia (ref u out) se lee y escribe a través de su referencia, que es a la vez su dirección
    /// </remarks>
    internal class ValorParametro : IParametro, IAsignable, IDecorable
    {
        bool porReferencia;
        ICustomAttributeProvider atributos;

        public int Posicion { get; private set; }
        public string Nombre { get; private set; }
        public Type Tipo { get; private set; }
        public Direccion Direccion { get; private set; }

        public bool DeEntrada
        {
            // These checks compare the whole flag value, so a ref parameter with Entrada|Salida is
            // neither DeEntrada nor DeSalida, only DeEntradaSalida.
            get { return Direccion == Direccion.Entrada; }
        }

        public bool DeSalida
        {
            get { return Direccion == Direccion.Salida; }
        }

        public bool DeEntradaSalida
        {
            get { return Direccion == (Direccion.Entrada | Direccion.Salida); }
        }

        public ValorParametro(int p_posicion, string p_nombre, Type p_tipo, Direccion p_direccion, ICustomAttributeProvider p_atributos)
        {
            porReferencia = p_tipo.IsByRef;
            Posicion = p_posicion;
            Nombre = p_nombre;
            Tipo = porReferencia ? p_tipo.GetElementType() : p_tipo;
            Direccion = p_direccion;
            atributos = p_atributos;
        }

        public void Obtener(ILGenerator p_codigo)
        {
            p_codigo.Emit(OpCodes.Ldarg, (short)Posicion);
            // A by-reference argument holds an address, so Ldobj reads the value it points to.
            if (porReferencia) p_codigo.Emit(OpCodes.Ldobj, Tipo);
        }

        public void ObtenerDireccion(ILGenerator p_codigo)
        {
            // A by-reference argument already is an address, so Ldarg is enough; for a value
            // argument, Ldarga takes the address of its slot.
            p_codigo.Emit(porReferencia ? OpCodes.Ldarg : OpCodes.Ldarga, (short)Posicion);
        }

        public void Establecer(IExpresion p_valor, ILGenerator p_codigo)
        {
            if (porReferencia)
            {
                // Stobj expects the target address below the value, so the address is loaded
                // before the value is evaluated.
                p_codigo.Emit(OpCodes.Ldarg, (short)Posicion);
                p_valor.Obtener(p_codigo);
                p_codigo.Emit(OpCodes.Stobj, Tipo);
            }
            else
            {
                p_valor.Obtener(p_codigo);
                p_codigo.Emit(OpCodes.Starg, (short)Posicion);
            }
        }

        public T ObtenerAtributo<T>()
        {
            return new FachadaICustomAttributeProvider(atributos).ObtenerAtributo<T>();
        }
    }
}
