-- Tabla, función y procedimiento del ejemplo.
CREATE OR REPLACE TABLE producto (ID INT PRIMARY KEY, NOMBRE VARCHAR(64), PRECIO DECIMAL(10,2));
INSERT INTO producto VALUES (1, 'Pan', 1.20), (2, 'Leche', 0.95), (3, 'Aceite de oliva', 8.50);
CREATE OR REPLACE FUNCTION precio_con_iva(p_precio DECIMAL(10,2)) RETURNS DECIMAL(10,2) RETURN ROUND(p_precio * 1.21, 2);
CREATE OR REPLACE PROCEDURE listar_productos() SELECT ID, NOMBRE, PRECIO FROM producto ORDER BY ID;
