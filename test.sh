#!/usr/bin/env bash
# Builds everything and runs every test: in-process, and over HTTP against the example site started on a free port,
# with the tests' own behind-the-licence page added to it for the run.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build tests/ActiveField.Tests.csproj -nologo -v quiet
cp tests/site/* example/
port=$(python3 -c 'import socket; s = socket.socket(); s.bind(("127.0.0.1", 0)); print(s.getsockname()[1])')
PORT=$port bash example/start.sh > /tmp/activefield-site.log 2>&1 &
site=$!
trap 'kill $site; wait $site; rm -f example/BehindLicence.aspx example/shades.xml' EXIT
for i in $(seq 60); do
	curl -sf -o /dev/null "http://127.0.0.1:$port/" && break
	sleep 1
done
runner=$(ls "${NUGET_PACKAGES:-$HOME/.nuget/packages}"/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe)
status=0
SITE_URL="http://127.0.0.1:$port/" mono "$runner" tests/bin/ActiveField.Tests.dll -noshadow | tee /tmp/activefield-xunit.log || status=1
(cd tests && npm install --no-audit --no-fund --silent && SITE_URL="http://127.0.0.1:$port/" node --test) || status=1
sed -n 's/.*Total: \([0-9]*\), Errors: \([0-9]*\), Failed: \([0-9]*\), Skipped: \([0-9]*\).*/echo "xunit: $((\1-\2-\3-\4)) passed, $((\2+\3)) failed, \4 skipped"/p' /tmp/activefield-xunit.log | sh
exit $status
