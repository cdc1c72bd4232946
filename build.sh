#!/usr/bin/env bash
# Builds every part and, with "test", runs the xunit tests under Mono.
# Usage: bash build.sh [test]
set -uo pipefail
cd "$(dirname "$0")"

need=()
command -v mono >/dev/null || need+=(mono-complete)
command -v xvfb-run >/dev/null || need+=(xvfb)
[ -x /usr/lib/dovecot/imap ] || need+=(dovecot-imapd)
if [ ${#need[@]} -gt 0 ]; then
    apt-get update -qq && DEBIAN_FRONTEND=noninteractive apt-get install -y -qq "${need[@]}" >/dev/null || exit 1
fi

dotnet build Obnevio.sln -nologo -v q -clp:ErrorsOnly || exit 1
[ "${1:-}" = "test" ] || exit 0

export MONO_IOMAP=all
runner=~/.nuget/packages/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe
dlls=$(ls tests/*/bin/Debug/*.Tests.dll)
mono "$runner" $dlls -parallel none -noshadow 2>&1 | tee /tmp/xunit-summary.txt
status=${PIPESTATUS[0]}
awk -F'[:,]' '/Total: +[0-9]+, Errors/ { t+=$2; e+=$4; f+=$6; s+=$8 }
    END { printf "%d passed, %d failed, %d skipped\n", t-e-f-s, f+e, s }' /tmp/xunit-summary.txt
exit $status
