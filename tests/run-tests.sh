#!/usr/bin/env bash
# Starts a private MariaDB server for the tests on a temporary data directory, loads the test
# data, points ODBC at it through a user DSN, runs the tests, and stops the server it started.
set -u
here=$(cd "$(dirname "$0")" && pwd)
. "$here/test-database.conf"

work=$(mktemp -d)
socket="$work/mariadb.sock"
pid=""
stop_server() {
  if [ -n "$pid" ]; then
    kill "$pid" 2>/dev/null
    wait "$pid" 2>/dev/null
  fi
  rm -rf "$work"
}
trap stop_server EXIT

if ! mariadb-install-db --user=root --datadir="$work/data" --auth-root-authentication-method=socket >"$work/install.log" 2>&1; then
  cat "$work/install.log"
  exit 1
fi
mariadbd --user=root --datadir="$work/data" --socket="$work/mariadb.sock" --port="$DB_PORT" \
  --bind-address=127.0.0.1 --skip-name-resolve --pid-file="$work/mariadb.pid" >"$work/server.log" 2>&1 &
pid=$!

for _ in $(seq 1 60); do
  mariadb-admin --socket="$socket" --user=root ping >/dev/null 2>&1 && break
  sleep 1
done
if ! mariadb-admin --socket="$socket" --user=root ping >/dev/null 2>&1; then
  echo "The test database did not start:"
  cat "$work/server.log"
  exit 1
fi

mariadb --socket="$socket" --user=root <"$here/test-data.sql" || exit 1
mariadb --socket="$socket" --user=root <<SQL || exit 1
CREATE USER '$DB_USER'@'127.0.0.1' IDENTIFIED BY '$DB_PASSWORD';
GRANT SELECT ON $DATABASE.* TO '$DB_USER'@'127.0.0.1';
SQL

cat >"$work/odbc.ini" <<INI
[$DSN]
Driver=MariaDB Unicode
Server=127.0.0.1
Port=$DB_PORT
Database=$DATABASE
INI
export ODBCINI="$work/odbc.ini"

dotnet test "$here/AdHocQ.Tests"
