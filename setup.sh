#!/usr/bin/env bash
# Sourced by test.sh and play.sh: installs the Debian packages the game, its content build and
# its tests need, restores the content builder, and sets the environment MonoGame needs on Linux.
packages="xvfb xauth libsdl2-2.0-0 libopenal1 libfreeimage3 libfreetype6 fontconfig fonts-dejavu-core"
missing=""
for p in $packages; do dpkg -s "$p" >/dev/null 2>&1 || missing="$missing $p"; done
if [ -n "$missing" ]; then
  apt-get update -qq && DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $missing >/dev/null
fi
# MonoGame loads OpenAL, and its content builder FreeImage and FreeType, by their unversioned
# names; Debian ships only the versioned ones.
native="$HOME/.cache/minigolf-native"
mkdir -p "$native"
for lib in libopenal.so.1 libfreeimage.so.3 libfreetype.so.6; do
  ln -sf "/usr/lib/$(uname -m)-linux-gnu/$lib" "$native/${lib%.*}"
done
export LD_LIBRARY_PATH="$native${LD_LIBRARY_PATH:+:$LD_LIBRARY_PATH}"
# Without a sound card OpenAL needs its null driver.
[ -e /dev/snd ] || export ALSOFT_DRIVERS="${ALSOFT_DRIVERS:-null}"
dotnet tool restore >/dev/null
