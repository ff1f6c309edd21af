#!/bin/bash
# Stand-in for SharePoint's web front end (IIS serving the web application): serves 011_TalvaVio's _layouts pages at
# http://127.0.0.1:PORT/_layouts/15/ and its user control at /_controltemplates/15/ for the SharePoint stand-in's farm
# $LORLEVO_SP_FARM, through fastcgi-mono-server4 (on 127.0.0.1:PORT+1) and nginx. Usage: start.sh [PORT] (8080).
# Lays out the site folder $LORLEVO_SP_FARM/web (web.config, bin/ with TalvaVio.dll and the stand-ins, the markup);
# runs until stopped (Ctrl-C or kill), then stops both servers.
set -e
here=$(cd "$(dirname "$0")" && pwd)
src=$here/../../011_TalvaVio
port=${1:-8080}
export LORLEVO_SP_FARM=${LORLEVO_SP_FARM:-${TMPDIR:-/tmp}/LorlevoSPFarm}
site=$LORLEVO_SP_FARM/web
rm -rf "$site"
mkdir -p "$site/bin" "$site/_layouts/15" "$site/_controltemplates/15" "$site/nginx/tmp"
chmod 1777 "$site/nginx/tmp"
cp "$here/web.config" "$site/"
cp "$src"/bin/${CONFIG:-Debug}/net48/*.dll "$site/bin/"
(cd "$src/src/Layouts" && cp --parents $(find . -name '*.aspx' -o -name '*.js') "$site/_layouts/15/")
cp "$src/src/wsConvert.aspx" "$site/_layouts/15/"
(cd "$src/src/ControlTemplates" && cp --parents $(find . -name '*.ascx') "$site/_controltemplates/15/")
cat > "$site/nginx/nginx.conf" <<CONF
worker_processes 1;
pid $site/nginx/nginx.pid;
error_log $site/nginx/error.log;
events { }
http {
  access_log off;
  client_body_temp_path $site/nginx/tmp;
  fastcgi_temp_path $site/nginx/tmp;
  proxy_temp_path $site/nginx/tmp;
  uwsgi_temp_path $site/nginx/tmp;
  scgi_temp_path $site/nginx/tmp;
  client_max_body_size 100m;
  server {
    listen 127.0.0.1:$port;
    root $site;
    location / {
      include /etc/nginx/fastcgi_params;
      fastcgi_param PATH_INFO "";
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
      fastcgi_pass 127.0.0.1:$((port + 1));
    }
  }
}
CONF
fastcgi-mono-server4 /applications=/:"$site" /socket=tcp:127.0.0.1:$((port + 1)) &
fcgi=$!
nginx -c "$site/nginx/nginx.conf" -p "$site/nginx" -g 'daemon off;' &
web=$!
trap 'kill $fcgi $web 2>/dev/null' EXIT
trap 'exit 0' INT TERM
wait
