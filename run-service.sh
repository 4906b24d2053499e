#!/bin/sh
# Starts the App Assist service under mono-service from the output folder (default out/), as it is installed:
# its lock file LorsaLin.AppAssistService.lock beside it holds the service's process id.
set -e
root=$(cd "$(dirname "$0")" && pwd)
cd "${1:-$root/out}"
# Program Files is "" under Mono, so the service looks for Foxit Reader under a relative name: File.Exists
# reads its backslashes as part of one file name, Process.Start turns them into folders; both lead to the stand-in.
install -D -m 755 "$root/stubs/foxit-reader.sh" 'Foxit Software/Foxit Reader/FoxitReader.exe'
ln -sf 'Foxit Software/Foxit Reader/FoxitReader.exe' 'Foxit Software\Foxit Reader\FoxitReader.exe'
exec mono-service -d:"$PWD" -l:"$PWD/LorsaLin.AppAssistService.lock" LorsaLin.AppAssistService.exe
