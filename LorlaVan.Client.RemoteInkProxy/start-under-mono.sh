#!/usr/bin/env bash
# Starts RemoteInkProxyService.exe under Mono, with the stand-ins in stubs/ (chat client SDK with its
# in-process server and ink bot, Ninject WCF self-hosting). The service gives no chat client unless
# HKCU\Software\Microsoft\Office\15.0\Lync exists; Mono keeps HKCU under ~/.mono/registry, so the
# key is created there. The event log is written as files under $EVENTLOG_DIR
# (default ~/.remoteink-eventlog). Stop it with the IShutdown endpoint or Ctrl+C.
set -euo pipefail
here="$(cd "$(dirname "$0")" && pwd)"
dotnet build "$here/RemoteInkProxyService.csproj" -nologo -v q
mkdir -p "$HOME/.mono/registry/CurrentUser/software/microsoft/office/15.0/lync"
logdir="${EVENTLOG_DIR:-$HOME/.remoteink-eventlog}"
mkdir -p "$logdir"
cd "$here/bin/Debug/net48"
echo "Proxy service starting; event log files under $logdir"
MONO_EVENTLOG_TYPE="local:$logdir" exec mono RemoteInkProxyService.exe "$@"
