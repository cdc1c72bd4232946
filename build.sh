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
summary=$(mktemp)
missing=0
# One runner process an assembly, with no app domain of its own: Mono can hang unloading one whose
# timer thread is aborted mid-sort. A process that lingers after its summary (threads blocked in
# native calls under Mono) is ended, and one that prints no summary in 15 minutes counts as failed.
for dll in tests/*/bin/Debug/*.Tests.dll; do
    log=$(mktemp)
    mono "$runner" "$dll" -parallel none -noappdomain > "$log" 2>&1 &
    pid=$!
    for ((i = 0; i < 900; i++)); do
        kill -0 $pid 2>/dev/null || break
        if grep -q "Total: " "$log"; then
            for ((j = 0; j < 20; j++)); do kill -0 $pid 2>/dev/null || break; sleep 1; done
            break
        fi
        sleep 1
    done
    kill -9 $pid 2>/dev/null
    wait $pid 2>/dev/null
    cat "$log" | tee -a "$summary"
    grep -q "Total: " "$log" || { echo "$dll: no test summary"; missing=$((missing + 1)); }
    rm -f "$log"
done
awk -F'[:,]' -v missing=$missing '/Total: +[0-9]+, Errors/ { t+=$2; e+=$4; f+=$6; s+=$8 }
    END { printf "%d passed, %d failed, %d skipped\n", t-e-f-s, f+e+missing, s; exit (f+e+missing > 0) }' "$summary"
status=$?
rm -f "$summary"
exit $status
