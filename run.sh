#!/usr/bin/env bash
# Builds MSG Alert and its stand-ins, then runs the tests (./run.sh test) or starts the program
# against the notifier stand-in (./run.sh start [MSGAlert arguments]).
set -e
cd "$(dirname "$0")"
trap 'kill $(jobs -p) 2>/dev/null' EXIT
if [ -z "$DISPLAY" ]; then
    d=97
    while [ -e /tmp/.X$d-lock ]; do d=$((d + 1)); done
    export DISPLAY=:$d
    Xvfb $DISPLAY -noreset -screen 0 1024x768x24 >/dev/null 2>&1 &
    until xset q >/dev/null 2>&1; do sleep 0.2; done
    [ "$1" = start ] && trayer --edge top --align right --widthtype pixel --width 120 &
fi

dotnet build tests -nologo -v q
for dir in src/bin/Debug/net48 tests/bin/Debug/net48; do
    gcc -shared -fPIC -o $dir/libuser32.so stubs/user32/user32.c -lX11 -lXss
    # Mono looks first for the name that a DllImport gives, in the folder of its assembly.
    for name in user32.dll User32.dll user32.Dll User32.Dll; do
        ln -sf libuser32.so $dir/$name
    done
done

case "$1" in
test)
    dotnet test tests --no-build
    ;;
start)
    shift
    # The program reads the browser's path in lowercase.
    browser=/tmp/msgalert-browser/browser.exe
    mkdir -p $(dirname $browser) && cp stubs/browser.exe $browser
    csharp -e "Microsoft.Win32.Registry.ClassesRoot.CreateSubKey(@\"HTTP\shell\open\command\").SetValue(null, \"\\\"$browser\\\" \\\"%1\\\"\");"
    port=${NOTIFY_PORT:-5280}
    (sleep 2; mono src/bin/Debug/net48/MSGAlert.exe notifyhost=localhost notifyport=$port "$@") &
    mono stubs/notifier/bin/Debug/net48/NotifierStub.exe $port demo:secret
    ;;
esac
