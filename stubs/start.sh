#!/bin/sh
# Starts the editor on the sample robot file with the servo board stand-in behind its port:
# socat makes the pseudo-terminal pair ttyRobot (the editor's end, named in src/sample.robot)
# and ttyBoards (the stand-in's end); the stand-in prints its decoded packets on this terminal.
cd "$(dirname "$0")/.." || exit 1
make -C stubs && dotnet build src || exit 1
socat pty,raw,echo=0,link=ttyRobot pty,raw,echo=0,link=ttyBoards &
socat=$!
while [ ! -e ttyBoards ]; do sleep 0.1; done
stubs/boards ttyBoards &
boards=$!
LD_PRELOAD="$PWD/stubs/ptyioctl.so" mono src/bin/Debug/net48/RSCMortionEditor.exe src/sample.robot
kill $boards $socat
