using System;
using Microsoft.Win32;
using KCP.Installer.Customise.IIS.Interface;
using KCP.Installer.Customise.InstallHelper;

namespace KCP.Installer.Customise.IIS
{
    /// <summary>
    /// Manager for IIS 7 and later, through appcmd.exe. Sites are passed by id; appcmd needs the
    /// site's name, which is looked up in applicationHost.config.
    /// </summary>
    public class IISV7Manager : IIISManager
    {
        public virtual IISVersion Version
        {
            get { return IISVersion.v7; }
        }

        /// <summary>
        /// Get the site name of a site id from applicationHost.config.
        /// </summary>
        protected string GetSiteName(string site)
        {
            return ServiceInstallHelper.FindIIS7Site("id", site).GetAttribute("name");
        }

        public void AddVirtualDirectory(string site, string app, string dir, string appPool)
        {
            ServiceInstallHelper.RunAppCmd("add app /site.name:\"" + GetSiteName(site) + "\" /path:/" + app +
                " /physicalPath:\"" + dir + "\" /applicationPool:\"" + appPool + "\"");
        }

        /// <summary>
        /// Delete the application. A missing application is no error.
        /// </summary>
        public void RemoveVirtualDirectory(string site, string app, string appPool)
        {
            ServiceInstallHelper.RunAppCmd("delete app \"" + GetSiteName(site) + "/" + app + "\"");
        }

        public void EnableVirtualDirectoryAnonymousAuthentication(string site, string app)
        {
            ServiceInstallHelper.RunAppCmd("set config \"" + GetSiteName(site) + "/" + app +
                "\" -section:system.webServer/security/authentication/anonymousAuthentication /enabled:true /commit:apphost");
        }

        public void EnableVirtualDirectoryWindowsAuthentication(string site, string app)
        {
            ServiceInstallHelper.RunAppCmd("set config \"" + GetSiteName(site) + "/" + app +
                "\" -section:system.webServer/security/authentication/windowsAuthentication /enabled:true /commit:apphost");
        }

        /// <summary>
        /// Allow write access to the application, or to its sub folder when subDir is not null.
        /// </summary>
        public void EnableVirtualDirectoryWrite(string site, string app, string subDir)
        {
            string path = GetSiteName(site) + "/" + app + (subDir == null ? "" : "/" + subDir);
            ServiceInstallHelper.RunAppCmd("set config \"" + path +
                "\" -section:system.webServer/handlers /accessPolicy:\"Read, Write, Script\" /commit:apphost");
        }

        public void Enable32BitAppOnWin64(string appPool)
        {
            ServiceInstallHelper.RunAppCmd("set apppool \"" + appPool + "\" /enable32BitAppOnWin64:true");
        }

        /// <summary>
        /// Whether the WebDAV publishing component of IIS is installed.
        /// </summary>
        public bool IsWebDAVInstalled()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\InetStp\Components"))
            {
                return key != null && Convert.ToInt32(key.GetValue("WebDAV", 0)) == 1;
            }
        }

        public void EnableWebDAV(string site)
        {
            ServiceInstallHelper.RunAppCmd("set config \"" + GetSiteName(site) +
                "\" -section:system.webServer/webdav/authoring /enabled:true /commit:apphost");
        }

        /// <summary>
        /// Add a WebDAV authoring rule that gives every user read, write and source access.
        /// </summary>
        public void GainWebDAVAnynomsAccess(string site, string vDir)
        {
            ServiceInstallHelper.RunAppCmd("set config \"" + GetSiteName(site) + "/" + vDir +
                "\" -section:system.webServer/webdav/authoringRules /+\"[users='*',path='*',access='Read, Write, Source']\" /commit:apphost");
        }
    }
}
