#!/bin/sh
# Stand-in for the serial device RAS talks to: a virtual port pair from socat.
# /dev/ttyUSB0 is the port RAS opens; what RAS writes there is read at the device
# end ($RAS_DEVICE_END), and what is written at the device end reaches RAS.
# Runs the command it is given with ptyioctl.so preloaded, then ends the pair.
set -e
here=$(cd "$(dirname "$0")" && pwd)
gcc -shared -fPIC -o "$here/ptyioctl.so" "$here/ptyioctl.c" -ldl
RAS_DEVICE_END=${RAS_DEVICE_END:-/tmp/ras-device-end}
export RAS_DEVICE_END
socat pty,raw,echo=0,link=/dev/ttyUSB0 pty,raw,echo=0,link="$RAS_DEVICE_END" &
pair=$!
trap 'kill $pair' EXIT
while [ ! -e /dev/ttyUSB0 ] || [ ! -e "$RAS_DEVICE_END" ]; do sleep 0.1; done
LD_PRELOAD="$here/ptyioctl.so" "$@"
