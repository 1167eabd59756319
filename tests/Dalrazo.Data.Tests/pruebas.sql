-- Tablas, función y procedimientos de las pruebas.
CREATE OR REPLACE TABLE cliente (ID INT PRIMARY KEY, NOMBRE VARCHAR(64), ALTA DATETIME NULL);
INSERT INTO cliente VALUES (1, 'Ana', '2024-01-15 10:30:00'), (2, 'O''Brien', NULL), (3, 'Luis', NULL);
CREATE OR REPLACE TABLE movimiento (ID INT PRIMARY KEY);
CREATE OR REPLACE FUNCTION sumar(p_a INT, p_b INT) RETURNS INT RETURN p_a + p_b;
CREATE OR REPLACE PROCEDURE calcular(IN p_nombre VARCHAR(64), IN p_corto SMALLINT, OUT p_saludo VARCHAR(64), INOUT p_doble INT, OUT p_fecha DATETIME)
  SET p_saludo = CONCAT('Hola ', p_nombre), p_doble = p_doble * 2 + p_corto, p_fecha = NULL;
CREATE OR REPLACE PROCEDURE fallar() SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = 'Fallo provocado';
CREATE OR REPLACE PROCEDURE listar_clientes() SELECT ID, NOMBRE, ALTA FROM cliente ORDER BY ID;
