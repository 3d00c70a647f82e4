#!/usr/bin/env bash
# Installs what is missing (Mono), restores and builds every project, runs all tests under Mono and
# ends with "N passed, N failed"; exits non-zero on any failure.
set -u
cd "$(dirname "$0")/.."
bash scripts/install-mono.sh || exit 1
dotnet build BackgroundTransfer.sln -nologo -v q -clp:NoSummary || { echo "0 passed, 1 failed"; exit 1; }
runner="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
log=$(mktemp)
(cd out/Zendeza.Tests && MONO_IOMAP=all mono "$runner" Zendeza.Tests.dll -noshadow -parallel none) 2>&1 | tee "$log"
status=${PIPESTATUS[0]}
line=$(grep -E 'Total: [0-9]+' "$log" | tail -1)
total=$(sed -E 's/.*Total: ([0-9]+).*/\1/' <<<"$line"); errors=$(sed -E 's/.*Errors: ([0-9]+).*/\1/' <<<"$line")
failed=$(sed -E 's/.*Failed: ([0-9]+).*/\1/' <<<"$line"); skipped=$(sed -E 's/.*Skipped: ([0-9]+).*/\1/' <<<"$line")
if [ -z "$line" ]; then echo "0 passed, 1 failed"; exit 1; fi
bad=$((failed + errors))
echo "$((total - failed - skipped)) passed, $bad failed, $skipped skipped"
[ "$status" -eq 0 ] && [ "$bad" -eq 0 ] && [ "$total" -gt 0 ]
