#!/usr/bin/env bash
# Stand-in releases of the Snowfield client: builds stubs/snowfield.cs at VERSION into DIR/snowfield.exe;
# with --pack also packs it as DIR/snowfield-VERSION.zip, writes DIR/releases.json for the stand-in
# release server (stubs/release-server.py) and prints the zip's sha256.
# Usage: bash stubs/release.sh VERSION DIR [--pack]
set -euo pipefail
version=$1 dir=$2
mkdir -p "$dir"
src=$(mktemp --suffix=.cs)
echo "[assembly: System.Reflection.AssemblyFileVersion(\"$version\")]" >"$src"
mcs -target:winexe -r:System.Windows.Forms.dll -out:"$dir/snowfield.exe" "$src" "$(dirname "$0")/snowfield.cs"
rm -f "$src"
[ "${3:-}" = --pack ] || exit 0
cd "$dir"
zip=snowfield-$version.zip
rm -f "$zip"
python3 -m zipfile -c "$zip" snowfield.exe
sha=$(sha256sum "$zip" | cut -d' ' -f1)
cat >releases.json <<JSON
{"windows": {"version": "$version", "url": "https://localhost:8443/$zip", "sha256": "$sha", "size": $(stat -c %s "$zip"), "mandatory": false}, "frontend": {"version": "$(date +%Y.%-m.%-d)"}}
JSON
echo "$sha"
