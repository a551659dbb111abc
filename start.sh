#!/usr/bin/env bash
# Builds FenriTro.dll into the site's bin folder and serves the site on 127.0.0.1:PORT (8080 by
# default) with fastcgi-mono-server4 behind nginx, in the foreground until stopped.
# SITE_DIR names another site folder (default: site/ of this checkout).
set -euo pipefail
root=$(cd "$(dirname "$0")" && pwd)
site=$(cd "${SITE_DIR:-$root/site}" && pwd)
port=${PORT:-8080}
fcgi_port=$((port + 1))
run=$(mktemp -d)
trap 'kill $(jobs -p) 2>/dev/null; rm -rf "$run"' EXIT
trap 'exit 0' INT TERM

dotnet build "$root/src/FenriTro" -o "$site/bin" -nologo -v q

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
