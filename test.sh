#!/bin/sh
# Installs what is missing from Debian's packages, builds everything and runs all the tests.
set -e
cd "$(dirname "$0")"
packages="mono-devel libmono-system-windows-forms4.0-cil xvfb xauth"
dpkg -s $packages >/dev/null 2>&1 || { apt-get update && apt-get install -y $packages; }
dotnet build XlamLicense.slnx
stubs/hwprofile-guid
# A fresh HOME: the tests touch no real licence and no real trial state.
HOME=$(mktemp -d) MONO_IOMAP=all PATH="$PWD/stubs:$PATH" xvfb-run -a dotnet test XlamLicense.slnx --no-build
