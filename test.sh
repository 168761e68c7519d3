#!/usr/bin/env bash
# Installs what is missing (Mono, its Windows Forms and web-service libraries, Xvfb), builds and runs the tests.
set -e
cd "$(dirname "$0")"
packages="mono-devel libmono-system-windows-forms4.0-cil libmono-system-web-services4.0-cil xvfb"
dpkg -s $packages >/dev/null 2>&1 || { apt-get update && DEBIAN_FRONTEND=noninteractive apt-get install -y $packages; }
mkdir -p stubs/Skype/bin
cc -o stubs/Skype/bin/Skype stubs/Skype/Skype.c
dotnet build tests/ZaldaVel.Tests.csproj
nuget=$(dotnet nuget locals global-packages -l | sed 's/^[^:]*: //')
MONO_IOMAP=all xvfb-run -a mono "$nuget/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe" tests/bin/Debug/net48/ZaldaVel.Tests.dll
