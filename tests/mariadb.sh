#!/usr/bin/env bash
# mariadb.sh start: starts mariadbd on a fresh temp datadir, 127.0.0.1:3306 (and 3307 via socat, for 009),
# root with the password of MyORM's Operate.con by TCP, loads 003's schema (and 009's when present);
# prints the temp dir. mariadb.sh stop DIR: stops both by their pids and removes DIR. Run inside netns-run.
set -eu
root="$(cd "$(dirname "$0")/.." && pwd)"
if [ "$1" = stop ]; then
  for p in "$2"/socat.pid "$2"/mariadbd.pid; do
    pid=$(cat "$p" 2>/dev/null) || continue
    kill "$pid" 2>/dev/null || true; while kill -0 "$pid" 2>/dev/null; do sleep 0.2; done
  done
  rm -rf "$2"; exit 0
fi
d=$(mktemp -d /tmp/mariadb.XXXXXX)
trap 'bash "$0" stop "$d"' ERR
mariadb-install-db --no-defaults --user=root --datadir="$d/data" >"$d/log" 2>&1
mariadbd --no-defaults --user=root --datadir="$d/data" --socket="$d/sock" --bind-address=127.0.0.1 --port=3306 \
  >>"$d/log" 2>&1 & echo $! >"$d/mariadbd.pid"
socat TCP-LISTEN:3307,bind=127.0.0.1,reuseaddr,fork TCP:127.0.0.1:3306 >>"$d/log" 2>&1 & echo $! >"$d/socat.pid"
for i in $(seq 100); do mariadb-admin --socket="$d/sock" ping >/dev/null 2>&1 && break; sleep 0.2; done
sql() { mariadb --socket="$d/sock" -uroot "$@"; }
sql -e "ALTER USER root@localhost IDENTIFIED VIA mysql_native_password USING PASSWORD('YOUR_PASSWORD') OR unix_socket"
sql <"$root/003_MyORM/intelligent.sql"
[ ! -f "$root/009_VS802Update/vs802_database.sql" ] || sql <"$root/009_VS802Update/vs802_database.sql"
echo "$d"
