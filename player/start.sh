#!/usr/bin/env bash
# Starts the server stand-in (stubs/HealthApi) on 127.0.0.1:$PORT (5080 unless set), then the player against it,
# with WWW_REDIRECT pointed at the server and the saved login kept in $PLAYERPREFS_FILE (~/.yoga-playerprefs.json
# unless set). Commands are read from standard input; the server ends with the player.
set -e
cd "$(dirname "$0")/.."
port=${PORT:-5080}
dotnet build player -v q -nologo > /dev/null
dotnet build stubs/HealthApi -v q -nologo > /dev/null
dotnet stubs/HealthApi/bin/Debug/net10.0/HealthApi.dll "$port" > /dev/null &
trap "kill $!" EXIT
until (echo > "/dev/tcp/127.0.0.1/$port") 2> /dev/null; do sleep 0.1; done
WWW_REDIRECT="http://127.0.0.1:$port" PLAYERPREFS_FILE="${PLAYERPREFS_FILE:-$HOME/.yoga-playerprefs.json}" dotnet player/bin/Debug/net10.0/Player.dll
