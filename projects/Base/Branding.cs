/*
 * Supplies two fixed sets of branding and connection settings: product and service names, mail
 * accounts, FTP and HTTPS logins, and the URLs for MIB lists, version files, update packages and
 * command files. Each constructor assigns fields inherited from BrandingBase and computes nothing.
 * The two classes share names, accounts and path layout, and differ in the hosts they point to and
 * in the upload mail address. A caller picks one class, constructs it and reads the fields.
 * CLIENT_SELECTOR adds static values shared across the process, one of them a color parsed through
 * ColorHelper.
 */
using System.Windows;
using System.Windows.Media;

namespace Base
{
	/// <summary>
	/// Points every upload, update, MIB and command URL at one host. The BrandingBase constructor
	/// runs before this body, so any value it set for these fields is overwritten here.
	/// </summary>
	public class Branding_DorsaTo_KdServer : BrandingBase
	{
        public Branding_DorsaTo_KdServer()
        {
            publisher = "Example Vendor";

            // Each of the collector and the manager gets a display name and a service name. The
            // collector's two names are identical, while the manager's service name is its display
            // name without the space.
            collectorDisplayName = "ZalteTec";
            collectorServiceName = "ZalteTec";
            managerDisplayName = "Argos Manager";
            managerServiceName = "ArgosManager";
            // Subfolder names are given as bare names without path separators.
            managerSubdir = "ArgosManager";
            configSubdir = "ArgosConfig";
            setupFileName = "Argos2Setup.exe";

            // Upload and update domains are the same host in this class, unlike
            // Branding_DorsaTo_TerraServer, which splits them.
            uploadDomain = "connect.reseller.example";
            updateDomain = "connect.reseller.example";

            // The sending mailbox and the SMTP login are the same account.
            mailSender = "collector@vendor.example";
            smtpServer = "smtp.strato.de";
            smtpUser = "collector@vendor.example";
            smtpPassword = "<MAIL_PASSWORD>";
            // Port 465 is the standard port for SMTP over implicit TLS, which matches smtpSSL
            // being true.
            smtpPort = 465;
            smtpSSL = true;
            smtpCheckCertificate = true;

            // The incoming-mail account uses the same login as SMTP, and 995 is the standard port
            // for POP3 over TLS.
            emailHost = "pop3.strato.de";
            emailUser = "collector@vendor.example";
            emailPassword = "<MAIL_PASSWORD>";
            emailPort = 995;
            emailUseSsl = true;

            // FTP and HTTPS each have their own user and password pair.
            ftpUser = "ArgosFtp";
            ftpPassword = "<FTP_PASSWORD>";

            // MIB data is given as a listing file URL plus a folder URL, once for FTP and once for
            // HTTPS. The folder URLs have no trailing slash.
            ftpMibListingFileUrl = "ftp://connect.reseller.example/mibListing.txt";
            ftpMibDownloadUrl = "ftp://connect.reseller.example/Mibs";

            ftpDownloadUrl = "ftp://connect.reseller.example";

            httpsUser = "ArgosHttps";
            httpsPassword = "<HTTPS_PASSWORD>";

            // HTTPS URLs for collector files carry a ZalteTecUpdates folder that the FTP URLs for
            // the same files lack, so the two trees are not the same path under different schemes.
            httpsMibListingFileUrl = "https://connect.reseller.example/ZalteTecUpdates/mibListing.txt";
            httpsMibDownloadUrl = "https://connect.reseller.example/ZalteTecUpdates/Mibs";

            httpsDownloadUrl = "https://connect.reseller.example";

            // emailUploadAddress differs from mailSender here, whereas in
            // Branding_DorsaTo_TerraServer the two are the same account.
            emailUploadAddress = "connect@reseller.example";

            // Port 443 is named explicitly; it is the https default, so the URL points at the same
            // port as it would without it.
            httpsFileUploadUrl = "https://connect.reseller.example:443//ZalteTecUpload";

            #region Collector URLs

            // Each scheme has a .NET Framework version file and three collector items: a version
            // file, a version file for selected clients, and the update.deploy package.
            collector_ftpCurrentDotNetVersionUrl = "ftp://connect.reseller.example/V3/aktuelleVersionDotNetFramework.txt";
            collector_httpsCurrentDotNetVersionUrl = "https://connect.reseller.example/ZalteTecUpdates/V3/aktuelleVersionDotNetFramework.txt";

            collector_ftpCurrentVersionUrl = "ftp://connect.reseller.example/V3/aktuelleVersion.txt";
            collector_ftpCurrentVersionSelectedClientsUrl = "ftp://connect.reseller.example/V3/aktuelleVersionNurAusgewaehlte.txt";
            collector_ftpCurrentVersionZipFileUrl = "ftp://connect.reseller.example/V3/update.deploy";

            collector_httpsCurrentVersionUrl = "https://connect.reseller.example/ZalteTecUpdates/V3/aktuelleVersion.txt";
            collector_httpsCurrentVersionSelectedClientsUrl = "https://connect.reseller.example/ZalteTecUpdates/V3/aktuelleVersionNurAusgewaehlte.txt";
            collector_httpsCurrentVersionZipFileUrl = "https://connect.reseller.example/ZalteTecUpdates/V3/update.deploy";

            // Command files sit one level above the V3 folder, outside the versioned paths.
            ftpCommandsForCollector = "ftp://connect.reseller.example/collectorBefehle.txt";
            httpsCommandsForCollector = "https://connect.reseller.example/ZalteTecUpdates/collectorBefehle.txt";

            #endregion

            #region Manager URLs

            // Manager URLs sit under ArgosManagerUpdates for both schemes, and the package is
            // managerUpdate.deploy rather than update.deploy, so collector and manager never share
            // a package path.
            manager_ftpCurrentDotNetVersionUrl = "ftp://connect.reseller.example/ArgosManagerUpdates/V3/aktuelleVersionDotNetFramework.txt";
            manager_httpsCurrentDotNetVersionUrl = "https://connect.reseller.example/ArgosManagerUpdates/V3/aktuelleVersionDotNetFramework.txt";

            manager_ftpCurrentVersionUrl = "ftp://connect.reseller.example/ArgosManagerUpdates/V3/aktuelleVersion.txt";
            manager_ftpCurrentVersionSelectedClientsUrl = "ftp://connect.reseller.example/ArgosManagerUpdates/V3/aktuelleVersionNurAusgewaehlte.txt";
            manager_ftpCurrentVersionZipFileUrl = "ftp://connect.reseller.example/ArgosManagerUpdates/V3/managerUpdate.deploy";

            manager_httpsCurrentVersionUrl = "https://connect.reseller.example/ArgosManagerUpdates/V3/aktuelleVersion.txt";
            manager_httpsCurrentVersionSelectedClientsUrl = "https://connect.reseller.example/ArgosManagerUpdates/V3/aktuelleVersionNurAusgewaehlte.txt";
            manager_httpsCurrentVersionZipFileUrl = "https://connect.reseller.example/ArgosManagerUpdates/V3/managerUpdate.deploy";

            ftpCommandsForManager = "ftp://connect.reseller.example/ArgosManagerUpdates/managerBefehle.txt";
            httpsCommandsForManager = "https://connect.reseller.example/ArgosManagerUpdates/managerBefehle.txt";
            #endregion
        }
    }

    /// <summary>
    /// Same names, accounts and path layout as Branding_DorsaTo_KdServer, but with uploads and
    /// updates on two different hosts.
    /// </summary>
    public class Branding_DorsaTo_TerraServer : BrandingBase
    {
        public Branding_DorsaTo_TerraServer()
        {
            publisher = "Example Vendor";

            collectorDisplayName = "ZalteTec";
            collectorServiceName = "ZalteTec";
            managerDisplayName = "Argos Manager";
            managerServiceName = "ArgosManager";
            managerSubdir = "ArgosManager";
            configSubdir = "ArgosConfig";
            setupFileName = "Argos2Setup.exe";

            // Every download, MIB, version and command URL below uses the update host; only
            // httpsFileUploadUrl uses the upload host.
            uploadDomain = "upload.vendor.example";
            updateDomain = "updates.vendor.example";

            mailSender = "collector@vendor.example";
            smtpServer = "smtp.strato.de";
            smtpUser = "collector@vendor.example";
            smtpPassword = "<MAIL_PASSWORD>";
            smtpPort = 465;
            smtpSSL = true;
            smtpCheckCertificate = true;

            emailHost = "pop3.strato.de";
            emailUser = "collector@vendor.example";
            emailPassword = "<MAIL_PASSWORD>";
            emailPort = 995;
            emailUseSsl = true;

            ftpUser = "ArgosFtp";
            ftpPassword = "<FTP_PASSWORD>";

            ftpMibListingFileUrl = "ftp://updates.vendor.example/mibListing.txt";
            ftpMibDownloadUrl = "ftp://updates.vendor.example/Mibs";

            ftpDownloadUrl = "ftp://updates.vendor.example";

            httpsUser = "ArgosHttps";
            httpsPassword = "<HTTPS_PASSWORD>";

            httpsMibListingFileUrl = "https://updates.vendor.example/ZalteTecUpdates/mibListing.txt";
            httpsMibDownloadUrl = "https://updates.vendor.example/ZalteTecUpdates/Mibs";

            httpsDownloadUrl = "https://updates.vendor.example";

            // The upload address is the same account as mailSender in this class.
            emailUploadAddress = "collector@vendor.example";

            httpsFileUploadUrl = "https://upload.vendor.example:443//ZalteTecUpload";

            #region Collector URLs

            collector_ftpCurrentDotNetVersionUrl = "ftp://updates.vendor.example/V3/aktuelleVersionDotNetFramework.txt";
            collector_httpsCurrentDotNetVersionUrl = "https://updates.vendor.example/ZalteTecUpdates/V3/aktuelleVersionDotNetFramework.txt";

            collector_ftpCurrentVersionUrl = "ftp://updates.vendor.example/V3/aktuelleVersion.txt";
            collector_ftpCurrentVersionSelectedClientsUrl = "ftp://updates.vendor.example/V3/aktuelleVersionNurAusgewaehlte.txt";
            collector_ftpCurrentVersionZipFileUrl = "ftp://updates.vendor.example/V3/update.deploy";

            collector_httpsCurrentVersionUrl = "https://updates.vendor.example/ZalteTecUpdates/V3/aktuelleVersion.txt";
            collector_httpsCurrentVersionSelectedClientsUrl = "https://updates.vendor.example/ZalteTecUpdates/V3/aktuelleVersionNurAusgewaehlte.txt";
            collector_httpsCurrentVersionZipFileUrl = "https://updates.vendor.example/ZalteTecUpdates/V3/update.deploy";

            ftpCommandsForCollector = "ftp://updates.vendor.example/collectorBefehle.txt";
            httpsCommandsForCollector = "https://updates.vendor.example/ZalteTecUpdates/collectorBefehle.txt";

            #endregion

            #region Manager URLs

            manager_ftpCurrentDotNetVersionUrl = "ftp://updates.vendor.example/ArgosManagerUpdates/V3/aktuelleVersionDotNetFramework.txt";
            manager_httpsCurrentDotNetVersionUrl = "https://updates.vendor.example/ArgosManagerUpdates/V3/aktuelleVersionDotNetFramework.txt";

            manager_ftpCurrentVersionUrl = "ftp://updates.vendor.example/ArgosManagerUpdates/V3/aktuelleVersion.txt";
            manager_ftpCurrentVersionSelectedClientsUrl = "ftp://updates.vendor.example/ArgosManagerUpdates/V3/aktuelleVersionNurAusgewaehlte.txt";
            manager_ftpCurrentVersionZipFileUrl = "ftp://updates.vendor.example/ArgosManagerUpdates/V3/managerUpdate.deploy";

            manager_httpsCurrentVersionUrl = "https://updates.vendor.example/ArgosManagerUpdates/V3/aktuelleVersion.txt";
            manager_httpsCurrentVersionSelectedClientsUrl = "https://updates.vendor.example/ArgosManagerUpdates/V3/aktuelleVersionNurAusgewaehlte.txt";
            manager_httpsCurrentVersionZipFileUrl = "https://updates.vendor.example/ArgosManagerUpdates/V3/managerUpdate.deploy";

            ftpCommandsForManager = "ftp://updates.vendor.example/ArgosManagerUpdates/managerBefehle.txt";
            httpsCommandsForManager = "https://updates.vendor.example/ArgosManagerUpdates/managerBefehle.txt";

            #endregion
        }
    }


    /// <summary>
    /// Holds only static values; the empty constructor means an instance carries no state of its
    /// own.
    /// </summary>
    public class CLIENT_SELECTOR
    {
        public CLIENT_SELECTOR() { }

        /// <summary>
        /// Public, static and not readonly, so any assignment changes it for the whole process.
        /// </summary>
        public static string fachhaendlerGuid = "D86396E7-0D7D";

        /// <summary>
        /// Computed once at type initialization. The string starts with '#', so ColorHelper parses
        /// it; a parse failure would leave Transparent rather than throw during type
        /// initialization.
        /// </summary>
        public static Color accentColor = ColorHelper.getColorFromString("#0076d5");
    }

}
