#!/bin/sh
# Stand-in: installs the Debian packages that build and run the stand-in for the maker's
# native media library (libTelrorixMedia.so), written from the tree's calls.
set -e
export DEBIAN_FRONTEND=noninteractive
SUDO=""
if [ "$(id -u)" != "0" ]; then SUDO="sudo -E"; fi
$SUDO apt-get update
$SUDO apt-get install -y --no-install-recommends \
	gcc make libc6-dev \
	libavcodec-dev libavutil-dev libswscale-dev libspeex-dev
