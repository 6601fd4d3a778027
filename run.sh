#!/usr/bin/env bash
# Starts a program of the suite (Clicks_Report, Clicks_Manager, Lizenz_Manager, CountClicks) from
# bin/Debug, with its Clicks.ini and de.lng beside it, inside the private network of the stand-ins
# (stubs/private-net.sh), under Xvfb when no display is set. Build first with ./test.sh or dotnet build.
set -euo pipefail
cd "$(dirname "$0")"
prog=$1; shift
export MONO_IOMAP=all LANG=de_DE.UTF-8 RENSALIN_OUTBOX=${RENSALIN_OUTBOX:-$PWD/outbox}
cmd=(mono "bin/Debug/$prog.exe" "$@")
[ -z "${DISPLAY:-}" ] && cmd=(xvfb-run -a "${cmd[@]}")
exec stubs/private-net.sh "${cmd[@]}"
