#!/bin/sh
# Makes the local PostgreSQL ready for the tests and the example; it can be run again.
set -e
command -v pg_ctlcluster >/dev/null || { apt-get update && apt-get install -y postgresql; }
# A server stopped without shutting down leaves its lock file, and start fails if its PID now belongs to another process.
service postgresql status >/dev/null || rm -f /var/run/postgresql/.s.PGSQL.*.lock
service postgresql start
runuser -u postgres -- psql -q -c "ALTER ROLE postgres PASSWORD 'postgres'"
for db in dbhandler dbhandler2; do
   runuser -u postgres -- psql -tAc "SELECT 1 FROM pg_database WHERE datname = '$db'" | grep -q 1 ||
      runuser -u postgres -- createdb "$db"
done
