#!/usr/bin/env bash
# Builds the whole solution and runs every test under Mono.
# Each test folder (namespace Tests.<folder>) runs in a process of its own: the plug-ins keep
# process-wide state (one host window, its control panel and layers), as in the host program.
set -euo pipefail
cd "$(dirname "$0")"
export MONO_IOMAP=all
dotnet build ScientificComputing.sln -nologo -v quiet
runner=$(ls ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe)
rm -f tests/bin/results-*.xml
status=0
for dir in tests/*/; do
    name=$(basename "$dir")
    case "$name" in bin|obj) continue ;; esac
    xvfb-run -a mono "$runner" tests/bin/Debug/Tests.dll -noshadow -namespace "Tests.$name" \
        -xml "tests/bin/results-$name.xml" "$@" || status=1
done
python3 - <<'PY'
import glob, xml.etree.ElementTree as E
t = [0, 0, 0]
for f in glob.glob('tests/bin/results-*.xml'):
    for a in E.parse(f).getroot().iter('assembly'):
        for i, k in enumerate(('passed', 'failed', 'skipped')):
            t[i] += int(a.get(k))
print(f"{t[0]} passed, {t[1]} failed, {t[2]} skipped")
PY
exit $status
