#!/usr/bin/env bash
# Runs CMD in a host-side network namespace whose only non-loopback interface is a veth end facing the XPort device stand-in.
# Usage (as root, after dotnet build Melvitia.sln): stubs/netns.sh CMD...
# Discovery broadcasts on every IPv4 adapter, so Melvitia.XPortInterface runs only in here: nothing is bridged or routed toward the real interfaces.
set -euo pipefail
here="$(cd "$(dirname "$0")" && pwd)"
devices="$here/XPortDeviceStandIn/devices.txt"
standin="$here/XPortDeviceStandIn/bin/${CONFIGURATION:-Debug}/net10.0/XPortDeviceStandIn.dll"
[ $# -gt 0 ] || { echo "usage: $0 CMD..." >&2; exit 2; }
[ -f "$standin" ] || { echo "$standin is missing: run dotnet build Melvitia.sln first" >&2; exit 2; }

# Names from this script's PID, so that two runs at once don't collide (veth names are at most 15 characters).
h="xph$$" d="xpd$$" log="$(mktemp)" pid=""
cleanup() {
    [ -z "$pid" ] || { kill "$pid" 2>/dev/null || true; wait "$pid" 2>/dev/null || true; }
    ip netns del "$h" 2>/dev/null || true
    ip netns del "$d" 2>/dev/null || true
    rm -f "$log"
}
trap cleanup EXIT
trap 'exit 130' INT TERM

ip netns add "$h"
ip netns add "$d"
ip link add "$h" netns "$h" type veth peer name "$d" netns "$d"
ip -n "$h" addr add 10.66.0.1/24 dev "$h"
for a in $(awk '!/^#/ && NF { print $1 }' "$devices"); do
    ip -n "$d" addr add "$a/24" dev "$d"
done
for ns in "$h" "$d"; do
    ip -n "$ns" link set lo up
done
ip -n "$h" link set "$h" up
ip -n "$d" link set "$d" up

ip netns exec "$d" dotnet "$standin" "$devices" >"$log" 2>&1 &
pid=$!
for _ in $(seq 300); do
    grep -q '^listening' "$log" && break
    kill -0 "$pid" 2>/dev/null || { cat "$log" >&2; exit 1; }
    sleep 0.1
done
grep -q '^listening' "$log" || { cat "$log" >&2; exit 1; }

set +e
ip netns exec "$h" "$@"
rc=$?
set -e
[ $rc -eq 0 ] || { echo "device stand-in log:" >&2; cat "$log" >&2; }
exit $rc
