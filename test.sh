#!/usr/bin/env bash
# Builds every part and runs the tests under Mono and Xvfb.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build MineTro.sln -c Debug -nologo -v q
runner="$(dotnet nuget locals global-packages --list | sed 's/^global-packages: //')xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
MONO_IOMAP=all xvfb-run -a mono "$runner" tests/MineTro.Tests/bin/Debug/net48/MineTro.Tests.dll "$@"
