#!/usr/bin/env bash
# Restores and builds the suite, then runs every test under Mono inside the private network
# of the stand-ins (stubs/private-net.sh), and prints the closing line "N passed, N failed".
set -euo pipefail
cd "$(dirname "$0")"
dotnet build RENSALIN.sln -c Debug -nologo -v q
export MONO_IOMAP=all LANG=de_DE.UTF-8
runner=$(ls ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe)
mkdir -p test-results
rm -f test-results/results.xml
cmd=(mono "$runner" bin/Debug/RENSALIN.Tests.dll -noshadow -parallel none -xml test-results/results.xml "$@")
[ -z "${DISPLAY:-}" ] && cmd=(xvfb-run -a -s "-screen 0 1280x1024x24" "${cmd[@]}")
rc=0
stubs/private-net.sh "${cmd[@]}" || rc=$?
python3 - <<'PY'
import xml.etree.ElementTree as ET
r = ET.parse("test-results/results.xml").getroot()
p = sum(int(a.get("passed", 0)) for a in r.iter("assembly"))
f = sum(int(a.get("failed", 0)) + int(a.get("errors", 0) or 0) for a in r.iter("assembly"))
s = sum(int(a.get("skipped", 0)) for a in r.iter("assembly"))
print("%d passed, %d failed, %d skipped" % (p, f, s))
PY
exit $rc
