#!/bin/sh
# Builds everything, starts the printer stand-in and runs all tests under Mono (the tests start the service themselves).
set -e
root=$(cd "$(dirname "$0")/.." && pwd)
dotnet build "$root/LorsaLinAppAssist.slnx" -nologo -v:q
sh "$root/stubs/printers.sh"
runner=$(find "${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3" -path "*/net48/xunit.console.exe")
mono "$runner" "$root/out/tests/LorsaLin.AppAssist.Tests.dll" "$@"
