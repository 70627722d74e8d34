#!/bin/bash
# Starts the printer stand-in (Debian's snmpd with snmpd.conf next to this script) in the
# background, answering on udp 127.0.0.2/.3/.4:161, and web.py (the web pages) on their port 80. Idempotent: does nothing if it already runs.
# State lives in $PRINTER_DIR (default /tmp/printer-snmpd): pid file, log, persistent dir (wiped
# on each fresh start, so no stale users or keys interfere). Exits non-zero if snmpd does not
# answer within a few seconds. Stop it with: kill "$(cat /tmp/printer-snmpd/snmpd.pid)"
set -u
here="$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)"
dir="${PRINTER_DIR:-/tmp/printer-snmpd}"
pidfile="$dir/snmpd.pid"

answers() {
    snmpget -v1 -c public -t 1 -r 0 -Oqv 127.0.0.2 1.3.6.1.2.1.1.1.0 2>/dev/null | grep -q "Office Printer 400"
}

# The printers' web pages (web.py) on port 80 of the same addresses.
webpid="$dir/web.pid"
mkdir -p "$dir"
if ! { [ -s "$webpid" ] && kill -0 "$(cat "$webpid")" 2>/dev/null; }; then
    /usr/bin/python3 "$here/web.py" 127.0.0.2 127.0.0.3 127.0.0.4 >"$dir/web.log" 2>&1 &
    echo $! > "$webpid"
fi

if [ -s "$pidfile" ] && kill -0 "$(cat "$pidfile")" 2>/dev/null && answers; then
    echo "printer snmpd already running (pid $(cat "$pidfile"))"
    exit 0
fi
if [ -s "$pidfile" ] && kill -0 "$(cat "$pidfile")" 2>/dev/null; then
    kill "$(cat "$pidfile")"; sleep 1   # ours, but not answering: restart it
fi

command -v snmpd >/dev/null || { echo "snmpd is not installed (apt-get install -y snmpd snmp)" >&2; exit 1; }
rm -rf "$dir/persist"
mkdir -p "$dir/persist"
# No MIB files are needed (all OIDs are numeric); MIBS/MIBDIRS keep snmpd from loading any.
SNMP_PERSISTENT_DIR="$dir/persist" MIBS= MIBDIRS=/nonexistent \
    snmpd -C -c "$here/snmpd.conf" -p "$pidfile" -Lf "$dir/snmpd.log" || { echo "snmpd failed, see $dir/snmpd.log" >&2; exit 1; }

for _ in $(seq 1 8); do
    if answers; then echo "printer snmpd running (pid $(cat "$pidfile"))"; exit 0; fi
    sleep 0.25
done
echo "printer snmpd does not answer on 127.0.0.2:161, see $dir/snmpd.log" >&2
[ -s "$pidfile" ] && kill "$(cat "$pidfile")" 2>/dev/null
exit 1
