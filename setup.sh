#!/usr/bin/env bash
# Sourced by test.sh and play.sh: installs the Debian packages the game and its tests need
# (display server, SDL2, OpenAL) and sets the environment MonoGame needs on Linux.
packages="xvfb xauth libsdl2-2.0-0 libopenal1"
missing=""
for p in $packages; do dpkg -s "$p" >/dev/null 2>&1 || missing="$missing $p"; done
if [ -n "$missing" ]; then
  apt-get update -qq && DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $missing >/dev/null
fi
# MonoGame loads OpenAL as libopenal.so; Debian ships only libopenal.so.1.
native="$HOME/.cache/minigolf-native"
mkdir -p "$native"
ln -sf "/usr/lib/$(uname -m)-linux-gnu/libopenal.so.1" "$native/libopenal.so"
export LD_LIBRARY_PATH="$native${LD_LIBRARY_PATH:+:$LD_LIBRARY_PATH}"
# Without a sound card OpenAL needs its null driver.
[ -e /dev/snd ] || export ALSOFT_DRIVERS="${ALSOFT_DRIVERS:-null}"
