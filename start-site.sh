#!/bin/sh
# Builds ImageTemplateNet, puts its assemblies in the site's bin/ and serves the site through
# Debian's mono-fastcgi-server4 behind nginx-light: http://127.0.0.1:8080/ImageGeneration.axd
# Usage: ./start-site.sh [site folder] [--no-build]   (the site folder defaults to ImageTemplateNet/web;
# with --no-build its bin/ already holds the assemblies)
set -e
cd "$(dirname "$0")"
site=$(cd "${1:-ImageTemplateNet/web}" && pwd)
if [ "$2" != "--no-build" ]; then
    dotnet build -c Release ImageTemplateNet/ImageTemplateNet.csproj
    mkdir -p "$site/bin"
    cp ImageTemplateNet/bin/Release/net48/*.dll "$site/bin/"
fi
# a site started before is stopped first
pkill -f "fastcgi-mono-server4.*socket=tcp:127.0.0.1:9000" && sleep 1
[ -f /tmp/imagetemplatenet-nginx.pid ] && nginx -c /tmp/imagetemplatenet-nginx.conf -s stop 2>/dev/null && sleep 1
nohup fastcgi-mono-server4 /applications=/:"$site" /socket=tcp:127.0.0.1:9000 > /tmp/imagetemplatenet-fastcgi.log 2>&1 &
cat > /tmp/imagetemplatenet-nginx.conf <<CONF
pid /tmp/imagetemplatenet-nginx.pid;
error_log /tmp/imagetemplatenet-nginx.log;
events { worker_connections 64; }
http {
    access_log off;
    server {
        listen 127.0.0.1:8080;
        root $site;
        location / {
            include /etc/nginx/fastcgi_params;
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
            fastcgi_param PATH_INFO "";
            fastcgi_pass 127.0.0.1:9000;
        }
    }
}
CONF
nginx -c /tmp/imagetemplatenet-nginx.conf
echo "Serving $site on http://127.0.0.1:8080/ImageGeneration.axd"
