#!/usr/bin/env bash
# Builds everything, installs the snap-in with installutil and opens it in the console stand-in.
# The stand-ins' data (stubs/data) is copied to a scratch folder first and the run uses a scratch
# registry there, so a run never changes the repository or the machine's registry.
set -euo pipefail
cd "$(dirname "$0")"
export MONO_IOMAP=all
# Mono finds CoCreateInstance of the COM stand-ins in stubs/win32/libole32.so.
export LD_LIBRARY_PATH="$PWD/stubs/win32${LD_LIBRARY_PATH:+:$LD_LIBRARY_PATH}"

dotnet build DalroTo.sln -nologo -v q >/dev/null

run=$(mktemp -d)
cp -r stubs/data "$run/data"
export DALROTO_STUB_DATA="$run/data"
# The sample machine registry (stubs/data/registry: the settings the pages keep) starts the run's registry.
cp -r stubs/data/registry "$run/registry"
export MONO_REGISTRY_PATH="$run/registry"
echo "Stand-in data and registry of this run: $run"

# The SQL Server stand-in serves the tracking page's searches on 127.0.0.1 while the console runs.
mono stubs/SqlServer/bin/Debug/net48/SqlServer.exe >"$run/sqlserver.log" 2>&1 &
sql=$!
trap 'kill $sql 2>/dev/null' EXIT

mono /usr/lib/mono/4.5/installutil.exe 002_DalroTo/bin/Debug/net48/EVTANEX.dll >/dev/null

# The console runs in the run's folder, so relative paths (e.g. the sample job folder C:\PrintJobs) land there.
host=(mono "$PWD/stubs/ConsoleHost/bin/Debug/net48/ConsoleHost.exe" "$PWD/002_DalroTo/bin/Debug/net48/EVTANEX.dll")
cd "$run"
if [ -n "${DISPLAY:-}" ]; then "${host[@]}"; else xvfb-run -a "${host[@]}"; fi
