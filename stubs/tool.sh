#!/bin/sh
# Stand-in for every Windows and IIS tool that the setup runs (appcmd.exe, aspnet_regiis.exe,
# ServiceModelReg.exe, icacls.exe, net.exe, netsh.exe, cmd.exe, cscript.exe and the IIS 6 scripts
# adsutil.vbs and iisext.vbs). machine.sh puts a copy at each tool's path. It changes nothing: it
# appends one line, its own file name and its arguments, to the file named by STUB_JOURNAL
# (standard output when unset), and exits 0.
line="$(basename "$0") $*"
if [ -n "$STUB_JOURNAL" ]; then
    printf "%s\n" "$line" >> "$STUB_JOURNAL"
else
    printf "%s\n" "$line"
fi
exit 0
