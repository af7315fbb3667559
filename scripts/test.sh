#!/usr/bin/env bash
# Builds SynoLia and runs its tests against the services of scripts/services.sh.
set -euo pipefail
root=$(cd "$(dirname "$0")/.." && pwd)
"$root/scripts/services.sh"
dotnet test "$root/tests/SynoLia.Tests"
