using System;
using Microsoft.Win32;
using KCP.Installer.Customise.IIS.Interface;

namespace KCP.Installer.Customise.IIS
{
    /// <summary>
    /// Installed IIS version. v8_5 stands for IIS 8.5 and every later version.
    /// </summary>
    public enum IISVersion
    {
        v6,
        v7,
        v8,
        v8_5
    }

    public static class IISManagerHelper
    {
        private const string InetStpKey = @"SOFTWARE\Microsoft\InetStp";

        /// <summary>
        /// Installed IIS version, read from the registry each time.
        /// </summary>
        public static IISVersion Version
        {
            get
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(InetStpKey))
                {
                    int major = Convert.ToInt32(key.GetValue("MajorVersion"));
                    int minor = Convert.ToInt32(key.GetValue("MinorVersion", 0));
                    if (major == 6)
                    {
                        return IISVersion.v6;
                    }
                    if (major == 7)
                    {
                        return IISVersion.v7;
                    }
                    if (major == 8 && minor == 0)
                    {
                        return IISVersion.v8;
                    }
                    return IISVersion.v8_5;
                }
            }
        }

        /// <summary>
        /// IIS root folder (wwwroot), environment variables expanded.
        /// </summary>
        public static string RootPath
        {
            get
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(InetStpKey))
                {
                    return Environment.ExpandEnvironmentVariables((string)key.GetValue("PathWWWRoot"));
                }
            }
        }

        /// <summary>
        /// Create the manager for the installed IIS version.
        /// </summary>
        public static IIISManager CreateManager()
        {
            switch (Version)
            {
                case IISVersion.v6:
                    return new IISV6Manager();
                case IISVersion.v7:
                    return new IISV7Manager();
                default:
                    return new IISV8Manager();
            }
        }
    }
}
