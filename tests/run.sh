#!/usr/bin/env bash
# Builds every assembly and runs the tests under Mono, windows on Xvfb.
set -euo pipefail
cd "$(dirname "$0")/.."
export MONO_IOMAP=all
# The database tests log in to the server that tests/db.sh starts on this machine.
export PT_DB_HOST="${PT_DB_HOST:-localhost}" PT_DB_PORT="${PT_DB_PORT:-5432}"
export PT_DB_LOGIN="${PT_DB_LOGIN:-platformtools}" PT_DB_PASSWORD="${PT_DB_PASSWORD:-platformtools}"
# mscorlib asks the loader for ole32.dll: the taskbar stand-in libole32.so is found on this path.
export LD_LIBRARY_PATH="$PWD/tests/PlatformTools.Tests/bin/Debug/net48${LD_LIBRARY_PATH:+:$LD_LIBRARY_PATH}"
dotnet build PlatformTools.slnx -nologo -v q
runner="$HOME/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
out=$(mktemp)
status=0
xvfb-run -a -s "-screen 0 1280x1024x24" mono "$runner" tests/PlatformTools.Tests/bin/Debug/net48/PlatformTools.Tests.dll -noshadow "$@" 2>&1 | tee "$out" || status=$?
summary=$(grep -E "Total: [0-9]+, Errors: [0-9]+, Failed: [0-9]+" "$out" | tail -1 || true)
rm -f "$out"
if [ -n "$summary" ]; then
  total=$(sed -E 's/.*Total: ([0-9]+).*/\1/' <<<"$summary")
  errors=$(sed -E 's/.*Errors: ([0-9]+).*/\1/' <<<"$summary")
  failed=$(sed -E 's/.*Failed: ([0-9]+).*/\1/' <<<"$summary")
  skipped=$(sed -E 's/.*Skipped: ([0-9]+).*/\1/' <<<"$summary")
  echo "$((total - failed - errors - skipped)) passed, $((failed + errors)) failed, $skipped skipped"
fi
exit $status
