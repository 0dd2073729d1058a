#!/usr/bin/env bash
# Starts (or stops) the site: fastcgi-mono-server4 behind Apache on 127.0.0.1.
#   bash run.sh [start|stop]
# Settings: PORT (default 8080), FCGI_PORT (default 9000), SITE (the site folder, default ./site),
# RUN_DIR (Apache's config, PIDs and logs, default ./run).
set -eu
cd "$(dirname "$0")"
PORT=${PORT:-8080}
FCGI_PORT=${FCGI_PORT:-9000}
SITE=$(realpath "${SITE:-site}")
mkdir -p "${RUN_DIR:-run}"
RUN_DIR=$(realpath "${RUN_DIR:-run}")

stop() {
    if [ -f "$RUN_DIR/apache.pid" ]; then
        if apache2 -f "$RUN_DIR/apache.conf" -k stop; then
            while [ -f "$RUN_DIR/apache.pid" ]; do sleep 0.2; done
        fi
        rm -f "$RUN_DIR/apache.pid"
    fi
    if [ -f "$RUN_DIR/fastcgi.pid" ]; then
        pid=$(cat "$RUN_DIR/fastcgi.pid")
        kill "$pid" 2>/dev/null || true
        for _ in $(seq 1 50); do kill -0 "$pid" 2>/dev/null && sleep 0.2; done
        kill -9 "$pid" 2>/dev/null || true
        rm -f "$RUN_DIR/fastcgi.pid"
    fi
}

if [ "${1:-start}" = stop ]; then
    stop
    exit 0
fi

[ -f "$SITE/bin/JALDERO.dll" ] || dotnet build JALDERO.sln
mkdir -p "$SITE/upload" "$SITE/Upload" "$SITE/Content/uploads" "$SITE/Scripts/AppJs"
stop

user=""
[ "$(id -u)" = 0 ] && user="User www-data
Group www-data"
cat > "$RUN_DIR/apache.conf" <<CONF
ServerRoot "$RUN_DIR"
ServerName 127.0.0.1
Listen 127.0.0.1:$PORT
PidFile "$RUN_DIR/apache.pid"
ErrorLog "$RUN_DIR/apache-error.log"
DefaultRuntimeDir "$RUN_DIR"
$user
LoadModule mpm_prefork_module /usr/lib/apache2/modules/mod_mpm_prefork.so
LoadModule authz_core_module /usr/lib/apache2/modules/mod_authz_core.so
LoadModule proxy_module /usr/lib/apache2/modules/mod_proxy.so
LoadModule proxy_fcgi_module /usr/lib/apache2/modules/mod_proxy_fcgi.so
ProxyPass / fcgi://127.0.0.1:$FCGI_PORT/
CONF

nohup fastcgi-mono-server4 /applications=/:"$SITE" /socket=tcp:127.0.0.1:$FCGI_PORT > "$RUN_DIR/fastcgi.log" 2>&1 &
echo $! > "$RUN_DIR/fastcgi.pid"
apache2 -f "$RUN_DIR/apache.conf" -k start

for _ in $(seq 1 60); do
    if [ "$(curl -s -o /dev/null -w '%{http_code}' "http://127.0.0.1:$PORT/Login.aspx")" = 200 ]; then
        echo "JALDERO is running at http://127.0.0.1:$PORT/Login.aspx"
        exit 0
    fi
    sleep 1
done
echo "the site did not answer; see $RUN_DIR" >&2
exit 1
