#!/bin/sh
# Starts the program with the stand-in printer answering and the search pointed at this machine.
set -e
cd "$(dirname "$0")/.."
dotnet build src
dotnet build stubs
sed -i 's/255\.255\.255\.255/127.255.255.255/' src/bin/Debug/net48/Network_Configrator.exe.config
dotnet stubs/bin/Debug/net10.0/PrinterStub.dll "${1:-Stand-in printer}" &
trap 'kill $!' EXIT
mono src/bin/Debug/net48/Network_Configrator.exe
