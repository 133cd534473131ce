#!/bin/bash
# Ellelia's commands: install, build, test, start, update, installer (see README.md).
set -e
ROOT="$(cd "$(dirname "$0")" && pwd)"
BIN="$ROOT/bin"
export MONO_IOMAP=all
# Mono runs each FileSystemWatcher on a pool thread for good: more pool threads, or web replies wait.
export MONO_THREADS_PER_CPU=25
export PATH="$ROOT/stubs/bin:$PATH"
export ITUNES_LIBRARY="${ITUNES_LIBRARY:-$ROOT/stubs/run/itunes-library.txt}"
export LASTFM_TAGS="${LASTFM_TAGS:-$ROOT/stubs/data/lastfm-tags.txt}"
export LASTFMFP_DATA="${LASTFMFP_DATA:-$ROOT/stubs/data/lastfmfp.txt}"

install() {
    local pkgs="mono-devel xvfb sqlite3 sox libsox-fmt-mp3 ffmpeg mp3gain faad bpm-tools python3-pyftpdlib python3-aiosmtpd openssl ca-certificates-mono"
    if ! dpkg -s $pkgs >/dev/null 2>&1; then
        apt-get update -qq && DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $pkgs >/dev/null
    fi
    bash "$ROOT/stubs/servers.sh" setup
}

build() {
    dotnet build "$ROOT/TaggOffline/src/Ellelia.csproj" -nologo -v q
    dotnet build "$ROOT/AutoUpdate/Ellelia-Update.csproj" -nologo -v q
}

# Keys that exist on every Windows machine but not in a new Mono registry store: the Run key and
# the processor's name (the support report's system section).
runkey() {
    mkdir -p "$HOME/.mono/registry/CurrentUser/software/microsoft/windows/currentversion/run"
    local cpu=/etc/mono/registry/LocalMachine/hardware/description/system/centralprocessor/0
    [ -f $cpu/values.xml ] || { mkdir -p $cpu && printf '<values>\n<value name="ProcessorNameString"\ntype="string">%s</value>\n</values>\n' \
        "$(sed -n 's/^model name\s*: //p' /proc/cpuinfo | head -1)" > $cpu/values.xml; }
}

display() {
    if [ -z "$DISPLAY" ]; then
        export DISPLAY=:99
        pgrep -f "Xvfb :99" >/dev/null || { Xvfb :99 -screen 0 1280x1024x24 >/dev/null 2>&1 & sleep 1; }
    fi
}

case "$1" in
    install) install ;;
    build) build ;;
    test)
        install; build; runkey; display
        bash "$ROOT/stubs/servers.sh" start
        # The tests log in and choose folders: the user's registry store is put back afterwards.
        rm -rf /tmp/ellelia-registry && cp -a "$HOME/.mono/registry" /tmp/ellelia-registry
        trap 'bash "$ROOT/stubs/servers.sh" stop; rm -rf "$HOME/.mono/registry" && mv /tmp/ellelia-registry "$HOME/.mono/registry"' EXIT
        dotnet build "$ROOT/tests/Tests.csproj" -nologo -v q
        # One process per test class: in one long process Mono's web requests were seen to stall for 100 s.
        cd "$ROOT/tests/bin" && rc=0
        for c in $(cd "$ROOT/tests" && ls *Tests.cs | sed 's/\.cs$//'); do
            mono xunit.console.exe Tests.dll -class "Tests.$c" -parallel none -noshadow || rc=1
        done
        exit $rc
        ;;
    start)
        runkey; display
        bash "$ROOT/stubs/servers.sh" start
        cd "$BIN" && mono Ellelia.exe
        ;;
    update)
        runkey; display
        bash "$ROOT/stubs/servers.sh" start
        cd "$BIN" && mono Ellelia-Update.exe
        ;;
    # Ellelia's installer class run as a setup runs it (examples/InstallHost), e.g.
    #   install-app InstallLoc=/opt/ellelia/ DESKTOP_SHORTCUT=1 QUICKLAUNCH_SHORTCUT=1 VERSION=1.1.0
    install-app|uninstall-app|rollback-app)
        runkey; display
        [ -f "$BIN/InstallHost.exe" ] || { build; dotnet build "$ROOT/examples/InstallHost/InstallHost.csproj" -nologo -v q; }
        exe="$BIN/Ellelia.exe"
        if [ "$1" = install-app ]; then
            loc=$(printf '%s\n' "${@:2}" | sed -n 's/^InstallLoc=//p')
            [ -n "$loc" ] || { echo "install-app needs InstallLoc=<folder>/"; exit 2; }
            # The setup's own steps: copy the files, make HKCU\SOFTWARE\ELLELIA (the installer only opens it).
            mkdir -p "$loc" "$HOME/.mono/registry/CurrentUser/software/ellelia"
            cp -r "$BIN/." "$loc" && exe="$loc/Ellelia.exe"
            bash "$ROOT/stubs/servers.sh" start
        fi
        mono "$BIN/InstallHost.exe" "${1%-app}" "$exe" "${@:2}"
        ;;
    *) echo "usage: $0 install|build|test|start|update|install-app|uninstall-app|rollback-app"; exit 2 ;;
esac
