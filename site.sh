#!/bin/bash
# ALVENEX on this machine: bash site.sh start | stop | test
#   start: builds, starts MariaDB (data in run/db; database, user and db/schema.sql on first
#          start), the push service stand-in, fastcgi-mono-server4 and nginx on 127.0.0.1.
#   stop:  ends what start started, by the process ids it recorded in run/.
#   test:  start, dotnet test (the month cache's test once more under faketime), stop; exits
#          non-zero when a test fails.
# Ports: ALVENEX_WEB_PORT (8080), ALVENEX_FCGI_PORT (9000), ALVENEX_DB_PORT (3307),
# ALVENEX_PUSH_PORT (8091); other values than these are written into src/ALVENEX/Web.config.
set -e
ROOT="$(cd "$(dirname "$0")" && pwd)"
RUN="$ROOT/run"
WEBROOT="$ROOT/src/ALVENEX"
WEB_PORT="${ALVENEX_WEB_PORT:-8080}"
FCGI_PORT="${ALVENEX_FCGI_PORT:-9000}"
DB_PORT="${ALVENEX_DB_PORT:-3307}"
PUSH_PORT="${ALVENEX_PUSH_PORT:-8091}"
export MONO_IOMAP=all

wait_for() { # wait_for SECONDS COMMAND...
  local n=$(( $1 * 5 )); shift
  until "$@" >/dev/null 2>&1; do n=$((n - 1)); [ "$n" -gt 0 ] || return 1; sleep 0.2; done
}

setting() { # the appSettings value of key $1 in Web.config
  sed -n "s/.*key=\"$1\" value=\"\([^\"]*\)\".*/\1/p" "$WEBROOT/Web.config"
}

start() {
  mkdir -p "$RUN"
  sed -i -e "s/port=[0-9]*;database/port=$DB_PORT;database/" -e "s#http://127.0.0.1:[0-9]*/v2#http://127.0.0.1:$PUSH_PORT/v2#" "$WEBROOT/Web.config"
  dotnet build "$ROOT/src/ALVENEX.csproj" -nologo -v q
  dotnet build "$ROOT/stubs/GeTuiStub/GeTuiStub.csproj" -nologo -v q
  local first=0
  if [ ! -d "$RUN/db/mysql" ]; then
    first=1
    mariadb-install-db --no-defaults --user="$(id -un)" --datadir="$RUN/db" --lower-case-table-names=1 > "$RUN/install-db.log"
  fi
  mariadbd --no-defaults --user="$(id -un)" --datadir="$RUN/db" --socket="$RUN/mysql.sock" \
    --port="$DB_PORT" --bind-address=127.0.0.1 --pid-file="$RUN/mariadb.pid" --log-error="$RUN/mariadb.err" \
    --lower-case-table-names=1 --character-set-server=utf8mb4 --sql-mode=NO_ENGINE_SUBSTITUTION &
  echo $! > "$RUN/mariadb.pid.started"
  wait_for 60 mariadb --no-defaults -S "$RUN/mysql.sock" -uroot -e "select 1" || { cat "$RUN/mariadb.err"; exit 1; }
  if [ "$first" = 1 ]; then
    mariadb --no-defaults -S "$RUN/mysql.sock" -uroot <<SQL
CREATE DATABASE alvenex DEFAULT CHARACTER SET utf8mb4;
CREATE USER 'alvenex'@'127.0.0.1' IDENTIFIED BY 'alvenex';
CREATE USER 'alvenex'@'localhost' IDENTIFIED BY 'alvenex';
GRANT ALL ON alvenex.* TO 'alvenex'@'127.0.0.1';
GRANT ALL ON alvenex.* TO 'alvenex'@'localhost';
SQL
    mariadb --no-defaults -S "$RUN/mysql.sock" -uroot alvenex < "$ROOT/db/schema.sql"
  fi
  mono "$ROOT/stubs/GeTuiStub/bin/Debug/net48/GeTuiStub.exe" "$PUSH_PORT" "$(setting GeTuiAppId)" "$(setting GeTuiAppKey)" \
    "$(setting GeTuiMasterSecret)" online-cid-1 online-cid-2 > "$RUN/getui-stub.log" 2>&1 &
  echo $! > "$RUN/getui-stub.pid"
  # the kernel32 stand-in (stubs/kernel32), which Mono finds in the site's process
  cc -shared -fPIC -o "$RUN/libkernel32.so" "$ROOT/stubs/kernel32/kernel32.c"
  # polling file watchers: a Web.config change restarts the site even when inotify instances run short
  LD_PRELOAD="$RUN/libkernel32.so" MONO_MANAGED_WATCHER=1 fastcgi-mono-server4 /applications=/:"$WEBROOT" /socket=tcp:127.0.0.1:"$FCGI_PORT" > "$RUN/fastcgi.log" 2>&1 &
  echo $! > "$RUN/fastcgi.pid"
  mkdir -p "$RUN/nginx"
  cat > "$RUN/nginx.conf" <<CONF
worker_processes 1;
pid $RUN/nginx.pid;
error_log $RUN/nginx/error.log;
events { worker_connections 64; }
http {
  access_log $RUN/nginx/access.log;
  client_body_temp_path $RUN/nginx/body;
  fastcgi_temp_path $RUN/nginx/fastcgi;
  proxy_temp_path $RUN/nginx/proxy;
  uwsgi_temp_path $RUN/nginx/uwsgi;
  scgi_temp_path $RUN/nginx/scgi;
  client_max_body_size 20m;
  server {
    listen 127.0.0.1:$WEB_PORT;
    root $WEBROOT;
    location / {
      fastcgi_pass 127.0.0.1:$FCGI_PORT;
      include /etc/nginx/fastcgi_params;
      fastcgi_param PATH_INFO "";
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
    }
  }
}
CONF
  nginx -c "$RUN/nginx.conf" -p "$RUN/nginx" -e "$RUN/nginx/error.log"
  wait_for 120 curl -sf -o /dev/null "http://127.0.0.1:$WEB_PORT/handle/notice.ashx?type=0" || { echo "the site did not answer"; cat "$RUN/fastcgi.log"; exit 1; }
  echo "ALVENEX: http://127.0.0.1:$WEB_PORT/"
}

stop() {
  for f in nginx.pid fastcgi.pid getui-stub.pid mariadb.pid.started; do
    if [ -f "$RUN/$f" ]; then
      kill "$(cat "$RUN/$f")" 2>/dev/null || true
      rm -f "$RUN/$f"
    fi
  done
  wait_for 30 sh -c "! test -S '$RUN/mysql.sock'" || true
}

case "$1" in
  start) start ;;
  stop) stop ;;
  test)
    trap stop EXIT
    start
    ALVENEX_URL="http://127.0.0.1:$WEB_PORT/" dotnet test "$ROOT/tests/ALVENEX.Tests.csproj" -nologo
    # the month's cache once more on a month's last day before a shorter month
    faketime '2027-01-31 12:00:00' dotnet test "$ROOT/tests/ALVENEX.Tests.csproj" -nologo --no-build --filter "FullyQualifiedName~CurrentMonthCache"
    ;;
  *) echo "usage: bash site.sh start|stop|test"; exit 2 ;;
esac
