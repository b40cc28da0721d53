#!/bin/sh
# Builds everything and runs all the tests under Mono with a virtual display.
set -e
cd "$(dirname "$0")"
xvfb-run -a dotnet test VIDaaS.sln
