#!/usr/bin/env bash
# Builds the whole solution and runs every test under Mono.
set -euo pipefail
cd "$(dirname "$0")"
export MONO_IOMAP=all
dotnet build ScientificComputing.sln -nologo -v quiet
runner=$(ls ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe)
xvfb-run -a mono "$runner" tests/bin/Debug/Tests.dll -noshadow -xml tests/bin/results.xml "$@"
python3 - <<'PY'
import xml.etree.ElementTree as E
a = E.parse('tests/bin/results.xml').getroot().find('assembly')
print(f"{a.get('passed')} passed, {a.get('failed')} failed, {a.get('skipped')} skipped")
PY
