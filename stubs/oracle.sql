-- Stand-in for Oracle's NLS views on MariaDB: the database and instance values, and the session
-- values, which ALTER SESSION (see OracleCommand.cs) keeps per connection in nls_sesion; and Oracle's
-- to_date for the format elements of the library's date literals (dd, mm, yyyy, hh24, mi, ss).
CREATE OR REPLACE TABLE nls_database_parameters (PARAMETER VARCHAR(128) PRIMARY KEY, VALUE VARCHAR(64));
INSERT INTO nls_database_parameters VALUES
  ('NLS_CALENDAR', 'GREGORIAN'),
  ('NLS_CHARACTERSET', 'AL32UTF8'),
  ('NLS_COMP', 'BINARY'),
  ('NLS_CURRENCY', '$'),
  ('NLS_DATE_FORMAT', 'DD-MON-RR'),
  ('NLS_DATE_LANGUAGE', 'AMERICAN'),
  ('NLS_DUAL_CURRENCY', '$'),
  ('NLS_ISO_CURRENCY', 'AMERICA'),
  ('NLS_LANGUAGE', 'AMERICAN'),
  ('NLS_LENGTH_SEMANTICS', 'BYTE'),
  ('NLS_NCHAR_CHARACTERSET', 'AL16UTF16'),
  ('NLS_NCHAR_CONV_EXCP', 'FALSE'),
  ('NLS_NUMERIC_CHARACTERS', '.,'),
  ('NLS_SORT', 'BINARY'),
  ('NLS_TERRITORY', 'AMERICA'),
  ('NLS_TIMESTAMP_FORMAT', 'DD-MON-RR HH.MI.SSXFF AM'),
  ('NLS_TIMESTAMP_TZ_FORMAT', 'DD-MON-RR HH.MI.SSXFF AM TZR'),
  ('NLS_TIME_FORMAT', 'HH.MI.SSXFF AM'),
  ('NLS_TIME_TZ_FORMAT', 'HH.MI.SSXFF AM TZR');
CREATE OR REPLACE VIEW nls_instance_parameters AS
  SELECT PARAMETER, VALUE FROM nls_database_parameters WHERE PARAMETER NOT LIKE '%CHARACTERSET';
CREATE OR REPLACE TABLE nls_sesion (SESION BIGINT, PARAMETER VARCHAR(128), VALUE VARCHAR(64), PRIMARY KEY (SESION, PARAMETER));
CREATE OR REPLACE VIEW nls_session_parameters AS
  SELECT i.PARAMETER, COALESCE(s.VALUE, i.VALUE) AS VALUE
  FROM nls_instance_parameters i LEFT JOIN nls_sesion s ON s.PARAMETER = i.PARAMETER AND s.SESION = CONNECTION_ID();
CREATE OR REPLACE FUNCTION to_date(p_texto VARCHAR(64), p_formato VARCHAR(64)) RETURNS DATETIME DETERMINISTIC
  RETURN STR_TO_DATE(p_texto, REPLACE(REPLACE(REPLACE(REPLACE(REPLACE(REPLACE(LOWER(p_formato),
    'yyyy', '%Y'), 'mm', '%m'), 'dd', '%d'), 'hh24', '%H'), 'mi', '%i'), 'ss', '%s'));
