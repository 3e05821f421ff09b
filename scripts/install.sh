#!/bin/bash
# Installs the Debian packages the build, the tests and the site need, skipping what is there.
set -e
need=()
for p in mono-complete mono-fastcgi-server4 nginx-light mariadb-server; do
  dpkg -s "$p" >/dev/null 2>&1 || need+=("$p")
done
if [ ${#need[@]} -gt 0 ]; then
  export DEBIAN_FRONTEND=noninteractive
  apt-get update -q
  apt-get install -y -q "${need[@]}"
fi
command -v dotnet >/dev/null || { echo "the .NET SDK (dotnet) is needed on PATH" >&2; exit 1; }
