#!/bin/sh
# Stand-in for the lab's printers: CUPS queues whose device is a socket on this machine, where socat stores
# every job it receives as a file in one folder per printer.
# Usage: printers.sh [NAME:PORT ...]   (default LabPrinter:9101 BarcodePrinter:9102; jobs under $PRINTER_JOBS)
set -e
jobs="${PRINTER_JOBS:-/tmp/appassist-printers}"
[ $# -gt 0 ] || set -- LabPrinter:9101 BarcodePrinter:9102
lpstat -r | grep -q "is running" || cupsd
for i in 1 2 3 4 5 6 7 8 9 10; do lpstat -r | grep -q "is running" && break; sleep 1; done
for printer in "$@"; do
  name="${printer%%:*}" port="${printer##*:}"
  mkdir -p "$jobs/$name"
  lpadmin -p "$name" -E -v "socket://127.0.0.1:$port"
  pgrep -f "TCP-LISTEN:$port," >/dev/null || setsid socat -u "TCP-LISTEN:$port,bind=127.0.0.1,reuseaddr,fork" \
    SYSTEM:"f='$jobs/$name/job-'\$(date +%s%N); cat > \$f.part && mv \$f.part \$f" </dev/null >/dev/null 2>&1 &
done
echo "printers: $* (jobs under $jobs)"
