#!/usr/bin/env bash
# Runs every test: inside ../shared/netns-run (loopback only), under Xvfb, with MONO_IOMAP=all.
# Prints "N passed, N failed" from the runner's totals; exits non-zero when a test fails.
set -eu
cd "$(dirname "$0")"
NETNS_RUN="${NETNS_RUN:-$(cd ../.. && pwd)/shared/netns-run}"
exec "$NETNS_RUN" bash tests-in-netns.sh "$@"
