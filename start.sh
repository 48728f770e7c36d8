#!/bin/bash
# Starts the program the way the instrument runs it: installed in /Hard Disk/BITE3, the PC link
# (COM1) and the controller board link (COM2) as socat ptys linked in that folder, the board
# stand-in on COM2's far end (leave it out with --no-board), under Xvfb unless DISPLAY is set.
#   ./start.sh [--no-board] [board settings file]
# The PC side of COM1 is "/Hard Disk/BITE3/COM1.peer" (for stubs/ProActiv).
here=$(cd "$(dirname "$0")" && pwd)
dest="/Hard Disk/BITE3"
board=1
if [ "$1" = "--no-board" ]; then board=0; shift; fi
dotnet build "$here/Bite3.slnx" -v q -nologo >/dev/null || exit 1
mkdir -p "$dest"
cp -r "$here/001_Bite3/bin/Debug/net48/." "$here/stubs/Board/bin/Debug/net48/Board.exe" "$here/stubs/ProActiv/bin/Debug/net48/ProActiv.exe" "$dest/"
sh "$here/stubs/native/build.sh" "$dest" || exit 1
cd "$dest" || exit 1
export MONO_IOMAP=all LANG=C.UTF-8 MONO_CONFIG="$dest/mono.config"
socat pty,raw,echo=0,link=COM1 pty,raw,echo=0,link=COM1.peer & pc=$!
socat pty,raw,echo=0,link=COM2 pty,raw,echo=0,link=COM2.peer & ic=$!
sleep 0.5
if [ $board = 1 ]; then mono Board.exe COM2.peer ${1:+"$1"} & bd=$!; fi
trap 'kill $pc $ic $bd 2>/dev/null' EXIT
if [ -n "$DISPLAY" ]; then mono Bite3.exe; else xvfb-run -a -s "-screen 0 320x240x24" mono Bite3.exe; fi
