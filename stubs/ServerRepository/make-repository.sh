#!/bin/bash
# Stand-in for the maker's server repository: builds, from plain sources, the signed files that
# the server hands out, to be served with `python3 -m http.server --bind 127.0.0.1 PORT --directory OUT_DIR`.
#   make-repository.sh SRC_DIR OUT_DIR CERT_DIR
# SRC_DIR holds toc.xml and one folder per message (e.g. content/ beside this script).
# CERT_DIR gets the test signing certificate evritra-test.pem and its key evritra-test.key, made
# with openssl when absent (none is committed). OUT_DIR is emptied and gets toc.cab (holding
# toc.xml) and one <folder>.cab per message folder (the folder's files at the cabinet's root),
# each made with gcab and signed with osslsigncode.
set -euo pipefail

if [ $# -ne 3 ]; then
    echo "usage: $0 SRC_DIR OUT_DIR CERT_DIR" >&2
    exit 2
fi
src=$(realpath "$1")
out=$(realpath -m "$2")
certdir=$(realpath -m "$3")
cert="$certdir/evritra-test.pem"
key="$certdir/evritra-test.key"

[ -f "$src/toc.xml" ] || { echo "$src/toc.xml not found" >&2; exit 1; }

if [ ! -f "$cert" ] || [ ! -f "$key" ]; then
    mkdir -p "$certdir"
    openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/CN=Evritra Test Signing/O=Evritra" \
        -addext "keyUsage=critical,digitalSignature" -addext "extendedKeyUsage=codeSigning" \
        -keyout "$key" -out "$cert" 2>/dev/null
fi

work=$(mktemp -d)
trap 'rm -rf "$work"' EXIT

# cabinet NAME FILES...: packs the files (without their paths) into OUT_DIR/NAME.cab, signed
cabinet() {
    local name=$1
    shift
    gcab -c -n "$work/$name.cab" "$@"
    osslsigncode sign -certs "$cert" -key "$key" -in "$work/$name.cab" -out "$out/$name.cab" >/dev/null
}

rm -rf "$out"
mkdir -p "$out"

cabinet toc "$src/toc.xml"
for dir in "$src"/*/; do
    [ -d "$dir" ] || continue
    mapfile -t files < <(find "$dir" -maxdepth 1 -type f | sort)
    [ ${#files[@]} -gt 0 ] || { echo "$dir holds no files" >&2; exit 1; }
    cabinet "$(basename "$dir")" "${files[@]}"
done
