#!/usr/bin/env bash
# Builds RalraTia.sln and runs every test project, with Azurite (from package.json) serving
# Azure Storage on 127.0.0.1:10000-10002 for the length of the run.
set -euo pipefail
cd "$(dirname "$0")/.."
[ -x node_modules/.bin/azurite ] || npm ci --no-audit --no-fund
dotnet build RalraTia.sln
node_modules/.bin/azurite --silent --inMemoryPersistence --skipApiVersionCheck &
azurite_pid=$!
trap 'kill -9 $azurite_pid 2>/dev/null || true' EXIT
for port in 10000 10001 10002; do
  for _ in $(seq 1 60); do (echo > /dev/tcp/127.0.0.1/$port) 2>/dev/null && break; kill -0 $azurite_pid; sleep 0.5; done
done
dotnet test RalraTia.sln --no-build
