#!/usr/bin/env bash
# Builds the site and starts PostgreSQL (a private cluster in .run/, made and seeded on the first start), the Mono
# FastCGI server and nginx, all on 127.0.0.1; Ctrl+C stops them. test.sh sources it with --background. Run as root.
set -e
cd "$(dirname "${BASH_SOURCE[0]}")"
run=$PWD/.run
pgbin=$(ls -d /usr/lib/postgresql/*/bin | tail -n 1)
psql="psql -q -h 127.0.0.1 -p 5439 -U postgres"
dotnet build src/ASPNET/ASPNET.csproj -nologo -v q
mkdir -p "$run" /var/lib/hq_postdoc
if [ ! -d "$run/pg" ]; then
    install -d -o postgres "$run/pg"
    runuser -u postgres -- "$pgbin/initdb" -D "$run/pg" -U postgres -A trust -E UTF8 --no-locale > /dev/null
    seed=1
fi
runuser -u postgres -- "$pgbin/pg_ctl" -D "$run/pg" -o "-p 5439 -h 127.0.0.1 -k /tmp" -l "$run/pg/server.log" -w start > /dev/null
if [ -n "$seed" ]; then
    $psql -c "create database pos"
    $psql -d pos -f src/ASPNET/App_Data/schema.sql -f src/ASPNET/App_Data/seed.sql
fi
fastcgi-mono-server4 /applications=/:"$PWD/src/ASPNET" /socket=tcp:127.0.0.1:9010 > "$run/fastcgi.log" 2>&1 &
fastcgi=$!
nginx -p "$PWD/" -c nginx.conf
stop() {
    nginx -p "$PWD/" -c nginx.conf -s stop || true
    kill $fastcgi 2> /dev/null || true
    runuser -u postgres -- "$pgbin/pg_ctl" -D "$run/pg" -m fast stop > /dev/null || true
}
trap stop EXIT
address=http://127.0.0.1:8080/DOCUMENT/MainPage.aspx
for i in $(seq 120); do curl -sf -o /dev/null $address && break; sleep 1; done
echo "The site: $address"
[ "$1" = --background ] && return 0
wait $fastcgi
