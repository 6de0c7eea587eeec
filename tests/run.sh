#!/usr/bin/env bash
# Builds all parts and runs every test under Mono. The serial test talks to a socat
# pseudo-terminal pair, so the modem-line stand-in (stubs/ptymodem) is built and preloaded.
set -e
cd "$(dirname "$0")/.."
export MONO_IOMAP=all
mkdir -p stubs/ptymodem/bin
gcc -shared -fPIC -O2 -o stubs/ptymodem/bin/libptymodem.so stubs/ptymodem/ptymodem.c -ldl
dotnet build Galvonia.sln
LD_PRELOAD="$PWD/stubs/ptymodem/bin/libptymodem.so" dotnet test tests/Tests.csproj --no-build "$@"
