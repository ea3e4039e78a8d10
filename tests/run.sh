#!/usr/bin/env bash
# Builds app.exe, then runs it under Xvfb on tests/config.json and on the shipped config.json,
# and checks what it printed and where the windows it started stand.
set -u
cd "$(dirname "$0")/.."

if [ "${1:-}" != "checks" ]; then
    dotnet build src/app.csproj -o bin || exit 1
    exec xvfb-run -a "$0" checks
fi

passed=0
failed=0
check() { # name, expected, actual
    if [ "$2" == "$3" ]; then
        passed=$((passed + 1))
    else
        failed=$((failed + 1))
        printf 'FAIL %s\n  expected: %s\n  actual:   %s\n' "$1" "$2" "$3"
    fi
}
geometry() { xwininfo -name "$1" | awk '/-geometry/ { print $2 }'; }
above() { xprop -name "$1" _NET_WM_STATE | grep -c _NET_WM_STATE_ABOVE; }

# Output goes to a file: the started programs keep the inherited stdout open after app.exe ends.
out=$(mktemp)
start=$(date +%s%3N)
mono bin/app.exe tests/config.json > "$out" 2>&1
elapsed=$(( $(date +%s%3N) - start ))
check "start and launch: printed lines, entry 1 skipped" \
    "$(printf 'exec start\njson path: tests/config.json\n0: xlogo -name testplaced\n2: xeyes -name testtop\nexec end')" "$(cat "$out")"
check "launch: each program waited on 1500 + 500 ms by default" yes "$( ((elapsed >= 4000)) && echo yes || echo "no: ${elapsed} ms")"
check "placement with correction and defaults" 816x590+102+58 "$(geometry testplaced)"
check "placement without correction" 200x150+300+200 "$(geometry testtop)"
check "on top: z top" 1 "$(above testtop)"
check "on top: not without z" 0 "$(above testplaced)"

mono bin/app.exe > "$out" 2>&1
check "no argument: config.json read" "json path: config.json" "$(sed -n 2p "$out")"
check "no argument: last line" "exec end" "$(tail -n 1 "$out")"
check "no argument: xlogo placed" 300x300+40+40 "$(geometry logo)"
check "no argument: xclock placed and corrected" 216x208+392+40 "$(geometry clock)"

rm -f "$out"
echo "$passed passed, $failed failed"
[ "$failed" -eq 0 ]
