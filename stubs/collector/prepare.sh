#!/bin/bash
# Lays out what the collector finds where MelveNia and the vendor have done their part, for the
# stand-ins: the install folder DIR (ArgosConfig/settings.txt from settings.xml, Mibs, the manager's
# folder ArgosManager with its version.txt), the manager in the service table, the .NET version in
# Mono's registry, and the vendor stand-in's content (MIB listing and file, the manager's version files
# and update, the command file). Needs stubs/SettingsTool built.  Usage: prepare.sh DIR
set -e
here="$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)"
dir="$1"
vendor="${VENDOR_ROOT:-/tmp/vendor/www}"
table="${SERVICE_TABLE:-/tmp/servicetable}"
tool="mono $here/../SettingsTool/bin/Debug/SettingsTool.exe"

mkdir -p "$dir/ArgosConfig" "$dir/Mibs" "$dir/ArgosManager" "$table" "$vendor/Mibs" "$vendor/ArgosManagerUpdates/V3"
$tool settings "$here/settings.xml" "$dir/ArgosConfig/settings.txt"
printf '1.0.0.0' > "$dir/ArgosManager/version.txt"
printf 'Manager 1.0.0.0' > "$dir/ArgosManager/ArgosManager.exe"
echo Running > "$table/ArgosManager"
csharp -e 'Microsoft.Win32.Registry.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full", "Version", "4.8.09032");' >/dev/null

$tool mib "$here/printer400.xml" "$vendor/Mibs/printer400.mib"
printf 'printer400.mib\t%s\n' "$(date '+%d.%m.%Y %H:%M:%S')" > "$vendor/mibListing.txt"
updates="$vendor/ArgosManagerUpdates/V3"
printf '// ArgosManager\n1.1.0.0\n' > "$updates/aktuelleVersion.txt"
printf '// ausgewaehlte Kunden\n1.2.0.0\tAndererKunde\n' > "$updates/aktuelleVersionNurAusgewaehlte.txt"
printf '4.8.0' > "$updates/aktuelleVersionDotNetFramework.txt"
/usr/bin/python3 -c 'import sys, zipfile
z = zipfile.ZipFile(sys.argv[1], "w")
z.writestr("version.txt", "1.1.0.0"); z.writestr("ArgosManager.exe", "Manager 1.1.0.0"); z.close()' "$updates/managerUpdate.deploy"
printf '1\r\nRESTART_COLLECTOR\t\tMusterkunde\tc0000001\r\nSET_IPRANGE\t127.0.0.2;127.0.0.3;127.0.0.4\tMusterkunde\tc0000002\r\nGET_WALK\t127.0.0.2\tMusterkunde\tc0000003\r\nGET_WALK\t127.0.0.2\tAndererKunde\tc0000004\r\n' > "$vendor/collectorBefehle.txt"
