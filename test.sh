#!/usr/bin/env bash
# Builds the solution and runs every test under Mono, after installing what a fresh machine
# lacks and starting the PostgreSQL stand-in database.
set -euo pipefail
cd "$(dirname "$0")"
if ! command -v mono >/dev/null 2>&1; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y mono-complete
fi
bash stubs/setup-db.sh
export MONO_IOMAP=all
dotnet test WBT.sln
