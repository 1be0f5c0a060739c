#!/usr/bin/env bash
# Builds every part and runs the tests under Mono and Xvfb.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build MineTro.sln -c Debug -nologo -v q
runner="$(dotnet nuget locals global-packages --list | sed 's/^global-packages: //')xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
log=$(mktemp)
status=0
# the tests' settings, styles and templates go to a folder of their own, not the user's
home=$(mktemp -d)
export XDG_DATA_HOME="$home/data" XDG_CONFIG_HOME="$home/config"
# a run that hangs is stopped after 15 minutes and counts as a failure
MONO_IOMAP=all xvfb-run -a timeout -k 10 900 mono "$runner" tests/MineTro.Tests/bin/Debug/net48/MineTro.Tests.dll "$@" | tee "$log" || status=$?
if [ "$status" -eq 124 ] || [ "$status" -eq 137 ]; then echo "The test run did not end within 15 minutes and was stopped." >&2; fi
# the summary as a plain closing line: "N passed, N failed"
sed -n 's/.*Total: \([0-9]*\), Errors: \([0-9]*\), Failed: \([0-9]*\), Skipped: \([0-9]*\).*/\1 \2 \3 \4/p' "$log" \
  | awk '{ printf "%d passed, %d failed, %d skipped\n", $1-$2-$3-$4, $2+$3, $4 }'
rm -rf "$log" "$home"
exit $status
