#!/usr/bin/env bash
# Builds all, starts the services that the tests need, runs the tests under mono and prints
# "N passed, N failed".
set -euo pipefail
cd "$(dirname "$0")"
bash build.sh
mkdir -p .run
export MONO_IOMAP=all
bash services.sh start
trap "bash services.sh stop" EXIT
status=0
# The runner runs the tests in its default AppDomain, so that none is unloaded at the end (that
# unload once hung under Mono), with the tests' App.config as its configuration.
tests=tests/PasswordPolicyCL.Tests/bin/Debug/net48
rm -rf .run/runner
cp -r ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48 .run/runner
cp $tests/PasswordPolicyCL.Tests.dll.config .run/runner/xunit.console.exe.config
mono .run/runner/xunit.console.exe $tests/PasswordPolicyCL.Tests.dll -noappdomain -xml .run/results.xml || status=$?
python3 - <<'PY'
import xml.etree.ElementTree as ET
a = ET.parse(".run/results.xml").getroot().find("assembly")
print(f"{a.get('passed')} passed, {int(a.get('failed')) + int(a.get('errors'))} failed")
PY
exit $status
