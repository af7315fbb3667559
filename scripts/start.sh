#!/usr/bin/env bash
# Starts SynoLia (under Mono) with the services of scripts/services.sh; it prints its base address.
set -euo pipefail
root=$(cd "$(dirname "$0")/.." && pwd)
"$root/scripts/services.sh"
dotnet build "$root/src/SynoLia" >/dev/null
exec mono "$root/src/SynoLia/bin/Debug/net48/SynoLia.exe"
