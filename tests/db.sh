#!/usr/bin/env bash
# Starts Debian's PostgreSQL on this machine and creates the role the database tests log in with.
set -euo pipefail
: "${PT_DB_LOGIN:=platformtools}" "${PT_DB_PASSWORD:=platformtools}"
version=$(ls /usr/lib/postgresql | sort -n | tail -1)
pg_lsclusters -h | grep -q "^$version main" || pg_createcluster "$version" main
pg_ctlcluster "$version" main start 2>/dev/null || true
for _ in $(seq 30); do pg_isready -q && break; sleep 1; done
su postgres -c "psql -q -v ON_ERROR_STOP=1 -v login=$PT_DB_LOGIN -v password=$PT_DB_PASSWORD" <<'SQL'
SELECT format('CREATE ROLE %I LOGIN CREATEDB PASSWORD %L', :'login', :'password')
WHERE NOT EXISTS (SELECT FROM pg_roles WHERE rolname = :'login') \gexec
SQL
