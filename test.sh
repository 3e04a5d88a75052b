#!/usr/bin/env bash
# Installs what a clean Debian machine lacks, builds everything and runs the tests.
set -euo pipefail
cd "$(dirname "$0")"
. ./setup.sh
dotnet build MiniGolf.sln
xvfb-run -a -s "-screen 0 1280x720x24" dotnet test MiniGolf.sln --no-build
