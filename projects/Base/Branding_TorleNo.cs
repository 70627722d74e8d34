/*
 * Supplies the values for one brand by assigning every field inherited from BrandingBase in its
 * constructor, so an instance is complete as soon as it is created. Nothing is computed: every
 * value is a literal, and the class has no other members. The collector and manager URLs differ
 * only in their paths, and each comes in an FTP and an HTTPS form.
 */
namespace Base
{
    public class Branding_TorleNo : BrandingBase
    {
        /// <summary>
        /// Settings for the TorleNo brand. ServerSelector.CreateCustomStringsProvider returns this
        /// class when ZENSAVEL is the selected server.
        /// </summary>
        public Branding_TorleNo()
        {
            publisher = "Zensavel & Daldetia";
            collectorDisplayName = "TorleNo-Collector";
            collectorServiceName = "TorleNoCollector";
            managerDisplayName = "TorleNo-Manager";
            managerServiceName = "TorleNoManager";
            managerSubdir = "TorleNoManager";
            configSubdir = "TorleNoConfig";
            setupFileName = "TorleNoSetup.exe";
            // Upload and update use the same host for this brand, although BrandingBase keeps them
            // as two separate fields.
            uploadDomain = "torleno.zensavel-daldetia.example";
            updateDomain = "torleno.zensavel-daldetia.example";

            mailSender = "torleno@zensavel-daldetia.example";

            smtpServer = "172.16.1.16";
            // The SMTP login is left null and SSL is off. Port 25 is the standard port for plain
            // SMTP.
            smtpUser = null;
            smtpPassword = null;
            smtpPort = 25;
            smtpSSL = false;
            smtpCheckCertificate = false;

            emailHost = "imap.zensavel-daldetia.example";
            emailUser = "torleno@zensavel-daldetia.example";
            emailPassword = "<EMAIL_PASSWORD>";
            // Port 993 is the standard port for IMAP over SSL, which agrees with emailUseSsl being
            // true.
            emailPort = 993;
            emailUseSsl = true;

            // FTP and HTTPS each have their own login. The HTTPS MIB listing and MIB download
            // paths sit one folder deeper than the FTP ones, while both download roots point at
            // the host itself.
            ftpUser = "ArgosFtp";
            ftpPassword = "<FTP_PASSWORD>";
            ftpMibListingFileUrl = "ftp://torleno.zensavel-daldetia.example/mibListing.txt";
            ftpMibDownloadUrl = "ftp://torleno.zensavel-daldetia.example/Mibs";
            ftpDownloadUrl = "ftp://torleno.zensavel-daldetia.example";

            httpsUser = "ArgosHttps";
            httpsPassword = "<HTTPS_PASSWORD>";
            httpsMibListingFileUrl = "https://torleno.zensavel-daldetia.example/ZalteTecUpdates/mibListing.txt";
            httpsMibDownloadUrl = "https://torleno.zensavel-daldetia.example/ZalteTecUpdates/Mibs";
            httpsDownloadUrl = "https://torleno.zensavel-daldetia.example";

            emailUploadAddress = "torleno@zensavel-daldetia.example";
            // Uploads have only an email address and an HTTPS URL, with no FTP upload field,
            // matching the Email and Https values of Definitions.UploadMethod.
            httpsFileUploadUrl = "https://torleno.zensavel-daldetia.example:443//ZalteTecUpload";

            // The collector's update files sit under a V3 folder: a .NET Framework version file, a
            // current-version file, a separate version file for selected clients, and the
            // update.deploy package. The two collector command files lie outside V3.
            collector_ftpCurrentDotNetVersionUrl = "ftp://torleno.zensavel-daldetia.example/V3/aktuelleVersionDotNetFramework.txt";
            collector_httpsCurrentDotNetVersionUrl = "https://torleno.zensavel-daldetia.example/ZalteTecUpdates/V3/aktuelleVersionDotNetFramework.txt";
            collector_ftpCurrentVersionUrl = "ftp://torleno.zensavel-daldetia.example/V3/aktuelleVersion.txt";
            collector_ftpCurrentVersionSelectedClientsUrl = "ftp://torleno.zensavel-daldetia.example/V3/aktuelleVersionNurAusgewaehlte.txt";
            collector_ftpCurrentVersionZipFileUrl = "ftp://torleno.zensavel-daldetia.example/V3/update.deploy";
            collector_httpsCurrentVersionUrl = "https://torleno.zensavel-daldetia.example/ZalteTecUpdates/V3/aktuelleVersion.txt";
            collector_httpsCurrentVersionSelectedClientsUrl = "https://torleno.zensavel-daldetia.example/ZalteTecUpdates/V3/aktuelleVersionNurAusgewaehlte.txt";
            collector_httpsCurrentVersionZipFileUrl = "https://torleno.zensavel-daldetia.example/ZalteTecUpdates/V3/update.deploy";
            ftpCommandsForCollector = "ftp://torleno.zensavel-daldetia.example/collectorBefehle.txt";
            httpsCommandsForCollector = "https://torleno.zensavel-daldetia.example/ZalteTecUpdates/collectorBefehle.txt";

            // The manager entries follow the same pattern under their own folder, with
            // managerUpdate.deploy as the package and managerBefehle.txt as the command file, so
            // no manager URL points at a collector file.
            manager_ftpCurrentDotNetVersionUrl = "ftp://torleno.zensavel-daldetia.example/ArgosManagerUpdates/V3/aktuelleVersionDotNetFramework.txt";
            manager_httpsCurrentDotNetVersionUrl = "https://torleno.zensavel-daldetia.example/ArgosManagerUpdates/V3/aktuelleVersionDotNetFramework.txt";
            manager_ftpCurrentVersionUrl = "ftp://torleno.zensavel-daldetia.example/ArgosManagerUpdates/V3/aktuelleVersion.txt";
            manager_ftpCurrentVersionSelectedClientsUrl = "ftp://torleno.zensavel-daldetia.example/ArgosManagerUpdates/V3/aktuelleVersionNurAusgewaehlte.txt";
            manager_ftpCurrentVersionZipFileUrl = "ftp://torleno.zensavel-daldetia.example/ArgosManagerUpdates/V3/managerUpdate.deploy";
            manager_httpsCurrentVersionUrl = "https://torleno.zensavel-daldetia.example/ArgosManagerUpdates/V3/aktuelleVersion.txt";
            manager_httpsCurrentVersionSelectedClientsUrl = "https://torleno.zensavel-daldetia.example/ArgosManagerUpdates/V3/aktuelleVersionNurAusgewaehlte.txt";
            manager_httpsCurrentVersionZipFileUrl = "https://torleno.zensavel-daldetia.example/ArgosManagerUpdates/V3/managerUpdate.deploy";
            ftpCommandsForManager = "ftp://torleno.zensavel-daldetia.example/ArgosManagerUpdates/managerBefehle.txt";
            httpsCommandsForManager = "https://torleno.zensavel-daldetia.example/ArgosManagerUpdates/managerBefehle.txt";
        }
    }
}
