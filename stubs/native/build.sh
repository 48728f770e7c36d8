#!/bin/sh
# Builds the native stand-ins into $1 (the program's or the tests' output folder) and writes
# $1/mono.config: Mono's config with MonoPosixHelper mapped to the pty fix (use MONO_CONFIG).
set -e
here=$(cd "$(dirname "$0")" && pwd)
out=$(cd "$1" && pwd)
for n in coredll shutdown toshiba ceddk; do
	gcc -shared -fPIC -O2 -o "$out/lib$n.so" "$here/$n.c"
done
gcc -shared -fPIC -O2 -o "$out/libptyfix.so" "$here/ptyfix.c" -Wl,--no-as-needed -l:libMonoPosixHelper.so
sed "s|target=\"\$mono_libdir/libMonoPosixHelper.so\"|target=\"$out/libptyfix.so\"|" /etc/mono/config > "$out/mono.config"
