#!/usr/bin/env bash
# Builds everything, then runs each test in a process of its own: a test drives one app on the phone
# stand-in against one stand-in server, and sees no state that another test left behind.
set -uo pipefail
cd "$(dirname "$0")/.."
dotnet build GarmeNix.sln || exit 1
passed=0
failed=0
for test in $(dotnet test tests/GarmeNix.Tests/GarmeNix.Tests.csproj --no-build --list-tests | grep -E '^\s+GarmeNix\.Tests\.' | sort); do
    if dotnet test tests/GarmeNix.Tests/GarmeNix.Tests.csproj --no-build --filter "FullyQualifiedName=$test" | grep -E "Passed!|Failed!|Failed |Error Message|^\s+(timed out|Assert)"; then :; fi
    if [ "${PIPESTATUS[0]}" -eq 0 ]; then passed=$((passed + 1)); else failed=$((failed + 1)); echo "FAILED: $test"; fi
done
echo "$passed passed, $failed failed"
[ "$failed" -eq 0 ]
