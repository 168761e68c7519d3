#!/usr/bin/env bash
# Builds if needed, starts the stand-ins (logger web service, Skype client) and the program under Mono.
set -e
cd "$(dirname "$0")"
root=$(pwd)
[ -f src/bin/Debug/net48/ZaldaVel.exe ] || dotnet build src/ZaldaVel.csproj
[ -f stubs/LoggerService/bin/Debug/net48/LoggerService.exe ] || dotnet build stubs/LoggerService/LoggerService.csproj
mkdir -p stubs/Skype/bin
[ -x stubs/Skype/bin/Skype ] || cc -o stubs/Skype/bin/Skype stubs/Skype/Skype.c
# SkypeApplicationInfo reads HKCU\Software\Skype\Phone\SkypePath; Mono keeps HKCU in this folder.
key=~/.mono/registry/CurrentUser/software/skype/phone
mkdir -p $key
echo "<values><value name=\"SkypePath\" type=\"string\">$root/stubs/Skype/bin/Skype</value></values>" > $key/values.xml
export SKYPE4COM_DATA=${SKYPE4COM_DATA:-$root/stubs/SKYPE4COMLib/SkypeData.xml}
export MONO_IOMAP=all
mono stubs/LoggerService/bin/Debug/net48/LoggerService.exe 8731 &
logger=$!
trap 'kill $logger; pkill -x Skype || true' EXIT
if [ -n "$DISPLAY" ]; then mono src/bin/Debug/net48/ZaldaVel.exe; else xvfb-run -a mono src/bin/Debug/net48/ZaldaVel.exe; fi
