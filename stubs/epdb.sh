#!/usr/bin/env bash
# Starts the PostgreSQL server that stands in for the Oracle database and (re)loads epdb.sql into it.
set -e
command -v pg_ctlcluster >/dev/null || { apt-get update && apt-get install -y postgresql; }
service postgresql start
PGOPTIONS="-c client_min_messages=warning" runuser -u postgres -- psql -q -v ON_ERROR_STOP=1 < "$(dirname "$0")/epdb.sql"
