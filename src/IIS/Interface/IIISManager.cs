/*
 * Members shared by IISV6Manager, IISV7Manager and IISV8Manager; IISManagerHelper.CreateManager
 * returns one of them by the registry's IIS version. Site arguments are site ids, because both the
 * metabase path and GetSiteName take ids.
 */
namespace KCP.Installer.Customise.IIS.Interface
{
    /// <summary>
    /// Virtual directory and application pool administration of one IIS version.
    /// </summary>
    public interface IIISManager
    {
        IISVersion Version { get; }

        void AddVirtualDirectory(string site, string app, string dir, string appPool);

        void RemoveVirtualDirectory(string site, string app, string appPool);

        void EnableVirtualDirectoryAnonymousAuthentication(string site, string app);

        void EnableVirtualDirectoryWindowsAuthentication(string site, string app);

        void EnableVirtualDirectoryWrite(string site, string app, string subDir);

        void Enable32BitAppOnWin64(string appPool);
    }
}
