#!/usr/bin/env bash
# Starts (start) or stops (stop) the file server (rsync daemon, stubs/rsyncd.conf) and the exam server
# stand-in (bin/ExamServer.exe), both on 127.0.0.1; a server whose port already answers is left alone.
# Ports: CBT_THRIFT_PORT (17090), CBT_SIGNALR_PORT (17091), CBT_RSYNC_PORT (17873).
# Temporary folder (rsync module files, secrets, logs, pids): CBT_SERVER_TMP (/tmp/cbt-servers).
set -u
root="$(cd "$(dirname "$0")/.." && pwd)"
thrift=${CBT_THRIFT_PORT:-17090}; signalr=${CBT_SIGNALR_PORT:-17091}; rport=${CBT_RSYNC_PORT:-17873}
tmp=${CBT_SERVER_TMP:-/tmp/cbt-servers}
data="$root/stubs/ExamServer/data"

up() { (exec 3<>"/dev/tcp/127.0.0.1/$1") 2>/dev/null; }
wait_up() { for _ in $(seq 1 100); do up "$1" && return 0; sleep 0.2; done; echo "port $1 does not answer" >&2; return 1; }
setting() { sed -n "s/.*\"$1\" *: *\"\([^\"]*\)\".*/\1/p" "$data/settings.json"; }

case "${1:-start}" in
start)
  mkdir -p "$tmp/files"
  if ! up "$rport"; then
    # The daemon's account and password are the ones the exam server hands to the client.
    printf '%s:%s\n' "$(setting FileRsyncModuleAccount)" "$(setting FileRsyncModulePassword)" > "$tmp/rsyncd.secrets"
    chmod 600 "$tmp/rsyncd.secrets"
    CBT_RSYNC_ROOT="$tmp" CBT_RSYNC_UID="$(id -u)" nohup rsync --daemon --no-detach --config="$root/stubs/rsyncd.conf" \
      --address=127.0.0.1 --port="$rport" >/dev/null 2>&1 &
    echo $! > "$tmp/rsync.pid"
  fi
  if ! up "$thrift"; then
    nohup mono "$root/bin/ExamServer.exe" --thrift-port "$thrift" --signalr-port "$signalr" --data "$data" \
      < /dev/null > "$tmp/examserver.log" 2>&1 &
    echo $! > "$tmp/examserver.pid"
  fi
  wait_up "$rport" && wait_up "$thrift" && wait_up "$signalr"
  ;;
stop)
  for p in examserver rsync; do
    [ -f "$tmp/$p.pid" ] && kill "$(cat "$tmp/$p.pid")" 2>/dev/null
    rm -f "$tmp/$p.pid"
  done
  ;;
*) echo "usage: $0 start|stop" >&2; exit 2 ;;
esac
