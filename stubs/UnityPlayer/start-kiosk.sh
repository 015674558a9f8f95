#!/usr/bin/env bash
# Starts the kiosk as it runs on site, with its stand-ins: the RabbitMQ broker (Debian's rabbitmq-server),
# stubs/Portal (portal, usage-sync and way-finding APIs on 127.0.0.1:8080, queue bridge on 8081),
# stubs/WebServer (localhost:8083, serving the data folder's html/) and stubs/Launcher (the pipe end),
# then the kiosk itself (stubs/UnityPlayer) in this terminal: type lines for keys and touches
# (key F5, click LoadButton, choose JsonDropdown DeviceNight.json, texts, page FUNCTION ANSWER, quit).
#   stubs/UnityPlayer/start-kiosk.sh [DATA_FOLDER]
# Without a folder, a copy of stubs/UnityPlayer/SampleData in a new run folder is used. The stand-ins'
# output goes to portal.log, webserver.log and launcher.log in the run folder (the data folder's parent);
# a line written to its launcher.in is sent by the launcher to the kiosk.
set -euo pipefail
here="$(cd "$(dirname "$0")" && pwd)"
repo="$(cd "$here/../.." && pwd)"

if [ $# -ge 1 ]; then
  data="$(cd "$1" && pwd)"
  run="$(dirname "$data")"
else
  run="$(mktemp -d /tmp/mm-kiosk.XXXXXX)"
  data="$run/Data"
  cp -r "$here/SampleData" "$data"
fi

bin() { # the output folder of a project built by dotnet build (inside MM_BUILD_DIR when it is set)
  if [ -n "${MM_BUILD_DIR:-}" ]; then echo "$MM_BUILD_DIR/bin/$2/Debug/net48"; else echo "$repo/$1/bin/Debug/net48"; fi
}
for project in stubs/UnityPlayer stubs/Portal stubs/Launcher; do
  dotnet build "$repo/$project" -v q -nologo >/dev/null || { dotnet build "$repo/$project" -v q -nologo | grep -E "error" | sort -u; exit 1; }
done

if ! rabbitmqctl -q status >/dev/null 2>&1; then
  rabbitmq-server -detached
  for i in $(seq 60); do rabbitmqctl -q await_startup >/dev/null 2>&1 && break; sleep 2; done
fi </dev/null   # rabbitmqctl reads its input: lines typed ahead are left for the kiosk

pids=()
trap 'kill "${pids[@]}" 2>/dev/null || true' EXIT
mono "$(bin stubs/Portal Portal)/Portal.exe" --port 8080 --data "$run/portal" >"$run/portal.log" 2>&1 & pids+=($!)
node "$repo/stubs/WebServer/server.js" "$data" 8083 >"$run/webserver.log" 2>&1 & pids+=($!)
mkfifo "$run/launcher.in" 2>/dev/null || true   # lines written to it go out as the launcher's
mono "$(bin stubs/Launcher Launcher)/Launcher.exe" <>"$run/launcher.in" >"$run/launcher.log" 2>&1 & pids+=($!)
sleep 2

echo "kiosk data: $data  (logs of the stand-ins in $run)"
export MONO_IOMAP=all
# The outside servers are reached through stubs/Portal; the local ones directly.
http_proxy=http://127.0.0.1:8080 no_proxy=localhost,127.0.0.1 mono "$(bin stubs/UnityPlayer UnityPlayer)/UnityPlayer.exe" "$data"
