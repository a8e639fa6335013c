#!/usr/bin/env bash
# 准备本机 PostgreSQL：未运行时启动，建角色和库 nettrmp（密码 nettrmp），载入 src/Sql/schema.sql。可重复执行。
set -euo pipefail
cd "$(dirname "$0")"
if [ -z "$(pg_lsclusters -h)" ]; then
    pg_createcluster "$(ls /usr/lib/postgresql | sort -V | tail -n 1)" main
fi
read -r version cluster port _ < <(pg_lsclusters -h | head -n 1)
pg_ctlcluster "$version" "$cluster" status >/dev/null || pg_ctlcluster "$version" "$cluster" start
pg_isready -q -t 30 -p "$port"
pg() { runuser -u postgres -- psql -p "$port" -v ON_ERROR_STOP=1 -qtA "$@"; }
[ "$(pg -c "SELECT 1 FROM pg_roles WHERE rolname = 'nettrmp'")" = 1 ] || pg -c "CREATE ROLE nettrmp LOGIN PASSWORD 'nettrmp'"
[ "$(pg -c "SELECT 1 FROM pg_database WHERE datname = 'nettrmp'")" = 1 ] || pg -c "CREATE DATABASE nettrmp OWNER nettrmp"
PGPASSWORD=nettrmp PGOPTIONS="-c client_min_messages=warning" psql -h localhost -p "$port" -U nettrmp -d nettrmp -v ON_ERROR_STOP=1 -q -f src/Sql/schema.sql
