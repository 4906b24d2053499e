#!/bin/sh
# Stand-in for Foxit Reader (a host program): for /t "<file>" "<printer>" it hands the file to that CUPS queue.
[ "$1" = "/t" ] && [ $# -eq 3 ] || { echo "usage: /t <file> <printer>" >&2; exit 2; }
exec lp -d "$3" "$2"
