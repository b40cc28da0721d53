#!/bin/sh
# Builds everything, starts the stand-ins (stubs/), runs all the tests under Mono with a virtual display, stops the stand-ins.
set -e
cd "$(dirname "$0")"
dotnet build stubs/Servidor/Servidor.csproj -v q -nologo
dotnet build VIDaaS.sln -v q -nologo
# the tests start from an empty local base (LiteDB files the test host writes beside its folder)
rm -f tests/bin/Debug/*VIDaaSConnect001* tests/bin/Debug/*ViDaaSConnect.db*
(cd stubs/Servidor && exec dotnet bin/Debug/net10.0/Servidor.dll) > stubs/Servidor/servidor.log 2>&1 &
SERVIDOR=$!
trap 'kill $SERVIDOR 2>/dev/null || true' EXIT
for i in $(seq 1 150); do curl -s -o /dev/null http://127.0.0.1:5080/ && break; sleep 0.2; done
# the crypt32 stand-in (libcrypt32.so) is built beside the test assembly; the test host loads it from there
LD_LIBRARY_PATH="$PWD/tests/bin/Debug/net48" xvfb-run -a dotnet test VIDaaS.sln --no-build -- RunConfiguration.TestSessionTimeout=900000
