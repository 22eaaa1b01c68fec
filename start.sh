#!/usr/bin/env bash
# Builds the site and serves it on 127.0.0.1:$PORT (default 8080): nginx in front of
# fastcgi-mono-server4. Stop it with Ctrl-C.
set -e
cd "$(dirname "$0")"
PORT=${PORT:-8080}
site=$PWD/src
run=$PWD/.run/$PORT
dotnet build src/SelriFen.csproj -nologo -v q
rm -rf "$run" && mkdir -p "$run"
sed -e "s|@PORT@|$PORT|g; s|@RUN@|$run|g; s|@SITE@|$site|g" conf/nginx.conf > "$run/nginx.conf"
trap 'kill $(jobs -p) 2>/dev/null' EXIT
trap exit INT TERM
nginx -p "$run" -c "$run/nginx.conf" -e "$run/error.log" &
(umask 0; exec fastcgi-mono-server4 /applications=/:"$site" /socket=unix /filename="$run/fastcgi.sock") &
wait -n
