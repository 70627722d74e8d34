using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using AutoUpdate;
using Base;
using MimeKit;
using NLog;
using NLog.Config;
using NLog.Targets;
using Xunit;
using ZalteTec;
using ZalteTec.Upload;

namespace Tests
{
    /// <summary>
    /// The collector's transfers against the vendor stand-in of stubs/vendor (run stubs/vendor/setup.sh
    /// first): the uploads over HTTPS (uploadMethod 1) and e-mail (uploadMethod 0, through
    /// SMTP.setCustom to the local SMTP server), the MIB sync and the update version check over FTP
    /// (downloadMethod 0) and HTTPS (downloadMethod 1).
    /// Vendor content owned here (written by the test, restored or removed when it ends; other test
    /// classes must not write these while this class runs):
    ///   VENDOR_ROOT/mibListing.txt and VENDOR_ROOT/Mibs/tt&lt;id&gt;-*.mib (the MIB tests),
    ///   VENDOR_ROOT/ArgosManagerUpdates/V3/aktuelleVersion.txt and aktuelleVersionNurAusgewaehlte.txt
    ///   (the version tests; the collector's updater reads the manager's files).
    /// Uploads and mails are told apart by a customer name of their own ("TransferTests-&lt;id&gt;").
    /// </summary>
    public class TransferTests
    {
        /// <summary>
        /// Each directory can be set by an environment variable; the path after ?? applies only
        /// when the variable is unset.
        /// </summary>
        private static readonly string VendorRoot = Environment.GetEnvironmentVariable("VENDOR_ROOT") ?? "/tmp/vendor/www";
        internal static readonly string UploadDir = Environment.GetEnvironmentVariable("UPLOAD_DIR") ?? "/tmp/vendor/uploads";
        internal static readonly string MailDir = Environment.GetEnvironmentVariable("MAIL_DIR") ?? "/tmp/vendor/mails";
        /// <summary>
        /// Every payload starts with this prefix as its first tab-separated field, and the
        /// assertions compare it literally.
        /// </summary>
        private const string FhGuid = "D86396E7-0D7D";
        private static readonly Version CollectorVersion = new Version(3, 1, 4, 1);
        /// <summary>
        /// Payload dates and decimals are compared in de-DE form, e.g. 2.5 seconds as "2,5" and 5
        /// March 2016 as "05.03.2016".
        /// </summary>
        private static readonly CultureInfo De = new CultureInfo("de-DE");

        private readonly string folder = TestEnvironment.NewFolder("transfer");
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own eight hex
        /// characters and its own folder. FindUpload and FindMail tell uploads and mails apart by
        /// this id, and MIB file names carry it too.
        /// </summary>
        private readonly string id = Guid.NewGuid().ToString("N").Substring(0, 8);

        /// <summary>
        /// downloadMethod defaults to 1 (HTTPS). The customer name carries the id that FindUpload
        /// and FindMail search for.
        /// </summary>
        private MelveNiaSettings.Content Settings(byte uploadMethod, byte downloadMethod = 1)
        {
            return new MelveNiaSettings.Content { kundenName = "TransferTests-" + id, uploadMethod = uploadMethod, downloadMethod = downloadMethod };
        }

        /// <summary>
        /// E-mail transport as ServiceFlowControl sets it up from the settings.
        /// </summary>
        private static void UseLocalSmtp(MelveNiaSettings.Content cfg)
        {
            cfg.smtpMailSender = "kunde@customer.example";
            cfg.smtpServer = "127.0.0.1";
            cfg.smtpPort = 2525;
            cfg.smtpSSL = false;
            cfg.smtpCheckCertificate = false;
            SMTP.Reset();
            // smtpUser and smtpPassword stay as Settings left them. The local server is reached
            // without SSL and without a certificate check.
            SMTP.setCustom(cfg.smtpMailSender, cfg.smtpServer, cfg.smtpUser, cfg.smtpPassword, cfg.smtpPort, cfg.smtpSSL, cfg.smtpCheckCertificate);
        }

        // ---- uploads ----

        [Fact]
        public void CollectedDeviceDataGoOverHttpsAsOneZip()
        {
            MelveNiaSettings.Content cfg = Settings(1);
            UploadManager manager = new UploadManager(CollectorVersion, folder);
            manager.SetConfigFile(cfg);
            DateTime queried = new DateTime(2026, 12, 1, 10, 30, 0);
            MibValue counter = new MibValue { name = "Gesamtzähler", reportFaktor = 1.5 };
            manager.AddToCumulativeUpload(new DeviceQueryUpload("SN-4711", "127.0.0.2", "Example|Office Printer 400", new DateTime(2016, 3, 5, 14, 7, 9),
                "Office Printer 400", queried, new List<ValueQueryUpload> { new ValueQueryUpload("123456", counter, null) }));
            // The serial is blank and there is no date; the payload's serial field then reads
            // "unbekannt".
            manager.AddToCumulativeUpload(new DeviceQueryUpload(" ", "127.0.0.3", "Example|Office Printer 400", null, "Office Printer 400", queried, new List<ValueQueryUpload>()));

            // Both devices added before this call go out as one zip, one entry per device,
            // numbered from 1.
            manager.UploadCollectedData();

            var upload = FindUpload(cfg.kundenName);
            Assert.EndsWith("_deviceQueryUpload.data", upload.Item1);
            Assert.Equal(new[] { "deviceQueryUpload1.mirelorData", "deviceQueryUpload2.mirelorData" }, upload.Item2.Keys.OrderBy(k => k));
            // The date 2016-03-05 14:07:09 appears as "05.03.2016 14:07:09" and reportFaktor 1.5
            // as "1,5". Every line ends in CRLF.
            Assert.Equal(FhGuid + "\t" + cfg.kundenName + "\t3.1.4.1\t127.0.0.2\tSN-4711\tExample|Office Printer 400\t05.03.2016 14:07:09\tOffice Printer 400\t"
                + queried.ToString(De) + "\r\n"
                + "123456\tGesamtzähler\t0\t0\t\t0\t\t0\t\t0\t0\tFalse\tFalse\t1,5\t\t\t\tFalse\tFalse\t\r\n",
                upload.Item2["deviceQueryUpload1.mirelorData"]);
            Assert.StartsWith(FhGuid + "\t" + cfg.kundenName + "\t3.1.4.1\t127.0.0.3\tunbekannt\t", upload.Item2["deviceQueryUpload2.mirelorData"]);
        }

        [Fact]
        public void SnmpWalkGoesByMail()
        {
            MelveNiaSettings.Content cfg = Settings(0);
            UseLocalSmtp(cfg);
            UploadManager manager = new UploadManager(CollectorVersion, folder);
            manager.SetConfigFile(cfg);
            DateTime walked = new DateTime(2026, 12, 2, 8, 0, 0);
            // dauer of 2.5 s appears as "2,5". The "2" after it in the header equals the number of
            // walk lines added below.
            SnmpWalk walk = new SnmpWalk("127.0.0.2", "SN-4711", walked, "Office Printer 400") { dauer = TimeSpan.FromSeconds(2.5) };
            walk.walkLines.Add(new SnmpWalk.QueryResult { oid = "1.3.6.1.2.1.1.1.0", type = "OctetString", value = "Office Printer 400" });
            // A null value of type Abfragefehler comes out as "Nicht verfügbar".
            walk.walkLines.Add(new SnmpWalk.QueryResult { oid = "1.3.6.1.2.1.43.10.2.1.4.1.1", type = "Abfragefehler", value = null });

            manager.UploadSnmpWalk(walk);

            var mail = FindMail(cfg.kundenName);
            Assert.Equal("Walk", mail.Item1.Subject);
            Assert.Equal("kunde@customer.example", mail.Item1.From.Mailboxes.Single().Address);
            Assert.Equal("collector@vendor.example", mail.Item1.To.Mailboxes.Single().Address);
            Assert.Equal("walkUpload.data", mail.Item1.Attachments.Single().ContentDisposition.FileName);
            Assert.Equal(FhGuid + "\t" + cfg.kundenName + "\t3.1.4.1\t127.0.0.2\tSN-4711\tOffice Printer 400\t" + walked.ToString(De) + "\t2,5\t2\r\n"
                + "1.3.6.1.2.1.1.1.0\tOctetString\tOffice Printer 400\r\n"
                + "1.3.6.1.2.1.43.10.2.1.4.1.1\tAbfragefehler\tNicht verfügbar\r\n",
                mail.Item2["walk1.mirelorData"]);
        }

        [Fact]
        public void HeartbeatGoesOverHttpsWithTheSettingsSummary()
        {
            MelveNiaSettings.Content cfg = Settings(1);
            // A range "a-b" is shown as "a bis b", and several ranges are joined with "<NL>".
            // scanStunde 7 and scanMinute 5 give "07:05 Uhr".
            cfg.ipRanges.Add(new IpRange("10.0.0.1-10.0.0.3"));
            cfg.ipRanges.Add(new IpRange("printer-01.local"));
            cfg.scanStunde = 7;
            cfg.scanMinute = 5;

            Assert.True(HeartbeatUploader.Upload(CollectorVersion, folder, cfg, true));

            var upload = FindUpload(cfg.kundenName);
            Assert.EndsWith("_heartbeatUpload.data", upload.Item1);
            string[] f = upload.Item2["heartbeat.mirelorData"].Split('\t');
            // There are 15 fields: f[0..3] are the header, f[4] is not checked, f[5..13] are the
            // settings summary and f[14] is the send time.
            Assert.Equal(15, f.Length);
            Assert.Equal(new[] { FhGuid, cfg.kundenName, "3.1.4.1", Environment.MachineName }, f.Take(4));
            Assert.Equal(new[] { "False", "10.0.0.1 bis 10.0.0.3<NL>printer-01.local", "07:05 Uhr", "1", "ohne Proxy", "True", "True", "Https", "True" },
                f.Skip(5).Take(9));
            AssertNow(f[14]);
        }

        [Fact]
        public void LogGoesByMail()
        {
            MelveNiaSettings.Content cfg = Settings(0);
            UseLocalSmtp(cfg);
            // The target must exist before the message is written. Flush puts the line into the
            // file before UploadLog reads it.
            EnsureLogFile();
            TextLog.AddMessage(200, "Logzeile " + cfg.kundenName);
            LogManager.Flush();
            UploadManager manager = new UploadManager(CollectorVersion, folder);
            manager.SetConfigFile(cfg);

            manager.UploadLog();

            var mail = FindMail(cfg.kundenName);
            Assert.Equal("Log", mail.Item1.Subject);
            Assert.Equal("logUpload.data", mail.Item1.Attachments.Single().ContentDisposition.FileName);
            string[] f = mail.Item2["logUpload.mirelorData"].Split('\t');
            Assert.Equal(new[] { FhGuid, cfg.kundenName, "3.1.4.1" }, f.Take(3));
            AssertNow(f[3]);
            // The layout of EnsureLogFile gives "INFO <message>"; the log's lines are joined with
            // "<NL>".
            Assert.Contains("INFO Logzeile " + cfg.kundenName + "<NL>", f[4]);
        }

        [Fact]
        public void MailTakesEveryListedAttachmentAndHtmlWithoutLinkedResource()
        {
            UseLocalSmtp(Settings(0));
            string a = Path.Combine(folder, "a.txt"), b = Path.Combine(folder, "b.txt");
            File.WriteAllText(a, "A");
            File.WriteAllText(b, "B");

            // Attachments are one string separated by "; ", and both must arrive in the order
            // given.
            Assert.True(SMTP.sendTextMail("collector@vendor.example", "Anhang " + id, "Text", a + "; " + b));
            // The cast picks the overload without a linked resource.
            Assert.True(SMTP.sendHtmlMail("collector@vendor.example", "Html " + id, "<p>Html</p>", (System.Net.Mail.LinkedResource)null, null));

            List<MimeMessage> mails = new DirectoryInfo(MailDir).GetFiles("*.eml").Select(f => MimeMessage.Load(f.FullName)).ToList();
            Assert.Equal(new[] { "a.txt", "b.txt" }, mails.Single(m => m.Subject == "Anhang " + id).Attachments.Select(p => p.ContentDisposition.FileName));
            Assert.Equal("<p>Html</p>", mails.Single(m => m.Subject == "Html " + id).HtmlBody);
        }

        [Fact]
        public void ExceptionReportGoesOverHttps()
        {
            MelveNiaSettings.Content cfg = Settings(1);
            Exception exc;
            // The exception is thrown and caught so that it carries a stack trace naming this
            // method, which f[5] checks.
            try { throw new InvalidOperationException("Testfehler " + id); }
            catch (Exception e) { exc = e; }

            Assert.True(ExceptionUploader.Upload(CollectorVersion, folder, cfg, exc, "Hinweis"));

            var upload = FindUpload(cfg.kundenName);
            Assert.EndsWith("_exceptionUpload.data", upload.Item1);
            string[] f = upload.Item2["exception.mirelorData"].Split('\t');
            // The seven fields are the header f[0..2], the time f[3], the message f[4], the stack
            // trace f[5] and the note f[6].
            Assert.Equal(7, f.Length);
            AssertNow(f[3]);
            Assert.Equal("Testfehler " + id, f[4]);
            Assert.Contains(nameof(ExceptionReportGoesOverHttps), f[5]);
            Assert.Equal("Hinweis", f[6]);
        }

        [Fact]
        public void CommandConfirmationGoesByMail()
        {
            MelveNiaSettings.Content cfg = Settings(0);
            UseLocalSmtp(cfg);
            // The guid must come back unchanged as the last field.
            string guid = Guid.NewGuid().ToString();

            Assert.True(CommandConfirmationUploader.Upload(CollectorVersion, folder, cfg, "sendLog", guid));

            var mail = FindMail(cfg.kundenName);
            Assert.Equal("CommandConfirmation", mail.Item1.Subject);
            string[] f = mail.Item2["commandconfirmation.mirelorData"].Split('\t');
            Assert.Equal(6, f.Length);
            AssertNow(f[3]);
            Assert.Equal(new[] { "sendLog", guid }, f.Skip(4));
        }

        // ---- MIB files ----

        [Fact]
        public void MibSyncOverFtpFetchesNewAndChangedFilesAndArchivesRemovedOnes()
        {
            // The id in the names keeps other runs' files in the shared Mibs folders from
            // matching.
            string a = "tt" + id + "-a.mib", b = "tt" + id + "-b.mib", c = "tt" + id + "-c.mib", d = "tt" + id + "-d.mib";
            string mibFolder = Path.Combine(folder, "Mibs");
            MibDeviceManager mibs = new MibDeviceManager(CollectorVersion, mibFolder, Path.Combine(folder, "mibListing.txt"));
            mibs.Initialize(Settings(1, downloadMethod: 0));
            // The dates are relative to now: "tomorrow" is later than the date recorded by the
            // first sync, and "yesterday" equals it.
            DateTime yesterday = DateTime.Now.AddDays(-1), tomorrow = DateTime.Now.AddDays(1);
            using (VendorContent vendor = new VendorContent())
            {
                vendor.Write("Mibs/" + a, "A1");
                vendor.Write("Mibs/" + b, "B1");
                vendor.Write("Mibs/" + c, "C1");
                vendor.Write("mibListing.txt", Listing(a, yesterday) + Listing(b, yesterday) + Listing(c, yesterday));

                Assert.True(mibs.SyncMibFilesWithServer());
                Assert.Equal(new[] { "A1", "B1", "C1" }, new[] { a, b, c }.Select(n => File.ReadAllText(Path.Combine(mibFolder, n))));

                // b is newer on the server, c changed without a newer date, a is gone, d is new
                vendor.Write("Mibs/" + b, "B2");
                vendor.Write("Mibs/" + c, "C2");
                vendor.Delete("Mibs/" + a);
                vendor.Write("Mibs/" + d, "D1");
                vendor.Write("mibListing.txt", Listing(b, tomorrow) + Listing(c, yesterday) + Listing(d, yesterday));

                Assert.True(mibs.SyncMibFilesWithServer());
            }
            Assert.Equal(new[] { b, c, d }, Directory.GetFiles(mibFolder).Select(Path.GetFileName).OrderBy(n => n));
            // C1 stays because only a later listing date brings a file again, not changed content
            // alone.
            Assert.Equal(new[] { "B2", "C1", "D1" }, new[] { b, c, d }.Select(n => File.ReadAllText(Path.Combine(mibFolder, n))));
            // A file no longer listed is moved into "gelöscht" instead of being deleted.
            Assert.Equal("A1", File.ReadAllText(Path.Combine(mibFolder, "gelöscht", a)));
            // the local listing keeps a line for every file fetched so far (a's stays)
            Assert.Equal(new[] { a, b, c, d }, File.ReadAllLines(Path.Combine(folder, "mibListing.txt")).Select(l => l.Split('\t')[0]).OrderBy(n => n));
        }

        [Fact]
        public void MibDownloadTestOverHttpsFetchesTheFirstListedFile()
        {
            string first = "tt" + id + "-first.mib";
            string mibFolder = Path.Combine(folder, "Mibs");
            // The check leaves this marker beside the executable on success.
            string marker = Path.Combine(LocalDefinitions.EXE_PATH, "DownloadSuccessful.txt");
            MibDeviceManager mibs = new MibDeviceManager(CollectorVersion, mibFolder, Path.Combine(folder, "mibListing.txt"));
            mibs.Initialize(Settings(1, downloadMethod: 1));
            using (VendorContent vendor = new VendorContent())
            {
                vendor.Write("Mibs/" + first, "MIB");
                // Only the first listed file is fetched. The second is not even on the server, and
                // a single local file proves it was not tried.
                vendor.Write("mibListing.txt", Listing(first, DateTime.Now) + Listing("tt" + id + "-other.mib", DateTime.Now));

                Assert.True(mibs.IsMibDownloadSuccessful());
            }
            Assert.Equal("MIB", File.ReadAllText(Path.Combine(mibFolder, first)));
            Assert.Single(Directory.GetFiles(mibFolder));
            Assert.True(File.Exists(marker));
        }

        [Fact]
        public void MibDownloadTestFailsWhenTheFirstListedFileIsMissing()
        {
            string marker = Path.Combine(LocalDefinitions.EXE_PATH, "DownloadSuccessful.txt");
            // An old marker is written first, to show that a failed check removes it.
            File.WriteAllText(marker, "alt");
            MibDeviceManager mibs = new MibDeviceManager(CollectorVersion, Path.Combine(folder, "Mibs"), Path.Combine(folder, "mibListing.txt"));
            mibs.Initialize(Settings(1, downloadMethod: 1));
            using (VendorContent vendor = new VendorContent())
            {
                vendor.Write("mibListing.txt", Listing("tt" + id + "-missing.mib", DateTime.Now));

                Assert.False(mibs.IsMibDownloadSuccessful());
            }
            Assert.False(File.Exists(marker));
        }

        // ---- update version ----

        [Fact]
        public void VersionCheckOverHttpsTakesTheCustomersLineOfTheSelectedList()
        {
            MelveNiaSettings.Content cfg = Settings(1, downloadMethod: 1);
            using (VendorContent vendor = new VendorContent())
            {
                vendor.Write("ArgosManagerUpdates/V3/aktuelleVersionNurAusgewaehlte.txt",
                    "// Pilotkunden\r\n3.9.0.0\tAndererKunde\r\n3.7.1.0\t" + cfg.kundenName + "\r\n");
                vendor.Write("ArgosManagerUpdates/V3/aktuelleVersion.txt", "3.5.0.0\r\n");

                Assert.Equal(new Version(3, 7, 1, 0), Updater(cfg).getAktuelleVersionVomServer());
            }
        }

        [Fact]
        public void VersionCheckOverFtpFallsBackToTheGeneralVersionWithoutACustomerLine()
        {
            MelveNiaSettings.Content cfg = Settings(1, downloadMethod: 0);
            using (VendorContent vendor = new VendorContent())
            {
                // With no line for this customer, the general file decides. Its comment line is
                // skipped, and LF endings work as well as CRLF.
                vendor.Write("ArgosManagerUpdates/V3/aktuelleVersionNurAusgewaehlte.txt", "3.9.0.0\tAndererKunde\n");
                vendor.Write("ArgosManagerUpdates/V3/aktuelleVersion.txt", "// aktuell\n3.5.0.0\n");

                Assert.Equal(new Version(3, 5, 0, 0), Updater(cfg).getAktuelleVersionVomServer());
            }
        }

        [Fact]
        public void UpdateWithASubfolderIsInstalled()
        {
            MelveNiaSettings.Content cfg = Settings(1, downloadMethod: 1);
            UseLocalSmtp(cfg);
            // The installed framework version written here lies above the 4.8.0 in
            // aktuelleVersionDotNetFramework.txt.
            Microsoft.Win32.Registry.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full", "Version", "4.8.09032");
            string table = Directory.CreateDirectory(Environment.GetEnvironmentVariable("SERVICE_TABLE") ?? "/tmp/servicetable").FullName;
            File.WriteAllText(Path.Combine(table, "ArgosManager"), "Running");
            Directory.CreateDirectory(Path.Combine(folder, "ArgosManager"));
            File.WriteAllText(Path.Combine(folder, "ArgosManager", "version.txt"), "1.0.0.0");
            using (VendorContent vendor = new VendorContent())
            {
                // An empty selected list has no customer line, so the general version applies.
                vendor.Write("ArgosManagerUpdates/V3/aktuelleVersionNurAusgewaehlte.txt", "");
                vendor.Write("ArgosManagerUpdates/V3/aktuelleVersion.txt", "1.1.0.0\n");
                vendor.Write("ArgosManagerUpdates/V3/aktuelleVersionDotNetFramework.txt", "4.8.0");
                // The "de/" entry must end up in a subfolder of the installation, which is checked
                // after the update.
                vendor.WriteZip("ArgosManagerUpdates/V3/managerUpdate.deploy", new List<ZipHelper.ZipContent> {
                    new ZipHelper.ZipContent { fileName = "version.txt", fileContent = "1.1.0.0" },
                    new ZipHelper.ZipContent { fileName = "de/ArgosManager.resources.dll", fileContent = "de" } });

                Assert.Equal("Update 1.1.0.0 für ArgosManager wurde bei Kunde " + cfg.kundenName + " erfolgreich installiert.", Updater(cfg).performUpdateIfNecessary());
            }
            Assert.True(File.Exists(Path.Combine(folder, "ArgosManager", "de", "ArgosManager.resources.dll")));
        }

        /// <summary>
        /// The collector's updater of the manager service, as ServiceFlowControl builds it.
        /// </summary>
        private ServiceUpdater Updater(MelveNiaSettings.Content cfg)
        {
            // Both the FTP and the HTTPS addresses are passed; cfg.downloadMethod chooses between
            // them.
            BrandingBase urls = ServerSelector.CreateCustomStringsProvider();
            return new ServiceUpdater(folder, "ArgosManager", Path.Combine(folder, "ArgosManager"), cfg.kundenName, cfg.downloadMethod,
                DownloadParameters.getFtpForCollector(urls), DownloadParameters.getHttpsForCollector(urls),
                cfg.proxyAddress, cfg.proxyUser, cfg.proxyPassword, "updates@vendor.example");
        }

        // ---- helpers ----

        private static string Listing(string name, DateTime date)
        {
            // One listing line is the name, a tab, the date as dd.MM.yyyy HH:mm:ss, and LF, e.g.
            // "x.mib\t01.12.2026 10:30:00\n". The invariant culture keeps the separators fixed.
            return name + "\t" + date.ToString("dd.MM.yyyy HH:mm:ss", CultureInfo.InvariantCulture) + "\n";
        }

        private static void AssertNow(string deDate)
        {
            // The window is 5 minutes back to 1 minute ahead, which allows for a slow run between
            // sending and checking.
            Assert.InRange(DateTime.Parse(deDate, De), DateTime.Now.AddMinutes(-5), DateTime.Now.AddMinutes(1));
        }

        /// <summary>
        /// TextLog.getLogContent reads the NLog target "logfile" (NLog.config of the service); when
        /// the tests run without one, one is added that writes into the test folder.
        /// </summary>
        private static void EnsureLogFile()
        {
            // A "logfile" target that already exists, e.g. from NLog.config, is kept as it is.
            if (LogManager.Configuration?.FindTargetByName("logfile") != null)
                return;
            LoggingConfiguration config = LogManager.Configuration ?? new LoggingConfiguration();
            FileTarget target = new FileTarget("logfile")
            {
                FileName = Path.Combine(TestEnvironment.ExePath, "logs", "${shortdate}.log"),
                Layout = "${longdate} ${level:uppercase=true} ${message}"
            };
            // Debug to Fatal includes the Info level of the test's log line.
            config.AddRule(LogLevel.Debug, LogLevel.Fatal, target);
            LogManager.Configuration = config;
        }

        /// <summary>
        /// Maps entry name to UTF-8 text. Disposing the archive also closes the stream passed in.
        /// </summary>
        internal static Dictionary<string, string> ReadZip(Stream stream)
        {
            using (ZipArchive zip = new ZipArchive(stream, ZipArchiveMode.Read))
                return zip.Entries.ToDictionary(e => e.FullName, e =>
                {
                    using (StreamReader reader = new StreamReader(e.Open(), Encoding.UTF8))
                        return reader.ReadToEnd();
                });
        }

        /// <summary>
        /// The upload kept by the stand-in whose zip names the marker: (kept file name, entries).
        /// </summary>
        private static Tuple<string, Dictionary<string, string>> FindUpload(string marker)
        {
            // Newest first, so the latest matching upload wins. Files that are no zip throw
            // InvalidDataException and are skipped.
            foreach (FileInfo file in new DirectoryInfo(UploadDir).GetFiles().OrderByDescending(f => f.LastWriteTimeUtc))
            {
                try
                {
                    using (FileStream fs = file.OpenRead())
                    {
                        Dictionary<string, string> entries = ReadZip(fs);
                        if (entries.Values.Any(v => v.Contains(marker)))
                            return Tuple.Create(file.Name, entries);
                    }
                }
                catch (InvalidDataException) { }
            }
            throw new Xunit.Sdk.XunitException("no upload for " + marker + " in " + UploadDir);
        }

        /// <summary>
        /// The mail kept by the SMTP stand-in whose zip attachment names the marker.
        /// </summary>
        private static Tuple<MimeMessage, Dictionary<string, string>> FindMail(string marker)
        {
            // Newest first. Each attachment is decoded from its transfer encoding into memory and
            // rewound before reading; parts that are no zip are skipped.
            foreach (FileInfo file in new DirectoryInfo(MailDir).GetFiles("*.eml").OrderByDescending(f => f.LastWriteTimeUtc))
            {
                MimeMessage message = MimeMessage.Load(file.FullName);
                foreach (MimePart part in message.Attachments.OfType<MimePart>())
                {
                    MemoryStream content = new MemoryStream();
                    part.Content.DecodeTo(content);
                    content.Position = 0;
                    try
                    {
                        Dictionary<string, string> entries = ReadZip(content);
                        if (entries.Values.Any(v => v.Contains(marker)))
                            return Tuple.Create(message, entries);
                    }
                    catch (InvalidDataException) { }
                }
            }
            throw new Xunit.Sdk.XunitException("no mail for " + marker + " in " + MailDir);
        }

        /// <summary>
        /// Writes files below VENDOR_ROOT and puts back what was there (or removes them) on Dispose.
        /// </summary>
        private sealed class VendorContent : IDisposable
        {
            /// <summary>
            /// Holds the original bytes per full path, or null where no file existed.
            /// </summary>
            private readonly Dictionary<string, byte[]> before = new Dictionary<string, byte[]>();

            public void Write(string path, string text)
            {
                string full = Remember(path);
                Directory.CreateDirectory(Path.GetDirectoryName(full));
                File.WriteAllText(full, text, new UTF8Encoding(false));
            }

            public void WriteZip(string path, List<ZipHelper.ZipContent> entries)
            {
                ZipHelper.WriteZipFile(Remember(path), entries);
            }

            public void Delete(string path)
            {
                File.Delete(Remember(path));
            }

            private string Remember(string path)
            {
                string full = Path.Combine(VendorRoot, path);
                // Only the first touch of a path is recorded, so later writes still restore the
                // state from before the test.
                if (!before.ContainsKey(full))
                    before[full] = File.Exists(full) ? File.ReadAllBytes(full) : null;
                return full;
            }

            /// <summary>
            /// Files that did not exist before are deleted and the others get their old bytes back.
            /// Directories created on the way remain.
            /// </summary>
            public void Dispose()
            {
                foreach (KeyValuePair<string, byte[]> file in before)
                {
                    if (file.Value == null)
                        File.Delete(file.Key);
                    else
                        File.WriteAllBytes(file.Key, file.Value);
                }
            }
        }
    }
}
