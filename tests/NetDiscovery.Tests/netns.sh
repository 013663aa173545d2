#!/bin/bash
# Runs a command in network namespace nd-host, with the stand-in device running in nd-dev; the
# two are joined only by a veth pair on 192.0.2.0/24 (a documentation range), so nothing leaves
# them. Both namespaces and the device are removed on exit. Needs root, iproute2 and the
# projects built beforehand (inside the namespaces there is no network to restore from).
# Usage: netns.sh COMMAND [ARGS...]
set -eu
root=$(cd "$(dirname "$0")/../.." && pwd)
device_ip=192.0.2.2
device_mac=00:00:5E:00:53:01

cleanup() {
    set +e
    [ -n "${device_pid:-}" ] && kill "$device_pid" && wait "$device_pid"
    ip netns del nd-host
    ip netns del nd-dev
}
trap cleanup EXIT

ip netns add nd-host
ip netns add nd-dev
ip link add nd-host0 netns nd-host type veth peer name nd-dev0 netns nd-dev
ip -n nd-host addr add 192.0.2.1/24 dev nd-host0
ip -n nd-dev addr add $device_ip/24 dev nd-dev0
# dotnet test talks to its test host over loopback: without lo up it waits 90 s and aborts.
ip -n nd-host link set lo up
ip -n nd-host link set nd-host0 up
ip -n nd-dev link set nd-dev0 up

ip netns exec nd-dev dotnet "$root/stubs/NetDiscoveryDevice/bin/Debug/net10.0/NetDiscoveryDevice.dll" $device_mac &
device_pid=$!
for i in $(seq 50); do
    ip netns exec nd-dev ss -uln | grep -q ':30718 ' && break
    sleep 0.2
done

ip netns exec nd-host env ND_DEVICE_IP=$device_ip ND_DEVICE_MAC=$device_mac "$@"
