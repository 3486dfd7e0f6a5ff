#!/bin/bash
# Installs what building, testing and running the suite need (Debian packages), starts
# MariaDB and creates the avm600system database with its user and schema.
set -e
cd "$(dirname "$0")"
export DEBIAN_FRONTEND=noninteractive
PKGS="mono-complete xvfb xauth mariadb-server libsqlite3-0 gcc"
if ! dpkg -s $PKGS >/dev/null 2>&1; then
    apt-get update -q
    apt-get install -y -q $PKGS
fi

# MariaDB on 127.0.0.1:3306; the user and password are the ones the programs' .config files carry.
DB_USER=${AVM_DB_USER:-avm600}
DB_PASS=${AVM_DB_PASSWORD:-avm600}
if ! mysqladmin ping >/dev/null 2>&1; then
    (service mariadb start || /etc/init.d/mariadb start) >/dev/null
fi
for i in $(seq 30); do mysqladmin ping >/dev/null 2>&1 && break; sleep 1; done
# --fresh (CI) starts from an empty database, so that rows left by earlier runs change no result.
if [ "$1" = "--fresh" ]; then
    mysql -u root -e "DROP DATABASE IF EXISTS avm600system"
fi
mysql -u root <<SQL
CREATE DATABASE IF NOT EXISTS avm600system;
CREATE USER IF NOT EXISTS '$DB_USER'@'localhost' IDENTIFIED BY '$DB_PASS';
CREATE USER IF NOT EXISTS '$DB_USER'@'127.0.0.1' IDENTIFIED BY '$DB_PASS';
GRANT ALL PRIVILEGES ON avm600system.* TO '$DB_USER'@'localhost';
GRANT ALL PRIVILEGES ON avm600system.* TO '$DB_USER'@'127.0.0.1';
FLUSH PRIVILEGES;
SQL
if [ -f DataAccessLibrary/avm600system.sql ]; then
    mysql -u root avm600system < DataAccessLibrary/avm600system.sql
fi
