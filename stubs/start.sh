#!/usr/bin/env bash
# Starts the launcher against the stand-ins: the GameSite stand-in for the website and update server,
# serving the GameClient stand-in as the game client. Stops the site when the launcher exits.
set -euo pipefail
cd "$(dirname "$0")/.."

dotnet build
dotnet run --project stubs/GameSite --no-build --urls http://127.0.0.1:5080 --Logging:LogLevel:Default=Warning &
site=$!
trap 'kill $site' EXIT
until curl -s -o /dev/null http://127.0.0.1:5080/updates/manifest.json; do sleep 1; done

cp stubs/launcher.json src/VelviVia-Launcher/bin/Debug/net48/
mono src/VelviVia-Launcher/bin/Debug/net48/VelviVia-Launcher.exe
