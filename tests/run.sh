#!/bin/bash
# Starts a throwaway PostgreSQL on loopback, loads the schema and runs the tests against it.
set -e
cd "$(dirname "$0")/.."
d=$(mktemp -d)
as=""
if [ "$(id -u)" = 0 ]; then chown postgres "$d"; as="runuser -u postgres --"; fi
$as initdb -D "$d/data" -U postgres -A trust >/dev/null
$as pg_ctl -D "$d/data" -o "-c listen_addresses=127.0.0.1 -p 55432 -k $d" -l "$d/log" -w start >/dev/null
trap '$as pg_ctl -D "$d/data" -m fast stop >/dev/null; rm -rf "$d"' EXIT
psql -h 127.0.0.1 -p 55432 -U postgres -qc 'CREATE DATABASE importa'
psql -h 127.0.0.1 -p 55432 -U postgres -d importa -q -v ON_ERROR_STOP=1 -f sql/importa.sql
IMPORTA_DB="Host=127.0.0.1;Port=55432;Username=postgres;Database=importa" dotnet test tests
