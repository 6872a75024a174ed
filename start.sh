#!/usr/bin/env bash
# Builds and starts the configurator with the device stand-in on a virtual serial pair.
# Arguments go to the device stand-in, e.g.: ./start.sh --address 1 --values "230.5;231;229.8;1;2;3;4;5;6;50;0.9;7"
# The program's end of the pair is /dev/ttyUSB-e8 (a name Mono's SerialPort.GetPortNames lists).
# Without a display, the program runs under Xvfb.
set -e
cd "$(dirname "$0")"
dotnet build src/E8conf101.csproj -o build/app -v q -nologo
dotnet build stubs/DeviceStandIn/DeviceStandIn.csproj -o build/device -v q -nologo
gcc -shared -fPIC -o build/ptyshim.so stubs/ptyshim.c -ldl
export LD_PRELOAD="$PWD/build/ptyshim.so"
socat pty,raw,echo=0,link=/dev/ttyUSB-e8 pty,raw,echo=0,link="$PWD/build/device_end" &
pids=$!
trap 'kill $pids 2>/dev/null' EXIT
while [ ! -e build/device_end ]; do sleep 0.1; done
mono build/device/DeviceStandIn.exe build/device_end "$@" > build/device.log 2>&1 &
pids="$pids $!"
cd build/app
if [ -n "$DISPLAY" ]; then
  mono E8conf101.exe
else
  xvfb-run -a -s "-screen 0 1024x768x24" mono E8conf101.exe
fi
