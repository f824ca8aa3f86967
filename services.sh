#!/usr/bin/env bash
# services.sh start|stop: a private MariaDB (its own data folder under .run) loaded with the schema,
# the SQL Server stand-in, and the page's ASP.NET host (fastcgi-mono-server4 behind nginx), on
# 127.0.0.1 with the ports of settings.env.
set -euo pipefail
cd "$(dirname "$0")"
source settings.env
run=$PWD/.run

wait_for_port() {
    for _ in $(seq 100); do
        (echo > /dev/tcp/127.0.0.1/"$1") 2>/dev/null && return 0
        sleep 0.2
    done
    echo "nothing listens on port $1" >&2
    return 1
}

stop() {
    for pidfile in "$run"/*.pid; do
        [ -f "$pidfile" ] || continue
        pid=$(cat "$pidfile")
        kill "$pid" 2>/dev/null || true
        for _ in $(seq 100); do
            case "$(ps -o stat= -p "$pid")" in ""|Z*) break ;; esac
            sleep 0.2
        done
        rm -f "$pidfile"
    done
}

start() {
    stop
    rm -rf "$run/mariadb" "$run/mailer"
    mkdir -p "$run/mariadb" "$run/mailer/PendingMail"
    mariadb-install-db --no-defaults --datadir="$run/mariadb/data" --user=root --lower-case-table-names=1 \
        --auth-root-authentication-method=normal > "$run/mariadb/install.log" 2>&1
    mariadbd --no-defaults --datadir="$run/mariadb/data" --user=root --socket="$run/mariadb/sock" \
        --port="$MARIADB_PORT" --bind-address=127.0.0.1 --lower-case-table-names=1 > "$run/mariadb/server.log" 2>&1 &
    echo $! > "$run/mariadb.pid"
    wait_for_port "$MARIADB_PORT"
    mariadb --no-defaults -uroot --socket="$run/mariadb/sock" <<SQL
CREATE DATABASE passwordpolicy;
CREATE USER 'app'@'%' IDENTIFIED BY 'app';
CREATE USER 'app'@'localhost' IDENTIFIED BY 'app';
GRANT ALL ON passwordpolicy.* TO 'app'@'%';
GRANT ALL ON passwordpolicy.* TO 'app'@'localhost';
SQL
    mariadb --no-defaults -uroot --socket="$run/mariadb/sock" passwordpolicy < PasswordPolicyCL/sql/schema.sql
    mariadb --no-defaults -uroot --socket="$run/mariadb/sock" passwordpolicy \
        -e "UPDATE settings SET name='$run/mailer/' WHERE id='SAPLMAILERPATH'"
    dotnet stubs/SqlServer/bin/Debug/net10.0/SqlServer.dll > "$run/sqlserver.log" 2>&1 &
    echo $! > "$run/sqlserver.pid"
    wait_for_port "$SQLSERVER_PORT"
    start_web
}

start_web() {
    mkdir -p "$run/nginx"
    MONO_IOMAP=all fastcgi-mono-server4 --applications=/:"$PWD/ForgotPassword" \
        --socket=tcp:127.0.0.1:"$FASTCGI_PORT" > "$run/fastcgi.log" 2>&1 &
    echo $! > "$run/fastcgi.pid"
    cat > "$run/nginx/nginx.conf" <<CONF
daemon off;
pid $run/nginx/nginx.pid;
error_log $run/nginx/error.log;
events {}
http {
    access_log $run/nginx/access.log;
    client_body_temp_path $run/nginx/body;
    fastcgi_temp_path $run/nginx/fastcgi;
    proxy_temp_path $run/nginx/proxy;
    uwsgi_temp_path $run/nginx/uwsgi;
    scgi_temp_path $run/nginx/scgi;
    server {
        listen 127.0.0.1:$HTTP_PORT;
        root $PWD/ForgotPassword;
        location / {
            fastcgi_pass 127.0.0.1:$FASTCGI_PORT;
            include /etc/nginx/fastcgi_params;
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
            fastcgi_param PATH_INFO "";
        }
    }
}
CONF
    nginx -c "$run/nginx/nginx.conf" -p "$run/nginx" &
    echo $! > "$run/web.pid"
    wait_for_port "$FASTCGI_PORT"
    wait_for_port "$HTTP_PORT"
}

"$1"
