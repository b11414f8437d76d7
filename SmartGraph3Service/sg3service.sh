#!/bin/bash
# Starts and stops SmartGraph3Service under mono-service with its INI, data, protocol and log
# folders in one folder of your choosing, its remoting server on 127.0.0.1:PORT.
#
#   SmartGraph3Service/sg3service.sh start DIR [PORT]   (default port 8765)
#   SmartGraph3Service/sg3service.sh stop DIR
#
# The service reads <common application data>/SmartGraph3/SmartGraph3.ini, which Mono puts at
# /usr/share/SmartGraph3/SmartGraph3.ini. The service runs in a mount namespace of its own in
# which DIR is mounted there, so nothing outside DIR is written. DIR/SmartGraph3.ini is made
# on the first start (AppDataPath=DIR, the API off; [DeviceSettings] UDPBroadcastAddress=127.0.0.1;
# [IPC] ServiceHost/ServicePort/UseService) and may be edited. Run as root (unshare, mount).
# SG3_SERVICE_EXE names another SmartGraph3Service.exe.
set -e
cmd=$1
dir=$(realpath -m "${2:?usage: $0 start|stop DIR [PORT]}")
port=${3:-8765}
exe=${SG3_SERVICE_EXE:-$(cd "$(dirname "$0")" && pwd)/bin/Debug/net48/SmartGraph3Service.exe}
# lets Mono's SerialPort open the ptys of stand-in serial loggers (README, stubs/ptyshim)
shim=$(cd "$(dirname "$0")/.." && pwd)/stubs/ptyshim/libtiocmshim.so

case $cmd in
start)
	mkdir -p "$dir" /usr/share/SmartGraph3
	# the UDP server's device scans go to this machine only
	[ -f "$dir/SmartGraph3.ini" ] || printf '[SmartGraph3]\nAppDataPath=%s\nSG3APIActive=false\nSG3APIPort=8090\n[DeviceSettings]\nUDPBroadcastAddress=127.0.0.1\n[IPC]\nServiceHost=127.0.0.1\nServicePort=%s\nUseService=true\n' \
		"$dir" "$port" > "$dir/SmartGraph3.ini"
	rm -f "$dir/service.lock"
	# mono-service sends itself to the background and writes its pid to the lock file
	exec unshare --mount --propagation private sh -c \
		'mount --bind "$1" /usr/share/SmartGraph3 && MONO_IOMAP=all LD_PRELOAD="$3" exec mono-service -d:"$1" -l:"$1/service.lock" -m:SmartGraph3Service "$2"' \
		sh "$dir" "$exe" "$shim"
	;;
stop)
	pid=$(cat "$dir/service.lock")
	kill "$pid"
	# ended, or ended and not yet reaped by its parent (state Z)
	for i in $(seq 150); do
		kill -0 "$pid" 2>/dev/null && [ "$(sed 's/.*) //' "/proc/$pid/stat" 2>/dev/null | cut -c1)" != Z ] || exit 0
		sleep 0.2
	done
	echo "service $pid still running" >&2
	exit 1
	;;
*)
	echo "usage: $0 start|stop DIR [PORT]" >&2
	exit 2
	;;
esac
