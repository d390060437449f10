#!/bin/bash
# Serves the sample site on 127.0.0.1: Mono's ASP.NET in fastcgi-mono-server4, behind nginx.
# PORT (default 8080) and SITE (default ../src, built with dotnet build) can be set.
here=$(cd "$(dirname "$0")" && pwd)
PORT=${PORT:-8080}
SITE=$(cd "${SITE:-$here/../src}" && pwd)
RUN=$(mktemp -d)
sed -e "s|@PORT@|$PORT|g" -e "s|@RUN@|$RUN|g" -e "s|@SITE@|$SITE|g" -e "s|@USER@|$(id -un) $(id -gn)|g" "$here/nginx.conf" > "$RUN/nginx.conf"

fastcgi-mono-server4 /applications=/:"$SITE" /socket=unix:"$RUN/mono.sock" &
mono_pid=$!
nginx -c "$RUN/nginx.conf" &
nginx_pid=$!
trap 'kill $mono_pid $nginx_pid 2>/dev/null; wait; rm -rf "$RUN"' EXIT INT TERM
echo "Serving $SITE on http://127.0.0.1:$PORT/"
wait -n
