#!/usr/bin/env bash
# Runs the built launcher under Mono as a user starts it, one check a job; needs an X display.
set -u
launcher="$(dirname "$0")/../src/bin/Release/net48/PortableLauncher.exe"
work=$(mktemp -d)
passed=0 failed=0

# Launch: two launches at once each run the application in a folder of their own under TMPDIR,
# hand back its exit code and leave TMPDIR empty.
launch() {
  local first second
  mkdir "$work/temp"
  TMPDIR=$work/temp STUB_EXIT_CODE=7 mono "$launcher" > "$work/1" & first=$!
  TMPDIR=$work/temp STUB_EXIT_CODE=7 mono "$launcher" > "$work/2" & second=$!
  wait $first; [ $? = 7 ] || return 1
  wait $second; [ $? = 7 ] || return 1
  grep -qx "$work/temp/PDFBookmarkManager-[0-9a-f]\{32\}" "$work/1" && grep -qx PDFBookmarkTool.exe "$work/1" &&
    [ "$(head -1 "$work/1")" != "$(head -1 "$work/2")" ] && [ -z "$(ls -A "$work/temp")" ]
}

# Failed start: with TMPDIR a regular file the folder can't be made, so the error dialog shows
# and, once answered, the launcher exits with 1.
failed_start() {
  local pid window code
  touch "$work/file"
  TMPDIR=$work/file timeout 60 mono "$launcher" & pid=$!
  window=$(timeout 30 xdotool search --sync --name PDF | head -1)
  [ -n "$window" ] && xdotool key --window "$window" Return
  wait $pid; code=$?
  [ -n "$window" ] && [ $code = 1 ]
}

for job in launch failed_start; do
  if $job; then passed=$((passed + 1)); else failed=$((failed + 1)); echo "FAILED: $job"; fi
done
rm -rf "$work"
echo "$passed passed, $failed failed"
[ $failed = 0 ]
