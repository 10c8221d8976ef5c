#!/usr/bin/env bash
# Builds the solution and runs every test under Mono (installing Mono, libgdiplus and the DejaVu fonts
# when mono is missing); the last line printed is "N passed, N failed".
#   ./build.sh            build and test
#   ./build.sh example    build and run the example (arguments after "example" are handed on)
set -eo pipefail
cd "$(dirname "$0")"

if ! command -v mono >/dev/null 2>&1; then
    echo "Installing Mono (mono-complete, libgdiplus)..."
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq mono-complete libgdiplus fonts-dejavu-core >/dev/null
fi
export MONO_IOMAP=all

dotnet build Telvonex.sln -nologo -v q -clp:ErrorsOnly

if [ "$1" = "example" ]; then
    shift
    exec mono example/bin/Debug/Example.exe "$@"
fi

runner=$(ls "${NUGET_PACKAGES:-$HOME/.nuget/packages}"/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe)
log=$(mktemp)
set +e
mono "$runner" tests/bin/Debug/Tests.dll -noshadow -parallel none 2>&1 | tee "$log"
set -e
summary=$(grep -E "Total: [0-9]+, Errors: [0-9]+, Failed: [0-9]+, Skipped: [0-9]+" "$log" | tail -1)
rm -f "$log"
if [ -z "$summary" ]; then
    echo "0 passed, 1 failed"
    exit 1
fi
total=$(echo "$summary" | sed -E 's/.*Total: ([0-9]+).*/\1/')
errors=$(echo "$summary" | sed -E 's/.*Errors: ([0-9]+).*/\1/')
failed=$(echo "$summary" | sed -E 's/.*Failed: ([0-9]+).*/\1/')
skipped=$(echo "$summary" | sed -E 's/.*Skipped: ([0-9]+).*/\1/')
echo "$((total - failed - skipped)) passed, $((failed + errors)) failed, $skipped skipped"
[ "$((failed + errors))" -eq 0 ]
