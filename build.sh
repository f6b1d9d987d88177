#!/usr/bin/env bash
# Builds every part and the stand-ins in stubs/, then runs the tests under Mono.
set -euo pipefail
cd "$(dirname "$0")"

dotnet build CloseLid.sln -nologo -v quiet

# The laptop stand-in: one library, loaded under the name of each DLL it stands in for.
mkdir -p bin/native
gcc -Wall -shared -fPIC -o bin/native/liblaptop.so stubs/laptop/laptop.c
for name in user32 WMIProc CUIProcX86 NTrigSensorRotation NTrigSensorAPI powrprof; do
    ln -sf liblaptop.so "bin/native/lib$name.so"
done

state=$(mktemp -d)
export MONO_IOMAP=all MONO_REGISTRY_PATH="$state/registry" POWERCFG_SCHEMES="$state/powercfg"
export PATH="$PWD/stubs/bin:$PATH" LD_LIBRARY_PATH="$PWD/bin/native${LD_LIBRARY_PATH:+:$LD_LIBRARY_PATH}"
xvfb-run -a -s "-screen 0 1920x1080x24" \
    mono "$HOME/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" tests/bin/Tests.dll -noshadow
