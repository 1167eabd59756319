#!/usr/bin/env bash
# Stand-in database server: installs MariaDB when missing, starts it without systemd, creates the
# database "dalrazo" and its account, and loads the Oracle stand-in's SQL, then each SQL file given.
set -e
cd "$(dirname "$0")/.."
if ! command -v mysqld_safe >/dev/null; then
  apt-get update
  DEBIAN_FRONTEND=noninteractive apt-get install -y mariadb-server
fi
if ! mysqladmin ping --silent >/dev/null 2>&1; then
  mkdir -p /run/mysqld
  chown mysql:mysql /run/mysqld
  mysqld_safe >/dev/null 2>&1 &
  for i in $(seq 60); do mysqladmin ping --silent >/dev/null 2>&1 && break; sleep 1; done
fi
mysql <<'SQL'
CREATE DATABASE IF NOT EXISTS dalrazo;
CREATE USER IF NOT EXISTS 'dalrazo'@'localhost' IDENTIFIED BY 'dalrazo';
CREATE USER IF NOT EXISTS 'dalrazo'@'%' IDENTIFIED BY 'dalrazo';
GRANT ALL ON dalrazo.* TO 'dalrazo'@'localhost';
GRANT ALL ON dalrazo.* TO 'dalrazo'@'%';
SQL
for f in stubs/oracle.sql "$@"; do mysql dalrazo < "$f"; done
