#!/usr/bin/env bash
# Starts the backend stand-in and the host together; the host reads commands on stdin (see README.md).
set -e
cd "$(dirname "$0")"
dotnet build Welratra.slnx -v q -nologo >&2
export BACKEND_PORT="${BACKEND_PORT:-8765}"
export STANDIN_URL_MAP="${STANDIN_URL_MAP:-https://api.backend.example=http://127.0.0.1:$BACKEND_PORT,https://media.backend.example=http://127.0.0.1:$BACKEND_PORT/media,https://upload.backend.example=http://127.0.0.1:$BACKEND_PORT/upload,https://assets.example=http://127.0.0.1:$BACKEND_PORT/media}"
listening() { (exec 3<>/dev/tcp/127.0.0.1/$BACKEND_PORT) 2>/dev/null; }
# A backend stand-in already listening there is kept, with what it holds (start one alone: dotnet run --project stubs/Backend).
if ! listening; then
  exec 4< <(exec dotnet stubs/Backend/bin/Debug/net10.0/Backend.dll)
  backend=$!
  trap 'kill $backend 2>/dev/null' EXIT
  # it takes requests once it says it listens (or has ended); what it prints goes on to stderr
  while read -r line <&4 && echo "$line" >&2 && [[ $line != *listening* ]]; do :; done
  cat <&4 >&2 &
fi
dotnet host/bin/Debug/net10.0/Host.dll
