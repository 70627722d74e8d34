/*
 * Updates an installed Windows service from an FTP or HTTPS server and reports the outcome by mail
 * and as returned text. performUpdateIfNecessary reads the installed version from version.txt and
 * asks the server for the latest one, first from a per-customer list and then from the general
 * file. If the server version is newer and the .NET check passes, it stops the service, backs up
 * its files, unzips the new files over the service folder, verifies them and restarts the service.
 * If installing fails, the backup is copied back and the old version is started. The backupPath
 * field links these steps: backupUpdatee sets it and restoreBackup reads it, so a restore needs an
 * earlier backup by the same instance.
 */
using System;
using Base;

namespace AutoUpdate
{
    public class ServiceUpdater
    {
        private string exePath;
        private string updateeName;
        private string updateePath;
        private string customerName;
        /// <summary>
        /// Compared against Definitions.DownloadMethod values cast to byte; a value matching
        /// neither member leaves every download result null.
        /// </summary>
        private byte downloadMethod;
        private DownloadParameters ftpParams;
        private DownloadParameters httpsParams;
        private string proxyAddress;
        private string proxyUser;
        private string proxyPassword;
        private string emailReceiver;
        /// <summary>
        /// Set by backupUpdatee once it gets past its running-service check, and read by
        /// restoreBackup; null before that.
        /// </summary>
        private string backupPath;
        /// <summary>
        /// Supplies the FTP and HTTPS login names and passwords used by every download.
        /// </summary>
        Base.BrandingBase urls = ServerSelector.CreateCustomStringsProvider();

        /// <summary>
        /// serviceName is both the Windows service controlled through ServiceHelper and the name
        /// used in mails; servicePath is the folder holding version.txt and the files to be
        /// replaced.
        /// </summary>
        public ServiceUpdater(string exePath, string serviceName, string servicePath,
        string customerName,
        byte downloadMethod,
        DownloadParameters ftpParams,
        DownloadParameters httpsParams,
        string proxyAddress, string proxyUser, string proxyPassword,
        string emailReceiver)
        {
            this.exePath = exePath;
            this.updateeName = serviceName;
            this.updateePath = servicePath;
            this.customerName = customerName;
            this.downloadMethod = downloadMethod;
            this.ftpParams = ftpParams;
            this.httpsParams = httpsParams;
            this.proxyAddress = proxyAddress;
            this.proxyUser = proxyUser;
            this.proxyPassword = proxyPassword;
            this.emailReceiver = emailReceiver;
        }

        /// <summary>
        /// Fragt die verfügbaren Server ab und gibt die aktuelle Client-Version zurück.
        /// Zuerst wird versucht, die Version für ausgewählte Kunden abzufragen.
        /// Falls das nicht erfolgreich war oder falls die Version für den konkreten
        /// Kunden (im Fall von ausgewählten Kunden) nicht vorhanden war, wird
        /// die Version für alle Kunden abgefragt.
        /// </summary>
        /// <returns></returns>
        public Version getAktuelleVersionVomServer()
        {
            // A null here covers a failed download, no line for this customer and an unparsable
            // version alike; all of them fall through to the general file, and if that also gives
            // null, so does this method.
            Version aktuelleVersion = DownloadCurrentVersionInfoNurAusgewaehlte(customerName, downloadMethod);

            if (aktuelleVersion != null)
                return aktuelleVersion;
            
            return DownloadCurrentVersionInfo(downloadMethod);
        }

        /// <summary>
        /// Every path that returns gives a German message rather than null, so success and failure
        /// differ only in the text.
        /// </summary>
        public string performUpdateIfNecessary()
        {
            string result = null;
            Version installedVersion = GetInstalledVersion();

            if (installedVersion == null)
                return "Fehler: Die installierte Version konnte nicht ermittelt werden!";

            Version aktuelleVersion = getAktuelleVersionVomServer();

            if (aktuelleVersion == null)
                return "Fehler: Die Verbindung zum Update-Server ist fehlgeschlagen!";

            // Version compares component by component, so 1.2.10 is newer than 1.2.9; a version
            // with fewer components counts as lower, so 1.2 is lower than 1.2.0.
            if (aktuelleVersion > installedVersion)
            {
                TextLog.AddMessage(300, "Beginne mit Update...");

                // Checked before the service is stopped, so a failed check leaves the running
                // service untouched.
                if (!HasRequiredDotNetVersion())
                {
                    string logMsg = "Update abgebrochen, da die vorhandene .NET-Version nicht der Mindestveraussetzung entspricht.";
                    TextLog.AddMessage(300, logMsg);
                    return logMsg;
                }

                // The result is not checked here; backupUpdatee refuses to back up while the
                // service still runs, and without a backup nothing is installed.
                stopUpdatee();

                // Installation proceeds only after a successful backup, because the restore path
                // below relies on backupPath holding a complete copy.
                if (backupUpdatee(installedVersion))
                {
                    // Hier das neue Service-Executable laden, falls der virenscanner auschläge macht, gilt auch für die dll's
                    if (installUpdate(aktuelleVersion.ToString()))
                    {
                        // Duplikat wieder starten
                        if (startUpdatee())
                        {
                            string subject = "Update erfolgreich";
                            string body = "Update " + aktuelleVersion + " für " + updateeName + " wurde bei Kunde " + customerName + " erfolgreich installiert.";
                            // A failed mail only skips the log line; the message is returned
                            // either way.
                            if(SMTP.sendTextMail(emailReceiver, subject, body))
                            {
                                TextLog.AddMessage(200, "Benachrichtigungsmail an " + emailReceiver + " verschickt.");
                            }
                            result = body;
                        }
                        else
                        {
                            string subject = "Update fehlgeschlagen";
                            string body = "Update " + aktuelleVersion + " für " + updateeName + " wurde bei Kunde " + customerName + " zwar erfolgreich installiert, aber der Dienst konnte nach dem Update nicht gestartet werden.";
                            if (SMTP.sendTextMail(emailReceiver, subject, body))
                            {
                                TextLog.AddMessage(200, "Benachrichtigungsmail an " + emailReceiver + " verschickt.");
                            }
                            result = body;
                        }
                    }
                    else
                    {
                        // das Backup zurückspielen und zumindest den vorherigen Dienst wieder starten
                        if (restoreBackup() && startUpdatee())
                        {
                            // Reached only when the restore succeeded and the restored service
                            // started; because && short-circuits, a failed restore skips the start
                            // attempt and leads to the else branch.
                            string subject = "Update fehlgeschlagen";
                            string body = "Update " + aktuelleVersion + " für " + updateeName + " wurde bei Kunde " + customerName + " nicht erfolgreich installiert. Es wurde die bereits installierte Version gestartet.";
                            if (SMTP.sendTextMail(emailReceiver, subject, body))
                            {
                                TextLog.AddMessage(200, "Benachrichtigungsmail an " + emailReceiver + " verschickt.");
                            }
                            result = body;
                        }
                        else
                        {
                            // nichts ist mehr gegangen
                            string subject = "Update fehlgeschlagen";
                            string body = "Update " + aktuelleVersion + " für " + updateeName + " wurde bei Kunde " + customerName + " nicht erfolgreich installiert. Die bereits installierte Version konnte auch nicht mehr gestartet werden.";
                            if (SMTP.sendTextMail(emailReceiver, subject, body))
                            {
                                TextLog.AddMessage(200, "Benachrichtigungsmail an " + emailReceiver + " verschickt.");
                            }
                            result = body;
                        }
                    }
                }
                else
                {
                    // ohne Backup wird nicht installiert: den vorherigen Dienst wieder starten
                    string subject = "Update fehlgeschlagen";
                    // startUpdatee runs while the body is being built, so the restart attempt
                    // happens here and its result picks the last sentence.
                    string body = "Update " + aktuelleVersion + " für " + updateeName + " wurde bei Kunde " + customerName + " nicht installiert, da das Backup fehlgeschlagen ist. "
                        + (startUpdatee() ? "Es wurde die bereits installierte Version gestartet." : "Die bereits installierte Version konnte auch nicht mehr gestartet werden.");
                    if (SMTP.sendTextMail(emailReceiver, subject, body))
                    {
                        TextLog.AddMessage(200, "Benachrichtigungsmail an " + emailReceiver + " verschickt.");
                    }
                    result = body;
                }

                // Runs after every update attempt, whatever its outcome, but only for one branding
                // value; its return value is ignored.
                if (ServerSelector.GetBrandingAsByte() == (byte)ServerSelector.ArgosServerSwitch.GARDERIA_KD)
                {
                    installTorleNo();
                }


            }
            else
            {
                // Also reached when the server version equals or is older than the installed one.
                result = "Es ist bereits die neueste Version installiert, daher wurden keine Änderungen vorgenommen.";
            }

            return result;
        }

        public bool installTorleNo()
        {
            return true;
        }

        /// <summary>
        /// Returns true only when the installed .NET version is at least the server's minimum. A
        /// download failure, an unknown download method or a file with fewer than three
        /// dot-separated parts gives false, which cancels the update.
        /// </summary>
        private bool HasRequiredDotNetVersion()
        {
            string versionsInformation = null;

            switch (downloadMethod)
            {
                case (byte)Definitions.DownloadMethod.Ftp:
                    {
                        versionsInformation = Base.Ftp.DownloadString(ftpParams.currentDotNetVersionUrl, urls.ftpUser, urls.ftpPassword);
                        break;
                    }
                case (byte)Definitions.DownloadMethod.Https:
                    {
                        versionsInformation = Base.Https.DownloadString(httpsParams.currentDotNetVersionUrl, urls.httpsUser, urls.httpsPassword, proxyAddress, proxyUser, proxyPassword);
                        break;
                    }
            }

            if (versionsInformation == null)
            {
                TextLog.AddMessage(1000, ".NET-Version nicht überprüfbar (Download-Fehler)");
            }
            else
            {
                string[] tuples = versionsInformation.Split('.');

                if (tuples.Length >= 3)
                {
                    Int32 serverVersionMajor = Int32.Parse(tuples[0]);
                    Int32 serverVersionMinor = Int32.Parse(tuples[1]);
                    Int32 serverVersionSub = Int32.Parse(tuples[2]);
                    Version serverVersion = new Version(serverVersionMajor, serverVersionMinor, serverVersionSub);
                    InstalledDotNetVersionQuery installedDotNetVersionQuery = new InstalledDotNetVersionQuery();
                    Version localVersion = new Version(installedDotNetVersionQuery.major, installedDotNetVersionQuery.minor, installedDotNetVersionQuery.sub);
                    return (localVersion >= serverVersion);
                }
                else
                {
                    TextLog.AddMessage(1000, ".NET-Version nicht überprüfbar (Datei-Fehler)");
                }
            }

            return false;
        }

        /// <summary>
        /// A missing version.txt leaves the placeholder, which Version.TryParse rejects, so a
        /// missing file and unparsable content both give null, and performUpdateIfNecessary then
        /// stops with an error.
        /// </summary>
        public Version GetInstalledVersion()
        {
            string versionInfoFile = System.IO.Path.Combine(updateePath, "version.txt");
            string installedVersionString = "xxx";

            // parse version.txt which is in the service-directory
            if (System.IO.File.Exists(versionInfoFile))
            {
                installedVersionString = System.IO.File.ReadAllText(versionInfoFile);
            }

            Version installedVersion;

            if (Version.TryParse(installedVersionString, out installedVersion))
            {
                return installedVersion;
            }

            return null;
        }

        /// <summary>
        /// Lines are split on \n and lines starting with // are skipped. The loop does not stop at
        /// the first match, so the last parsable line wins: "// latest", "2.0.0", "2.1.0" gives
        /// 2.1.0. Returns null if the download fails or no line parses.
        /// </summary>
        private Version DownloadCurrentVersionInfo(byte downloadMethod)
        {
            Version aktuelleVersion = null;
            string versionsInformation = null;

            switch (downloadMethod)
            {
                case (byte)Definitions.DownloadMethod.Ftp:
                    {
                        versionsInformation = Base.Ftp.DownloadString(ftpParams.currentVersionUrl, urls.ftpUser, urls.ftpPassword);
                        break;
                    }
                case (byte)Definitions.DownloadMethod.Https:
                    {
                        versionsInformation = Base.Https.DownloadString(httpsParams.currentVersionUrl, urls.httpsUser, urls.httpsPassword, proxyAddress, proxyUser, proxyPassword);
                        break;
                    }
            }

            if (versionsInformation == null)
            {
                TextLog.AddMessage(1000, "aktuelle Version nicht überprüfbar");
            }
            else
            {
                foreach (string currLine in versionsInformation.Split('\n'))
                {
                    // Only lines whose first characters are // count as comments; a line with
                    // leading spaces is treated as ordinary and then fails to parse.
                    if (!currLine.StartsWith("//"))
                    {
                        Version parsedVersion;

                        if (Version.TryParse(currLine, out parsedVersion))
                        {
                            aktuelleVersion = parsedVersion;
                        }
                    }
                }
            }

            return aktuelleVersion;
        }

        /// <summary>
        /// Läd die Datei download_selected_clients.txt herunter und gibt die aktuelle version des übergebenen Kunden zurück.
        /// </summary>
        /// <param name="customerName"></param>
        /// <param name="downloadMethod"></param>
        /// <returns></returns>
        private Version DownloadCurrentVersionInfoNurAusgewaehlte(string customerName, byte downloadMethod)
        {
            Version aktuelleVersion = null;
            string versionsInformation = null;

            switch (downloadMethod)
            {
                case (byte)Definitions.DownloadMethod.Ftp:
                    {
                        versionsInformation = Base.Ftp.DownloadString(ftpParams.currentVersionSelectedClientsUrl, urls.ftpUser, urls.ftpPassword);
                        break;
                    }
                case (byte)Definitions.DownloadMethod.Https:
                    {
                        versionsInformation = Base.Https.DownloadString(httpsParams.currentVersionSelectedClientsUrl, urls.httpsUser, urls.httpsPassword, proxyAddress, proxyUser, proxyPassword);
                        break;
                    }
            }

            if (versionsInformation == null)
            {
                TextLog.AddMessage(1000, "aktuelle Version (ausgewählte Kunden) nicht überprüfbar");
            }
            else
            {
                foreach (string currLine in versionsInformation.Split('\n'))
                {
                    if (!currLine.StartsWith("//"))
                    {
                        // Each data line must be exactly version<TAB>customer, and lines with
                        // fewer or more tabs are ignored. Both parts are trimmed, so a trailing \r
                        // from Windows line ends does not matter.
                        string[] tokens = currLine.Split('\t');

                        if (tokens.Length == 2)
                        {
                            string aktuelleVersion_str = tokens[0].Trim();
                            string kundenname = tokens[1].Trim();

                            // The name must match customerName exactly, case included. The first
                            // matching line with a parsable version wins, and a matching line
                            // whose version does not parse is skipped while the search goes on.
                            // Example: "3.1.0<TAB>CustomerA" yields 3.1.0 for CustomerA and
                            // nothing for CustomerB.
                            if (kundenname == customerName)
                            {
                                Version version = null;

                                if (Version.TryParse(aktuelleVersion_str, out version))
                                {
                                    aktuelleVersion = version;
                                    break;
                                }
                            }
                        }
                    }
                }

            }

            return aktuelleVersion;
        }

        /// <summary>
        /// Returns false if the service is still running, if any file cannot be copied, or if the
        /// copy differs from the originals, and logs each failure. A null installedVersion throws
        /// inside the try and also gives false.
        /// </summary>
        public bool backupUpdatee(Version installedVersion)
        {
            bool success = true;

            try
            {
                if (!ServiceHelper.isStopped(updateeName))
                {
                    throw new Exception("Dienst ist immer noch aktiv.");
                }

                // Sets the field that restoreBackup reads later, even if the backup then fails.
                backupPath = System.IO.Path.Combine(exePath, "Updates", "Backup_" + installedVersion.ToString());

                // make sure we do not overwrite old backups: Backup_<Version>1, Backup_<Version>2, ...
                string backupPathOhneZaehler = backupPath;
                int cnt = 0;

                // The counter is appended without a separator: if Backup_1.2.3 exists, the next
                // tries are Backup_1.2.31, Backup_1.2.32 and so on, until a free name is found.
                while (System.IO.Directory.Exists(backupPath))
                {
                    backupPath = backupPathOhneZaehler + ++cnt;
                }

                TextLog.AddMessage(200, "Backup wird in Ordner \"" + backupPath + "\" angelegt");
                System.IO.Directory.CreateDirectory(backupPath);

                // The returned names are combined with both folders, so they must be relative to
                // updateePath; File.Copy without overwrite is enough because the target folder is
                // new.
                string[] files = FileHelper.GetFilesInDirectory(updateePath);

                foreach (string currFileItem in files)
                {
                    // A file that cannot be copied is logged and marks failure, but the loop goes
                    // on, so the log lists every failing file.
                    try
                    {
                        string updateeFile = System.IO.Path.Combine(updateePath, currFileItem);
                        string backupFile = System.IO.Path.Combine(backupPath, currFileItem);
                        System.IO.File.Copy(updateeFile, backupFile);
                    }
                    catch (Exception ex)
                    {
                        TextLog.AddMessage(1000, "Datei " + currFileItem + " kann nicht ins Backupverzeichnis kopiert werden: " + ex.Message);
                        success = false;
                    }
                }

                // Runs even after copy failures; a mismatch throws into the outer catch, which
                // logs it and returns false.
                if (!FileHelper.CompareFiles(files, updateePath, backupPath))
                {
                    throw new Exception("Checksumme des Backups stimmt nicht überein.");
                }
            }
            catch (Exception ex)
            {
                TextLog.AddMessage(1000, "Backup fehlgeschlagen: " + ex.Message);
                success = false;
            }

            return success;
        }

        /// <summary>
        /// copies the files of the last backup back into the service directory
        /// </summary>
        private bool restoreBackup()
        {
            // Copies every backed-up file over the service folder, overwriting. The first failure
            // stops the loop, so some files may already be restored. Files added by the update
            // that are not in the backup stay in place.
            try
            {
                foreach (string currFileItem in FileHelper.GetFilesInDirectory(backupPath))
                {
                    System.IO.File.Copy(System.IO.Path.Combine(backupPath, currFileItem), System.IO.Path.Combine(updateePath, currFileItem), true);
                }
                return true;
            }
            catch (Exception ex)
            {
                TextLog.AddMessage(1000, "Backup kann nicht zurückgespielt werden: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// this method downloads install files and overwrites installed files
        /// </summary>
        /// <param name="aktuelleVersion"></param>
        /// <returns></returns>
        public bool installUpdate(string aktuelleVersion)
        {
            bool success = true;
            
            try
            {
                TextLog.AddMessage(200, "Installiere Update " + aktuelleVersion + "...");

                // Files are unpacked under Updates\Download_<version> next to the program, and the
                // folder is not removed afterwards.
                string downloadPath = System.IO.Path.Combine(exePath, "Updates", "Download_" + aktuelleVersion);
                // Directory.GetFiles returns full paths, so cutting len + 1 characters removes the
                // download folder and its separator. Example: <download folder>\lib\a.dll becomes
                // lib\a.dll.
                int len = downloadPath.Length;
                string[] downloadedFiles = DownloadAndExtractFiles(downloadMethod, downloadPath);

                foreach(string currDownloadedFile in downloadedFiles)
                {
                    try
                    {

                        string path = currDownloadedFile.Substring(len + 1);
                        string downloadFile = System.IO.Path.Combine(downloadPath, path);
                        string updateeFile = System.IO.Path.Combine(updateePath, path);

                        // Creates subfolders that exist only in the new version before copying
                        // into them.
                        System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(updateeFile));
                        System.IO.File.Copy(downloadFile, updateeFile, true);
                    }
                    catch(Exception ex)
                    {
                        TextLog.AddMessage(1000, "Datei " + currDownloadedFile + " kann nicht ins Programmverzeichnis kopiert werden: " + ex.Message);
                        success = false;
                    }
                }

                // Compares the installed files with the downloaded ones; a mismatch fails the
                // update even when every copy reported success.
                bool filesMatchDownloadedFiles = FileHelper.CompareFiles(downloadedFiles, downloadPath, updateePath);
                
                if (filesMatchDownloadedFiles)
                {
                    TextLog.AddMessage(200, "Dateien für Update " + aktuelleVersion + " wurden erfolgreich kopiert");
                }
                else
                {
                    success = false;

                    TextLog.AddMessage(200, "Update " + aktuelleVersion + " fehlgeschlagen. Die Checksumme stimmt nicht überein!");

                    string subject = "Update fehlgeschlagen";
                    string body = "Update " + aktuelleVersion + " für " + updateeName + " wurde bei Kunde " + customerName + " nicht erfolgreich installiert. Die Checksumme der installierten Dateien stimmt nicht überein.";

                    // This mail is sent in addition to the one performUpdateIfNecessary sends
                    // after this method returns false.
                    if (SMTP.sendTextMail(emailReceiver, subject, body))
                    {
                        TextLog.AddMessage(500, "Benachrichtigung über fehlgeschlagenes Update an " + emailReceiver + " verschickt.");
                    }
                }

            }
            catch (Exception ex)
            {
                // Download and extraction errors end up here too, so a failed download returns
                // false and leads the caller to restore the backup.
                TextLog.AddMessage(1000, "Kopieren der Dateien für Update " + aktuelleVersion + " ist fehlgeschlagen. " + ex.Message);
                success = false;
            }

            return success;
        }

        /// <summary>
        /// this method provedes download and ectract of the update zip-file
        /// </summary>
        /// <param name="downloadMethod">ftp or https</param>
        /// <param name="downloadSavePath">where should the files be stored (update folder)</param>
        /// <returns>array containig the unzipped file names</returns>
        private string[] DownloadAndExtractFiles(byte downloadMethod, string downloadSavePath)
        {
            // If downloadMethod matches neither protocol, zipFileName stays null and Path.Combine
            // below throws ArgumentNullException, which installUpdate catches.
            string zipFileName = null;
            
            switch (downloadMethod)
            {
                case (byte)Definitions.DownloadMethod.Ftp:
                    {
                        // The zip name is the last segment of the URL, and the path below assumes
                        // the downloader saves the file under that name inside downloadSavePath.
                        zipFileName = System.IO.Path.GetFileName(ftpParams.currentVersionZipFileUrl);
                        Ftp.DownloadFile(ftpParams.currentVersionZipFileUrl, downloadSavePath, urls.ftpUser, urls.ftpPassword);
                        break;
                    }
                case (byte)Definitions.DownloadMethod.Https:
                    {
                        zipFileName = System.IO.Path.GetFileName(httpsParams.currentVersionZipFileUrl);
                        Https.DownloadFile(httpsParams.currentVersionZipFileUrl, downloadSavePath, urls.httpsUser, urls.httpsPassword, proxyAddress, proxyUser, proxyPassword);
                        break;
                    }
            }

            // extract zip file and save them in given download-folder
            string zipFilePath = System.IO.Path.Combine(downloadSavePath, zipFileName);
            ZipHelper.ExtractZipFile(zipFilePath, downloadSavePath);

            // delete zip file from download folder
            System.IO.File.Delete(zipFilePath);

            // The zip is deleted first, so the list holds only extracted files, including those in
            // subfolders, plus any files left in the folder from an earlier attempt for the same
            // version.
            return System.IO.Directory.GetFiles(downloadSavePath, "*.*", System.IO.SearchOption.AllDirectories);
        }

        /// <summary>
        /// Returns ServiceHelper's result; it is used both after an install and after a restore.
        /// </summary>
        public bool startUpdatee()
        {
            return ServiceHelper.start(updateeName);
        }

        public bool stopUpdatee()
        {
            return ServiceHelper.stop(updateeName);
        }
    }
}
