#!/usr/bin/env bash
# Builds the suite and starts one of its programs under Mono, on the display it is given:
#   ./start.sh import     the import program (AGInterfaces)
#   ./start.sh editor     the CAD editor (IxlaBex)
# The programs' fixed Windows paths are plain file names on Linux: they are laid out here, the
# ones beside the exe in its folder and the C:\Teltano\... ones in the working folder run/.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build AgroSuite.sln -nologo -v q >/dev/null
mkdir -p run
case "${1:-import}" in
  import)
    bin=AGInterfaces/bin/Debug/net48
    mkdir -p "$bin/CONFIG" "$bin/DLLs\\Plugins"
    cp AGInterfaces/CONFIG/COORDINATE_SYSTEMS.txt "$bin/CONFIG\\COORDINATE_SYSTEMS.txt"
    cd run && exec mono "../$bin/AGInterfaces.exe"
    ;;
  editor)
    bin=IxlaBex/bin/Debug/net48
    cd run
    mkdir -p 'C:\Teltano\AGROCAD'
    cp "../$bin/AGK_Translation_Loader.dll" 'C:\Teltano\AGENGINE\DLLs\AGK-Translation-Loader.dll'
    cp ../AGInterfaces/CONFIG/COORDINATE_SYSTEMS.txt 'C:\Teltano\AGENGINE\CONFIG\COORDINATE_SYSTEMS.txt'
    cp ../IxlaBex/CONFIG/PALETTES/arco-íris.txt 'c:\teltano\agengine\config\palettes\arco-íris.txt'
    mkdir -p 'c:\teltano\agengine\config\palettes'
    cp ../IxlaBex/CONFIG/PALETTES/arco-íris.txt 'c:\teltano\agengine\config\palettes'
    cp ../IxlaBex/CONFIG/helpidx_GF.xml 'c:\teltano\agengine\config\helpidx_GF.xml'
    cp ../IxlaBex/DWG/area_de_talhao.dwg 'C:\Teltano\AgroCAD\DWG\area_de_talhao.dwg'
    for f in LOGIN.png LOGOUT.png MENU/maximize-white-32-48.png MENU/window-restore-white-32-48.png; do
      cp "../IxlaBex/IMAGES/$f" "C:\\Teltano\\AgEngine\\IMAGES\\${f//\//\\}"
    done
    exec mono "../$bin/IxlaBex.exe"
    ;;
esac
