#!/usr/bin/env bash
# The part of run.sh that runs inside the private network namespace, with MariaDB (mariadb.sh) up meanwhile.
set -u
cd "$(dirname "$0")"
export MONO_IOMAP=all
db=$(bash mariadb.sh start) || { echo "0 passed, 1 failed"; exit 1; }
trap 'bash mariadb.sh stop "$db"' EXIT
OUT=bin/Debug
rm -f "$OUT/results.xml"
xvfb-run -a mono "$OUT/xunit.console.exe" "$OUT/Intercom.Tests.dll" -parallel none -noshadow -appdomains denied -xml "$OUT/results.xml" "$@"
rc=$?
python3 - "$OUT/results.xml" <<'PY'
import sys, xml.etree.ElementTree as ET
try:
    a = ET.parse(sys.argv[1]).getroot().find("assembly")
    print(f"{a.get('passed')} passed, {int(a.get('failed')) + int(a.get('errors', '0'))} failed")
except Exception as e:
    print("0 passed, 1 failed"); sys.exit(1)
PY
exit $rc
