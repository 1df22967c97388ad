#!/usr/bin/env bash
# Installer stand-in: does on this machine what the Windows installer does for the program.
#  - HKLM SOFTWARE\SynoZo\BelrirelDriver\InstallDirectory names the install folder (written into
#    Mono's registry store under $MONO_REGISTRY_PATH);
#  - the install folder gets the tray icons (blank placeholders) and, unless --no-power is given,
#    the BelrirelGPM.dll marker whose presence turns the power feature on;
#  - the install folder gets the updater (the VeltaLin build, when there is one);
#  - %PROGRAMDATA%\Lucidlogix receives the default config files.
# Usage: MONO_REGISTRY_PATH=... PROGRAMDATA=... stubs/install.sh <install folder> [--no-power]
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
install_dir=$(mkdir -p "$1" && cd "$1" && pwd)

mkdir -p "$install_dir/Images/TrayIcons"
for product in on off; do
    for problem in on off; do
        for power in on off; do
            cp "$here/blank.ico" "$install_dir/Images/TrayIcons/Main_${product}_Problem_${problem}_Power_${power}.ico"
        done
    done
done
if [ "${2:-}" != "--no-power" ]; then
    touch "$install_dir/BelrirelGPM.dll"
fi

updater_build="$here/../004_VeltaLin/bin/${CONFIGURATION:-Debug}/net48"
if [ -d "$updater_build" ]; then
    cp -r "$updater_build/." "$install_dir/"
fi

key_dir="$MONO_REGISTRY_PATH/LocalMachine/software/synozo/belrireldriver"
mkdir -p "$key_dir"
cat > "$key_dir/values.xml" <<XML
<values>
<value name="InstallDirectory"
type="string">$install_dir</value>
</values>
XML

mkdir -p "$PROGRAMDATA/Lucidlogix"
cp "$here/../002_common/config/"* "$PROGRAMDATA/Lucidlogix/"
