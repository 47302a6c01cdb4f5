#!/usr/bin/env bash
# Builds ActiveField and starts the example site on http://127.0.0.1:${PORT:-8080}/ (nginx, pages by fastcgi-mono-server4).
set -eu
site=$(cd "$(dirname "$0")" && pwd)
dotnet build "$site/../src/ActiveField.csproj" -nologo -v quiet
run=$(mktemp -d)
trap 'kill $(jobs -p) 2>/dev/null; rm -rf "$run"' EXIT
trap 'exit 0' INT TERM
sed -e "s|@PORT@|${PORT:-8080}|" -e "s|@SITE@|$site|" -e "s|@RUN@|$run|" -e "s|@USER@|$(id -un) $(id -gn)|" "$site/nginx.conf" > "$run/nginx.conf"
fastcgi-mono-server4 /applications=/:"$site" /socket=unix:"$run/fastcgi.sock" &
nginx -p "$run" -c "$run/nginx.conf" -g 'daemon off;' &
echo "ActiveField example: http://127.0.0.1:${PORT:-8080}/"
wait
