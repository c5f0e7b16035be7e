#!/usr/bin/env bash
# Starts the file server and the exam server stand-in if they are not running (stubs/servers.sh), then the
# exam client under Mono with the given arguments: <candidate test code> [<second-login password>],
# --auto <code1>[,<code2>...] or --checkserver. Builds first when bin/CBTClient.exe is missing.
set -u
cd "$(dirname "$0")"
[ -f bin/CBTClient.exe ] || dotnet build CBT.slnx -nologo -v q -clp:ErrorsOnly || exit 1
bash stubs/servers.sh start || exit 1
export MONO_IOMAP=all
if [ -n "${DISPLAY:-}" ]; then
  exec mono bin/CBTClient.exe "$@"
else
  exec xvfb-run -a -s "-screen 0 1280x800x24" mono bin/CBTClient.exe "$@"
fi
