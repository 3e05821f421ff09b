#!/bin/bash
# Ends the processes that start.sh started (by their pid files).
run="$(cd "$(dirname "$0")/.." && pwd)/.run"
[ -f "$run/nginx/nginx.pid" ] && kill "$(cat "$run/nginx/nginx.pid")" 2>/dev/null
[ -f "$run/fastcgi.pid" ] && kill "$(cat "$run/fastcgi.pid")" 2>/dev/null
[ -f "$run/mysqld.pid" ] && kill "$(cat "$run/mysqld.pid")" 2>/dev/null
rm -f "$run/nginx/nginx.pid" "$run/fastcgi.pid"
exit 0
