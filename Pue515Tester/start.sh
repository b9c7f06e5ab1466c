#!/usr/bin/env bash
# Starts the weighing bridge on 127.0.0.1:60001 under mono, with the PUE515client stand-in (bin/libPUE515client.so).
#   PUE515_SCALE  the stand-in indicator's state file (loads and inputs; see README), default ./scale.txt
here=$(cd "$(dirname "$0")" && pwd)
export PUE515_SCALE=${PUE515_SCALE:-$PWD/scale.txt}
export LD_LIBRARY_PATH="$here/bin${LD_LIBRARY_PATH:+:$LD_LIBRARY_PATH}"
exec mono "$here/bin/Pue515Tester.exe" "$@"
