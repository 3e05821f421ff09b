#!/bin/bash
# Builds the site and serves it on http://127.0.0.1:$PORT/ (fastcgi-mono-server4 behind nginx),
# with MariaDB and a fresh database brireto (KEEP_DB=1 keeps the one there is; SAMPLE=1 loads the sample
# data of BrireToOrderDAL/sample/).
set -e
root="$(cd "$(dirname "$0")/.." && pwd)"
port="${PORT:-8080}"; fcgi="${FCGI_PORT:-9000}"
web="$root/BrireTo/src/BrireTo/Order"
run="$root/.run"; mkdir -p "$run/nginx"
for p in "$run/nginx/nginx.pid" "$run/fastcgi.pid"; do [ -f "$p" ] && kill "$(cat "$p")" 2>/dev/null || true; rm -f "$p"; done
dotnet build "$root/BrireTo/BrireTo.csproj" -v:q -nologo
# a fresh database starts with fresh outside systems: the stand-ins' state files in the temp folder go too
if [ "$KEEP_DB" != 1 ]; then "$root/scripts/db.sh" "${DB_NAME:-brireto}"
  t="${TMPDIR:-/tmp}"; rm -rf "$t/standin" "$t"/bfplat/deppon_* "$t"/bfplat/yilian_*; fi
if [ "$SAMPLE" = 1 ]; then
  for f in "$root"/BrireToOrderDAL/sample/*.sql; do
    [ -e "$f" ] && mariadb --protocol=socket -S "$root/.run/mysqld.sock" -uroot "${DB_NAME:-brireto}" < "$f"
  done
fi
export MONO_IOMAP=all
nohup fastcgi-mono-server4 /applications=/:"$web" /socket=tcp:127.0.0.1:$fcgi /printlog=false \
  >"$run/fastcgi.log" 2>&1 &
echo $! > "$run/fastcgi.pid"
cat > "$run/nginx/nginx.conf" <<CONF
pid $run/nginx/nginx.pid;
error_log $run/nginx/error.log;
events { worker_connections 64; }
http {
  access_log $run/nginx/access.log;
  client_body_temp_path $run/nginx/body;
  fastcgi_temp_path $run/nginx/fastcgi;
  proxy_temp_path $run/nginx/proxy;
  include /etc/nginx/mime.types;
  server {
    listen 127.0.0.1:$port;
    root $web;
    index index.aspx;
    location ~ \.(js|css|png|jpg|gif|ico|html|xls|xlsx)$ { try_files \$uri @app; }
    location / { try_files /nonexistent @app; }
    location @app {
      fastcgi_pass 127.0.0.1:$fcgi;
      include /etc/nginx/fastcgi_params;
      fastcgi_param PATH_INFO "";
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
    }
  }
}
CONF
nginx -c "$run/nginx/nginx.conf"
for i in $(seq 1 120); do
  code=$(curl -s -o /dev/null -w '%{http_code}' "http://127.0.0.1:$port/" || true)
  [ "$code" != 502 ] && [ "$code" != 000 ] && break; sleep 0.5
done
echo "site: http://127.0.0.1:$port/"
