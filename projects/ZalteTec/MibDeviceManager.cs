/*
 * Keeps an in-memory set of device MIB definitions read from encrypted *.mib files, keeps that
 * folder in step with a server listing, and picks the MIB that fits a device's SNMP alias answers.
 * Call Initialize before anything that reads configSettings, because downloads, the sync and error
 * uploads all use it. LoadMibDevices fills the shared list, while SyncMibFilesWithServer only
 * changes the files on disk and the listing file, so new files count only after another
 * LoadMibDevices. Every read of the list happens under mibDevicesListLock, and the public lookups
 * hand out deep copies so callers never change the shared entries.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Base;
using ZalteTec.Upload;
using GalsaRo;
using ArgosUpload;

namespace ZalteTec
{
    public class MibDeviceManager
    {
        /// <summary>
        /// Folder that holds the downloaded *.mib files; created by Initialize, read by
        /// LoadMibDevices and cleaned up by the sync.
        /// </summary>
        private string localMibFolder;
        /// <summary>
        /// Path of the local listing that records, for each MIB file name, when that file was last
        /// downloaded.
        /// </summary>
        private string localMibListingFile;

        /// <summary>
        /// Shared with the scanning threads and rebuilt in place by LoadMibDevices, so every access
        /// goes through mibDevicesListLock.
        /// </summary>
        private List<MibDevice> mibDevicesList;
        private object mibDevicesListLock = new object();

        /// <summary>
        /// Null until Initialize runs; the download method, proxy data and allowMibUpdates are read
        /// from here.
        /// </summary>
        private MelveNiaSettings.Content configSettings;
        private Version collectorVersion;
        /// <summary>
        /// Supplies the server URLs and credentials for both FTP and HTTPS downloads.
        /// </summary>
        private BrandingBase urls;

        /// <summary>
        /// Only stores the paths and builds the URL provider; nothing touches disk or network here,
        /// and the MIB list stays empty until LoadMibDevices runs.
        /// </summary>
        public MibDeviceManager(Version collectorVersion, string mibFolder, string mibListingFileName)
        {
            urls = ServerSelector.CreateCustomStringsProvider();

            this.collectorVersion = collectorVersion;

            this.localMibFolder = mibFolder;
            this.localMibListingFile = mibListingFileName;

            mibDevicesList = new List<MibDevice>();
        }

        /// <summary>
        /// The settings are stored before the folder is created, so a failing CreateDirectory still
        /// leaves configSettings set; that error is logged and uploaded, not thrown.
        /// </summary>
        public void Initialize(MelveNiaSettings.Content cfg)
        {
            try
            {
                configSettings = cfg;
                Directory.CreateDirectory(localMibFolder);
            }
            catch (Exception ex)
            {
                TextLog.AddMessage(ex);
                ExceptionUploader.Upload(collectorVersion, LocalDefinitions.EXE_PATH, cfg, ex);
            }
        }

        /// <summary>
        /// Rebuilds the list from every *.mib file in the folder and returns false only when the
        /// folder itself can't be listed; that failure happens before Clear, so the old list stays.
        /// A file that fails to read is logged and skipped, and a null result is dropped, so the
        /// logged count can be lower than the number of files.
        /// </summary>
        public bool LoadMibDevices()
        {
            bool result = true;

            try
            {
                string[] localFiles = Directory.GetFiles(localMibFolder, "*.mib");

                // The folder is listed outside the lock, but Clear and all adds happen inside it,
                // so a reader never sees a half-filled list.
                lock (mibDevicesListLock)
                {
                    mibDevicesList.Clear();

                    foreach (string file in localFiles)
                    {
                        try
                        {
                            MibDevice device = MibIO.readEncryptedConfig(file);

                            if (device != null)
                                mibDevicesList.Add(device);
                        }
                        catch (Exception ex)
                        {
                            TextLog.AddMessage(ex, "LoadMibDevices-foreach");
                        }
                    }
                    TextLog.AddMessage(100, "Mib-Datenbank eingelesen (" + mibDevicesList.Count() + " Mibs)");
                }
            }
            catch (Exception ex)
            {
                TextLog.AddMessage(ex);
                ExceptionUploader.Upload(collectorVersion, LocalDefinitions.EXE_PATH, configSettings, ex);
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Exact, case-sensitive match on manufacturer and type name; the first hit in load order
        /// wins and a deep copy is returned, or null when nothing matches.
        /// </summary>
        public MibDevice getMibDevice(string hersteller, string geraeteTyp)
        {
            lock (mibDevicesListLock)
            {
                var deviceMib = mibDevicesList.FirstOrDefault(m => m.hersteller == hersteller && m.name == geraeteTyp);
                if (deviceMib != null)
                    return deviceMib.getDeepCopy();
            }
            return null;
        }

        //<---- Mib download manager ----> 
        public bool IsMibDownloadSuccessful()
        {
            // Downloads the server listing, then fetches the MIB named in its first line as a
            // connection test. That line must split on a tab into exactly two fields, e.g.
            // printer.mib<TAB><date> gives printer.mib; otherwise the method returns false and
            // leaves the marker file alone.
            bool result = false;

            var mibListing = DownloadReferenceMibListing();
            if (string.IsNullOrWhiteSpace(mibListing))
                return false;

            var firstLine = mibListing.Split(Definitions.LF_CHAR).FirstOrDefault();

            if (firstLine == null)
                return false;

            try
            {
                // Trim drops a trailing carriage return, so listings with CRLF line ends still
                // split into two fields.
                string[] split = firstLine.Trim().Split(Definitions.TAB_CHAR);
                if (split.Length == 2)
                {
                    string mibFileToDownload = split[0];
                    result = DownloadFile(mibFileToDownload);

                    TextLog.AddMessage(100, "Download-Test mit Mib-Datei durchgeführt. Erfolg: " + result.ToString());

                    // The marker file is removed first and written again only on success, so its
                    // presence means the last test passed and its text holds that test's local
                    // time.
                    string filename = Path.Combine(LocalDefinitions.EXE_PATH, "DownloadSuccessful.txt");
                    if (File.Exists(filename))
                        File.Delete(filename);
                    if (result)
                        File.WriteAllText(filename, DateTime.Now.ToString());
                }
            }
            catch (Exception ex)
            {
                result = false;
                TextLog.AddMessage(ex, "IsMibDownloadSuccessful");
                ExceptionUploader.Upload(collectorVersion, LocalDefinitions.EXE_PATH, configSettings, ex, "IsMibDownloadSuccessful");
            }
            return result;
        }

        /// <summary>
        /// Needs Initialize first. Compares the server listing with the local listing, downloads
        /// new, missing or newer MIB files, saves the listing, and then moves local files the
        /// server no longer lists into an archive subfolder. Returns false when updates are off,
        /// the listing can't be fetched or the cleanup throws; a single failed download does not
        /// change the result.
        /// </summary>
        public bool SyncMibFilesWithServer()
        {
            if (!configSettings.allowMibUpdates)
            {
                TextLog.AddMessage(100, "Konfiguration erlaubt kein Mib-Update.");
                return false;
            }

            TextLog.AddMessage(100, "Beginne mit Mib-Update...");

            MibListingFileManager mibListingFileManager = new MibListingFileManager(localMibListingFile);

            var mibListing = DownloadReferenceMibListing();
            if (string.IsNullOrWhiteSpace(mibListing))
            {
                TextLog.AddMessage(900, "Mib-Update nicht möglich - keine Verbindung zum Update-Server");
                return false;
            }

            // Each usable line has the form name<TAB>date, with the date parsed using the deDE
            // culture from Definitions; lines with any other field count, such as blank ones, are
            // skipped silently.
            var referenceMibListingLines = mibListing.Split(Definitions.LF_CHAR);

            // adden der Downloads in std. listing (falls neu)
            List<string> referenceMibsOnline = new List<string>();
            List<string> referenceMibToDownload = new List<string>();
            foreach (var line in referenceMibListingLines)
            {
                try
                {
                    string[] split = line.Trim().Split(Definitions.TAB_CHAR);
                    if (split.Length == 2)
                    {
                        string mibFileToDownload = split[0];
                        // If the date fails to parse, the catch below skips the line before its
                        // name reaches referenceMibsOnline, so a local copy of that file is
                        // treated as orphaned in the cleanup.
                        DateTime mibFileUpdateDate = DateTime.Parse(split[1], Definitions.deDE);

                        referenceMibsOnline.Add(mibFileToDownload);

                        // Example: the local listing says a file was downloaded at T1 and the
                        // server lists T2. If T2 is later than T1 the file is queued; if T2 is
                        // earlier and the file still exists locally, it is skipped.
                        MibFile localMibFile = mibListingFileManager.getMibFile(mibFileToDownload);

                        if (localMibFile == null)
                        {
                            referenceMibToDownload.Add(mibFileToDownload);
                        }
                        else
                        {
                            // die Datei kann local gelöscht worden sein =) oder eine aktualisierte Datei liegt vor
                            if (!File.Exists(Path.Combine(localMibFolder, localMibFile.mibFileName)) ||
                                localMibFile.lastModified < mibFileUpdateDate)
                            {
                                referenceMibToDownload.Add(mibFileToDownload);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    TextLog.AddMessage(ex, "DownloadUpdatedMibFiles-foreach referenzMibListingLines");
                    ExceptionUploader.Upload(collectorVersion, LocalDefinitions.EXE_PATH, configSettings, ex, "DownloadUpdatedMibFiles-foreach referenceMibListingLines");
                }
            }

            // Each success stamps the listing entry with the current local time, which is later
            // than the server date that queued it, so the next sync skips the file until the
            // server date moves forward; a failed download keeps its old entry and is tried again
            // next time.
            foreach (var ref2Download in referenceMibToDownload)
            {
                if (DownloadFile(ref2Download))
                {
                    // Aktualisieren des lastModified in mib listing
                    mibListingFileManager.setDateForMibFile(ref2Download, DateTime.Now);
                    TextLog.AddMessage(100, "Mib-Datei " + ref2Download + " heruntergeladen.");
                }
            }

            // Written even when some downloads failed, so the successful ones are remembered.
            mibListingFileManager.writeMibListingFile(localMibListingFile);

            try
            {
                // Aufräumen (lokale Mibs ohne Online-Gegenstück löschen)
                string[] localFiles = Directory.GetFiles(localMibFolder);
                // Orphaned files are moved here, not deleted; GetFiles returns only top-level
                // files, so this subfolder and its contents are never moved again.
                string targetfolder = Path.Combine(localMibFolder, "gelöscht");
                Directory.CreateDirectory(targetfolder);

                foreach (var localFile in localFiles)
                {
                    string fileName = Path.GetFileName(localFile);
                    // When the online list is empty, for example because every line was skipped,
                    // nothing is moved, so the local folder is not emptied.
                    if (referenceMibsOnline.Any())
                    {
                        // The name check is exact and case-sensitive, and it covers every file in
                        // the folder, not only *.mib files.
                        if (!referenceMibsOnline.Contains(fileName))
                        {
                            string target = Path.Combine(targetfolder, fileName);
                            target = FileHelper.GetUnusedFileName(target);
                            File.Move(localFile, target);
                            TextLog.AddMessage(100, "Mib-Datei " + localFile + " in Archiv-Verzeichnis verschoben (gelöscht).");
                        }
                    }
                }

                TextLog.AddMessage(100, "Mib-Update abgeschlossen.");
                return true;
            }
            catch (Exception ex)
            {
                TextLog.AddMessage(ex, "DownloadUpdatedMibFiles-Datei-Sync");
                ExceptionUploader.Upload(collectorVersion, LocalDefinitions.EXE_PATH, configSettings, ex, "DownloadUpdatedMibFiles-Datei-Sync");
                return false;
            }
        }

        /// <summary>
        /// Returns the listing text over FTP or HTTPS, as set in downloadMethod; any other method
        /// value gives null, which callers treat like an unreachable server. Only the HTTPS path
        /// passes the proxy settings.
        /// </summary>
        private string DownloadReferenceMibListing()
        {
            string onlineMibListing = null;
            switch (configSettings.downloadMethod)
            {
                case (byte)Definitions.DownloadMethod.Ftp:
                    onlineMibListing = Ftp.DownloadString(urls.ftpMibListingFileUrl, urls.ftpUser, urls.ftpPassword);
                    break;

                case (byte)Definitions.DownloadMethod.Https:
                    onlineMibListing = Https.DownloadString(urls.httpsMibListingFileUrl,
                        urls.httpsUser, urls.httpsPassword, configSettings.proxyAddress, configSettings.proxyUser, configSettings.proxyPassword);
                    break;
            }

            return onlineMibListing;
        }

        /// <summary>
        /// The URL is the configured base, then "/", then the file name, e.g. base/printer.mib, and
        /// the file is saved into the MIB folder; an unknown method returns false without trying.
        /// </summary>
        private bool DownloadFile(string mibFileToDownload)
        {
            switch (configSettings.downloadMethod)
            {
                case (byte)Definitions.DownloadMethod.Ftp:
                    return Ftp.DownloadFile(urls.ftpMibDownloadUrl + "/" + mibFileToDownload,
                        localMibFolder, urls.ftpUser, urls.ftpPassword);

                case (byte)Definitions.DownloadMethod.Https:
                    return Https.DownloadFile(urls.httpsMibDownloadUrl + "/" + mibFileToDownload,
                        localMibFolder, urls.httpsUser, urls.httpsPassword,
                        configSettings.proxyAddress, configSettings.proxyUser, configSettings.proxyPassword);
                default:
                    return false;
            }
        }

        //<---- Mib matching ----> //

        public Device getGeraetUeberAlias(List<SnmpQueryResult> aliasQueryResults, string ipAddress, byte datenAbfrage, SnmpAuth snmpAuth)
        {
            // A Device is always built; when no MIB matches, deviceMib is null and the Device is
            // created without one.
            string alias = SnmpBase.getCombinedAlias(aliasQueryResults);
            MibDevice deviceMib = getMibDeviceUeberAlias(aliasQueryResults);

            return new Device(ipAddress, alias, deviceMib, datenAbfrage, snmpAuth);
        }

        /// <summary>
        /// Tries four groups in order. First come MIBs with &lt;UND&gt; in their search text, which
        /// must match all answers as a whole; then quoted MIBs; then non-general MIBs; then general
        /// ones. Within a group the earliest answer that finds a match decides, and among MIBs the
        /// first in list order wins. Every hit is a deep copy, and null means no match.
        /// </summary>
        public MibDevice getMibDeviceUeberAlias(List<SnmpQueryResult> aliasQueryResults)
        {
            lock (mibDevicesListLock)
            {
                // This query is lazy and is only run by the helper below, while the lock is still
                // held.
                var deviceMibsMitOperatorImAlias = mibDevicesList.Where(d => d.snmpResponseSearchStr.Contains("<UND>"));
                MibDevice deviceMib = getMibDeviceByAliasAusOperatorMibs(aliasQueryResults, deviceMibsMitOperatorImAlias);

                if (deviceMib != null)
                    return deviceMib;

                var deviceMibsMitQuotesImAlias = mibDevicesList.Where(d => d.snmpResponseSearchStr.StartsWith("\"") && d.snmpResponseSearchStr.EndsWith("\""));

                foreach (var aliasQueryResult in aliasQueryResults)
                {
                    deviceMib = getMibDeviceByAliasMitQuotes(aliasQueryResult.value, deviceMibsMitQuotesImAlias);
                    if (deviceMib != null)
                        return deviceMib;
                }

                // Quoted MIBs are not left out here, so they can also match by plain substring
                // with their quote characters included.
                var standardMibs = mibDevicesList.Where(m => m.istAllgemein == false && !string.IsNullOrWhiteSpace(m.snmpResponseSearchStr)).ToList();

                foreach (var aliasQueryResult in aliasQueryResults)
                {
                    deviceMib = getMibDeviceByAlias(aliasQueryResult.value, standardMibs);
                    if (deviceMib != null)
                        return deviceMib;
                }

                var generalMibs = mibDevicesList.Where(m => m.istAllgemein && !string.IsNullOrWhiteSpace(m.snmpResponseSearchStr)).ToList();
                foreach (var aliasQueryResult in aliasQueryResults)
                {
                    deviceMib = getMibDeviceByAlias(aliasQueryResult.value, generalMibs);

                    if (deviceMib != null)
                        return deviceMib;
                }

                return null;
            }
        }

        /// <summary>
        /// Kann die Mib verwendet werden, deren Alias Trennzeichen (")  enthält?
        /// </summary>
        /// <returns></returns>
        private MibDevice getMibDeviceByAliasMitQuotes(string aliasQueryResult, IEnumerable<MibDevice> mibsMitQuotesImAlias)
        {
            // Each line of the search text loses its first and last character, so a line written
            // as "Model 4" inside quotes gives Model 4. That text is then looked for as a
            // case-sensitive substring of the trimmed alias. Lines shorter than two characters, or
            // blank once the ends are dropped, are skipped.
            foreach (var deviceMib in mibsMitQuotesImAlias)
            {
                string[] searchSplit = deviceMib.snmpResponseSearchStr.Split(Definitions.LF_CHAR);

                foreach (var s in searchSplit)
                {
                    var trimmed = s.Trim();
                    if (trimmed.Length < 2)
                        continue;
                    var searchTerm = trimmed.Substring(1, trimmed.Length - 2);
                    if (!string.IsNullOrWhiteSpace(searchTerm) &&
                        aliasQueryResult.Trim().Contains(searchTerm))
                        return deviceMib.getDeepCopy();
                }
            }
            return null;
        }

        /// <summary>
        /// Joins all trimmed alias answers with &lt;UND&gt; and compares the result exactly with
        /// the MIB's search text rebuilt by the same call from its trimmed parts, so spacing around
        /// &lt;UND&gt; doesn't matter. Example: search text "A &lt;UND&gt; B" gives parts A and B,
        /// and answers "A " and "B" give the same joined string, so that MIB matches.
        /// </summary>
        private MibDevice getMibDeviceByAliasAusOperatorMibs(List<SnmpQueryResult> aliasQueryResults, IEnumerable<MibDevice> mibsMitOperatorImAlias)
        {
            string aliasquery = StringHelper.appendWithSeparator(string.Empty, aliasQueryResults.Select(q => q.value.Trim()), "<UND>");

            foreach (var deviceMib in mibsMitOperatorImAlias)
            {
                // RemoveEmptyEntries drops only parts that are truly empty, such as the one
                // between two adjacent <UND>; parts holding only spaces stay and trim to empty.
                string[] searchSplit = deviceMib.snmpResponseSearchStr.Split(new string[] { "<UND>" }, StringSplitOptions.RemoveEmptyEntries);

                if (string.Equals(StringHelper.appendWithSeparator(string.Empty, searchSplit.Select(t => t.Trim()), "<UND>"), aliasquery))
                    return deviceMib.getDeepCopy();
            }

            return null;
        }

        /// <summary>
        /// Blank answers never match; otherwise the first matching MIB from getFirstMibDeviceInList
        /// is copied before it is returned.
        /// </summary>
        private MibDevice getMibDeviceByAlias(string aliasQueryResult, IEnumerable<MibDevice> mibs)
        {
            if (string.IsNullOrWhiteSpace(aliasQueryResult))
                return null;

            MibDevice deviceMib = null;

            if (mibs.Any())
                deviceMib = getFirstMibDeviceInList(aliasQueryResult, mibs);

            if (deviceMib != null)
                return deviceMib.getDeepCopy();

            return null;
        }

        /// <summary>
        /// Returns the stored instance rather than a copy, so callers copy it before handing it
        /// out. Every non-blank line of a MIB's search text is trimmed and tested as a
        /// case-sensitive substring of the trimmed device name; e.g. the line Model 4 also matches
        /// the name Vendor Model 400.
        /// </summary>
        private MibDevice getFirstMibDeviceInList(string queriedDeviceName, IEnumerable<MibDevice> mibs)
        {
            foreach (MibDevice deviceMib in mibs)
            {
                string[] searchSplit = deviceMib.snmpResponseSearchStr.Split(Definitions.LF_CHAR);

                foreach (var s in searchSplit)
                {
                    if (!string.IsNullOrWhiteSpace(s) && queriedDeviceName.Trim().Contains(s.Trim()))
                        return deviceMib;
                }
            }

            return null;
        }
    }
}
