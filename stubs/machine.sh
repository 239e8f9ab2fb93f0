#!/usr/bin/env bash
# Stand-in for the Windows machine with IIS that the installer runs on. Usage:
#   stubs/machine.sh COMMAND [ARG...]
# The first time, it makes the machine in .machine/: Windows/ with a copy of tool.sh at the path
# of each Windows and IIS tool, IIS's two configuration files, inetpub/wwwroot and
# inetpub/AdminScripts. On every run it writes IIS's registry values (Mono's registry, under
# .machine/registry): IIS_VERSION (default 8.5; 6.0, 7.0, 8.0 or 8.5) and WebDAV installed. Then it
# sets SystemRoot, SystemDrive and MONO_REGISTRY_PATH, goes into .machine/ (where the code's fixed
# c:\... folders land) and runs the command.
set -e
root="$(cd "$(dirname "$0")/.." && pwd)"
machine="$root/.machine"
windows="$machine/Windows"
if [ ! -d "$machine" ]; then
    mkdir -p "$windows/System32/inetsrv/config" "$windows/Microsoft.NET/Framework/v4.0.30319" \
        "$machine/inetpub/wwwroot" "$machine/inetpub/AdminScripts"
    for tool in System32/inetsrv/appcmd.exe System32/net.exe System32/icacls.exe System32/netsh.exe \
        System32/cscript.exe System32/cmd.exe System32/iisext.vbs \
        Microsoft.NET/Framework/v4.0.30319/aspnet_regiis.exe Microsoft.NET/Framework/v4.0.30319/ServiceModelReg.exe; do
        cp "$root/stubs/tool.sh" "$windows/$tool"
    done
    cp "$root/stubs/tool.sh" "$machine/inetpub/AdminScripts/adsutil.vbs"
    cp "$root/stubs/applicationHost.config" "$windows/System32/inetsrv/config/"
    cp "$root/stubs/MetaBase.xml" "$windows/System32/inetsrv/"
fi

version="${IIS_VERSION:-8.5}"
minor=0
if [ "${version#*.}" != "$version" ]; then
    minor="${version#*.}"
fi
inetstp="$machine/registry/LocalMachine/software/microsoft/inetstp"
mkdir -p "$inetstp/components"
cat > "$inetstp/values.xml" <<VALUES
<values>
<value name="MajorVersion" type="int">${version%%.*}</value>
<value name="MinorVersion" type="int">$minor</value>
<value name="PathWWWRoot" type="string">%SystemDrive%/inetpub/wwwroot</value>
</values>
VALUES
cat > "$inetstp/components/values.xml" <<VALUES
<values>
<value name="WebDAV" type="int">1</value>
</values>
VALUES

export SystemRoot="$windows" SystemDrive="$machine" MONO_REGISTRY_PATH="$machine/registry"
cd "$machine"
exec "$@"
