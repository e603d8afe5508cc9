#!/usr/bin/env bash
# Starts the program with its stand-ins: the update server on 127.0.0.1:8123, serving stubs/updates,
# reached through http_proxy, and the cache engine's file EC_ENGINE_FILE (stubs/engine.txt unless set).
set -e
cd "$(dirname "$0")/.."
dotnet build src -nologo -v q -clp:ErrorsOnly
mcs -out:stubs/updates/cache/ExpressCacheSetup.exe stubs/server/Setup.cs
mcs -out:stubs/server/UpdateServer.exe stubs/server/UpdateServer.cs
mono stubs/server/UpdateServer.exe stubs/updates 8123 &
trap "kill $!" EXIT
export EC_ENGINE_FILE=${EC_ENGINE_FILE:-$PWD/stubs/engine.txt} http_proxy=http://127.0.0.1:8123 MONO_IOMAP=all
mono src/bin/Debug/net48/ExpressCacheApp.exe "$@"
