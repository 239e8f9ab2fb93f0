using KCP.Installer.Customise.IIS.Interface;
using KCP.Installer.Customise.InstallHelper;

namespace KCP.Installer.Customise.IIS
{
    /// <summary>
    /// Manager for IIS 6, through the metabase scripts adsutil.vbs and iisext.vbs.
    /// </summary>
    public class IISV6Manager : IIISManager
    {
        public IISVersion Version
        {
            get { return IISVersion.v6; }
        }

        public void AddVirtualDirectory(string site, string app, string dir, string appPool)
        {
            string path = ServiceInstallHelper.GetWebSitePathForAspNet_regiis(site, app);
            ServiceInstallHelper.RunAdsutil("CREATE_VDIR " + path);
            ServiceInstallHelper.RunAdsutil("SET " + path + "/Path \"" + dir + "\"");
            ServiceInstallHelper.RunAdsutil("APPCREATEPOOLPROC " + path);
            ServiceInstallHelper.RunAdsutil("SET " + path + "/AppPoolId \"" + appPool + "\"");
        }

        public void RemoveVirtualDirectory(string site, string app, string appPool)
        {
            ServiceInstallHelper.RunAdsutil("DELETE " + ServiceInstallHelper.GetWebSitePathForAspNet_regiis(site, app));
        }

        public void EnableVirtualDirectoryAnonymousAuthentication(string site, string app)
        {
            ServiceInstallHelper.RunAdsutil("SET " + ServiceInstallHelper.GetWebSitePathForAspNet_regiis(site, app) + "/AuthAnonymous TRUE");
        }

        public void EnableVirtualDirectoryWindowsAuthentication(string site, string app)
        {
            ServiceInstallHelper.RunAdsutil("SET " + ServiceInstallHelper.GetWebSitePathForAspNet_regiis(site, app) + "/AuthNTLM TRUE");
        }

        /// <summary>
        /// Allow write access to the application, or to its sub folder when subDir is not null.
        /// </summary>
        public void EnableVirtualDirectoryWrite(string site, string app, string subDir)
        {
            string path = ServiceInstallHelper.GetWebSitePathForAspNet_regiis(site, app) + (subDir == null ? "" : "/" + subDir);
            ServiceInstallHelper.RunAdsutil("SET " + path + "/AccessWrite TRUE");
        }

        /// <summary>
        /// IIS 6 runs all pools in one mode, so the setting is global whatever the pool.
        /// </summary>
        public void Enable32BitAppOnWin64(string appPool)
        {
            ServiceInstallHelper.RunAdsutil("SET W3SVC/AppPools/Enable32BitAppOnWin64 TRUE");
        }

        /// <summary>
        /// Set a web service extension, such as WebDAV, to Allowed.
        /// </summary>
        public void EnableWebExtension(string name)
        {
            ServiceInstallHelper.RunTool(ServiceInstallHelper.GetSystem32Path("cscript.exe"),
                "//nologo \"" + ServiceInstallHelper.GetSystem32Path("iisext.vbs") + "\" /EnExt \"" + name + "\"");
        }
    }
}
