#!/bin/sh
# Seeds Mono's registry files with what a Windows exam PC holds, pointing at the stand-ins in stubs/:
# App Paths for the exam applications, a Python 3 install, the machine's MachineGuid and the WebView2
# runtime. CurrentUser goes to ~/.mono/registry; LocalMachine to $MONO_REGISTRY_PATH or
# /etc/mono/registry (needs root). Run it again after moving the checkout.
# With a folder argument it also makes that folder a working directory for Setup: Mono checks
# Setup's System32\WindowsPowerShell\v1.0\powershell.exe under that literal name but runs it with
# the backslashes turned into folders, so the PowerShell stand-in is placed under both.
set -e
stubs=$(cd "$(dirname "$0")" && pwd)
user="$HOME/.mono/registry/CurrentUser/software"
machine="${MONO_REGISTRY_PATH:-/etc/mono/registry}/LocalMachine/software"
# value KEYDIR NAME VALUE...: writes a key's values.xml with string values (name "" is the default).
value() {
  dir=$1; shift; mkdir -p "$dir"
  { echo '<values>'
    while [ $# -gt 1 ]; do
      printf '<value name="%s"\ntype="string">%s</value>\n' "$1" "$(printf '%s' "$2" | sed 's/&/\&amp;/g; s/</\&lt;/g; s/>/\&gt;/g')"
      shift 2
    done
    echo '</values>'; } > "$dir/values.xml"
}
for exe in wps.exe et.exe wpp.exe Photoshop.exe pycharm64.exe navicat.exe msedge.exe devcpp.exe; do
  value "$user/microsoft/windows/currentversion/app paths/$(echo $exe | tr A-Z a-z)" "" "$stubs/host/$exe"
done
version=$(/usr/bin/python3 -c 'import sys; print("%d.%d" % sys.version_info[:2])')
value "$user/python/pythoncore/$version/installpath" "" "$stubs/runtime/" ExecutablePath "$stubs/runtime/python.exe"
# MachineGuid is made once per machine and kept from then on.
grep -qs 'name="MachineGuid"' "$machine/microsoft/cryptography/values.xml" ||
  value "$machine/microsoft/cryptography" MachineGuid "$(cat /proc/sys/kernel/random/uuid)"
"$stubs/webview2.exe" /silent /install
if [ -n "$1" ]; then
  mkdir -p "$1/System32/WindowsPowerShell/v1.0"
  cp "$stubs/powershell.exe" "$1/System32/WindowsPowerShell/v1.0/"
  ln -sf System32/WindowsPowerShell/v1.0/powershell.exe "$1/System32\\WindowsPowerShell\\v1.0\\powershell.exe"
fi
