using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Security;
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using Microsoft.Win32;
using KCP.Installer.Customise.IIS;

namespace KCP.Installer.Customise.InstallHelper
{
    /// <summary>
    /// Setup steps of the network edition services, done through Windows' and IIS's own
    /// administration tools.
    /// </summary>
    public static class ServiceInstallHelper
    {
        private const string InstallerKey = @"SOFTWARE\KCP\Installer";
        private const string ThumbprintValue = "SSLCertificateThumbprint";
        private const string HttpsBinding = "\"bindings.[protocol='https',bindingInformation='*:443:']\"";

        /// <summary>
        /// Path of a file under %SystemRoot%\System32.
        /// </summary>
        internal static string GetSystem32Path(params string[] names)
        {
            List<string> parts = new List<string> { Environment.ExpandEnvironmentVariables("%SystemRoot%"), "System32" };
            parts.AddRange(names);
            return Path.Combine(parts.ToArray());
        }

        /// <summary>
        /// Path of a file of the 32-bit .NET Framework 4.
        /// </summary>
        private static string GetFramework40Path(string name)
        {
            return Path.Combine(Environment.ExpandEnvironmentVariables("%SystemRoot%"), "Microsoft.NET", "Framework", "v4.0.30319", name);
        }

        /// <summary>
        /// Run a tool without a window and wait for it.
        /// </summary>
        /// <returns>
        /// true - The tool exited with 0.
        /// false - It failed.
        /// </returns>
        internal static bool RunTool(string fileName, string arguments)
        {
            return RunTool(new ProcessStartInfo(fileName, arguments));
        }

        internal static bool RunTool(ProcessStartInfo startInfo)
        {
            startInfo.UseShellExecute = false;
            startInfo.CreateNoWindow = true;
            Trace.WriteLine(startInfo.FileName + " " + startInfo.Arguments);
            using (Process process = Process.Start(startInfo))
            {
                process.WaitForExit();
                return process.ExitCode == 0;
            }
        }

        internal static bool RunAppCmd(string arguments)
        {
            return RunTool(GetSystem32Path("inetsrv", "appcmd.exe"), arguments);
        }

        /// <summary>
        /// Run IIS 6's adsutil.vbs, which lies in AdminScripts beside the IIS root.
        /// </summary>
        internal static bool RunAdsutil(string arguments)
        {
            string adsutil = Path.Combine(Path.GetDirectoryName(IISManagerHelper.RootPath), "AdminScripts", "adsutil.vbs");
            return RunTool(GetSystem32Path("cscript.exe"), "//nologo \"" + adsutil + "\" " + arguments);
        }

        /// <summary>
        /// Find the site element in applicationHost.config whose attribute has the given value.
        /// </summary>
        internal static XmlElement FindIIS7Site(string attribute, string value)
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            xmlDoc.Load(GetSystem32Path("inetsrv", "config", "applicationHost.config"));
            foreach (XmlElement site in xmlDoc.SelectNodes("configuration/system.applicationHost/sites/site"))
            {
                if (site.GetAttribute(attribute) == value)
                {
                    return site;
                }
            }
            throw new ArgumentException("No IIS site has the " + attribute + " '" + value + "'.");
        }

        /// <summary>
        /// Get the id of the site with the given server comment (site name).
        /// </summary>
        public static string ServerComment2Site(string comment)
        {
            if (IISManagerHelper.Version != IISVersion.v6)
            {
                return FindIIS7Site("name", comment).GetAttribute("id");
            }

            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            xmlDoc.Load(GetSystem32Path("inetsrv", "MetaBase.xml"));
            foreach (XmlElement server in xmlDoc.GetElementsByTagName("IIsWebServer"))
            {
                if (server.GetAttribute("ServerComment") == comment)
                {
                    // Location is /LM/W3SVC/ID.
                    string location = server.GetAttribute("Location");
                    return location.Substring(location.LastIndexOf('/') + 1);
                }
            }
            throw new ArgumentException("No IIS site has the name '" + comment + "'.");
        }

        /// <summary>
        /// Metabase path of an application: W3SVC/SITE/ROOT/APP.
        /// </summary>
        public static string GetWebSitePathForAspNet_regiis(string site, string app)
        {
            return "W3SVC/" + site + "/ROOT/" + app;
        }

        public static bool CallAspnetRegiis(string args)
        {
            return RunTool(GetFramework40Path("aspnet_regiis.exe"), args);
        }

        /// <summary>
        /// Register ASP.NET 4 with IIS, or with one application when path is not null.
        /// </summary>
        public static bool InstallAspNetIntoIIS(string path)
        {
            return CallAspnetRegiis(path == null ? " -i -enable" : " -s " + path);
        }

        public static bool EnableIISAspNet40()
        {
            return CallAspnetRegiis(" -ir -enable");
        }

        public static bool RegisterWCFIntoIIS()
        {
            return RunTool(GetFramework40Path("ServiceModelReg.exe"), "-ia");
        }

        public static string GetASPNET20Path()
        {
            return Path.Combine(Environment.ExpandEnvironmentVariables("%SystemRoot%"), "Microsoft.NET", "Framework", "v2.0.50727");
        }

        /// <summary>
        /// Get the account that IIS worker processes run as.
        /// </summary>
        public static string GetWPUser()
        {
            return IISManagerHelper.Version == IISVersion.v6 ? "NETWORK SERVICE" : "IIS_IUSRS";
        }

        /// <summary>
        /// Grant a user rights on a folder, inherited by its files and sub folders.
        /// </summary>
        /// <param name="bReplace">Replace the user's rights instead of adding to them.</param>
        /// <param name="rights">FullControl, else Modify.</param>
        public static bool ModifyFolderPermissionEx(string path, string user, bool bReplace, FileSystemRights rights)
        {
            string right = (rights == FileSystemRights.FullControl) ? "F" : "M";
            return RunTool(GetSystem32Path("icacls.exe"), "\"" + path + "\" " + (bReplace ? "/grant:r" : "/grant") + " \"" + user + ":(OI)(CI)" + right + "\"");
        }

        public static bool ModifyFolderPermission(string path, string user, bool bReplace)
        {
            return ModifyFolderPermissionEx(path, user, bReplace, FileSystemRights.Modify);
        }

        /// <summary>
        /// Grant IIS's anonymous user modify access to a folder.
        /// </summary>
        public static bool ModifyFolderPermission(string path)
        {
            string user = IISManagerHelper.Version == IISVersion.v6 ? "IUSR_" + Environment.MachineName : "IUSR";
            return ModifyFolderPermission(path, user, false);
        }

        /// <summary>
        /// Add the user to, or with "/delete" remove it from, each local group.
        /// </summary>
        private static void ChangeLocalGroups(string user, string[] groups, string action)
        {
            foreach (string group in groups)
            {
                RunTool(GetSystem32Path("net.exe"), "localgroup \"" + group + "\" \"" + user + "\" " + action);
            }
        }

        public static void CreateNewUser(string user, string fullName, string password, string[] groups)
        {
            RunTool(GetSystem32Path("net.exe"), "user \"" + user + "\" \"" + password + "\" /add /fullname:\"" + fullName + "\" /expires:never");
            ChangeLocalGroups(user, groups, "/add");
        }

        /// <summary>
        /// Reset the existing account's password and full name and add it to the groups.
        /// </summary>
        public static void AddUsertoIISGroup(string user, string fullName, string password, string[] groups)
        {
            RunTool(GetSystem32Path("net.exe"), "user \"" + user + "\" \"" + password + "\" /fullname:\"" + fullName + "\"");
            ChangeLocalGroups(user, groups, "/add");
        }

        public static void RemoveUserFromAdmin(string user, string[] groups)
        {
            ChangeLocalGroups(user, groups, "/delete");
        }

        public static bool DeleteUser(string user, string password)
        {
            return RunTool(GetSystem32Path("net.exe"), "user \"" + user + "\" /delete");
        }

        /// <summary>
        /// Run a process as the user with its profile loaded, which makes Windows create the profile.
        /// </summary>
        public static bool CreateUserProfile(string user, string password)
        {
            SecureString securePassword = new SecureString();
            foreach (char c in password)
            {
                securePassword.AppendChar(c);
            }
            ProcessStartInfo startInfo = new ProcessStartInfo(GetSystem32Path("cmd.exe"), "/c exit");
            startInfo.UserName = user;
            startInfo.Password = securePassword;
            startInfo.LoadUserProfile = true;
            return RunTool(startInfo);
        }

        /// <summary>
        /// Add a MIME type to the site with the given server comment.
        /// </summary>
        public static bool IISAddMIME(string comment, string ext, string mime)
        {
            if (IISManagerHelper.Version == IISVersion.v6)
            {
                return RunAdsutil("SET W3SVC/" + ServerComment2Site(comment) + "/ROOT/MimeMap \"" + ext + "," + mime + "\"");
            }
            return RunAppCmd("set config \"" + comment + "\" -section:system.webServer/staticContent /+\"[fileExtension='" + ext + "',mimeType='" + mime + "']\" /commit:apphost");
        }

        public static bool EnableRequireSSLOption(string siteName, string app)
        {
            if (IISManagerHelper.Version == IISVersion.v6)
            {
                return RunAdsutil("SET " + GetWebSitePathForAspNet_regiis(ServerComment2Site(siteName), app) + "/AccessSSL TRUE");
            }
            return RunAppCmd("set config \"" + siteName + "/" + app + "\" -section:system.webServer/security/access /sslFlags:Ssl /commit:apphost");
        }

        /// <summary>
        /// Add the certificate to the LocalMachine My store and keep its thumbprint.
        /// </summary>
        /// <returns>
        /// true - Certificate installed.
        /// false - The file is missing or holds no certificate.
        /// </returns>
        public static bool InstallSSLCertificate(string path)
        {
            if (!File.Exists(path))
            {
                return false;
            }

            X509Certificate2 certificate;
            try
            {
                certificate = new X509Certificate2(path, (string)null, X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.PersistKeySet);
            }
            catch (CryptographicException ex)
            {
                Trace.WriteLine(ex.Message);
                return false;
            }

            X509Store store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
            store.Open(OpenFlags.ReadWrite);
            store.Add(certificate);
            store.Close();
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(InstallerKey))
            {
                key.SetValue(ThumbprintValue, certificate.Thumbprint);
            }
            return true;
        }

        /// <summary>
        /// Get the thumbprint of the installed certificate, null when there is none.
        /// </summary>
        private static string GetCertificateThumbprint()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(InstallerKey))
            {
                return key == null ? null : (string)key.GetValue(ThumbprintValue);
            }
        }

        /// <summary>
        /// Remove the certificate that InstallSSLCertificate installed.
        /// </summary>
        public static void UninstallSSLCertificate()
        {
            string thumbprint = GetCertificateThumbprint();
            if (thumbprint == null)
            {
                return;
            }

            X509Store store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
            store.Open(OpenFlags.ReadWrite);
            store.RemoveRange(store.Certificates.Find(X509FindType.FindByThumbprint, thumbprint, false));
            store.Close();
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(InstallerKey, true))
            {
                key.DeleteValue(ThumbprintValue, false);
            }
        }

        /// <summary>
        /// Bind https on port 443 of the Default Web Site to the installed certificate.
        /// </summary>
        /// <returns>
        /// true - Binding and certificate registration succeeded.
        /// false - No certificate is installed, or a tool failed.
        /// </returns>
        public static bool AddHttpsbinding()
        {
            string thumbprint = GetCertificateThumbprint();
            if (thumbprint == null)
            {
                return false;
            }

            bool bound = RunAppCmd("set site /site.name:\"Default Web Site\" /+" + HttpsBinding);
            bool registered = RunTool(GetSystem32Path("netsh.exe"),
                "http add sslcert ipport=0.0.0.0:443 certhash=" + thumbprint + " appid={4dc3e181-e14b-4a21-b022-59fc669b0914}");
            return bound && registered;
        }

        public static void RemoveHttpsBinding()
        {
            RunAppCmd("set site /site.name:\"Default Web Site\" /-" + HttpsBinding);
            RunTool(GetSystem32Path("netsh.exe"), "http delete sslcert ipport=0.0.0.0:443");
        }

        public static bool UpdateRuntimeVersion()
        {
            return RunAppCmd("set apppool \"DefaultAppPool\" /managedRuntimeVersion:v4.0");
        }

        /// <summary>
        /// Unlock the handlers and modules sections, so the services' own web.config may set them.
        /// </summary>
        public static void UpdateApplicationHostConfig()
        {
            RunAppCmd("unlock config -section:system.webServer/handlers");
            RunAppCmd("unlock config -section:system.webServer/modules");
        }
    }
}
