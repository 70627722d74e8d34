#!/bin/bash
# Sets up and starts the stand-in of the vendor's update/upload server (HTTPS 443, FTP 21 for
# updates.vendor.example / upload.vendor.example) and of the SMTP server (127.0.0.1:2525), see
# server.py. Idempotent, run as root, no stdin. A stop is: kill "$(cat /tmp/vendor/server.pid)".
#   - /etc/hosts: 127.0.0.1 updates.vendor.example upload.vendor.example (added once)
#   - CA + server certificate for both names in $PKI_DIR (default /tmp/vendor/pki, reused if there),
#     CA trusted system-wide and by Mono (update-ca-certificates -> ca-certificates-mono, cert-sync)
#   - server.py in the background: pid /tmp/vendor/server.pid, log /tmp/vendor/server.log
# Environment passed on to server.py: VENDOR_ROOT (content, default /tmp/vendor/www), UPLOAD_DIR
# (/tmp/vendor/uploads), MAIL_DIR (/tmp/vendor/mails), SMTP_PORT (2525).
set -euo pipefail

HERE="$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)"
STATE=/tmp/vendor
PKI_DIR="${PKI_DIR:-$STATE/pki}"
PIDFILE="$STATE/server.pid"
LOGFILE="$STATE/server.log"
NAMES="updates.vendor.example upload.vendor.example"
CA_NAME=vendor-standin-ca
SMTP_PORT="${SMTP_PORT:-2525}"
export VENDOR_ROOT="${VENDOR_ROOT:-$STATE/www}" UPLOAD_DIR="${UPLOAD_DIR:-$STATE/uploads}" \
       MAIL_DIR="${MAIL_DIR:-$STATE/mails}" SMTP_PORT \
       CERT_FILE="$PKI_DIR/server.crt" KEY_FILE="$PKI_DIR/server.key"

mkdir -p "$STATE" "$PKI_DIR" "$VENDOR_ROOT" "$UPLOAD_DIR" "$MAIL_DIR"
chmod 755 "$VENDOR_ROOT"

# Packages (only when missing; never while another apt run holds the lock).
if ! /usr/bin/python3 -c 'import pyftpdlib, aiosmtpd' 2>/dev/null || ! command -v openssl >/dev/null \
   || ! dpkg -s ca-certificates-mono >/dev/null 2>&1; then
    DEBIAN_FRONTEND=noninteractive apt-get install -y -o DPkg::Lock::Timeout=600 \
        python3-pyftpdlib python3-aiosmtpd openssl ca-certificates ca-certificates-mono </dev/null
fi

# Host names.
if ! grep -qE '^127\.0\.0\.1[[:space:]]+updates\.vendor\.example[[:space:]]+upload\.vendor\.example' /etc/hosts; then
    echo "127.0.0.1 $NAMES" >> /etc/hosts
fi

# CA and server certificate (made once, reused).
if [ ! -s "$PKI_DIR/ca.crt" ] || [ ! -s "$PKI_DIR/ca.key" ]; then
    openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -sha256 \
        -subj "/CN=Vendor Stand-in CA" -addext "basicConstraints=critical,CA:TRUE" \
        -addext "keyUsage=critical,keyCertSign,cRLSign" \
        -keyout "$PKI_DIR/ca.key" -out "$PKI_DIR/ca.crt" 2>/dev/null
    rm -f "$PKI_DIR/server.crt"
fi
if [ ! -s "$PKI_DIR/server.crt" ] || [ ! -s "$PKI_DIR/server.key" ]; then
    cat > "$PKI_DIR/server.ext" <<EOF
basicConstraints=CA:FALSE
keyUsage=critical,digitalSignature,keyEncipherment
extendedKeyUsage=serverAuth
subjectAltName=DNS:updates.vendor.example,DNS:upload.vendor.example
EOF
    openssl req -newkey rsa:2048 -nodes -sha256 -subj "/CN=updates.vendor.example" \
        -keyout "$PKI_DIR/server.key" -out "$PKI_DIR/server.csr" 2>/dev/null
    openssl x509 -req -in "$PKI_DIR/server.csr" -CA "$PKI_DIR/ca.crt" -CAkey "$PKI_DIR/ca.key" \
        -CAcreateserial -days 825 -sha256 -extfile "$PKI_DIR/server.ext" -out "$PKI_DIR/server.crt" 2>/dev/null
fi

# Trust the CA (system store; ca-certificates-mono's hook syncs Mono's store, cert-sync makes sure).
if ! cmp -s "$PKI_DIR/ca.crt" "/usr/local/share/ca-certificates/$CA_NAME.crt"; then
    cp "$PKI_DIR/ca.crt" "/usr/local/share/ca-certificates/$CA_NAME.crt"
    update-ca-certificates >/dev/null 2>&1
    if command -v cert-sync >/dev/null; then cert-sync --quiet /etc/ssl/certs/ca-certificates.crt >/dev/null; fi
fi

# Server (in the background, once).
port_open() { (exec 3<>"/dev/tcp/127.0.0.1/$1") 2>/dev/null; }
running() { [ -s "$PIDFILE" ] && grep -qa "server.py" "/proc/$(cat "$PIDFILE")/cmdline" 2>/dev/null; }
if running; then
    echo "vendor stand-in already running (pid $(cat "$PIDFILE"))"
else
    for p in 443 21 "$SMTP_PORT"; do
        if port_open "$p"; then echo "port $p is taken by another process" >&2; exit 1; fi
    done
    nohup /usr/bin/python3 "$HERE/server.py" </dev/null >>"$LOGFILE" 2>&1 &
    echo $! > "$PIDFILE"
    echo "vendor stand-in started (pid $!, log $LOGFILE)"
fi

for i in $(seq 1 100); do
    if port_open 443 && port_open 21 && port_open "$SMTP_PORT"; then
        echo "vendor stand-in ready: https://updates.vendor.example, ftp://updates.vendor.example," \
             "https://upload.vendor.example//ZalteTecUpload, smtp 127.0.0.1:$SMTP_PORT; content $VENDOR_ROOT"
        exit 0
    fi
    if ! running; then break; fi
    sleep 0.2
done
echo "vendor stand-in did not come up, see $LOGFILE:" >&2
tail -20 "$LOGFILE" >&2
exit 1
