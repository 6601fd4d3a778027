#!/usr/bin/env bash
# Stand-in for the site's network: runs CMD (default: a shell) inside a private network namespace,
# with the device stand-ins of this folder on loopback addresses:
#   127.0.0.2:161        copier SNMP agent (snmpd with snmpd.conf and snmp_pass.py; v1, public / canon_admin)
#   127.0.0.5:80         Canon and Samsung web pages (copierweb.py); the same SNMP agent answers on 127.0.0.5:161
#   127.0.0.6:9100, 515  printer, RAW and LPD (printer.py)
#   127.0.0.7:515        printer with LPD only (printer.py)
# and a second namespace joined by a veth pair on RENSALIN_TEST_SUBNET: this side is RENSALIN_TEST_LOCAL,
# the peer (MAC 00:50:C2:00:00:02) answers on
#   10.77.0.2 (RENSALIN_TEST_PEER) a ClicksBox (site code 4711, device no 2) and an SNMP agent,
#   10.77.0.3:60970      ClicksBox (clicksbox.py: site code 4711, device no 3, MAC 0050C2000003)
#   10.77.0.4:60970      dongle (clicksbox.py with site code 999, MAC 0050C2000004)
# (the ClicksBoxes sit on the peer, since the programs' own UDP socket takes port 60970 here). The host name (rensalin-test) resolves to RENSALIN_TEST_LOCAL,
# and broadcasts go out over the veth pair. There is no other route: nothing reaches the real network.
# The stand-ins keep their state in RENSALIN_STUBS_STATE (default: a new temporary folder, removed at
# the end; the peer's under peer/, logs under logs/), printer jobs in RENSALIN_PRINTER_JOBS; a test may
# read and change them (see each stand-in). Exits with CMD's exit code. Needs root, iproute2, snmpd, python3.
set -u
if [ "${RENSALIN_PRIVATE_NET:-}" != 1 ]; then
  [ "$(id -u)" = 0 ] || { echo "private-net.sh: needs root (unshare -n)" >&2; exit 2; }
  export RENSALIN_PRIVATE_NET=1
  exec unshare -n -m -u -- bash "$0" "$@"
fi
HERE=$(cd "$(dirname "$0")" && pwd)
export RENSALIN_TEST_SUBNET=10.77.0.0/24 RENSALIN_TEST_LOCAL=10.77.0.1 RENSALIN_TEST_PEER=10.77.0.2
MADE= HOSTS=
if [ -z "${RENSALIN_STUBS_STATE:-}" ]; then RENSALIN_STUBS_STATE=$(mktemp -d /tmp/rensalin-stubs.XXXXXX); MADE=1; fi
export RENSALIN_STUBS_STATE RENSALIN_PRINTER_JOBS=${RENSALIN_PRINTER_JOBS:-$RENSALIN_STUBS_STATE/printer}
S=$RENSALIN_STUBS_STATE
mkdir -p "$S/logs" "$S/peer/snmpd" "$S/snmpd"
PIDS=()
cleanup() {
  for p in "${PIDS[@]}"; do kill "$p" 2>/dev/null; done
  wait 2>/dev/null
  [ -n "$HOSTS" ] && umount /etc/hosts
  [ -n "$MADE" ] && rm -rf "$S"
}
trap cleanup EXIT
trap 'exit 130' INT TERM
fail() { echo "private-net.sh: $*" >&2; exit 1; }
# start NAME CMD...: runs CMD in the background, its output in logs/NAME.log
start() { local n=$1; shift; "$@" >"$S/logs/$n.log" 2>&1 & PIDS+=($!); }
ready() { for _ in $(seq 100); do grep -q "$2" "$S/logs/$1.log" 2>/dev/null && return; sleep 0.1; done; fail "$1 did not start (see $S/logs/$1.log)"; }
SNMPD=(snmpd -f -Lo -C -c snmpd.conf -I system_mib,snmp_mib,vacm_conf,vacm_vars,override,pass_persist)

ip link set lo up || fail "cannot bring lo up"
hostname rensalin-test
printf '127.0.0.1\tlocalhost\n::1\tlocalhost ip6-localhost\n%s\trensalin-test\n' "$RENSALIN_TEST_LOCAL" >"$S/hosts"
mount --bind "$S/hosts" /etc/hosts && HOSTS=1 || fail "cannot mount $S/hosts on /etc/hosts"

# the peer namespace and the veth pair
unshare -n sleep infinity & PEER=$!; PIDS+=($PEER)
while [ "$(readlink /proc/$PEER/ns/net)" = "$(readlink /proc/self/ns/net)" ]; do sleep 0.05; done
ip link add rs0 type veth peer name rs1 && ip link set rs1 netns "$PEER" || fail "cannot make the veth pair"
ip addr add "$RENSALIN_TEST_LOCAL/24" dev rs0 && ip link set rs0 up && ip route add 255.255.255.255 dev rs0
nsenter -t "$PEER" -n sh -c "ip link set lo up && ip link set rs1 address 00:50:c2:00:00:02 && ip addr add $RENSALIN_TEST_PEER/24 dev rs1 && ip addr add 10.77.0.3/24 dev rs1 && ip addr add 10.77.0.4/24 dev rs1 && ip link set rs1 up" \
  || fail "cannot set up the peer namespace"

RENSALIN_STUBS_STATE=$S/peer python3 "$HERE/snmp_pass.py" --seed && python3 "$HERE/snmp_pass.py" --seed || fail "cannot seed $S"
start snmpd env -C "$HERE" RENSALIN_STUBS_STATE="$S" SNMP_PERSISTENT_DIR="$S/snmpd" MIBS= "${SNMPD[@]}" \
  udp:127.0.0.2:161,udp:127.0.0.5:161
start clicksbox nsenter -t "$PEER" -n env RENSALIN_STUBS_STATE="$S" python3 "$HERE/clicksbox.py" 10.77.0.3
start dongle nsenter -t "$PEER" -n env RENSALIN_STUBS_STATE="$S" python3 "$HERE/clicksbox.py" 10.77.0.4 --site-code 999 --devno 1 --mac 0050C2000004
start copierweb python3 "$HERE/copierweb.py" 127.0.0.5
start printer python3 "$HERE/printer.py" 127.0.0.6
start printer-lpd python3 "$HERE/printer.py" 127.0.0.7 9101 515
start peer-snmpd nsenter -t "$PEER" -n env -C "$HERE" RENSALIN_STUBS_STATE="$S/peer" SNMP_PERSISTENT_DIR="$S/peer/snmpd" \
  MIBS= "${SNMPD[@]}" "udp:$RENSALIN_TEST_PEER:161"
start peer-clicksbox nsenter -t "$PEER" -n env RENSALIN_STUBS_STATE="$S/peer" python3 "$HERE/clicksbox.py" "$RENSALIN_TEST_PEER" \
  --bind 0.0.0.0 --devno 2 --mac 0050C2000002
for n in snmpd peer-snmpd; do ready $n 'NET-SNMP version'; done
for n in clicksbox dongle copierweb printer printer-lpd peer-clicksbox; do ready $n '^ready'; done

"${@:-bash}"
exit $?
