#!/usr/bin/env bash
# Installs Mono (programs, tests) and mono-service (the service host) from Debian when missing.
set -u
if command -v mono >/dev/null && command -v mono-service >/dev/null && command -v sqlite3 >/dev/null; then exit 0; fi
sudo=""; [ "$(id -u)" -eq 0 ] || sudo="sudo"
$sudo apt-get update -qq && DEBIAN_FRONTEND=noninteractive $sudo apt-get install -y -qq mono-complete mono-4.0-service sqlite3 >/dev/null
