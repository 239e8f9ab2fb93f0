/*
 * Drives IISManageTool end to end and checks two kinds of result: the command lines its tools
 * leave in the journal, and real effects such as created folders, web.config text and the machine
 * certificate store. Each test starts from the constructor's state: an empty journal, IIS 8.5 in
 * the registry and no stored certificate thumbprint. A test that needs IIS 6 or 7 rewrites the
 * version before calling the tool, which works because IISManagerHelper reads the version on every
 * call. Expected lines hold the tool's bare file name and its arguments with quotation marks
 * dropped, and the site appears as id 1 wherever a metabase path is expected.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using Microsoft.Win32;
using KCP.Installer.Customise.IIS;
using Xunit;

namespace KCSNetEditionServiceSetupTool.Tests
{
    /// <summary>
    /// The jobs of IISManageTool, called as the installer calls them, on the stand-in machine
    /// (stubs/machine.sh). The stand-in tools write each command line to the journal.
    /// </summary>
    public class IISManageToolTests
    {
        /// <summary>
        /// The site's name, not its id; on IIS 7 and later appcmd lines use it as is, while
        /// metabase paths expect it resolved to id 1.
        /// </summary>
        private const string Site = "Default Web Site";
        /// <summary>
        /// Absolute, so the environment variable names the same file whatever working folder a tool
        /// runs in.
        /// </summary>
        private readonly string journal = Path.GetFullPath("journal.txt");
        /// <summary>
        /// Read once per test instance from PathWWWRoot; it does not depend on the version that the
        /// constructor sets afterwards.
        /// </summary>
        private readonly string root = IISManagerHelper.RootPath;
        /// <summary>
        /// Expected prefix of every adsutil line, built the same way as RunAdsutil: AdminScripts
        /// beside the IIS root, run through cscript.
        /// </summary>
        private readonly string adsutil;
        /// <summary>
        /// The certificate file is looked up beside the test assembly, not in the working folder.
        /// </summary>
        private readonly string certificatePath = Path.Combine(Path.GetDirectoryName(typeof(IISManageToolTests).Assembly.Location), "certificate.cer");

        /// <summary>
        /// xUnit builds a new instance for each test, so this reset runs before every test.
        /// </summary>
        public IISManageToolTests()
        {
            // Deleting the journal first means Journal() sees only lines written by the current
            // test.
            File.Delete(journal);
            // Set on this process so that tools started by RunTool inherit it; RunTool does not
            // use the shell and does not change the environment.
            Environment.SetEnvironmentVariable("STUB_JOURNAL", journal);
            // The default is IIS 8.5, which maps to IISV8Manager and the appcmd command forms.
            SetIISVersion(8, 5);
            // CreateSubKey makes sure the key exists before the value is removed, and false makes
            // a missing value no error. Without a stored thumbprint, AddHttpsBinding and
            // UninstallSSLCertificate start from the no-certificate case.
            Registry.LocalMachine.CreateSubKey(@"SOFTWARE\KCP\Installer").DeleteValue("SSLCertificateThumbprint", false);
            adsutil = "cscript.exe //nologo " + Path.Combine(Path.GetDirectoryName(root), "AdminScripts", "adsutil.vbs");
        }

        /// <summary>
        /// Writes both numbers as DWORDs. For example, (6, 0) gives v6, (7, 0) gives v7, and (8, 5)
        /// gives v8_5 because 8.5 is not 8.0.
        /// </summary>
        private static void SetIISVersion(int major, int minor)
        {
            RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\InetStp");
            key.SetValue("MajorVersion", major);
            key.SetValue("MinorVersion", minor);
        }

        private string[] Journal()
        {
            // When no tool ran, the journal file never appears; returning an empty array lets
            // exact-match assertions compare against nothing.
            return File.Exists(journal) ? File.ReadAllLines(journal) : new string[0];
        }

        private string AppCmd(string arguments)
        {
            return "appcmd.exe " + arguments;
        }

        /// <summary>
        /// Passes true as the last argument, which this test expects to bring in the machine-wide
        /// IIS steps; the tests below that pass false expect no aspnet_regiis line.
        /// </summary>
        [Fact]
        public void SetupIIS_OnIIS85_PreparesPoolAspNetWcfWebDAVAndServiceAccount()
        {
            Assert.True(new IISManageTool().InstallDashboard(Site, "", "", true));

            string[] lines = Journal();
            string aspNet20 = Path.Combine(Environment.ExpandEnvironmentVariables("%SystemRoot%"), "Microsoft.NET", "Framework", "v2.0.50727");
            // The IIS 7+ per-pool form of Enable32BitAppOnWin64, applied to the pool that the
            // dashboard uses.
            Assert.Contains(AppCmd("set apppool .Net Core AppPool /enable32BitAppOnWin64:true"), lines);
            Assert.Contains("aspnet_regiis.exe -i -enable", lines);
            // On IIS 7 and later the worker process account is IIS_IUSRS. M is Modify, and /grant
            // adds to that account's existing rights rather than replacing them.
            Assert.Contains("icacls.exe " + Path.Combine(aspNet20, "Temporary ASP.NET Files") + " /grant IIS_IUSRS:(OI)(CI)M", lines);
            Assert.Contains(AppCmd("set config Default Web Site -section:system.webServer/webdav/authoring /enabled:true /commit:apphost"), lines);
            Assert.Contains("net.exe user KCPNEServiceUser <SERVICE_ACCOUNT_PASSWORD> /add /fullname:Velneto Capture Pro Network Edition Service Account /expires:never", lines);
            Assert.Contains("net.exe localgroup IIS_IUSRS KCPNEServiceUser /add", lines);
            // The command CreateUserProfile runs as the new account, here expected after the
            // account is created.
            Assert.Contains("cmd.exe /c exit", lines);
            // F is FullControl, which this test expects on the system Temp folder for the service
            // account.
            Assert.Contains("icacls.exe " + Path.Combine(Environment.ExpandEnvironmentVariables("%SystemRoot%"), "Temp") + " /grant KCPNEServiceUser:(OI)(CI)F", lines);
            Assert.Contains("icacls.exe " + root + " /grant KCPNEServiceUser:(OI)(CI)M", lines);
            // The system account is granted before WCF is registered.
            Assert.True(Array.IndexOf(lines, "aspnet_regiis.exe -ga NT AUTHORITY\\SYSTEM") < Array.IndexOf(lines, "ServiceModelReg.exe -ia"));
        }

        [Fact]
        public void SetupIIS_OnIIS6_GoesThroughMetabaseScriptsAndWebExtensions()
        {
            // A major version of 6 makes every metabase-based branch apply: adsutil, iisext and
            // MetaBase.xml site lookup.
            SetIISVersion(6, 0);

            Assert.True(new IISManageTool().InstallDashboard(Site, "", "", true));

            string[] lines = Journal();
            string iisext = "cscript.exe //nologo " + Path.Combine(Environment.ExpandEnvironmentVariables("%SystemRoot%"), "System32", "iisext.vbs");
            // IIS 6 sets the 32-bit flag once for all pools, so no pool name appears.
            Assert.Contains(adsutil + " SET W3SVC/AppPools/Enable32BitAppOnWin64 TRUE", lines);
            Assert.Contains(iisext + " /EnExt WebDAV", lines);
            Assert.Contains(iisext + " /EnExt ASP.NET v4.0.30319", lines);
            // The site name was resolved through MetaBase.xml's Location /LM/W3SVC/1 to the id 1.
            Assert.Contains(adsutil + " CREATE_VDIR W3SVC/1/ROOT/KCSNEDashboard", lines);
            Assert.Contains(adsutil + " SET W3SVC/1/ROOT/KCSNEDashboard/AppPoolId .Net Core AppPool", lines);
            Assert.Contains(adsutil + " SET W3SVC/1/ROOT/KCSNEDashboard/AuthAnonymous TRUE", lines);
            // NETWORK SERVICE is the IIS 6 worker process account from GetWPUser; only the end of
            // the line is matched, so the folder is not pinned.
            Assert.Contains(lines, l => l.EndsWith("/grant NETWORK SERVICE:(OI)(CI)M"));
            // No appcmd line at all proves that no IIS 7 command ran on IIS 6.
            Assert.DoesNotContain(lines, l => l.StartsWith("appcmd.exe"));
        }

        [Fact]
        public void InstallAdminService_OnIIS7_AddsWebDAVRulesWithoutRemovingThem()
        {
            // Version 7.0 makes CreateManager return IISV7Manager, which has no method to remove
            // the WebDAV rule.
            SetIISVersion(7, 0);

            Assert.True(new IISManageTool().InstallAdminService(Site, "", "", true));

            string[] lines = Journal();
            Assert.Contains(AppCmd("set config Default Web Site -section:system.webServer/webdav/authoring /enabled:true /commit:apphost"), lines);
            Assert.Contains(AppCmd("set config Default Web Site/NESUploads -section:system.webServer/webdav/authoringRules /+[users='*',path='*',access='Read, Write, Source'] /commit:apphost"), lines);
            Assert.Contains(AppCmd("set config Default Web Site/NESDownloads -section:system.webServer/security/authentication/windowsAuthentication /enabled:true /commit:apphost"), lines);
            // Only the '+' rule is expected on IIS 7; compare the IIS 8.5 test below, where
            // removal comes first.
            Assert.DoesNotContain(lines, l => l.Contains("/-[users='*',path='*']"));
        }

        [Fact]
        public void InstallDashboard_AddsAppInItsOwnPoolWithoutAspNetRegistration()
        {
            // With false as the last argument, only the application steps are expected, not
            // ASP.NET registration.
            Assert.True(new IISManageTool().InstallDashboard(Site, "", "", false));

            string[] lines = Journal();
            Assert.Contains(AppCmd("delete app Default Web Site/KCSNEDashboard"), lines);
            // The dashboard gets its own pool, while the other services below expect
            // DefaultAppPool.
            Assert.Contains(AppCmd("add app /site.name:Default Web Site /path:/KCSNEDashboard /physicalPath:" + Path.Combine(root, "KCSNEDashboard") + " /applicationPool:.Net Core AppPool"), lines);
            Assert.Contains(AppCmd("set config Default Web Site/KCSNEDashboard -section:system.webServer/security/authentication/anonymousAuthentication /enabled:true /commit:apphost"), lines);
            Assert.DoesNotContain(lines, l => l.StartsWith("aspnet_regiis.exe"));
        }

        /// <summary>
        /// Runs on IIS 8.5, where the name is looked up in applicationHost.config, and on IIS 6,
        /// where it is looked up in MetaBase.xml; both lookups throw an ArgumentException naming
        /// the site.
        /// </summary>
        [Theory]
        [InlineData(8, 5)]
        [InlineData(6, 0)]
        public void Install_UnknownSiteComment_PrintsMessageAndFails(int major, int minor)
        {
            SetIISVersion(major, minor);
            // Console output is captured to check the printed message, and is restored in finally
            // so that later tests still write to the real console.
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try
            {
                // The tool is expected to report failure rather than let the exception escape.
                Assert.False(new IISManageTool().InstallDashboard("No Such Site", "", "", false));
            }
            finally
            {
                Console.SetOut(console);
            }
            // Only checks that the unknown name appears somewhere in the printed text.
            Assert.Contains("No Such Site", output.ToString());
        }

        [Fact]
        public void InstallBatchMon_RegistersAspNetAndGivesWorkerProcessUsersAppData()
        {
            Assert.True(new IISManageTool().InstallBatchMon(Site, "", "", false));

            string[] lines = Journal();
            Assert.Contains(AppCmd("add app /site.name:Default Web Site /path:/KCSNEBatchMonService /physicalPath:" + Path.Combine(root, "KCSNEBatchMonService") + " /applicationPool:DefaultAppPool"), lines);
            // Per-application registration (-s with the W3SVC/1/ROOT path) is expected, not the
            // machine-wide -i.
            Assert.Contains("aspnet_regiis.exe -s W3SVC/1/ROOT/KCSNEBatchMonService", lines);
            // /grant:r replaces IIS_IUSRS's rights on App_Data instead of adding to them.
            Assert.Contains("icacls.exe " + Path.Combine(root, "KCSNEBatchMonService", "App_Data") + " /grant:r IIS_IUSRS:(OI)(CI)M", lines);
        }

        [Fact]
        public void InstallAdminService_OnIIS85_MakesUploadAndDownloadWebDAVFolders()
        {
            Assert.True(new IISManageTool().InstallAdminService(Site, "", "", false));

            string[] lines = Journal();
            // On IIS 7 and later IISAddMIME passes the site name straight to appcmd, with no id
            // lookup.
            Assert.Contains(AppCmd("set config Default Web Site -section:system.webServer/staticContent /+[fileExtension='.*',mimeType='application/octet-stream'] /commit:apphost"), lines);
            Assert.Contains("aspnet_regiis.exe -s W3SVC/1/ROOT/KCSNEAdminService", lines);
            foreach (string app in new string[] { "NESUploads", "NESDownloads" })
            {
                string dir = Path.Combine(root, app);
                // The WebDAV folders must really exist, not just be configured.
                Assert.True(Directory.Exists(dir));
                int removed = Array.IndexOf(lines, AppCmd("set config Default Web Site/" + app + " -section:system.webServer/webdav/authoringRules /-[users='*',path='*'] /commit:apphost"));
                int added = Array.IndexOf(lines, AppCmd("set config Default Web Site/" + app + " -section:system.webServer/webdav/authoringRules /+[users='*',path='*',access='Read, Write, Source'] /commit:apphost"));
                // Requires both lines to be present and the removal to come first. For example,
                // removed 4 and added 5 passes, while a missing removal (-1) fails. A missing
                // addition (-1) gives the empty range 0 to -2, so that fails too.
                Assert.InRange(removed, 0, added - 1);
                Assert.Contains(AppCmd("set config Default Web Site/" + app + " -section:system.webServer/security/authentication/windowsAuthentication /enabled:true /commit:apphost"), lines);
                Assert.Contains(AppCmd("set config Default Web Site/" + app + " -section:system.webServer/handlers /accessPolicy:Read, Write, Script /commit:apphost"), lines);
                // IUSR is the anonymous account on IIS 7 and later, as used by
                // ModifyFolderPermission(path).
                Assert.Contains("icacls.exe " + dir + " /grant IUSR:(OI)(CI)M", lines);
                Assert.Contains("icacls.exe " + dir + " /grant IIS_IUSRS:(OI)(CI)M", lines);
                Assert.Contains("icacls.exe " + dir + " /grant KCPNEServiceUser:(OI)(CI)M", lines);
            }
        }

        [Fact]
        public void InstallLicenseService_GrantsAppDataAndMakesTempUploadsFolder()
        {
            Assert.True(new IISManageTool().InstallLicenseService(Site, "", "", false));

            string[] lines = Journal();
            Assert.Contains(AppCmd("add app /site.name:Default Web Site /path:/LicenseService /physicalPath:" + Path.Combine(root, "LicenseService") + " /applicationPool:DefaultAppPool"), lines);
            Assert.Contains("icacls.exe " + Path.Combine(root, "LicenseService", "App_Data") + " /grant:r IIS_IUSRS:(OI)(CI)M", lines);
            // A fixed folder outside the IIS root, expected to be created by the install step.
            Assert.True(Directory.Exists(@"c:\temp\uploads"));
            Assert.Contains(@"icacls.exe c:\temp\uploads /grant IUSR:(OI)(CI)M", lines);
        }

        [Fact]
        public void InstallOutputService_SetsUpIISAndRemoteBatchWebDAVFolder()
        {
            // This install takes no fourth argument, yet it is still expected to register ASP.NET
            // machine-wide with -i -enable.
            Assert.True(new IISManageTool().InstallOutputService(Site, "", ""));

            string[] lines = Journal();
            Assert.Contains("aspnet_regiis.exe -i -enable", lines);
            Assert.Contains(AppCmd("set config Default Web Site -section:system.webServer/staticContent /+[fileExtension='.*',mimeType='application/octet-stream'] /commit:apphost"), lines);
            Assert.Contains(AppCmd("add app /site.name:Default Web Site /path:/KCSNEOutputService /physicalPath:" + Path.Combine(root, "KCSNEOutputService") + " /applicationPool:DefaultAppPool"), lines);
            Assert.Contains(AppCmd(@"add app /site.name:Default Web Site /path:/NESRemoteBatch /physicalPath:c:\NESRemoteBatch /applicationPool:DefaultAppPool"), lines);
            Assert.True(Directory.Exists(@"c:\NESRemoteBatch"));
            Assert.Contains(AppCmd("set config Default Web Site/NESRemoteBatch -section:system.webServer/webdav/authoringRules /+[users='*',path='*',access='Read, Write, Source'] /commit:apphost"), lines);
            // The remote batch folder gets FullControl for the service account, unlike the Modify
            // grants elsewhere.
            Assert.Contains(@"icacls.exe c:\NESRemoteBatch /grant KCPNEServiceUser:(OI)(CI)F", lines);
        }

        [Fact]
        public void InstallAppMessageService_AddsApp()
        {
            Assert.True(new IISManageTool().InstallAppMessageService(Site, "", "", false));

            Assert.Contains(AppCmd("add app /site.name:Default Web Site /path:/AMWServices /physicalPath:" + Path.Combine(root, "AMWServices") + " /applicationPool:DefaultAppPool"), Journal());
        }

        [Fact]
        public void UpdateAppMessageServiceWebConfig_ReplacesConnectionStringAndNeedsTheFile()
        {
            // The connection string entry that the update is expected to replace.
            const string name = "AMWServices.Properties.Settings.AccuranceConnectionString";
            string webConfig = Path.GetFullPath("web.config");
            // The XML comment and the existing entry let the test prove that the rewrite keeps
            // other nodes and replaces the entry rather than adding a second one.
            File.WriteAllText(webConfig, "<configuration><connectionStrings><!-- kept --><add name=\"" + name + "\" connectionString=\"old\" /></connectionStrings></configuration>");
            IISManageTool tool = new IISManageTool();

            // The password ends in a NUL character, which must not reach the written connection
            // string.
            Assert.True(tool.UpdateAppMessageServiceWebConfig(webConfig, "srv", "db", "sa", "secret\0"));
            // A missing file is expected to give false and leave the existing web.config
            // untouched.
            Assert.False(tool.UpdateAppMessageServiceWebConfig(Path.GetFullPath("missing.config"), "srv", "db", "sa", "secret"));

            string text = File.ReadAllText(webConfig);
            Assert.Contains("<!-- kept -->", text);
            // Splitting on the name and skipping the first piece counts its occurrences; exactly
            // one means no duplicate entry.
            Assert.Single(text.Split(new string[] { name }, StringSplitOptions.None).Skip(1));
            Assert.Contains("connectionString=\"Provider=SQLOLEDB;server=srv;database=db;uid=sa;password=secret\"", text);
        }

        [Fact]
        public void Uninstall_DeletesEachAppAndItsFolder()
        {
            // The folders are created first so the test can prove that each uninstall step deletes
            // its own folder.
            string[] apps = { "KCSNEDashboard", "KCSNEBatchMonService", "KCSNEAdminService", "NESUploads", "NESDownloads", "LicenseService", "KCSNEOutputService", "AMWServices" };
            foreach (string app in apps)
            {
                Directory.CreateDirectory(Path.Combine(root, app));
            }
            Directory.CreateDirectory(@"c:\temp\uploads");
            // Created so the test can check that uninstall keeps it, unlike the folders under the
            // root.
            Directory.CreateDirectory(@"c:\NESRemoteBatch");
            IISManageTool tool = new IISManageTool();

            tool.UninstallDashboard(Site, "", "");
            tool.UninstallBatchMon(Site, "", "");
            tool.UninstallAdminService(Site, "", "");
            tool.UninstallLicenseService(Site, "", "");
            tool.UninstallOutputService(Site, "", "");
            tool.UninstallAppMessageService(Site, "", "");

            string[] lines = Journal();
            foreach (string app in apps.Concat(new string[] { "NESRemoteBatch" }))
            {
                Assert.Contains(AppCmd("delete app Default Web Site/" + app), lines);
                Assert.False(Directory.Exists(Path.Combine(root, app)));
            }
            // On IIS 8.5 the remote batch folder's WebDAV rule is expected to be removed along
            // with its application.
            Assert.Contains(AppCmd("set config Default Web Site/NESRemoteBatch -section:system.webServer/webdav/authoringRules /-[users='*',path='*'] /commit:apphost"), lines);
            Assert.False(Directory.Exists(@"c:\temp\uploads"));
            Assert.True(Directory.Exists(@"c:\NESRemoteBatch"));
        }

        [Fact]
        public void SSLCertificate_IsInstalledIntoAndRemovedFromMachineStore()
        {
            string thumbprint = new X509Certificate2(certificatePath).Thumbprint;
            X509Store store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
            IISManageTool tool = new IISManageTool();

            // A missing file fails the File.Exists check before any certificate is read.
            Assert.False(tool.InstallSSLCertificate(Path.GetFullPath("missing.cer")));
            File.WriteAllText("not-a-certificate.cer", "text");
            // A text file fails to load as a certificate; the CryptographicException becomes
            // false.
            Assert.False(tool.InstallSSLCertificate(Path.GetFullPath("not-a-certificate.cer")));

            Assert.True(tool.InstallSSLCertificate(certificatePath));
            store.Open(OpenFlags.ReadOnly);
            // Exactly one match shows the certificate went into the LocalMachine My store once.
            Assert.Single(store.Certificates.Find(X509FindType.FindByThumbprint, thumbprint, false));
            store.Close();

            // Removal finds the certificate through the thumbprint that install saved in the
            // registry.
            tool.UninstallSSLCertificate();
            store.Open(OpenFlags.ReadOnly);
            Assert.Empty(store.Certificates.Find(X509FindType.FindByThumbprint, thumbprint, false));
            store.Close();
        }

        [Fact]
        public void HttpsBinding_NeedsCertificateAndUsesItsThumbprint()
        {
            IISManageTool tool = new IISManageTool();
            // False because the constructor removed the stored thumbprint, so no certificate is
            // known.
            Assert.False(tool.AddHttpsBinding());

            tool.InstallSSLCertificate(certificatePath);
            try
            {
                Assert.True(tool.AddHttpsBinding());
                tool.RemoveHttpsBinding();
            }
            finally
            {
                // Runs even on failure, so the certificate does not stay in the machine store for
                // later tests.
                tool.UninstallSSLCertificate();
            }

            string[] lines = Journal();
            string thumbprint = new X509Certificate2(certificatePath).Thumbprint;
            Assert.Contains(AppCmd("set site /site.name:Default Web Site /+bindings.[protocol='https',bindingInformation='*:443:']"), lines);
            // The certificate hash must equal the file's thumbprint, which is what install stored
            // in the registry.
            Assert.Contains("netsh.exe http add sslcert ipport=0.0.0.0:443 certhash=" + thumbprint + " appid={4dc3e181-e14b-4a21-b022-59fc669b0914}", lines);
            Assert.Contains(AppCmd("set site /site.name:Default Web Site /-bindings.[protocol='https',bindingInformation='*:443:']"), lines);
            Assert.Contains("netsh.exe http delete sslcert ipport=0.0.0.0:443", lines);
        }

        [Fact]
        public void EnableRequireSSL_SetsSslFlagsOnEveryListedApp()
        {
            IISManageTool tool = new IISManageTool();
            tool.EnableRequireSSL();
            tool.OutputServiceEnableRequireSSL();

            string[] apps = { "KCSNEBatchMonService", "KCSNEAdminService", "KCSNEDashboard", "LicenseService", "NESDownloads", "NESUploads", "KCSNEOutputService", "NESRemoteBatch" };
            // Exact equality: the two calls together must produce these eight lines, in this
            // order, and nothing else.
            Assert.Equal(apps.Select(app => AppCmd("set config Default Web Site/" + app + " -section:system.webServer/security/access /sslFlags:Ssl /commit:apphost")), Journal());
        }

        [Fact]
        public void UpdateAppPoolRuntimeVersion_SetsDefaultAppPoolToV4()
        {
            new IISManageTool().UpdateAppPoolRuntimeVersion();

            // Exactly one command, and only for DefaultAppPool.
            Assert.Equal(new string[] { AppCmd("set apppool DefaultAppPool /managedRuntimeVersion:v4.0") }, Journal());
        }

        [Fact]
        public void UpdateAppHostConfigFile_UnlocksHandlersAndModules()
        {
            new IISManageTool().UpdateAppHostConfigFile();

            // Both sections are unlocked in this order, with no other command.
            Assert.Equal(new string[] { AppCmd("unlock config -section:system.webServer/handlers"), AppCmd("unlock config -section:system.webServer/modules") }, Journal());
        }

        [Fact]
        public void EnableIISAspNet40_RegistersAspNet4WithIIS()
        {
            new IISManageTool().EnableIISAspNet40();

            // -ir -enable is the machine-wide registration, distinct from the -i -enable that
            // setup uses.
            Assert.Equal(new string[] { "aspnet_regiis.exe -ir -enable" }, Journal());
        }

        [Fact]
        public void ModifyUserGroupSetting_MovesAccountFromAdministratorsToIISGroup()
        {
            new IISManageTool().ModifyUserGroupSetting();

            string[] lines = Journal();
            Assert.Contains("net.exe user KCPNEServiceUser <SERVICE_ACCOUNT_PASSWORD> /fullname:Velneto Capture Pro Network Edition Service Account", lines);
            Assert.Contains("net.exe localgroup IIS_IUSRS KCPNEServiceUser /add", lines);
            // Moving the account between groups means it is both added to IIS_IUSRS and removed
            // from Administrators.
            Assert.Contains("net.exe localgroup Administrators KCPNEServiceUser /delete", lines);
            Assert.Contains("icacls.exe " + root + " /grant KCPNEServiceUser:(OI)(CI)M", lines);
        }

        [Fact]
        public void DeleteUser_DeletesServiceAccount()
        {
            new IISManageTool().DeleteUser();

            // Deleting the account is expected to issue just this one command.
            Assert.Equal(new string[] { "net.exe user KCPNEServiceUser /delete" }, Journal());
        }
    }
}
