#!/usr/bin/env bash
# Starts the stand-in SQL Server (schema and sample data) and then the program, in Xvfb.
# DISPLAY is used when set; otherwise an Xvfb with a window manager is started on :99.
# PORT picks the server's port.
set -eu
cd "$(dirname "$0")"
bash install.sh
PORT=${PORT:-14330}
dotnet build stubs/SqlServer -c Release -v q -nologo
dotnet build src/JalroMex.csproj -c Release -v q -nologo
dotnet stubs/SqlServer/bin/Release/net10.0/SqlServer.dll --port "$PORT" --login pda --password pda2026 \
  --db stubs/SqlServer/jalromex.db db/schema.sql stubs/SqlServer/sample.sql &
server=$!
trap 'kill $server ${display_pids:-} 2>/dev/null' EXIT
until (echo > /dev/tcp/127.0.0.1/"$PORT") 2>/dev/null; do sleep 0.2; done
if [ -z "${DISPLAY:-}" ]; then
  Xvfb :99 -screen 0 640x480x24 & display_pids=$!
  export DISPLAY=:99
  sleep 1
  # Without a window manager a new dialog is never made active, and Mono then ignores its Close.
  matchbox-window-manager -use_titlebar no & display_pids="$display_pids $!"
fi
cd src/bin/Release/net48
mono JalroMex.exe
