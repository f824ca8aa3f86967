#!/usr/bin/env bash
# Builds all, starts the services that the tests need, runs the tests under mono and prints
# "N passed, N failed".
set -euo pipefail
cd "$(dirname "$0")"
bash build.sh
runner=$(ls ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe)
mkdir -p .run
export MONO_IOMAP=all
bash services.sh start
trap "bash services.sh stop" EXIT
status=0
mono "$runner" tests/PasswordPolicyCL.Tests/bin/Debug/net48/PasswordPolicyCL.Tests.dll -noshadow -xml .run/results.xml || status=$?
python3 - <<'PY'
import xml.etree.ElementTree as ET
a = ET.parse(".run/results.xml").getroot().find("assembly")
print(f"{a.get('passed')} passed, {int(a.get('failed')) + int(a.get('errors'))} failed")
PY
exit $status
