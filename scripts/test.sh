#!/bin/bash
# Builds the solution, starts the site on a fresh database brireto (as start.sh does) and runs the tests
# against both; the site is stopped afterwards.
set -e
root="$(cd "$(dirname "$0")/.." && pwd)"
export MONO_IOMAP=all
dotnet build "$root/BrireTo.sln" -v:q -nologo
PORT="${PORT:-8080}" "$root/scripts/start.sh"
trap '"$root/scripts/stop.sh"' EXIT
dotnet test "$root/BrireTo.sln" --no-build "$@"
