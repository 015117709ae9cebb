#!/bin/bash
# Builds src/ and the SQL Server stand-in of stubs/ into src/bin/, then serves src/ as application "/"
# through fastcgi-mono-server4 behind nginx on http://127.0.0.1:8080 until it is stopped.
set -e
cd "$(dirname "$0")"
dotnet build src/cybevex.csproj
dotnet build stubs/SqlServerZastepca.csproj -o src/bin
uruchom=$(mktemp -d)
fastcgi-mono-server4 --applications=/:"$PWD/src" --socket=unix:"$uruchom/mono.sock" &
mono_pid=$!
sed "s|@URUCHOM@|$uruchom|g" nginx.conf > "$uruchom/nginx.conf"
nginx -p "$uruchom" -c "$uruchom/nginx.conf" -g "daemon off;" &
nginx_pid=$!
trap 'kill $nginx_pid $mono_pid 2>/dev/null; wait; rm -rf "$uruchom"' EXIT INT TERM
echo "Serving http://127.0.0.1:8080/Service1.asmx, /ws_sys.asmx and /ws_wydawka.asmx"
wait
