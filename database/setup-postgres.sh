#!/bin/sh
# Creates the server database on the local PostgreSQL cluster (Debian "postgresql" package):
# starts the cluster, creates the role and an empty database, applies schema-postgres.sql and
# seed-postgres.sql. Run as root or as a user who may run commands as "postgres" with sudo.
# Settings (defaults match server/App.config): AQUA_DB_NAME, AQUA_DB_USER, AQUA_DB_PASSWORD.
set -e
DB_NAME="${AQUA_DB_NAME:-aqua}"
DB_USER="${AQUA_DB_USER:-aqua}"
DB_PASSWORD="${AQUA_DB_PASSWORD:-aqua}"
DIR="$(cd "$(dirname "$0")" && pwd)"

if [ "$(id -u)" = "0" ]; then
    as_postgres() { runuser -u postgres -- "$@"; }
else
    as_postgres() { sudo -u postgres "$@"; }
fi

# Start every cluster of the installed version that is down (Debian: one "main" cluster).
pg_lsclusters -h | while read -r version cluster port status rest; do
    if [ "$status" != "online" ]; then
        pg_ctlcluster "$version" "$cluster" start
    fi
done

if ! as_postgres psql -tAc "select 1 from pg_roles where rolname = '$DB_USER'" -d postgres | grep -q 1; then
    as_postgres psql -v ON_ERROR_STOP=1 -q -d postgres -c "create role \"$DB_USER\" login password '$DB_PASSWORD'"
fi
as_postgres psql -v ON_ERROR_STOP=1 -q -d postgres -c "drop database if exists \"$DB_NAME\"" -c "create database \"$DB_NAME\" owner \"$DB_USER\""
# The schema changes one cast in pg_cast (see its end), which needs the superuser.
as_postgres psql -v ON_ERROR_STOP=1 -q -d "$DB_NAME" -f "$DIR/schema-postgres.sql"
as_postgres psql -v ON_ERROR_STOP=1 -q -d "$DB_NAME" -f "$DIR/seed-postgres.sql"
as_postgres psql -v ON_ERROR_STOP=1 -q -d "$DB_NAME" \
    -c "grant all on all tables in schema public to \"$DB_USER\"" \
    -c "grant all on all sequences in schema public to \"$DB_USER\""
echo "Database $DB_NAME ready (user $DB_USER)."
