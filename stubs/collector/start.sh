#!/bin/bash
# Starts the collector here: builds, brings up the stand-ins (printer snmpd and web pages, vendor server,
# SMTP, the service table with ArgosManager), lays out the install folder (default /tmp/zaltetec) and runs
# ZalteTec.exe under mono-service in the foreground until it is stopped. Run as root.
set -e
here="$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)"
root="$here/../.."
dir="${ZALTETEC_DIR:-/tmp/zaltetec}"
dotnet build "$root/projects/ZalteTec/ZalteTec.csproj" -nologo -v q
dotnet build "$root/stubs/SettingsTool/SettingsTool.csproj" -nologo -v q
bash "$root/stubs/printer/start.sh"
bash "$root/stubs/vendor/setup.sh"
rm -rf "$dir"
mkdir -p "$dir"
cp -r "$root/projects/ZalteTec/bin/Debug/." "$dir/"
bash "$here/prepare.sh" "$dir"
cd "$dir"
echo "ZalteTec runs in $dir (log: $dir/logs); stop it with Ctrl-C or: kill \$(cat $dir/zaltetec.lock)"
exec mono-service --no-daemon -l:"$dir/zaltetec.lock" ZalteTec.exe
