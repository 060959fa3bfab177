#!/usr/bin/env bash
# Stand-in for the product's SQL Server: installs PostgreSQL when missing, starts it and creates
# the database "veldabex" (user and password "veldabex") from stubs/schema.sql, anew on each run.
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
if ! command -v pg_lsclusters >/dev/null 2>&1; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y postgresql
fi
read -r version cluster _ < <(pg_lsclusters --no-header | head -n 1)
pg_ctlcluster "$version" "$cluster" start 2>/dev/null || true
psql_admin() { su postgres -c "psql -v ON_ERROR_STOP=1 -q $*"; }
psql_admin "-c \"DROP DATABASE IF EXISTS veldabex\""
psql_admin "-c \"DROP ROLE IF EXISTS veldabex\""
psql_admin "-c \"CREATE ROLE veldabex LOGIN PASSWORD 'veldabex'\""
psql_admin "-c \"CREATE DATABASE veldabex OWNER veldabex\""
if [ -f "$here/schema.sql" ]; then
    PGPASSWORD=veldabex psql -v ON_ERROR_STOP=1 -q -h localhost -U veldabex -d veldabex -f "$here/schema.sql"
fi
