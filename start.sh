#!/usr/bin/env bash
# Starts the backend and sign-in stand-in on https://localhost:5443, then the client on http://localhost:5080.
set -e
cd "$(dirname "$0")"
dotnet dev-certs https >/dev/null 2>&1 || true
dotnet build BelraNo.sln
dotnet run --no-build --project stubs/MarvinApi &
trap 'kill $!' EXIT
ASPNETCORE_URLS=http://localhost:5080 dotnet run --no-build --project src
