#!/bin/bash
# Stand-in servers for Ellelia on 127.0.0.1: web service (port 80), FTP (21), mail (port from
# servers/data/mail.conf). Usage: servers.sh setup|start|stop
#   setup  (once, as root) hosts names, mail certificate trusted by Mono, media, update folder
#   start  runs the servers in the background (pid files and logs in run/)
#   stop   ends them
here=$(cd "$(dirname "$0")" && pwd)
run=$here/run
py=/usr/bin/python3
mailport=$(sed -n 's/^port=//p' "$here/servers/data/mail.conf")

case "$1" in
setup)
  set -e
  grep -q 'www\.workouts\.example' /etc/hosts ||
    echo '127.0.0.1 www.google.com www.microsoft.com www.workouts.example localhost' >>/etc/hosts
  mkdir -p "$run/certs"
  [ -f "$run/certs/cert.pem" ] ||
    openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj /CN=localhost \
      -addext subjectAltName=DNS:localhost -keyout "$run/certs/key.pem" -out "$run/certs/cert.pem" 2>/dev/null
  # Mono's BTLS store names a certificate by its subject: one trusted by an earlier setup has the
  # same name, and cert-sync would then drop both.
  rm -f "$HOME/.config/.mono/new-certs/Trust/$(openssl x509 -in "$run/certs/cert.pem" -noout -subject_hash).0"
  cert-sync --quiet --user "$run/certs/cert.pem"
  "$here/servers/make_media.sh"
  # update folder for Ellelia-Update: CheckNewVersion's filepath (data/version.conf)
  version=$(sed -n 's/^version=//p' "$here/servers/data/version.conf")
  filepath=$(sed -n 's/^filepath=//p' "$here/servers/data/version.conf")
  rm -rf "$run/ftp/${filepath%%/*}" && mkdir -p "$run/ftp/$filepath/Help"
  echo "Ellelia $version release notes" >"$run/ftp/$filepath/ReleaseNotes.txt"
  echo "Ellelia $version: updates arrive through Ellelia-Update." >"$run/ftp/$filepath/Help/Update.txt"
  ;;
start)
  mkdir -p "$run/pids" "$run/logs" "$run/recorded"
  for s in web ftp mail; do
    [ -f "$run/pids/$s.pid" ] && kill -0 "$(cat "$run/pids/$s.pid")" 2>/dev/null && continue
    $py "$here/servers/$s.py" >"$run/logs/$s.log" 2>&1 &
    echo $! >"$run/pids/$s.pid"
  done
  for port in 80 21 "$mailport"; do
    for i in $(seq 50); do
      (echo >/dev/tcp/127.0.0.1/$port) 2>/dev/null && continue 2
      sleep 0.2
    done
    echo "port $port does not answer; see $run/logs" >&2
    exit 1
  done
  ;;
stop)
  for f in "$run"/pids/*.pid; do
    [ -f "$f" ] && kill "$(cat "$f")" 2>/dev/null
    rm -f "$f"
  done
  ;;
*)
  echo "usage: $0 setup|start|stop" >&2
  exit 2
  ;;
esac
