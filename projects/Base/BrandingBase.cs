/*
 * Holds one brand's settings as plain public fields: product and service names, install folders,
 * SMTP and IMAP mail settings, and FTP and HTTPS logins and URLs for MIB listings, downloads,
 * uploads, version checks, update packages and remote command files. The collector and the manager
 * each have their own set of these URLs. The empty constructor leaves every string null, both
 * ports 0 and every flag false. A subclass constructor such as Branding_TorleNo assigns the real
 * values, and ServerSelector.CreateCustomStringsProvider decides which subclass is built.
 */
namespace Base
{
    public class BrandingBase
    {
        public string publisher;
        public string collectorDisplayName;
        public string collectorServiceName;
        public string managerDisplayName;
        public string managerServiceName;
        public string managerSubdir;
        public string configSubdir;
        public string setupFileName;
        public string uploadDomain;
        public string updateDomain;

        /// <summary>
        /// This is the sender address for outgoing mail and is separate from the SMTP login below,
        /// so a brand can set it while smtpUser and smtpPassword stay null.
        /// </summary>
        public string mailSender;

        public string smtpServer;
        public string smtpUser;
        public string smtpPassword;
        public int smtpPort;
        public bool smtpSSL;
        public bool smtpCheckCertificate;

        public string emailHost;
        public string emailUser;
        public string emailPassword;
        public int emailPort;
        public bool emailUseSsl;

        public string ftpUser;
        public string ftpPassword;
        public string ftpMibListingFileUrl;
        public string ftpMibDownloadUrl;
        public string ftpDownloadUrl;

        public string httpsUser;
        public string httpsPassword;
        public string httpsMibListingFileUrl;
        public string httpsMibDownloadUrl;
        public string httpsDownloadUrl;

        public string emailUploadAddress;
        public string httpsFileUploadUrl;

        /// <summary>
        /// Every version-check, update-package and command URL comes as an ftp and https pair, the
        /// same two choices that Definitions.DownloadMethod lists.
        /// </summary>
        public string collector_ftpCurrentDotNetVersionUrl;
        public string collector_httpsCurrentDotNetVersionUrl;
        public string collector_ftpCurrentVersionUrl;
        public string collector_ftpCurrentVersionSelectedClientsUrl;
        public string collector_ftpCurrentVersionZipFileUrl;
        public string collector_httpsCurrentVersionUrl;
        public string collector_httpsCurrentVersionSelectedClientsUrl;
        public string collector_httpsCurrentVersionZipFileUrl;
        public string ftpCommandsForCollector;
        public string httpsCommandsForCollector;

        public string manager_ftpCurrentDotNetVersionUrl;
        public string manager_httpsCurrentDotNetVersionUrl;
        public string manager_ftpCurrentVersionUrl;
        public string manager_ftpCurrentVersionSelectedClientsUrl;
        public string manager_ftpCurrentVersionZipFileUrl;
        public string manager_httpsCurrentVersionUrl;
        public string manager_httpsCurrentVersionSelectedClientsUrl;
        public string manager_httpsCurrentVersionZipFileUrl;
        public string ftpCommandsForManager;
        public string httpsCommandsForManager;

        public BrandingBase()
        {
        }
    }
}
