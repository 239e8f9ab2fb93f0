using KCP.Installer.Customise.InstallHelper;

namespace KCP.Installer.Customise.IIS
{
    /// <summary>
    /// Manager for IIS 8 and later: the IIS 7 commands, and removal of the WebDAV authoring rule.
    /// </summary>
    public class IISV8Manager : IISV7Manager
    {
        public override IISVersion Version
        {
            get { return IISManagerHelper.Version; }
        }

        /// <summary>
        /// Remove the WebDAV authoring rule that GainWebDAVAnynomsAccess adds.
        /// </summary>
        public void RemoveWebDAVAnynomsAccess(string site, string vDir)
        {
            ServiceInstallHelper.RunAppCmd("set config \"" + GetSiteName(site) + "/" + vDir +
                "\" -section:system.webServer/webdav/authoringRules /-\"[users='*',path='*']\" /commit:apphost");
        }
    }
}
