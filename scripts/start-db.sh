#!/usr/bin/env bash
# Starts MariaDB on 127.0.0.1:3306 (or $DB_PORT) with a data folder of its own (.run/mysql), creates the
# database and user of the sample site settings and loads the schema when the database is new.
# Usage: scripts/start-db.sh [--fresh]   (--fresh drops the database and loads the schema again)
set -euo pipefail
root=$(cd "$(dirname "$0")/.." && pwd)
run="$root/.run"
port="${DB_PORT:-3306}"
sock="$run/mysql.sock"
mkdir -p "$run"
client() { mariadb --socket="$sock" -uroot "$@"; }
if ! mariadb-admin --socket="$sock" -uroot ping >/dev/null 2>&1; then
  if [ ! -d "$run/mysql/mysql" ]; then
    mariadb-install-db --datadir="$run/mysql" --user=root --auth-root-authentication-method=socket >"$run/install-db.log" 2>&1
  fi
  mariadbd --datadir="$run/mysql" --socket="$sock" --port="$port" --bind-address=127.0.0.1 \
    --user=root --pid-file="$run/mysql.pid" --log-error="$run/mysql.err" \
    --character-set-server=utf8mb4 --collation-server=utf8mb4_general_ci >/dev/null 2>&1 &
  for _ in $(seq 60); do
    mariadb-admin --socket="$sock" -uroot ping >/dev/null 2>&1 && break
    sleep 1
  done
fi
if [ "${1:-}" = "--fresh" ]; then
  client -e "DROP DATABASE IF EXISTS novel"
fi
if ! client -e "USE novel" 2>/dev/null; then
  client -e "CREATE DATABASE novel DEFAULT CHARACTER SET utf8mb4;
    CREATE USER IF NOT EXISTS 'novel'@'127.0.0.1' IDENTIFIED BY 'novel';
    CREATE USER IF NOT EXISTS 'novel'@'localhost' IDENTIFIED BY 'novel';
    GRANT ALL ON novel.* TO 'novel'@'127.0.0.1';
    GRANT ALL ON novel.* TO 'novel'@'localhost';"
  client novel < "$root/002_NovelSpider/db/schema.sql"
fi
