#!/bin/sh
# Starts the activator as a user starts it: under Mono, from its output folder, stubs/ first on PATH.
here=$(cd "$(dirname "$0")" && pwd)
"$here/stubs/hwprofile-guid"
cd "$here/XlamLicenseActivator/bin/Debug/net48" || exit 1
export MONO_IOMAP=all PATH="$here/stubs:$PATH"
if [ -n "$DISPLAY" ]; then exec mono XlamLicenseActivator.exe; else exec xvfb-run -a mono XlamLicenseActivator.exe; fi
