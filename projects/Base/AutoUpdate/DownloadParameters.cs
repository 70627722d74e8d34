using Base;

namespace AutoUpdate
{
    /// <summary>
    /// The update addresses of one product and one transport, taken from a branding.
    /// </summary>
    public class DownloadParameters
    {
        public string currentVersionUrl;
        public string currentVersionSelectedClientsUrl;
        public string currentVersionZipFileUrl;
        public string currentDotNetVersionUrl;

        /// <summary>
        /// All four parameters are strings: version file, selected-clients list, update zip and
        /// .NET version. Swapping two goes unnoticed by the compiler.
        /// </summary>
        public DownloadParameters(string currentVersionUrl, string currentVersionSelectedClientsUrl, string currentVersionZipFileUrl, string currentDotNetVersionUrl)
        {
            this.currentVersionUrl = currentVersionUrl;
            this.currentVersionSelectedClientsUrl = currentVersionSelectedClientsUrl;
            this.currentVersionZipFileUrl = currentVersionZipFileUrl;
            this.currentDotNetVersionUrl = currentDotNetVersionUrl;
        }

        /// <summary>
        /// For the collector's updater of the manager service: the manager's files.
        /// </summary>
        public static DownloadParameters getFtpForCollector(BrandingBase urls)
        {
            return new DownloadParameters(urls.manager_ftpCurrentVersionUrl, urls.manager_ftpCurrentVersionSelectedClientsUrl,
                urls.manager_ftpCurrentVersionZipFileUrl, urls.manager_ftpCurrentDotNetVersionUrl);
        }

        public static DownloadParameters getHttpsForCollector(BrandingBase urls)
        {
            return new DownloadParameters(urls.manager_httpsCurrentVersionUrl, urls.manager_httpsCurrentVersionSelectedClientsUrl,
                urls.manager_httpsCurrentVersionZipFileUrl, urls.manager_httpsCurrentDotNetVersionUrl);
        }

        /// <summary>
        /// For the update of the collector itself: the collector's files.
        /// </summary>
        public static DownloadParameters getFtpForUpdater(BrandingBase urls)
        {
            return new DownloadParameters(urls.collector_ftpCurrentVersionUrl, urls.collector_ftpCurrentVersionSelectedClientsUrl,
                urls.collector_ftpCurrentVersionZipFileUrl, urls.collector_ftpCurrentDotNetVersionUrl);
        }

        public static DownloadParameters getHttpsForUpdater(BrandingBase urls)
        {
            return new DownloadParameters(urls.collector_httpsCurrentVersionUrl, urls.collector_httpsCurrentVersionSelectedClientsUrl,
                urls.collector_httpsCurrentVersionZipFileUrl, urls.collector_httpsCurrentDotNetVersionUrl);
        }
    }
}
