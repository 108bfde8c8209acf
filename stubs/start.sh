#!/usr/bin/env bash
# Starts the server stand-in on 127.0.0.1:$PORT (5080 unless set; its log on stderr) in the background, with
# HTTP_PROXY pointed at it, and the app on the device stand-in in the foreground (commands on standard input);
# stops the server at the end.   Usage: stubs/start.sh [--data DIR] [--packages DIR]
set -e
cd "$(dirname "$0")/.."
PORT=${PORT:-5080}
server_args=(--port "$PORT")
device_args=()
while [ $# -gt 0 ]; do
	case "$1" in
		--packages) server_args+=(--packages "$(realpath "$2")"); shift 2 ;;
		--data) device_args+=(--data "$(realpath -m "$2")"); shift 2 ;;
		*) echo "usage: stubs/start.sh [--data DIR] [--packages DIR]" >&2; exit 2 ;;
	esac
done
dotnet build stubs/Server/Server.csproj -nologo -v q >&2
dotnet build stubs/Device/Device.csproj -nologo -v q >&2
dotnet stubs/Server/bin/Debug/net10.0/Server.dll "${server_args[@]}" >&2 &
server=$!
trap 'kill $server 2>/dev/null' EXIT
for i in $(seq 100); do
	(echo > /dev/tcp/127.0.0.1/$PORT) 2>/dev/null && break
	kill -0 $server 2>/dev/null || { echo "the server stand-in did not start on port $PORT" >&2; exit 1; }
	sleep 0.1
done
HTTP_PROXY=http://127.0.0.1:$PORT dotnet stubs/Device/bin/Debug/net10.0/Device.dll "${device_args[@]}"
