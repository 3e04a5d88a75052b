#!/usr/bin/env bash
# Builds and starts the game: in a window on a desktop, under Xvfb without a display.
set -euo pipefail
cd "$(dirname "$0")"
. ./setup.sh
dotnet build 001_MiniGolf/MiniGolf.csproj
cd 001_MiniGolf/bin/Debug/net10.0
if [ -n "${DISPLAY:-}" ]; then
  exec dotnet MiniGolf.dll
else
  exec xvfb-run -a -s "-screen 0 1280x720x24" dotnet MiniGolf.dll
fi
