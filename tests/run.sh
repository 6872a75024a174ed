#!/usr/bin/env bash
# Builds everything and runs all tests under Mono and Xvfb, with the pty shim preloaded.
set -e
cd "$(dirname "$0")/.."
dotnet build tests/E8conf101.Tests.csproj -o build/tests -v q -nologo
gcc -shared -fPIC -o build/ptyshim.so stubs/ptyshim.c -ldl
runner=$(ls "${NUGET_PACKAGES:-$HOME/.nuget/packages}"/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe)
cd build/tests
LD_PRELOAD="$PWD/../ptyshim.so" xvfb-run -a -s "-screen 0 1024x768x24" \
  mono "$runner" E8conf101.Tests.dll -noappdomain -parallel none -xml results.xml
