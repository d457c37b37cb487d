#!/usr/bin/env bash
# Starts the forecast replacement and the example together; the replacement stops at the end.
# The store file is seeded from stubs/NCMB/seed.json when there is none yet.
set -eu
top=$(cd "$(dirname "$0")/.." && pwd)
export PERSISTENT_DATA_PATH=${PERSISTENT_DATA_PATH:-$top/save}
export NCMB_STORE=${NCMB_STORE:-$PERSISTENT_DATA_PATH/ncmb.json}
mkdir -p "$PERSISTENT_DATA_PATH"
[ -f "$NCMB_STORE" ] || cp "$top/stubs/NCMB/seed.json" "$NCMB_STORE"
dotnet build "$top/example/example.csproj" -v q -nologo >&2
dotnet build "$top/stubs/forecast/forecast.csproj" -v q -nologo >&2
port=${FORECAST_PORT:-8089}
dotnet "$top/stubs/forecast/bin/Debug/net10.0/forecast.dll" "${PLACES:-$top/stubs/forecast/places.json}" "$port" >&2 &
forecast=$!
trap 'kill $forecast 2>/dev/null' EXIT
sleep 1
http_proxy=http://127.0.0.1:$port dotnet "$top/example/bin/Debug/net10.0/example.dll"
