#!/usr/bin/env bash
# Stand-in server: starts this machine's PostgreSQL cluster if it is down, creates the program's login and
# (re)creates the sample network's databases: cuc-hq, its cluster partner cuc-hq-sub (a copy of it) and cuc-branch.
# The login and password are the sample's own: cna / cna-sample.
set -euo pipefail
cd "$(dirname "$0")"
pg_lsclusters --no-header | while read -r version cluster port status rest; do
	[ "$status" = online ] || pg_ctlcluster "$version" "$cluster" start
done
sql() { runuser -u postgres -- psql -X -q -v ON_ERROR_STOP=1 "$@"; }
sql -d postgres <<'SQL'
DROP DATABASE IF EXISTS "cuc-hq" WITH (FORCE);
DROP DATABASE IF EXISTS "cuc-hq-sub" WITH (FORCE);
DROP DATABASE IF EXISTS "cuc-branch" WITH (FORCE);
SELECT 'CREATE ROLE cna' WHERE NOT EXISTS (SELECT FROM pg_roles WHERE rolname = 'cna') \gexec
ALTER ROLE cna LOGIN PASSWORD 'cna-sample';
CREATE DATABASE "cuc-hq" OWNER cna;
CREATE DATABASE "cuc-branch" OWNER cna;
SQL
for server in cuc-hq cuc-branch; do
	sql -d "$server" -v server="$server" -c 'SET ROLE cna' -f schema.sql -f sample.sql
done
sql -d postgres -c 'CREATE DATABASE "cuc-hq-sub" OWNER cna TEMPLATE "cuc-hq"'
