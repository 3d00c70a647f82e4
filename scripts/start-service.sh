#!/usr/bin/env bash
# Starts the transfer service under mono-service in the foreground, on the sample settings and the
# sample source archive of stubs/sample, with its log lines on the console; SIGTERM (or Ctrl-C)
# stops it. An existing settings file is kept as ZendezaService.config.bak.
set -eu
cd "$(dirname "$0")/.."
bash scripts/install-mono.sh
[ -f out/BackgroundTransferService/BackgroundTransferService.exe ] || dotnet build BackgroundTransfer.sln -nologo -v q
# The installed client's stand-in, where the licence check looks for its activation code.
csharp -e "Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@\"SOFTWARE\\Zendeza\\H24\\Client\").SetValue(\"InstallLocation\", \"$PWD/stubs/client\");"
# The sample source archive, made anew, with its exam left locked by an earlier run.
export ZENDEZA_ARCHIVE_DIR="$PWD/stubs/sample/archives"
mkdir -p "$ZENDEZA_ARCHIVE_DIR"
archive="$ZENDEZA_ARCHIVE_DIR/localhost_SampleSource.sqlite"
rm -f "$archive"
cat stubs/archive-schema.sql stubs/sample/source-archive.sql | sqlite3 "$archive"
# The sample settings: one enabled job over that archive, one disabled.
settings=/usr/share/Zendeza/ZendezaService.config
mkdir -p "$(dirname "$settings")"
if [ -f "$settings" ] && ! cmp -s "$settings" stubs/sample/ZendezaService.config; then cp "$settings" "$settings.bak"; fi
cp stubs/sample/ZendezaService.config "$settings"
export MONO_IOMAP=all
# The service's event-log entries (its exception, start and stop), one file each.
export MONO_EVENTLOG_TYPE="local:$PWD/out/eventlog"
exec mono-service --no-daemon -l:"$PWD/out/BackgroundTransferService.lock" "$PWD/out/BackgroundTransferService/BackgroundTransferService.exe"
