#!/bin/bash
# Starts MariaDB (Oracle mode) on 127.0.0.1 with a data folder of the project, when it is not running,
# then creates the database $1 afresh with its user and loads BrireToOrderDAL/sql/*.sql in order.
set -e
root="$(cd "$(dirname "$0")/.." && pwd)"
run="$root/.run"; data="$run/mysql"
port="${DB_PORT:-3366}"
db="${1:-brireto}"
mkdir -p "$run"
sql() { mariadb --protocol=socket -S "$run/mysqld.sock" -uroot "$@"; }
if ! sql -e "select 1" >/dev/null 2>&1; then
  if [ ! -d "$data/mysql" ]; then
    mariadb-install-db --no-defaults --datadir="$data" --auth-root-authentication-method=socket --user="$(id -un)" >"$run/mysql-install.log" 2>&1
  fi
  mariadbd --no-defaults --datadir="$data" --socket="$run/mysqld.sock" --port="$port" --bind-address=127.0.0.1 \
    --pid-file="$run/mysqld.pid" --log-error="$run/mysqld.err" --user="$(id -un)" \
    --sql-mode=ORACLE,EMPTY_STRING_IS_NULL --character-set-server=utf8mb4 --collation-server=utf8mb4_general_ci \
    --lower-case-table-names=1 --skip-log-bin >/dev/null 2>&1 &
  for i in $(seq 1 60); do sql -e "select 1" >/dev/null 2>&1 && break; sleep 0.5; done
  sql -e "select 1" >/dev/null || { cat "$run/mysqld.err" >&2; exit 1; }
fi
sql -e "drop database if exists \`$db\`; create database \`$db\`;
  create user if not exists 'brireto'@'127.0.0.1' identified by 'brireto';
  grant all on \`$db\`.* to 'brireto'@'127.0.0.1';"
for f in "$root"/BrireToOrderDAL/sql/*.sql; do
  [ -e "$f" ] || continue
  sql --database="$db" < "$f" || { echo "loading $f failed" >&2; exit 1; }
done
