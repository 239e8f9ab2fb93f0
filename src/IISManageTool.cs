/*
 * Drives IIS setup and teardown for a set of web services. Each public install method resolves the
 * target site from a server comment and picks an app pool and application name, falling back to
 * defaults when these are empty. It may then prepare IIS and the service account through SetupIIS,
 * and it registers the application through InstallASPNETVDir, which calls EnableWebDAV for folders
 * that must accept writes. The site and appPoolName fields are shared state: every entry method
 * writes them before any private helper reads them. Install failures are logged and turned into
 * false, while uninstall failures are logged and swallowed. The remaining public methods pass
 * through to ServiceInstallHelper for SSL, HTTPS binding, require-SSL and group settings, and one
 * rewrites a connection string in a web.config.
 */
using System;
using System.Data.Common;
using System.Diagnostics;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text.RegularExpressions;
using System.Xml;
using System.ServiceProcess;
using System.ServiceModel;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using KCP.Installer.Customise;
using KCP.Installer.Customise.IIS;
using KCP.Installer.Customise.IIS.Interface;
using KCP.Installer.Customise.InstallHelper;




namespace KCSNetEditionServiceSetupTool
{
    /// <summary>
    /// Keeps one IIS manager and one platform value per instance, plus fixed names for the account,
    /// helper applications and folders. Every entry method overwrites site and appPoolName, so
    /// concurrent calls on one instance would interfere with each other.
    /// </summary>
    public class IISManageTool
    {
        /// <summary>
        /// Holds the site resolved by ServerComment2Site. It is set at the start of every install
        /// and uninstall entry method, and SetupIIS, EnableWebDAV and InstallASPNETVDir read it, so
        /// they only see a valid value after an entry method has set it.
        /// </summary>
        private string site;
        /// <summary>
        /// Holds the application pool for the current entry call. Empty or null input becomes ".Net
        /// Core AppPool" for the dashboard methods and "DefaultAppPool" for all the others.
        /// </summary>
        private string appPoolName;
        /// <summary>
        /// The manager is created once per instance. Later code casts it with as to the v6, v7 or
        /// v8 manager type, depending on IISManagerHelper.Version.
        /// </summary>
        private readonly IIISManager manager = IISManagerHelper.CreateManager();
        /// <summary>
        /// The platform is read once when the instance is built. Only X64 triggers the 32-bit
        /// application setting in SetupIIS.
        /// </summary>
        private readonly Platform platform = KcOSInfoHelper.GetOSPlatform();
        /// <summary>
        /// This local account is created by SetupIIS and granted rights on the Windows temp folder,
        /// the IIS root and each WebDAV folder. DeleteUser and ModifyUserGroupSetting act on the
        /// same name.
        /// </summary>
        private readonly string userName = "KCPNEServiceUser";
        /// <summary>
        /// Used for account creation, profile creation, deletion and group changes.
        /// UpdateAppMessageServiceWebConfig has a parameter with the same name that hides this
        /// field inside that method.
        /// </summary>
        private readonly string password = "<SERVICE_ACCOUNT_PASSWORD>";
        /// <summary>
        /// Name of the upload application that InstallAdminService adds under the IIS root with
        /// WebDAV enabled. The same name appears in EnableRequireSSL.
        /// </summary>
        private readonly string uploadApp = "NESUploads";
        /// <summary>
        /// Name of the download application, handled exactly like the upload application by both
        /// the admin install and the admin uninstall.
        /// </summary>
        private readonly string downloadApp = "NESDownloads";
        /// <summary>
        /// Name of the remote batch application added by InstallOutputService. Unlike the other
        /// applications, it points at a fixed folder rather than one under the IIS root.
        /// </summary>
        private readonly string remoteBatchApp = "NESRemoteBatch";
        /// <summary>
        /// An absolute folder outside the IIS root path. InstallOutputService gives the service
        /// account full control over it, and UninstallOutputService leaves it on disk.
        /// </summary>
        private readonly string remoteBatchDir = @"c:\NESRemoteBatch";
        /// <summary>
        /// The only application name for which InstallASPNETVDir skips per-application ASP.NET
        /// registration. The comparison is exact string equality, so a custom name passed to
        /// InstallDashboard is registered like any other application.
        /// </summary>
        private readonly string dashboardAppName = "KCSNEDashboard";
        /// <summary>
        /// The site name that the two require-SSL methods pass as is. Every other method uses a
        /// site resolved from a server comment instead.
        /// </summary>
        string websiteName = "Default Web Site";
        /// <summary>
        /// The display name given to the service account when it is created and when its group
        /// membership is updated.
        /// </summary>
        private readonly string userFullName = "Velneto Capture Pro Network Edition Service Account";
        /// <summary>
        /// The group that the service account joins on creation and again in
        /// ModifyUserGroupSetting.
        /// </summary>
        private readonly string groupName = "IIS_IUSRS";

        //temp folder for browsing image thumbnails or messages 
        private readonly string tmpFolder = @"c:\temp\uploads";

        /// <summary>
        /// Grants the worker process user rights on "Temporary ASP.NET Files" under the ASP.NET
        /// framework path. SetupIIS calls it after the aspnet_regiis steps.
        /// </summary>
        private void GrantTempAspDirAccess()
        {
            // The folder path is built by combining the framework path with the fixed folder name,
            // so the folder sits directly inside that framework directory.
            ServiceInstallHelper.ModifyFolderPermission
            (System.IO.Path.Combine(ServiceInstallHelper.GetASPNET20Path(), "Temporary ASP.NET Files"), ServiceInstallHelper.GetWPUser(), false);
        }

        /// <summary>
        /// Grants the service account full control over the Temp folder under the expanded
        /// %SystemRoot%. For example, a SystemRoot of C:\Windows gives C:\Windows\Temp.
        /// </summary>
        private void GrantWindowsTempDirAccess()
        {
            ServiceInstallHelper.ModifyFolderPermissionEx(Path.Combine(Environment.ExpandEnvironmentVariables("%SystemRoot%"), "Temp"), userName, false, FileSystemRights.FullControl);
        }

        /// <summary>
        /// On Windows 7/Windows Vista Enterprise Edition, grant modify access for IIS wwwroot.
        /// </summary>
        private void ModifyWindowswwwrootAccess()
        {
            // Grants Modify, not full control, on the IIS root path. Both SetupIIS and
            // ModifyUserGroupSetting call it, so the grant is applied again whenever group
            // settings are refreshed.
            ServiceInstallHelper.ModifyFolderPermissionEx(IISManagerHelper.RootPath, userName, false, FileSystemRights.Modify);
        }


        /// <summary>
        /// Setup the IIS environment for the network edition services
        /// </summary>
        private void SetupIIS()
        {
            // On a 64-bit host, the current app pool is switched to run 32-bit applications.
            // appPoolName must already have been set by the calling entry method.
            if (platform == Platform.X64)
            {
                manager.Enable32BitAppOnWin64(appPoolName);
            }
            // Registers ASP.NET with IIS as a whole by passing null. InstallASPNETVDir later
            // passes a path built for one application instead.
            ServiceInstallHelper.InstallAspNetIntoIIS(null);
            // Translates the well-known LocalSystem SID to its account name on this machine, so
            // the code does not depend on a fixed, language-specific account name.
            string sID = new SecurityIdentifier("S-1-5-18").Translate(typeof(NTAccount)).ToString();
            // aspnet_regiis -ga grants the named account access to the IIS metabase and the
            // directories ASP.NET uses. The quotes keep a name with spaces, such as NT
            // AUTHORITY\SYSTEM, as a single argument.
            ServiceInstallHelper.CallAspnetRegiis(" -ga \"" + sID + "\"");
            // Runs after the ASP.NET registration steps above, which set up the framework path
            // that GrantTempAspDirAccess works on.
            GrantTempAspDirAccess();
            ServiceInstallHelper.RegisterWCFIntoIIS();//need aspnet_regiis -i and aspnet_regiis -enable finished
            // install webdav if not
            if (IISManagerHelper.Version == IISVersion.v6)
            {
                // On IIS 6, WebDAV and ASP.NET 4 are switched on as web service extensions by name
                // for the whole server, not for the site.
                IISV6Manager mTemp = manager as IISV6Manager;
                mTemp.EnableWebExtension("WebDAV");
                //需要确保 "ASP.NET v4.0.30319" 被Allowed
                mTemp.EnableWebExtension("ASP.NET v4.0.30319");
            }
            else if (IISManagerHelper.Version == IISVersion.v7)
            {
                IISV7Manager mTemp = manager as IISV7Manager;
                // On IIS 7, WebDAV is enabled for the site only when the feature is already
                // installed. Nothing here installs it.
                if (mTemp.IsWebDAVInstalled())
                {
                    mTemp.EnableWebDAV(site);
                }
            }
            else if (IISManagerHelper.Version == IISVersion.v8 ||
                     IISManagerHelper.Version == IISVersion.v8_5  )
            {
                // IIS 8 and 8.5 share the v8 manager and follow the same rule as IIS 7. Any other
                // version skips the WebDAV step entirely.
                IISV8Manager mTemp = manager as IISV8Manager;
                if (mTemp.IsWebDAVInstalled())
                {
                    mTemp.EnableWebDAV(site);
                }
            }

            // The account is created after the IIS and ASP.NET steps and before its profile and
            // folder grants, because the grants below need the account to exist.
            ServiceInstallHelper.CreateNewUser(userName, userFullName, password, new string[] { groupName });//create KCPNE user & register profile
            // Creates the account's profile with the same password used for the account, right
            // after the account exists.
            ServiceInstallHelper.CreateUserProfile(userName, password);
            GrantWindowsTempDirAccess();
            ModifyWindowswwwrootAccess();
        }

        /// <summary>
        /// Enable virtual directory WebDAV
        /// </summary>
        /// <param name="vDir">WebDAV virtual directory name</param>
        /// <param name="vDirPath">WebDAV virtual directory path</param>
        private void EnableWebDAV(string vDir, string vDirPath)
        {
            // Anonymous WebDAV access and Windows authentication are set only on IIS 7, 8 and 8.5
            // with WebDAV installed. On IIS 6, or without WebDAV, the method still creates the
            // folder and grants write access and folder rights.
            if (IISManagerHelper.Version == IISVersion.v7)
            {
                IISV7Manager iis7 = manager as IISV7Manager;
                if (iis7.IsWebDAVInstalled())
                {
                    iis7.GainWebDAVAnynomsAccess(this.site, vDir);
                    //默认设置为前台windows认证，保证写文件时用提供的账户
                    manager.EnableVirtualDirectoryWindowsAuthentication(this.site, vDir);
                }
            }
            // This is a separate if rather than an else-if, but the version tests exclude each
            // other, so at most one of the two blocks runs.
            if (IISManagerHelper.Version == IISVersion.v8  ||
                     IISManagerHelper.Version == IISVersion.v8_5     )
            {
                IISV8Manager iis8 = manager as IISV8Manager;
                if (iis8.IsWebDAVInstalled())
                {
                    iis8.GainWebDAVAnynomsAccess(this.site, vDir);
                    //默认设置为前台windows认证，保证写文件时用提供的账户
                    manager.EnableVirtualDirectoryWindowsAuthentication(this.site, vDir);
                }
            }

            // Creates the folder if it is missing, so the permission calls below have a folder to
            // act on. This matters for the remote batch folder, which lives outside the IIS root.
            if (!Directory.Exists(vDirPath))
            {
                Directory.CreateDirectory(vDirPath);
            }
            // Write access on the virtual directory is set whether or not WebDAV is installed.
            manager.EnableVirtualDirectoryWrite(this.site, vDir, null);

            //add more permissions to avoid problems with the upload/download components.
            ServiceInstallHelper.ModifyFolderPermission(vDirPath);
            // Three grants are layered on the folder: the helper's default from the call above,
            // the worker process user, and the service account. Both the worker process identity
            // and the account therefore get rights there.
            ServiceInstallHelper.ModifyFolderPermission(vDirPath, ServiceInstallHelper.GetWPUser(), false);
            // Passes the same false flag used for the worker process user, so the account gets the
            // same kind of grant on this folder.
            ServiceInstallHelper.ModifyFolderPermission(vDirPath, this.userName, false);
        }

        /// <summary>
        /// Install ASP.NET virtual directory for NesDownloads service
        /// </summary>
        /// <param name="app">Application Name</param>
        /// <param name="dir">Application web directory</param>
        /// <param name="bEnableWebDAV">Flag indicate WebDAV enabled</param>
        private void InstallASPNETVDir(string app, string dir, bool bEnableWebDAV)
        {
            // Removes any existing virtual directory with this name before adding it again, so a
            // rerun of an install starts from a fresh entry.
            manager.RemoveVirtualDirectory(this.site, app, this.appPoolName);
            // The virtual directory maps the application name to the given folder and runs it in
            // the current app pool.
            manager.AddVirtualDirectory(this.site, app, dir, this.appPoolName);
            //只有Dashboard可以不需要设置AspNet版本，注册只能是.Net4(.Net45)
            if (app != dashboardAppName)
            {
                // Registers ASP.NET for this one application, using a path built from the site and
                // the application name. Only the exact dashboard name skips this step.
                ServiceInstallHelper.InstallAspNetIntoIIS(ServiceInstallHelper.GetWebSitePathForAspNet_regiis(this.site, app));
            }
            // Every application gets anonymous authentication here. EnableWebDAV then adds Windows
            // authentication on IIS 7 and later for the WebDAV applications.
            manager.EnableVirtualDirectoryAnonymousAuthentication(this.site, app);//this were specificed in scripts 
            if (bEnableWebDAV)
            {
                // Only the upload, download and remote batch applications pass true, so only they
                // get WebDAV and writable folders.
                EnableWebDAV(app, dir);
            }

        }

        /// <summary>
        /// Delete user account from local system
        /// </summary>
        public void DeleteUser()
        {
            // Removes the service account by its fixed name. The password field is passed along
            // with the name.
            ServiceInstallHelper.DeleteUser(userName, password);
        }

        /// <summary>
        /// Install a SSL certificate.
        /// </summary>
        /// <param name="strCertificatePath">Certificate file path</param>
        /// <returns>
        /// true - Certificate installed.
        /// false - Failed.
        /// </returns>
        public bool InstallSSLCertificate(string strCertificatePath)
        {
            // Returns the helper's result unchanged. The if adds no further condition.
            if (ServiceInstallHelper.InstallSSLCertificate(strCertificatePath))
            {
                return true;
            }

            return false;
        }


        /// <summary>
        /// Add https binding to global website
        /// </summary>
        /// <returns>
        /// true - Https binding created.
        /// false - Failed.
        /// </returns>
        public bool AddHttpsBinding()
        {
            // Same pass-through pattern as InstallSSLCertificate, returning the helper's result
            // for the HTTPS binding.
            if (ServiceInstallHelper.AddHttpsbinding())
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Update application pool runtime version
        /// </summary>
        public void UpdateAppPoolRuntimeVersion()
        {
            ServiceInstallHelper.UpdateRuntimeVersion();
        }

        /// <summary>
        /// Update application host configure file
        /// </summary>
        public void UpdateAppHostConfigFile()
        {
            ServiceInstallHelper.UpdateApplicationHostConfig();
        }

        /// <summary>
        /// Install Velneto Capture Pro Network Edition Dashboard.
        /// </summary>
        ///        
        /// <param name="szwebsiteServerComment">Site comment name.</param>        
        /// <param name="szappPoolName">Application pool name </param>
        /// <param name="szappName">Application directory</param>
        /// <param name="bInitIISEnv">Indicate we should Init IIS environment.</param>
        /// <returns>
        /// True - Successfully Installed
        /// False - Failed to Install 
        /// </returns>
        public bool InstallDashboard(string szwebsiteServerComment, string szappPoolName, string szappName, bool bInitIISEnv)
        {
            // Any exception from the steps below, including one from SetupIIS, ends the install
            // with false after the message and stack trace are logged. Steps already completed are
            // not undone.
            try
            {
                // The site must be resolved before SetupIIS and InstallASPNETVDir run, because
                // both read this field.
                this.site = ServiceInstallHelper.ServerComment2Site(szwebsiteServerComment);
                // The dashboard defaults to ".Net Core AppPool", while every other service
                // defaults to "DefaultAppPool". UninstallDashboard uses the same default.
                this.appPoolName = (String.IsNullOrEmpty(szappPoolName)) ? ".Net Core AppPool" : szappPoolName;
                string appName = (String.IsNullOrEmpty(szappName)) ? "KCSNEDashboard" : szappName;
                // The application folder sits directly under the IIS root. For example, a RootPath
                // of C:\inetpub\wwwroot with no name given yields
                // C:\inetpub\wwwroot\KCSNEDashboard.
                string appDir = System.IO.Path.Combine(IISManagerHelper.RootPath, appName);

                // SetupIIS runs only when asked, so a caller installing several services can
                // prepare IIS once and pass false for the rest.
                if (bInitIISEnv)
                {
                    SetupIIS();
                }

                // Passing false means no WebDAV. Because the default name equals dashboardAppName,
                // the per-application ASP.NET registration is also skipped.
                this.InstallASPNETVDir(appName, appDir, false);
                
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
                Console.Out.WriteLine(ex.Message);
                Console.Out.WriteLine(ex.StackTrace);
                return false;
            }
            return true;
        }

        /// <summary>
        ///  Install Velneto Capture Pro Network Edition Batch Monitor Service on IIS
        /// </summary>
        /// <param name="szwebsiteServerComment">Site comment name</param>
        /// <param name="szappPoolName">Application pool name</param>
        /// <param name="szappName">Application directory</param>
        /// <param name="bInitIISEnv">Indicate we should Init IIS environment.</param>
        /// <returns>
        /// true -  Installation succeed
        /// false -  Installation failed
        /// </returns>
        public bool InstallBatchMon(string szwebsiteServerComment, string szappPoolName, string szappName, bool bInitIISEnv)
        {
            try
            {
                this.site = ServiceInstallHelper.ServerComment2Site(szwebsiteServerComment);
                // Falls back to "DefaultAppPool" when no pool is given. UninstallBatchMon uses the
                // same default, so it targets the same pool.
                this.appPoolName = (String.IsNullOrEmpty(szappPoolName)) ? "DefaultAppPool" : szappPoolName;
                string appName = (String.IsNullOrEmpty(szappName)) ? "KCSNEBatchMonService" : szappName;
                string appDir = System.IO.Path.Combine(IISManagerHelper.RootPath, appName);

                if (bInitIISEnv)
                {
                    SetupIIS();
                }

                // The App_Data folder below is derived from the same appDir passed here, so it is
                // always inside this application's folder.
                this.InstallASPNETVDir(appName, appDir, false);

                // App_Data gets write access for the worker process users so the service
                // identity can write its data there.
                string appData = Path.Combine(appDir, "App_Data");
                //fix iissvcid write permission  
                ServiceInstallHelper.ModifyFolderPermission(appData, ServiceInstallHelper.GetWPUser(), true);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
                Console.Out.WriteLine(ex.Message);
                Console.Out.WriteLine(ex.StackTrace);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Install Velneto Capture Pro Network Edition Admin Service on IIS
        /// </summary>
        /// <param name="szwebsiteServerComment">Site comment name</param>
        /// <param name="szappPoolName">Application pool name</param>
        /// <param name="szappName">Application directory</param>
        /// <param name="bInitIISEnv">Indicate we should Init IIS environment.</param>
        /// <returns>
        /// true -  Installation succeed
        /// false -  Installation failed
        /// </returns>

        public bool InstallAdminService(string szwebsiteServerComment, string szappPoolName, string szappName, bool bInitIISEnv)
        {
            try
            {
                //设置MIME类型 扩展名：.* MIME类型：application/octet-stream
                ServiceInstallHelper.IISAddMIME(szwebsiteServerComment, ".*", "application/octet-stream");

                // The MIME mapping above takes the raw server comment, while every later step uses
                // the resolved site.
                this.site = ServiceInstallHelper.ServerComment2Site(szwebsiteServerComment);
                this.appPoolName = (String.IsNullOrEmpty(szappPoolName)) ? "DefaultAppPool" : szappPoolName;
                string appName = (String.IsNullOrEmpty(szappName)) ? "KCSNEAdminService" : szappName;
                string appDir = System.IO.Path.Combine(IISManagerHelper.RootPath, appName);
                // The upload and download folders sit under the IIS root, next to the admin
                // service folder.
                string appDir_upload = System.IO.Path.Combine(IISManagerHelper.RootPath, this.uploadApp);
                string appDir_download = System.IO.Path.Combine(IISManagerHelper.RootPath, this.downloadApp);

                if (bInitIISEnv)
                {
                    SetupIIS();
                }

                this.InstallASPNETVDir(appName, appDir, false);
                // Both the manager instance and IISManagerHelper must report v8 or v8.5 before
                // anonymous WebDAV access is removed from the upload and download applications.
                if (this.manager.Version == IISVersion.v8  ||
                         this.manager.Version == IISVersion.v8_5  )
                {
                    if (IISManagerHelper.Version == IISVersion.v8  ||
                             IISManagerHelper.Version == IISVersion.v8_5    )
                    {
                        IISV8Manager mTemp = manager as IISV8Manager;
                        // Anonymous WebDAV access is removed here, before InstallASPNETVDir adds
                        // the applications again. EnableWebDAV grants it again only when WebDAV is
                        // installed on IIS 7, 8 or 8.5.
                        if (mTemp.IsWebDAVInstalled())
                        {
                            mTemp.RemoveWebDAVAnynomsAccess(this.site, this.uploadApp);
                            mTemp.RemoveWebDAVAnynomsAccess(this.site, this.downloadApp);
                        }
                    }
                }

                // The upload and download applications share the current app pool and get WebDAV.
                // Because they come after the main service, a failure while installing the main
                // service stops before they are created.
                this.InstallASPNETVDir(this.uploadApp, appDir_upload, true);
                this.InstallASPNETVDir(this.downloadApp, appDir_download, true);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
                Console.Out.WriteLine(ex.Message);
                Console.Out.WriteLine(ex.StackTrace);
                return false;
            }
            return true;

        }

        /// <summary>
        /// Install Velneto Capture Pro Network Edition License Service on IIS
        /// </summary>
        /// <param name="szwebsiteServerComment">Site comment name</param>
        /// <param name="szappPoolName">Application pool name</param>        
        /// <param name="szappName">Application directory</param>
        /// <param name="bInitIISEnv">Indicate we should Init IIS environment.</param>
        /// <returns>
        /// true -  Installation succeed
        /// false -  Installation failed
        /// </returns>
        public bool InstallLicenseService(string szwebsiteServerComment, string szappPoolName, string szappName, bool bInitIISEnv)
        {
            try
            {
                this.site = ServiceInstallHelper.ServerComment2Site(szwebsiteServerComment);
                // Defaults to "DefaultAppPool". The application name defaults to "LicenseService",
                // which matches one of the names in EnableRequireSSL.
                this.appPoolName = (String.IsNullOrEmpty(szappPoolName)) ? "DefaultAppPool" : szappPoolName;
                string appName = (String.IsNullOrEmpty(szappName)) ? "LicenseService" : szappName;
                string appDir = System.IO.Path.Combine(IISManagerHelper.RootPath, appName);

                if (bInitIISEnv)
                {
                    SetupIIS();
                }

                this.InstallASPNETVDir(appName, appDir, false);

                // App_Data is a fixed subfolder of the application folder. The worker process user
                // gets write access there with the true flag, while SetupIIS and EnableWebDAV pass
                // false.
                string appData = Path.Combine(appDir, "App_Data");
                //fix iissvcid write permission  
                ServiceInstallHelper.ModifyFolderPermission(appData, ServiceInstallHelper.GetWPUser(), true);
                // The temp folder is created only after the application and its App_Data rights
                // are in place. UninstallLicenseService deletes it again.
                this.CreateTempFolderForBrowser();
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
                Console.Out.WriteLine(ex.Message);
                Console.Out.WriteLine(ex.StackTrace);
                return false;
            }
            return true;
        }

        /// <summary>
        ///  Install Velneto Capture Pro Network Edition Output Service.
        /// </summary>
        /// <param name="szwebsiteServerComment">Site comment name</param>
        /// <param name="szappPoolName">Application pool name</param>
        /// <param name="szappName">Application directory</param>
        /// <returns>
        /// True - Installation succeeded. 
        /// False - Failed.
        /// </returns>
        public bool InstallOutputService(string szwebsiteServerComment, string szappPoolName, string szappName)
        {
            try
            {
                //设置MIME类型 扩展名：.* MIME类型：application/octet-stream
                ServiceInstallHelper.IISAddMIME(szwebsiteServerComment, ".*", "application/octet-stream");

                // The site is resolved after the MIME call, which uses the raw comment, and before
                // SetupIIS, which needs this field.
                this.site = ServiceInstallHelper.ServerComment2Site(szwebsiteServerComment);
                this.appPoolName = (String.IsNullOrEmpty(szappPoolName)) ? "DefaultAppPool" : szappPoolName;
                string appName = (String.IsNullOrEmpty(szappName)) ? "KCSNEOutputService" : szappName;
                string appDir = System.IO.Path.Combine(IISManagerHelper.RootPath, appName);
                // Unlike the other installs, this method has no flag and always runs SetupIIS, so
                // account creation and the IIS preparation repeat on every call.
                this.SetupIIS();

                this.InstallASPNETVDir(appName, appDir, false);
                // Same double version check as the admin install, here clearing anonymous WebDAV
                // access only from the remote batch application.
                if (this.manager.Version == IISVersion.v8  ||
                         this.manager.Version == IISVersion.v8_5  )
                {
                    if (IISManagerHelper.Version == IISVersion.v8  ||
                             IISManagerHelper.Version == IISVersion.v8_5  )
                    {
                        IISV8Manager mTemp = manager as IISV8Manager;
                        if (mTemp.IsWebDAVInstalled())
                        {
                            mTemp.RemoveWebDAVAnynomsAccess(this.site, this.remoteBatchApp);
                        }
                    }
                }

                // The remote batch application points at the fixed absolute folder instead of a
                // folder under the IIS root.
                this.InstallASPNETVDir(this.remoteBatchApp, this.remoteBatchDir, true);
                // On top of the rights EnableWebDAV granted, the service account gets full control
                // of the remote batch folder.
                ServiceInstallHelper.ModifyFolderPermissionEx(this.remoteBatchDir, userName, false, FileSystemRights.FullControl);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
                Console.Out.WriteLine(ex.Message);
                Console.Out.WriteLine(ex.StackTrace);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Turns on the require-SSL option for six fixed application names on websiteName.
        /// Applications installed under custom names or on another site are not covered.
        /// </summary>
        public void EnableRequireSSL()
        {
            // The list includes the upload and download applications but not the output service,
            // the remote batch application or AMWServices, which are handled elsewhere or not at
            // all.
            List<string> ServiceNameList = new List<string>();
            ServiceNameList.Add("KCSNEBatchMonService");
            ServiceNameList.Add("KCSNEAdminService");
            ServiceNameList.Add("KCSNEDashboard");
            ServiceNameList.Add("LicenseService");
            ServiceNameList.Add("NESDownloads");
            ServiceNameList.Add("NESUploads");
            foreach (string service in ServiceNameList)
            {
                ServiceInstallHelper.EnableRequireSSLOption(websiteName, service);
            }

        }

        /// <summary>
        /// Counterpart for the output service: it covers only KCSNEOutputService and the remote
        /// batch application, on the same fixed site name.
        /// </summary>
        public void OutputServiceEnableRequireSSL()
        {
            List<string> ServiceNameList = new List<string>();
            ServiceNameList.Add("KCSNEOutputService");
            ServiceNameList.Add("NESRemoteBatch");
            foreach (string service in ServiceNameList)
            {
				ServiceInstallHelper.EnableRequireSSLOption(websiteName, service);
            }

        }

        /// <summary>
        /// Adds the account to the group, removes it from Administrators, then reapplies Modify
        /// rights on the IIS root. It works on the account that SetupIIS created.
        /// </summary>
        public void ModifyUserGroupSetting()
        {
            ServiceInstallHelper.AddUsertoIISGroup(userName, userFullName, password, new string[] { groupName });
            //Remove user from administrator group in case user logon error
            ServiceInstallHelper.RemoveUserFromAdmin(userName, new string[] { "Administrators" });
            ModifyWindowswwwrootAccess();
        }

        /// <summary>
        /// Install Velneto Capture Pro Network Edition App Message Service.
        /// </summary>
        /// <param name="szwebsiteServerComment">Site comment name</param>
        /// <param name="szappPoolName">Application pool name</param>
        /// <param name="szappName">Application directory</param>
        /// <param name="bInitIISEnv">Indicate we should Init IIS environment.</param>
        /// <returns>
        /// True - Installation succeeded. 
        /// False - Failed.
        /// </returns>
        public bool InstallAppMessageService(string szwebsiteServerComment, string szappPoolName, string szappName, bool bInitIISEnv)
        {
            // Follows the same pattern as the other installs: resolve the site, choose the pool
            // and name, optionally run SetupIIS, then add the application without WebDAV.
            try
            {
                this.site = ServiceInstallHelper.ServerComment2Site(szwebsiteServerComment);
                this.appPoolName = (String.IsNullOrEmpty(szappPoolName)) ? "DefaultAppPool" : szappPoolName;
                // Defaults to "AMWServices". That name is not in either require-SSL list.
                string appName = (String.IsNullOrEmpty(szappName)) ? "AMWServices" : szappName;
                string appDir = System.IO.Path.Combine(IISManagerHelper.RootPath, appName);

                if (bInitIISEnv)
                {
                    SetupIIS();
                }
                this.InstallASPNETVDir(appName, appDir, false);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
                Console.Out.WriteLine(ex.Message);
                Console.Out.WriteLine(ex.StackTrace);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Replaces the named connection string entry in a web.config with one built from the given
        /// server, database and credentials. It returns false only when the file is missing; any
        /// other failure, such as unreadable XML, throws to the caller.
        /// </summary>
        public bool UpdateAppMessageServiceWebConfig(string webConfigFilePath,string server, string database, string username, string password) 
        {
            if (false == File.Exists(webConfigFilePath))
            {
                return false;
            }
            
            XmlDocument xmlDoc = new XmlDocument();
            // With XmlResolver set to null, external entities and DTD references in the file are
            // not fetched while it loads.
            xmlDoc.XmlResolver = null;
            xmlDoc.Load(webConfigFilePath);
            // Selects the connectionStrings element under the configuration root, relative to the
            // document node.
            XmlNode node = xmlDoc.SelectSingleNode("configuration/connectionStrings");

            // Loops over a copied list so that removing children does not disturb the walk over
            // ChildNodes. Comments stay in place, and every element with the matching name is
            // removed, so duplicates are cleared too.
            foreach (XmlNode n in node.ChildNodes.Cast<XmlNode>().ToList())
            {
                if (n.NodeType == XmlNodeType.Comment)
                {
                    //do nothing
                }
                else if (((XmlElement)n).GetAttribute("name") == "AMWServices.Properties.Settings.AccuranceConnectionString")
                {
                    node.RemoveChild(n);
                }
            }

            //remove trailing null characters of given input.
            DbConnectionStringBuilder builder = new DbConnectionStringBuilder();
            // DbConnectionStringBuilder quotes values when needed, so a password containing a
            // semicolon stays a single value in the resulting string.
            builder["Provider"] = "SQLOLEDB";
            // TrimEnd removes only trailing NUL characters; for example, "db01\0\0" becomes
            // "db01". A null argument throws here, after the old entry was removed in memory but
            // before anything is saved.
            builder["server"] = server.TrimEnd('\0');
            builder["database"] = database.TrimEnd('\0');
            builder["uid"] = username.TrimEnd('\0');
            builder["password"] = password.TrimEnd('\0');
            string connectionString = builder.ConnectionString;

            // The new element is named add, the same element name used for connection string
            // entries.
            XmlElement addNode = xmlDoc.CreateElement("add");

            addNode.SetAttribute("name", "AMWServices.Properties.Settings.AccuranceConnectionString");
            addNode.SetAttribute("connectionString", connectionString);
            addNode.SetAttribute("providerName", "System.Data.SqlClient");

            // The new entry is appended after any entries that remain in connectionStrings.
            node.AppendChild(addNode);

            // Saves back to the same path, overwriting the file. The file changes only if every
            // step above succeeded.
            xmlDoc.Save(webConfigFilePath);

            return true;
        }

        /// <summary>
        /// Uninstall the current SSL certificate.
        /// </summary>
        public void UninstallSSLCertificate()
        {
            // Passes straight through to the helper and reports no result.
            ServiceInstallHelper.UninstallSSLCertificate();
        }

        /// <summary>
        /// Remove the https binding
        /// </summary>
        public void RemoveHttpsBinding()
        {
            ServiceInstallHelper.RemoveHttpsBinding();
        }

        #region Uninstall Velneto Capture Pro Network Edition Services APIs

        /// <summary>
        /// remove Dashboard in production environment
        /// </summary>
        /// <param name="szwebsiteServerComment">Site comment name</param>
        /// <param name="szappPoolName">Application pool name</param>        
        /// <param name="szappName">Application directory</param>     
        public void UninstallDashboard(string szwebsiteServerComment, string szappPoolName, string szappName)
        {
            // Errors are logged and swallowed, so the caller gets no failure signal. If removing
            // the virtual directory throws, the folder is not deleted.
            try
            {
                this.site = ServiceInstallHelper.ServerComment2Site(szwebsiteServerComment);
                // Uses the same defaults as InstallDashboard, so the same pool and application are
                // targeted.
                this.appPoolName = (String.IsNullOrEmpty(szappPoolName)) ? ".Net Core AppPool" : szappPoolName;
                string appName = (String.IsNullOrEmpty(szappName)) ? "KCSNEDashboard" : szappName;
                string appDir = System.IO.Path.Combine(IISManagerHelper.RootPath, appName);

                manager.RemoveVirtualDirectory(this.site, appName, this.appPoolName);
                // Deletes recursively. If the folder is already gone, the resulting exception is
                // caught and logged like any other.
                Directory.Delete(appDir, true);               

            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
                Console.Out.WriteLine(ex.Message);
                Console.Out.WriteLine(ex.StackTrace);
            }

        }
        /// <summary>
        ///  remove Batch Monitor service if Velneto Capture Pro Network Edition Setup failed.
        /// </summary>
        /// <param name="szwebsiteServerComment">Site comment name</param>
        /// <param name="szappPoolName">Application pool name</param>        
        /// <param name="szappName">Application directory</param>     
        public void UninstallBatchMon(string szwebsiteServerComment, string szappPoolName, string szappName)
        {
            try
            {
                this.site = ServiceInstallHelper.ServerComment2Site(szwebsiteServerComment);
                this.appPoolName = (String.IsNullOrEmpty(szappPoolName)) ? "DefaultAppPool" : szappPoolName;
                string appName = (String.IsNullOrEmpty(szappName)) ? "KCSNEBatchMonService" : szappName;
                string appDir = System.IO.Path.Combine(IISManagerHelper.RootPath, appName);

                // The virtual directory is removed before its folder is deleted, the same order as
                // in the other uninstall methods.
                manager.RemoveVirtualDirectory(this.site, appName, this.appPoolName);
                Directory.Delete(appDir, true);

            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
                Console.Out.WriteLine(ex.Message);
                Console.Out.WriteLine(ex.StackTrace);
            }

        }


        /// <summary>
        ///  remove Velneto Capture Pro Network Edition Admin service if Velneto Capture Pro Network Edition Setup failed.
        /// </summary>     
        public void UninstallAdminService(string szwebsiteServerComment, string szappPoolName, string szappName)
        {
            try
            {
                this.site = ServiceInstallHelper.ServerComment2Site(szwebsiteServerComment);
                this.appPoolName = (String.IsNullOrEmpty(szappPoolName)) ? "DefaultAppPool" : szappPoolName;
                string appName = (String.IsNullOrEmpty(szappName)) ? "KCSNEAdminService" : szappName;
                string appDir = System.IO.Path.Combine(IISManagerHelper.RootPath, appName);
                string appDir_upload = System.IO.Path.Combine(IISManagerHelper.RootPath, this.uploadApp);
                string appDir_download = System.IO.Path.Combine(IISManagerHelper.RootPath, this.downloadApp);

                // All three virtual directories are removed first, then the anonymous WebDAV
                // access, and only then the folders.
                manager.RemoveVirtualDirectory(this.site, appName, this.appPoolName);
                manager.RemoveVirtualDirectory(this.site, this.downloadApp, this.appPoolName);
                manager.RemoveVirtualDirectory(this.site, this.uploadApp, this.appPoolName);

                // Anonymous WebDAV access is cleared from the download and upload applications
                // only when both version sources report v8 or v8.5.
                if (this.manager.Version == IISVersion.v8  ||
                         this.manager.Version == IISVersion.v8_5  )
                {
                    if (IISManagerHelper.Version == IISVersion.v8  ||
                             IISManagerHelper.Version == IISVersion.v8_5  )
                    {
                        IISV8Manager mTemp = manager as IISV8Manager;
                        if (mTemp.IsWebDAVInstalled())
                        {
                            mTemp.RemoveWebDAVAnynomsAccess(site, downloadApp);
                            mTemp.RemoveWebDAVAnynomsAccess(site, uploadApp);
                        }
                    }
                }

                // The existence checks keep a missing folder from ending the method before the
                // remaining folders are deleted.
                if (Directory.Exists(appDir_upload))
                {
                    Directory.Delete(appDir_upload, true);
                }

                if (Directory.Exists(appDir_download))
                {
                    Directory.Delete(appDir_download, true);
                }

                if (Directory.Exists(appDir))
                {
                    Directory.Delete(appDir, true);
                }

            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
                Console.Out.WriteLine(ex.Message);
                Console.Out.WriteLine(ex.StackTrace);
            }


        }

        /// <summary>
        ///  remove License Service if Velneto Capture Pro Network Edition Setup failed.
        /// </summary>         
        public void UninstallLicenseService(string szwebsiteServerComment, string szappPoolName, string szappName)
        {
            try
            {
                this.site = ServiceInstallHelper.ServerComment2Site(szwebsiteServerComment);
                this.appPoolName = (String.IsNullOrEmpty(szappPoolName)) ? "DefaultAppPool" : szappPoolName;
                string appName = (String.IsNullOrEmpty(szappName)) ? "LicenseService" : szappName;
                string appDir = System.IO.Path.Combine(IISManagerHelper.RootPath, appName);

                manager.RemoveVirtualDirectory(this.site, appName, this.appPoolName);
                // If this delete throws, the temp folder below is left in place.
                Directory.Delete(appDir, true);
                // The shared temp folder is deleted only when the uninstall gets this far.
                this.DeleteTempFolderForBrowser();

            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
                Console.Out.WriteLine(ex.Message);
                Console.Out.WriteLine(ex.StackTrace);
            }

        }

        /// <summary>
        ///  remove remote batch service in production environment
        /// </summary>
        /// <param name="szwebsiteServerComment">Site comment name</param>
        /// <param name="szappPoolName">Application pool name</param>        
        /// <param name="szappName">Application directory</param>        
        public void UninstallOutputService(string szwebsiteServerComment, string szappPoolName, string szappName)
        {
            try
            {
                this.site = ServiceInstallHelper.ServerComment2Site(szwebsiteServerComment);
                this.appPoolName = (String.IsNullOrEmpty(szappPoolName)) ? "DefaultAppPool" : szappPoolName;
                string appName = (String.IsNullOrEmpty(szappName)) ? "KCSNEOutputService" : szappName;
                string appDir = System.IO.Path.Combine(IISManagerHelper.RootPath, appName);
                string appDir_upload = System.IO.Path.Combine(IISManagerHelper.RootPath, this.uploadApp);
                string appDir_download = System.IO.Path.Combine(IISManagerHelper.RootPath, this.downloadApp);

                manager.RemoveVirtualDirectory(this.site, appName, this.appPoolName);
                // Removes the remote batch application along with the main service, using the same
                // app pool.
                manager.RemoveVirtualDirectory(this.site, this.remoteBatchApp, this.appPoolName);

                if (this.manager.Version == IISVersion.v8  ||
                         this.manager.Version == IISVersion.v8_5  )
                {
                    if (IISManagerHelper.Version == IISVersion.v8  ||
                             IISManagerHelper.Version == IISVersion.v8_5  )
                    {
                        IISV8Manager mTemp = manager as IISV8Manager;
                        if (mTemp.IsWebDAVInstalled())
                        {
                            mTemp.RemoveWebDAVAnynomsAccess(site, remoteBatchApp);
                        }
                    }
                }

                // Only the service folder is deleted; the remote batch folder stays on disk.
                Directory.Delete(appDir, true);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
                Console.Out.WriteLine(ex.Message);
                Console.Out.WriteLine(ex.StackTrace);
            }

        }

        /// <summary>
        ///  remove App Message Service in production environment
        /// </summary>
        /// <param name="szwebsiteServerComment">Site comment name</param>
        /// <param name="szappPoolName">Application pool name</param>        
        /// <param name="szappName">Application directory</param>        
        public void UninstallAppMessageService(string szwebsiteServerComment, string szappPoolName, string szappName)
        {
            try
            {
                this.site = ServiceInstallHelper.ServerComment2Site(szwebsiteServerComment);
                this.appPoolName = (String.IsNullOrEmpty(szappPoolName)) ? "DefaultAppPool" : szappPoolName;
                string appName = (String.IsNullOrEmpty(szappName)) ? "AMWServices" : szappName;
                string appDir = System.IO.Path.Combine(IISManagerHelper.RootPath, appName);

                // Same pattern as the other uninstalls, using the "AMWServices" and
                // "DefaultAppPool" defaults.
                manager.RemoveVirtualDirectory(this.site, appName, this.appPoolName);
                Directory.Delete(appDir, true);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
                Console.Out.WriteLine(ex.Message);
                Console.Out.WriteLine(ex.StackTrace);
            }
        }

        public void EnableIISAspNet40()
        {
            // Passes straight through to the helper.
            ServiceInstallHelper.EnableIISAspNet40();
        }


        /// <summary>
        /// Creates the fixed temp folder if it is absent, then applies the helper's default
        /// permissions, the same single-argument call that EnableWebDAV uses.
        /// </summary>
        private void CreateTempFolderForBrowser()
        {
            if (!Directory.Exists(this.tmpFolder))
            {
                Directory.CreateDirectory(this.tmpFolder);
            }
            ServiceInstallHelper.ModifyFolderPermission(this.tmpFolder);
        }

        /// <summary>
        /// Deletes the temp folder and everything in it. The existence check keeps a missing folder
        /// from throwing.
        /// </summary>
        private void DeleteTempFolderForBrowser()
        {
            if (Directory.Exists(this.tmpFolder))
            {
                Directory.Delete(this.tmpFolder, true);
            }
        }

        #endregion
    }
}
