#!/bin/bash
# Starts in the background (start) or stops (stop) the stand-ins of support's servers in
# servers.py. Their files lie in $STUB_DIR (default /tmp/feedback-stubs): uploads in ftp/, mail in
# the Maildir mailbox/. Its self-signed certificate is added to Mono's store for the SMTP client.
set -e
here=$(cd "$(dirname "$0")" && pwd)
dir=${STUB_DIR:-/tmp/feedback-stubs}
if [ -f "$dir/pid" ]; then
    kill "$(cat "$dir/pid")" 2>/dev/null || true
    rm -f "$dir/pid"
fi
if [ "$1" = start ]; then
    mkdir -p "$dir"
    if [ ! -f "$dir/cert.pem" ]; then
        openssl req -x509 -newkey rsa:2048 -nodes -days 365 -subj /CN=localhost \
            -addext subjectAltName=DNS:localhost -keyout "$dir/key.pem" -out "$dir/cert.pem" 2>/dev/null
        cert-sync --user "$dir/cert.pem" > /dev/null
    fi
    /usr/bin/python3 "$here/servers.py" "$dir" "$dir/cert.pem" "$dir/key.pem" > "$dir/servers.log" 2>&1 &
    echo $! > "$dir/pid"
    for i in $(seq 50); do grep -q serving "$dir/servers.log" && exit 0; sleep 0.2; done
    cat "$dir/servers.log"
    exit 1
fi
