#!/usr/bin/env bash
# Builds FenriTro.dll into the site's bin folder and serves the site on 127.0.0.1:PORT (8080 by
# default) with fastcgi-mono-server4 behind nginx, in the foreground until stopped. Before the site
# it starts MariaDB (data in DATA_DIR, a temporary folder by default), loads the example schema, and
# starts the SQL Server stand-in on 127.0.0.1:SQL_PORT (14330 by default, as site/Web.config's
# FenriTro_DB says). SITE_DIR names another site folder (default: site/ of this checkout).
set -euo pipefail
root=$(cd "$(dirname "$0")" && pwd)
site=$(cd "${SITE_DIR:-$root/site}" && pwd)
port=${PORT:-8080}
fcgi_port=$((port + 1))
run=$(mktemp -d)
trap 'kill $(jobs -p) 2>/dev/null; wait; rm -rf "$run"' EXIT
trap 'exit 0' INT TERM

data=${DATA_DIR:-$run/mariadb}
sql_port=${SQL_PORT:-14330}

dotnet build "$root/src/FenriTro" -o "$site/bin" -nologo -v q
dotnet build "$root/stubs/sqlserver" -o "$run/stand-in" -nologo -v q

mkdir -p "$data"
[ -d "$data/mysql" ] || mariadb-install-db --datadir="$data" --user=root --auth-root-authentication-method=normal > "$run/mariadb-install.log"
mariadbd --datadir="$data" --user=root --skip-networking --socket="$data/mariadb.sock" --pid-file="$data/mariadb.pid" --log-error="$data/error.log" &
until mariadb-admin --socket="$data/mariadb.sock" -u root ping > /dev/null 2>&1; do kill -0 $! || exit 1; sleep 0.5; done
mariadb --socket="$data/mariadb.sock" -u root < "$root/stubs/sqlserver/schema.sql"
dotnet "$run/stand-in/SqlServerStandIn.dll" "$sql_port" "Server=$data/mariadb.sock;Protocol=Unix;User ID=root" &

export MONO_IOMAP=all
fastcgi-mono-server4 /applications=/:"$site"/ /socket=tcp:127.0.0.1:$fcgi_port &

mkdir -p "$run/tmp"
cat > "$run/nginx.conf" <<CONF
daemon off;
pid $run/nginx.pid;
error_log $run/error.log;
events {}
http {
  access_log off;
  client_body_temp_path $run/tmp;
  fastcgi_temp_path $run/tmp;
  server {
    listen 127.0.0.1:$port;
    root $site;
    location = / {
      rewrite ^ /displayCentral.aspx last;
    }
    location / {
      fastcgi_pass 127.0.0.1:$fcgi_port;
      include /etc/nginx/fastcgi_params;
      fastcgi_param PATH_INFO "";
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
    }
  }
}
CONF
echo "FenriTro site: http://127.0.0.1:$port/"
nginx -p "$run" -c "$run/nginx.conf" &
wait -n
