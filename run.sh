#!/usr/bin/env bash
# Starts MariaDB, the page under fastcgi-mono-server4 and nginx on 127.0.0.1:8080 until stopped.
set -e
ROOT=$(cd "$(dirname "$0")" && pwd)
RUN=$ROOT/run
mkdir -p "$RUN"
pids=()
trap 'kill "${pids[@]}" 2>/dev/null; wait' EXIT
trap 'exit 0' INT TERM

[ -d "$RUN/db" ] || mariadb-install-db --user=root --datadir="$RUN/db" > "$RUN/mariadb-install.log" 2>&1
mariadbd --user=root --datadir="$RUN/db" --socket="$RUN/db.sock" --port=3306 --bind-address=127.0.0.1 --skip-name-resolve 2> "$RUN/mariadb.log" &
pids+=($!)
until mariadb-admin --socket="$RUN/db.sock" ping > /dev/null 2>&1; do sleep 0.5; done
if [ ! -d "$RUN/db/pos" ]; then
    mariadb --socket="$RUN/db.sock" -e "CREATE DATABASE pos CHARACTER SET utf8mb4;
        CREATE USER IF NOT EXISTS 'pos'@'127.0.0.1' IDENTIFIED BY 'pos'; GRANT ALL ON pos.* TO 'pos'@'127.0.0.1';"
    mariadb --socket="$RUN/db.sock" pos < "$ROOT/db/schema.sql"
fi

fastcgi-mono-server4 /applications=/:"$ROOT/src/" /socket=tcp:127.0.0.1:9000 > "$RUN/fastcgi.log" 2>&1 &
pids+=($!)
cat > "$RUN/nginx.conf" <<CONF
daemon off;
pid $RUN/nginx.pid;
error_log $RUN/nginx-error.log;
events {}
http {
    access_log off;
    server {
        listen 127.0.0.1:8080;
        root $ROOT/src;
        location / {
            fastcgi_pass 127.0.0.1:9000;
            include /etc/nginx/fastcgi_params;
            fastcgi_param PATH_INFO "";
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
        }
    }
}
CONF
nginx -c "$RUN/nginx.conf" -p "$RUN" &
pids+=($!)
echo "Serving http://127.0.0.1:8080/Inventory/DataXML/WeeklyStockDataXML.aspx"
wait
