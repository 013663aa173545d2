#!/bin/bash
# Runs a command in network namespace $host, with the stand-in device running in $dev; the
# two are joined only by a veth pair on 192.0.2.0/24 (a documentation range), so nothing leaves
# them. Both namespaces and the device are removed on exit. Needs root, iproute2 and the
# projects built beforehand (inside the namespaces there is no network to restore from).
# Usage: netns.sh COMMAND [ARGS...]
set -eu
root=$(cd "$(dirname "$0")/../.." && pwd)
# Names of this run's own, so that runs side by side never remove each other's.
host=ndh$$
dev=ndd$$
device_ip=192.0.2.2
device_mac=00:00:5E:00:53:01

cleanup() {
    set +e
    [ -n "${device_pid:-}" ] && kill "$device_pid" && wait "$device_pid"
    ip netns del $host
    ip netns del $dev
}
trap cleanup EXIT

ip netns add $host
ip netns add $dev
ip link add ${host}0 netns $host type veth peer name ${dev}0 netns $dev
ip -n $host addr add 192.0.2.1/24 dev ${host}0
ip -n $dev addr add $device_ip/24 dev ${dev}0
# dotnet test talks to its test host over loopback: without lo up it waits 90 s and aborts.
ip -n $host link set lo up
ip -n $host link set ${host}0 up
ip -n $dev link set ${dev}0 up

ip netns exec $dev dotnet "$root/stubs/NetDiscoveryDevice/bin/Debug/net10.0/NetDiscoveryDevice.dll" $device_mac &
device_pid=$!
for i in $(seq 50); do
    ip netns exec $dev ss -uln | grep -q ':30718 ' && break
    sleep 0.2
done

ip netns exec $host env ND_DEVICE_IP=$device_ip ND_DEVICE_MAC=$device_mac "$@"
