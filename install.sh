#!/usr/bin/env bash
# Installs the Debian packages that the build, the tests and the start need, where missing.
set -eu
missing=""
for p in mono-devel libmono-system-windows-forms4.0-cil xvfb xauth matchbox-window-manager; do
  dpkg -s "$p" >/dev/null 2>&1 || missing="$missing $p"
done
if [ -n "$missing" ]; then
  apt-get update
  DEBIAN_FRONTEND=noninteractive apt-get install -y $missing
fi
