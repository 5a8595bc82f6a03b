#!/usr/bin/env bash
# Starts the app: builds, runs the backend replacement on a free port, then the start program against it.
set -e
cd "$(dirname "$0")"
dotnet build Velrevel.sln -v q -nologo >&2
PORT=$(python3 -c 'import socket; s = socket.socket(); s.bind(("127.0.0.1", 0)); print(s.getsockname()[1])')
dotnet stubs/Server/bin/Debug/net10.0/Server.dll "$PORT" >/dev/null 2>&1 &
trap 'kill $!' EXIT
sleep 1
VELREVEL_API_URL="http://127.0.0.1:$PORT" dotnet stubs/Host/bin/Debug/net10.0/Host.dll
