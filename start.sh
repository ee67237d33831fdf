#!/usr/bin/env bash
# Builds the suite and starts one of its programs under Mono, on the display it is given:
#   ./start.sh import
# The programs' fixed Windows paths are plain file names on Linux: they are laid out here, the
# ones beside the exe in its folder and the C:\Teltano\... ones in the working folder run/.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build AgroSuite.sln -nologo -v q >/dev/null
mkdir -p run/'C:\Teltano\AgroCAD\Data'
case "${1:-import}" in
  import)
    bin=001_AGInterfaces/bin/Debug/net48
    mkdir -p "$bin/CONFIG"
    cp 001_AGInterfaces/CONFIG/COORDINATE_SYSTEMS.txt "$bin/CONFIG\\COORDINATE_SYSTEMS.txt"
    cd run && exec mono "../$bin/AGInterfaces.exe"
    ;;
esac
