#!/usr/bin/env bash
# The start (see README.md): builds everything, lays out the host stand-in's folder in host/,
# starts the server stand-ins, and runs the host on the plug-in with the site stand-in as proxy.
set -euo pipefail
cd "$(dirname "$0")/.."
mkdir -p host
dotnet build mp_torrent.slnx -nologo > host/build.log || { cat host/build.log; exit 1; }
bin=bin/Debug/net48
rm -rf host/plugins host/skin
mkdir -p host/plugins/Adapters host/plugins/Search host/Config
cp stubs/MediaPortal/$bin/MediaPortal.exe host/
cp -r 002_mptorrent/$bin/skin host/
cp 001_torrentadapterDeluge/$bin/{mp_torrent,NLog,Newtonsoft.Json,ICSharpCode.SharpZipLib,System.*}.dll host/plugins/
cp 001_torrentadapterDeluge/$bin/deluge_adapter.dll 004_torrentadapteruTorrent/$bin/uTorrent_adapter.dll host/plugins/Adapters/
cp 003_searchadapterThePirateBay/$bin/search_adapter_ThePirateBay.dll host/plugins/Search/
# The first config names the Deluge stand-in; an edited one stays.
[ -f host/Config/mp_torrent.xml ] || cat > host/Config/mp_torrent.xml <<'XML'
<?xml version="1.0"?>
<Settings>
  <GeneralSettings>
    <BackEnd>Deluge</BackEnd>
    <Address>127.0.0.1</Address>
    <Port>8112</Port>
    <UseAuth>true</UseAuth>
    <Username>admin</Username>
    <Password>deluge</Password>
  </GeneralSettings>
</Settings>
XML
export http_proxy=http://127.0.0.1:8118
python3 stubs/servers/servers.py --deluge 8112 --utorrent 8080 --site 8118 > host/servers.log 2>&1 &
trap 'kill $! 2>/dev/null' EXIT
until [ "$(grep -c 'stand-in on' host/servers.log)" -ge 3 ]; do
  kill -0 $! 2>/dev/null || { cat host/servers.log; exit 1; }
  sleep 0.2
done
MONO_IOMAP=all mono host/MediaPortal.exe
