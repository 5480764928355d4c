#!/usr/bin/env bash
# Starts the backend stand-in on 127.0.0.1 and the app on the host stand-in against it.
# Type the host's commands (tap, type, pick, answer, back, link, push, scan, sleep, resume, screen, quit).
set -euo pipefail
cd "$(dirname "$0")"
port="${PORT:-5080}"
dotnet build stubs/Backend/Backend.csproj -nologo -v q > /dev/null
dotnet build stubs/Host/Host.csproj -nologo -v q > /dev/null
dotnet run --no-build --project stubs/Backend -- --urls "http://127.0.0.1:$port" > backend.log 2>&1 &
backend=$!
trap 'kill $backend 2> /dev/null' EXIT
until (exec 3<> "/dev/tcp/127.0.0.1/$port") 2> /dev/null; do sleep 0.2; done
dotnet run --no-build --project stubs/Host -- --server "http://127.0.0.1:$port" --data "${DATA:-host-data}" "$@"
