#!/usr/bin/env bash
# Starts the updater here under Mono with the stand-ins, the way Windows and the installer would:
#   ./run-updater.sh <product> [2|checknow] [parentProcess]      e.g. ./run-updater.sh mvp checknow
# Everything the run writes (registry, user profile, ProgramData, install folder) stays in
# .run/updater, made anew each time. The update-server stand-in is served on 127.0.0.1:$PORT
# (UPDATE_SERVER=off leaves it stopped) and the shared key's UpdateServerUrl points at it.
set -euo pipefail
root=$(cd "$(dirname "$0")" && pwd)
run="$root/.run/updater"
port=${PORT:-8931}

dotnet build "$root/MVPControlPanel.sln" -v q -nologo >/dev/null
rm -rf "$run"
mkdir -p "$run/home"
export HOME="$run/home" MONO_REGISTRY_PATH="$run/registry" USERPROFILE="$run/user" PROGRAMDATA="$run/programdata" MONO_IOMAP=all
"$root/stubs/install.sh" "$run/install"

key="$HOME/.mono/registry/CurrentUser/software/synozo/belrireldriver"
mkdir -p "$key"
printf '<values>\n<value name="UpdateServerUrl"\ntype="string">http://127.0.0.1:%s/</value>\n</values>\n' "$port" > "$key/values.xml"

if [ "${UPDATE_SERVER:-on}" != "off" ]; then
    python3 -m http.server --bind 127.0.0.1 --directory "$root/stubs/update-server" "$port" >"$run/update-server.log" 2>&1 &
    server=$!
    trap 'kill $server 2>/dev/null' EXIT
fi

display=()
if [ -z "${DISPLAY:-}" ]; then display=(xvfb-run -a); fi
"${display[@]}" mono "$run/install/VeltaLin.exe" "$@"
