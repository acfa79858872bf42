#!/usr/bin/env bash
# Builds everything and runs all tests: starts MariaDB (scripts/start-db.sh) and, where there is
# no display, Xvfb for the Windows Forms tests.
set -euo pipefail
cd "$(dirname "$0")"
bash scripts/start-db.sh
if [ -z "${DISPLAY:-}" ]; then
  display=":${XVFB_DISPLAY:-99}"
  Xvfb "$display" -screen 0 1280x1024x24 >/dev/null 2>&1 &
  export DISPLAY="$display"
  sleep 1
fi
export MONO_IOMAP=all
dotnet test NovelSpider.slnx
