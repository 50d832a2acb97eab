#!/usr/bin/env bash
# Builds every project and runs every test project under tests/ with the xunit console runner
# under Mono (inside Xvfb, as some tests make windows). Prints "N passed, N failed" at the end.
set -uo pipefail
cd "$(dirname "$0")"
export MONO_IOMAP=all
# Mono finds CoCreateInstance of the COM stand-ins in stubs/win32/libole32.so.
export LD_LIBRARY_PATH="$PWD/stubs/win32${LD_LIBRARY_PATH:+:$LD_LIBRARY_PATH}"

dotnet build DalroTo.sln -nologo -v q || exit 1

packages=$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')
runner="$packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"

# The tests run on a scratch registry (HKLM) and a scratch home (HKCU), never the machine's.
scratch=$(mktemp -d)
export MONO_REGISTRY_PATH="$scratch/registry"
mkdir -p "$scratch/home"

passed=0; failed=0; status=0
for dll in tests/*Tests/bin/Debug/net48/*Tests.dll; do
  log=$(mktemp)
  HOME="$scratch/home" xvfb-run -a mono "$runner" "$dll" -noshadow 2>&1 | tee "$log"
  [ "${PIPESTATUS[0]}" -eq 0 ] || status=1
  summary=$(grep -E "Total: [0-9]+" "$log" | tail -n 1)
  total=$(sed -E 's/.*Total: ([0-9]+).*/\1/' <<<"$summary")
  errors=$(sed -E 's/.*Errors: ([0-9]+).*/\1/' <<<"$summary")
  fails=$(sed -E 's/.*Failed: ([0-9]+).*/\1/' <<<"$summary")
  skipped=$(sed -E 's/.*Skipped: ([0-9]+).*/\1/' <<<"$summary")
  if [ -z "$summary" ]; then status=1; failed=$((failed + 1)); else
    passed=$((passed + total - fails - skipped)); failed=$((failed + fails + errors)); fi
  rm -f "$log"
done
rm -rf "$scratch"
echo "$passed passed, $failed failed"
[ "$failed" -eq 0 ] || status=1
exit $status
