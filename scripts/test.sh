#!/bin/bash
# Builds the solution and runs the tests against a fresh database brireto_test.
set -e
root="$(cd "$(dirname "$0")/.." && pwd)"
export MONO_IOMAP=all
"$root/scripts/db.sh" brireto_test
dotnet test "$root/BrireTo.sln" "$@"
