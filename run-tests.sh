#!/bin/bash
# Builds Base, ZalteTec and the tests, brings up the stand-ins (snmpd printer, vendor server, SMTP) and
# runs all tests under Mono. Needs root for the stand-ins (ports 21, 161, 443, /etc/hosts, CA store).
set -e
cd "$(dirname "$0")"
dotnet build Tests/Tests.csproj -nologo -v q
dotnet build stubs/SettingsTool/SettingsTool.csproj -nologo -v q
bash stubs/printer/start.sh
bash stubs/vendor/setup.sh
set +e
mono ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe Tests/bin/Debug/Tests.dll \
    -noshadow -appdomains denied -xml /tmp/zaltetec-tests.xml "$@"
rc=$?
python3 - <<'PY'
import xml.etree.ElementTree as ET
a = ET.parse('/tmp/zaltetec-tests.xml').getroot().find('assembly')
print('Tests: %s passed, %s failed, %s skipped' % (a.get('passed'), int(a.get('failed')) + int(a.get('errors')), a.get('skipped')))
PY
exit $rc
