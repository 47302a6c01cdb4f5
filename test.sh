#!/usr/bin/env bash
# Builds everything and runs every test.
set -eu
cd "$(dirname "$0")"
dotnet build tests/ActiveField.Tests.csproj -nologo -v quiet
runner=$(ls "${NUGET_PACKAGES:-$HOME/.nuget/packages}"/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe)
status=0
mono "$runner" tests/bin/ActiveField.Tests.dll -noshadow | tee /tmp/activefield-xunit.log || status=1
sed -n 's/.*Total: \([0-9]*\), Errors: \([0-9]*\), Failed: \([0-9]*\), Skipped: \([0-9]*\).*/echo "xunit: $((\1-\2-\3-\4)) passed, $((\2+\3)) failed, \4 skipped"/p' /tmp/activefield-xunit.log | sh
exit $status
