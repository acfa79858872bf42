#!/usr/bin/env bash
# Starts the data management window NovelAdmin.exe: MariaDB with the schema, a build, Xvfb when there
# is no display, then the program from its output folder (the settings lie beside it).
set -euo pipefail
root=$(cd "$(dirname "$0")/.." && pwd)
bash "$root/scripts/start-db.sh"
dotnet build "$root/003_NovelAdmin/NovelAdmin.csproj" -v q -nologo
if [ -z "${DISPLAY:-}" ]; then
  Xvfb :99 -screen 0 1280x1024x24 >/dev/null 2>&1 &
  export DISPLAY=:99
  sleep 1
fi
cd "$root/003_NovelAdmin/bin/Debug/net48"
MONO_IOMAP=all exec mono NovelAdmin.exe
