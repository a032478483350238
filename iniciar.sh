#!/usr/bin/env bash
# Starts SincronizadorImendes here: MariaDB, the database (schema and the sample ERP data of stubs/),
# the iMendes stand-in of stubs/ in the background, then the program under Mono on $DISPLAY.
# "bash iniciar.sh banco" only prepares MariaDB and the database.
set -euo pipefail
cd "$(dirname "$0")"
SUDO=$([ "$(id -u)" = 0 ] || echo sudo)
CONFIG=src/SincronizadorImendes/config.json
valor() { sed -n "s/.*\"$1\": *\"\([^\"]*\)\".*/\1/p" "$CONFIG"; }

if ! $SUDO mysqladmin ping >/dev/null 2>&1; then
    $SUDO mkdir -p /run/mysqld
    $SUDO chown mysql:mysql /run/mysqld
    $SUDO sh -c 'mysqld_safe --lower_case_table_names=1 >/dev/null 2>&1 &'
    for i in $(seq 30); do $SUDO mysqladmin ping >/dev/null 2>&1 && break; sleep 1; done
fi
$SUDO mysql -e "CREATE DATABASE IF NOT EXISTS imendes;
    CREATE USER IF NOT EXISTS 'imendes'@'%' IDENTIFIED BY 'imendes';
    GRANT ALL PRIVILEGES ON imendes.* TO 'imendes'@'%';"
if [ -z "$($SUDO mysql imendes -N -e "SHOW TABLES LIKE 'tslc003'")" ]; then
    $SUDO mysql imendes < src/SincronizadorImendes/schema.sql
    $SUDO mysql imendes < stubs/dados.sql
fi
[ "${1:-}" = banco ] && exit 0

dotnet build -v q -nologo
porta=$(valor url | sed 's#.*:\([0-9]*\)/.*#\1#')
if [ ! -f stubs/stub.pid ] || ! kill -0 "$(cat stubs/stub.pid)" 2>/dev/null; then
    mono stubs/ImendesStub/bin/Debug/net48/ImendesStub.exe "$porta" "$(valor usuario)" "$(valor senha)" \
        stubs/catalogo.json stubs/estado.json > stubs/stub.log 2>&1 &
    echo $! > stubs/stub.pid
fi
cd src/SincronizadorImendes/bin/Debug/net48
exec mono SincronizadorImendes.exe
