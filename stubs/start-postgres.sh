#!/usr/bin/env bash
# Part of the stand-in for SQL Server and Oracle: installs Debian's postgresql if it is missing, starts
# the local cluster, and makes the login and database (netsqlbulk, password netsqlbulk) that the tests
# and the README use. Running it twice does no harm.
set -e
if ! ls /usr/lib/postgresql/*/bin/postgres >/dev/null 2>&1; then
    apt-get update
    apt-get install -y postgresql
fi
Version=$(ls /usr/lib/postgresql | sort -n | tail -1)
pg_lsclusters -h | grep -q "^$Version main " || pg_createcluster "$Version" main
pg_ctlcluster "$Version" main status >/dev/null || pg_ctlcluster "$Version" main start
Sql() { su postgres -c "psql -v ON_ERROR_STOP=1 -tAc \"$1\""; }
[ "$(Sql "SELECT 1 FROM pg_roles WHERE rolname = 'netsqlbulk'")" = 1 ] || Sql "CREATE ROLE netsqlbulk LOGIN PASSWORD 'netsqlbulk'"
[ "$(Sql "SELECT 1 FROM pg_database WHERE datname = 'netsqlbulk'")" = 1 ] || Sql "CREATE DATABASE netsqlbulk OWNER netsqlbulk"
