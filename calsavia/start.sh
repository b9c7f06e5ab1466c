#!/usr/bin/env bash
# Starts the calsavia web services: the SQL Server stand-in (stubs/sqlserver) on 127.0.0.1:14330 with the schema
# (and, with --example, the example data) when its database file is new, mono-fastcgi-server4 serving this folder,
# and nginx in front on 127.0.0.1:$CALSAVIA_PORT. Ctrl-C or SIGTERM stops all three.
#   CALSAVIA_PORT  HTTP port (default 8080)
#   CALSAVIA_DB    the stand-in's SQLite database file (default App_Data/calsavia.db)
set -euo pipefail
site=$(cd "$(dirname "$0")" && pwd)
port=${CALSAVIA_PORT:-8080}
db=${CALSAVIA_DB:-$site/App_Data/calsavia.db}
scripts=("$site/sql/schema.sql")
[ "${1:-}" = "--example" ] && scripts+=("$site/sql/example.sql")
run=$(mktemp -d /tmp/calsavia.XXXXXX)
fcgi=$((port + 1000))
pids=()
stop() { kill "${pids[@]}" 2>/dev/null || true; wait 2>/dev/null || true; rm -rf "$run"; }
trap stop EXIT
trap 'exit 0' INT TERM

dotnet "$site/stubs/sqlserver/bin/SqlServerStandIn.dll" 14330 "$db" "${scripts[@]}" &
pids+=($!)
MONO_IOMAP=all fastcgi-mono-server4 /applications=/:"$site" /socket=tcp:127.0.0.1:$fcgi /printlog=false > "$run/fastcgi.log" 2>&1 &
pids+=($!)
cat > "$run/nginx.conf" <<CONF
daemon off;
worker_processes 1;
pid $run/nginx.pid;
error_log $run/error.log;
events { worker_connections 64; }
http {
    access_log off;
    client_body_temp_path $run/body;
    fastcgi_temp_path $run/fastcgi;
    proxy_temp_path $run/proxy;
    uwsgi_temp_path $run/uwsgi;
    scgi_temp_path $run/scgi;
    server {
        listen 127.0.0.1:$port;
        location / {
            root $site;
            include /etc/nginx/fastcgi_params;
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
            fastcgi_param PATH_INFO "";
            fastcgi_pass 127.0.0.1:$fcgi;
        }
    }
}
CONF
nginx -c "$run/nginx.conf" -p "$run" &
pids+=($!)
echo "calsavia: http://127.0.0.1:$port/ws_wydawka.asmx and /ws_eodbiorcy.asmx (database $db)"
wait -n "${pids[@]}"
