#!/usr/bin/env bash
# Starts stubs/StoreServer in the background unless it already answers, points the stores at it
# and runs the example: example/run.sh METHOD [ARGS...]
set -e
root="$(cd "$(dirname "$0")/.." && pwd)"
server="${STORE_SERVER_URL:-http://127.0.0.1:5380}"
if ! curl -sf "$server/spiget/v2/categories" >/dev/null; then
    dotnet build -v q --nologo "$root/stubs/StoreServer" >/dev/null
    nohup dotnet run --no-build --project "$root/stubs/StoreServer" -- "$server" >/dev/null 2>&1 &
    for _ in $(seq 50); do
        curl -sf "$server/spiget/v2/categories" >/dev/null && break
        sleep 0.2
    done
fi
export SPIGET_API_URL="$server/spiget/v2/"
export MODRINTH_API_URL="$server/modrinth/v2/"
export HANGAR_API_URL="$server/hangar/api/v1/"
export CURSEFORGE_API_URL="$server/curseforge/v1/"
export CURSEFORGE_API_KEY="${CURSEFORGE_API_KEY:-stand-in-key}"
dotnet run --project "$root/example" -- "$@"
