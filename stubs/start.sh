#!/bin/sh
# Starts the instrument stand-in (stubs/instrument.py, given this script's options) in the folder
# run/, then the program there under Mono, and stops the instrument when the program ends.
cd "$(dirname "$0")/.." || exit 1
bin="$PWD/src/bin/Debug/net48"
mkdir -p run && cd run || exit 1
python3 ../stubs/instrument.py "$@" &
instrument=$!
sleep 1
LD_PRELOAD="$bin/libptymodem.so" mono "$bin/SwUpdateApp.exe"
result=$?
kill $instrument
exit $result
