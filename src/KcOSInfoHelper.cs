using System;

namespace KCP.Installer.Customise
{
    /// <summary>
    /// Processor architecture of the operating system.
    /// </summary>
    public enum Platform
    {
        X86,
        X64
    }

    public static class KcOSInfoHelper
    {
        /// <summary>
        /// Get the platform of the operating system, not of the current process.
        /// </summary>
        public static Platform GetOSPlatform()
        {
            return Environment.Is64BitOperatingSystem ? Platform.X64 : Platform.X86;
        }
    }
}
