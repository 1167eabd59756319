using System;
using System.Collections.Generic;
using System.Data;
using Dalrazo.Data;

namespace Ejemplo
{
    /// <summary>
    /// Ejemplo: se conecta con los argumentos usuario, contraseña y base de datos, y dentro de una transacción
    /// llama a una función, lee las filas de un procedimiento y las de una consulta SQL.
    /// </summary>
    public static class Programa
    {
        public interface IProducto
        {
            int ID { get; }
            string NOMBRE { get; }
            decimal PRECIO { get; }
        }

        [Nombre("precio_con_iva")]
        public delegate decimal PrecioConIva(IDbTransaction p_transaccion, decimal p_precio);

        public delegate IEnumerable<IProducto> listar_productos(IDbTransaction p_transaccion);

        public static void Main(string[] p_argumentos)
        {
            var v_conexion = ConexionBd.ConectarOSalir(p_argumentos[0], p_argumentos[1], p_argumentos[2]);

            var v_precioConIva = Funcion.Crear<PrecioConIva>(v_conexion);
            var v_listarProductos = Funcion.Crear<listar_productos>(v_conexion);
            var v_buscarProductos = Funcion.CrearSql<IEnumerable<IProducto>, string, decimal>(v_conexion,
                (p_nombre, p_precioMaximo) => "SELECT ID, NOMBRE, PRECIO FROM producto WHERE NOMBRE LIKE @p_nombre AND PRECIO <= @p_precioMaximo ORDER BY ID");

            UtilidadesBd.Ejecutar(v_conexion, p_transaccion =>
            {
                Console.WriteLine($"Precio con IVA de 10: {v_precioConIva(p_transaccion, 10m)}");
                foreach (var v_producto in v_listarProductos(p_transaccion))
                    Console.WriteLine($"Producto {v_producto.ID}: {v_producto.NOMBRE} {v_producto.PRECIO}");
                foreach (var v_producto in v_buscarProductos(p_transaccion, "%e%", 5m))
                    Console.WriteLine($"Con 'e' y hasta 5: {v_producto.NOMBRE}");
            });
        }
    }
}
