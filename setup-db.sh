#!/usr/bin/env bash
# Creates the PostgreSQL role and database "zentara" anew (password "zentara"), then loads the
# schema and the stand-in SQL for SQL Server. Run as root, with PostgreSQL started.
set -euo pipefail
cd "$(dirname "$0")"
runuser -u postgres -- psql -q -v ON_ERROR_STOP=1 \
    -c "DROP DATABASE IF EXISTS zentara" -c "DROP ROLE IF EXISTS zentara" \
    -c "CREATE ROLE zentara LOGIN PASSWORD 'zentara'" -c "CREATE DATABASE zentara OWNER zentara"
PGPASSWORD=zentara psql -q -v ON_ERROR_STOP=1 -h localhost -U zentara -d zentara \
    -f src/schema.sql -f stubs/sqlserver.sql
