using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Base;
using GalsaRo;
using MimeKit;
using Xunit;
using ZalteTec;

namespace Tests
{
    /// <summary>
    /// Starts the collector once in this process as mono-service does (ZalteTecService, then its timers),
    /// on the install folder and vendor content that stubs/collector/prepare.sh lays out (the start
    /// command's own), and waits until its first round is done: heartbeat, scan, queries, walks, the
    /// scheduled upload, the self-update of the manager and the three remote commands.
    /// </summary>
    public class CollectorFixture
    {
        /// <summary>
        /// One second earlier, so files written in the same second as the start still pass the
        /// LastWriteTime filter in Uploads.
        /// </summary>
        public readonly DateTime start = DateTime.Now.AddSeconds(-1);
        public readonly ZalteTecService service;
        public readonly string tableFile = Path.Combine(Environment.GetEnvironmentVariable("SERVICE_TABLE") ?? "/tmp/servicetable", "ArgosManager");

        public CollectorFixture()
        {
            // The path is relative to the test assembly, three folders below the project folder.
            string prepare = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(typeof(CollectorFixture).Assembly.Location), "../../../stubs/collector/prepare.sh"));
            // Quoted, so paths with spaces stay one argument.
            Process process = Process.Start(new ProcessStartInfo("bash", "\"" + prepare + "\" \"" + TestEnvironment.ExePath + "\"") { UseShellExecute = false });
            process.WaitForExit();
            // A failed preparation stops the fixture, so no test runs on a half-laid-out install
            // folder.
            Assert.Equal(0, process.ExitCode);

            service = new ZalteTecService();
            service.StartMonitoring();
            // The last step of the round: the walk that the command asked for is uploaded.
            for (int i = 0; i < 120 && Uploads("walk").Count(u => u.Contains("\t127.0.0.2\t")) < 2; i++)
                Thread.Sleep(1000);
        }

        /// <summary>
        /// The texts of the zips that the vendor stand-in kept since the start, of the given kind.
        /// </summary>
        public List<string> Uploads(string kind)
        {
            List<string> texts = new List<string>();
            // The file name has to contain the kind; files from before the start are left out.
            foreach (FileInfo file in new DirectoryInfo(TransferTests.UploadDir).GetFiles("*" + kind + "*").Where(f => f.LastWriteTime >= start))
            {
                try
                {
                    using (FileStream fs = file.OpenRead())
                        texts.AddRange(TransferTests.ReadZip(fs).Values.Where(t => t.Contains("\tMusterkunde\t")));
                }
                catch (InvalidDataException) { } // still being written
            }
            return texts;
        }
    }

    /// <summary>
    /// One collector round serves every test of this class; the fixture constructor runs once.
    /// </summary>
    public class ServiceTests : IClassFixture<CollectorFixture>
    {
        private readonly CollectorFixture collector;

        public ServiceTests(CollectorFixture collector)
        {
            this.collector = collector;
        }

        [Fact]
        public void ScanFindsThePrintersAndTheDeviceListIsSavedAndReadBack()
        {
            ServiceFlowControl.StopMonitoring();
            // The scan writes its device list to founddevices.data in the install folder.
            List<Device> devices = ServiceFlowControl.ReadDeviceListFromFile(Path.Combine(TestEnvironment.ExePath, "founddevices.data"));

            // Sorted, because the file does not fix the order of devices.
            Assert.Equal(new[] { "127.0.0.2", "127.0.0.3", "127.0.0.4" }, devices.Select(d => d.ipAddress).OrderBy(a => a));
            Assert.All(devices, d => Assert.Equal("Beispiel Office Printer 400", d.getMibIdentifier()));
            Assert.Equal("Office Printer 400, OfficeJet Printer 400", devices.Single(d => d.ipAddress == "127.0.0.3").aliasQueryText);
            Assert.Equal(1, devices.Single(d => d.ipAddress == "127.0.0.3").datenAbfrage);
            // For the manually assigned range, the alias text is replaced by MIB_USERASSIGNED.
            Assert.Equal(Definitions.MIB_USERASSIGNED, devices.Single(d => d.ipAddress == "127.0.0.4").aliasQueryText);
            Assert.True(File.Exists(Path.Combine(TestEnvironment.ExePath, "Mibs", "printer400.mib")));
        }

        [Fact]
        public void ValueQueryReadsEveryMethodAndSendsDirectValuesAtOnceAndTheRestWithTheScheduledUpload()
        {
            List<string> uploads = collector.Uploads("deviceQuery");
            // Direct upload: the page counter alone, once per printer.
            Assert.Equal(3, uploads.Count(u => u.Contains("\n123456\tGesamtzaehler\t")));
            // The scheduled upload: one zip with every other value of the three printers.
            string cumulative = uploads.Single(u => u.Contains("\tSeriennummer\t") && u.Contains("\t127.0.0.3\t"));
            foreach (string line in new[] { "SN400123\tSeriennummer\t0\t2\t", "Office 1\tStandort\t3\t4\t", "50.00\tToner Cyan\t0\t11\t",
                "25.00\tToner Schwarz\t8\t10\t", "Black Toner<NL>Cyan Toner<NL>Magenta Toner\tVerbrauchsmaterialien\t5\t",
                "180,00\tSumme Fuellstaende\t7\t", "50.00\tGleitkomma\t6\t", "TONER-OK<NL>00-1A-2B-FF\tHex-Texte\t9\t",
                "50.00\tCyan gesucht\t10\t13\t", "20\tFormel\t2\t", "Bereit\tDisplay\t1\t", "Druckbereit\tStatus\t4\t" })
                Assert.Contains(line, cumulative);
            // The counter went out directly and is not sent again with the scheduled upload.
            Assert.DoesNotContain("Gesamtzaehler", cumulative);
        }

        [Fact]
        public void WalksOfTheFoundPrintersAreUploaded()
        {
            string walk = collector.Uploads("walk").First(u => u.Contains("\t127.0.0.3\t"));
            Assert.Contains("1.3.6.1.2.1.43.5.1.1.17.1\tOctetString\tSN400123", walk);
            Assert.Contains("1.3.6.1.2.1.43.11.1.1.9.1.3\tInteger32\t90", walk);
        }

        [Fact]
        public void RemoteCommandsAreConfirmedAndCarriedOut()
        {
            List<string> confirmations = collector.Uploads("commandconfirmation");
            // Exactly three commands are confirmed, and c0000004 is never among them.
            Assert.Equal(3, confirmations.Count);
            Assert.Contains(confirmations, c => c.Contains("\tRESTART_COLLECTOR\tc0000001"));
            Assert.DoesNotContain(confirmations, c => c.Contains("c0000004"));
            // Restart: the manager service is stopped.
            Assert.Equal("Stopped", File.ReadAllText(collector.tableFile).Trim());
            // IP range change: the settings are rewritten.
            MelveNiaSettings.Content settings = MelveNiaSettings.readSettings(Path.Combine(TestEnvironment.ExePath, "ArgosConfig", "settings.txt"));
            Assert.Equal(new[] { "127.0.0.2", "127.0.0.3", "127.0.0.4" }, settings.ipRanges.Select(r => r.ipRangeString));
            // The rewritten ranges all use datenAbfrage 0.
            Assert.All(settings.ipRanges, r => Assert.Equal(0, r.datenAbfrage));
            // Walk request: an immediate walk upload besides the one of the scheduled upload.
            Assert.Equal(2, collector.Uploads("walk").Count(u => u.Contains("\t127.0.0.2\t")));
        }

        [Fact]
        public void ManagerIsUpdatedFromVersionCheckToStartedServiceAndMail()
        {
            string manager = Path.Combine(TestEnvironment.ExePath, "ArgosManager");
            Assert.Equal("1.1.0.0", File.ReadAllText(Path.Combine(manager, "version.txt")));
            Assert.Equal("Manager 1.1.0.0", File.ReadAllText(Path.Combine(manager, "ArgosManager.exe")));
            // Before the new version is installed, the old one is kept under Updates/Backup_<old
            // version>.
            Assert.Equal("1.0.0.0", File.ReadAllText(Path.Combine(TestEnvironment.ExePath, "Updates", "Backup_1.0.0.0", "version.txt")));
            Assert.Contains(new DirectoryInfo(TransferTests.MailDir).GetFiles("*.eml").Where(f => f.LastWriteTime >= collector.start),
                f => MimeMessage.Load(f.FullName).TextBody.Contains("Update 1.1.0.0 für ArgosManager wurde bei Kunde Musterkunde erfolgreich installiert."));
        }

        [Theory]
        [InlineData(Definitions.ArgosServiceCommand.TestUpload, Definitions.UploadSuccessFileName)]
        [InlineData(Definitions.ArgosServiceCommand.TestDownload, Definitions.DownloadSuccessFileName)]
        public void CustomCommandRunsItsTest(Definitions.ArgosServiceCommand command, string successFileName)
        {
            string successFile = Path.Combine(TestEnvironment.ExePath, successFileName);
            // Deleted first, so only a file from this call counts.
            File.Delete(successFile);
            // OnCustomCommand is not public; it is called by reflection, the way the service host
            // would pass the command number.
            typeof(ZalteTecService).GetMethod("OnCustomCommand", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(collector.service, new object[] { (int)command });
            Assert.True(File.Exists(successFile));
        }

        private static Device Printer(params MibValue[] values)
        {
            MibDevice mibDevice = new MibDevice { hersteller = "H", name = "T" };
            mibDevice.mibValuesArray.AddRange(values);
            return new Device("127.0.0.2", "alias", mibDevice, 0, new SnmpAuth("public"));
        }

        [Fact]
        public void ValuesAreDueByTheirOwnInterval()
        {
            DateTime now = DateTime.Now;
            // updateInterval is in minutes. Never queried is due, and so is more than the interval
            // ago. Exactly the interval ago is not yet due.
            Device device = Printer(new MibValue { name = "never", updateInterval = 60 },
                new MibValue { name = "due", updateInterval = 5, lastQueried = now.AddMinutes(-6) },
                new MibValue { name = "notYet", updateInterval = 5, lastQueried = now.AddMinutes(-4) },
                new MibValue { name = "exactly", updateInterval = 5, lastQueried = now.AddMinutes(-5) });
            Assert.Equal(new[] { "never", "due" }, DeviceQuery.GetAbzufragendeGeraetewerte(device.mibDevice, now).Select(v => v.name));
        }

        [Fact]
        public void FailedValueIsWithheldUntilTheFourthTry()
        {
            MibValue broken = new MibValue { name = "kaputt", queryString = "1.3.6.1.2.1.43.99.1" };
            Device device = Printer(new MibValue { name = "serial", type = (byte)Definitions.MibValueTyp.SerienNr, queryString = "1.3.6.1.2.1.43.5.1.1.17.1" }, broken);
            // The first three failures of a value produce no upload at all.
            for (int i = 0; i < 3; i++)
                Assert.Null(DeviceQuery.QueryMibValues(device, new[] { broken }, DateTime.Now));

            // On the fourth try the upload goes out with "Nicht auslesbar" and the error, and the
            // failure count starts again at 0. The serial number comes from the device's own MIB
            // values, not from the list passed in.
            DeviceQueryUpload upload = DeviceQuery.QueryMibValues(device, new[] { broken }, DateTime.Now);
            Assert.Equal("SN400123", upload.serialNr);
            Assert.Equal("Nicht auslesbar", upload.valueQueryResultListe.Single().erhaltenerWert);
            Assert.NotEmpty(upload.valueQueryResultListe.Single().exceptionMessage);
            Assert.Equal(0, broken.numQueries);
        }

        [Fact]
        public void NothingIsUploadedWithoutASerialNumberAndTheValuesStayDue()
        {
            MibValue counter = new MibValue { name = "counter", queryString = "1.3.6.1.2.1.43.10.2.1.4.1.1", lastQueried = DateTime.Now.AddDays(-1) };
            MibValue changed = new MibValue { name = "changed", directUpload = true, queryString = "1.3.6.1.2.1.43.10.2.1.4.1.2", lastValue = "45000" };
            Device device = Printer(new MibValue { name = "serial", type = (byte)Definitions.MibValueTyp.SerienNr, queryString = "1.3.6.1.2.1.43.99.2" }, counter, changed);
            // Without a serial number, nothing is sent, and lastQueried is reset to null, so the
            // values are due again on the next round.
            Assert.Null(DeviceQuery.QueryMibValues(device, new[] { counter, changed }, DateTime.Now));
            Assert.Null(counter.lastQueried);
            // Once the serial number is readable again, the changed direct-upload value is still sent.
            device.mibDevice.getSerialNrMibValue().queryString = "1.3.6.1.2.1.43.5.1.1.17.1";
            // The device now answers 45678, which differs from lastValue, so the direct-upload
            // value is still sent.
            Assert.Equal("45678", DeviceQuery.QueryMibValues(device, new[] { changed }, DateTime.Now).valueQueryResultListe.Single().erhaltenerWert);
        }

        [Fact]
        public void AnArticleNumberThatCouldNotBeReadIsReadAgainNextTime()
        {
            MibValue toner = new MibValue { name = "toner", queryString = "1.3.6.1.2.1.43.11.1.1.9.1.1", artikelNr = "1.3.6.1.2.1.43.11.1.1.6.1.1" };
            Device device = Printer(new MibValue { name = "serial", type = (byte)Definitions.MibValueTyp.SerienNr, queryString = "1.3.6.1.2.1.43.5.1.1.17.1" }, toner);
            device.ipAddress = "127.0.0.9"; // the printer does not answer at first
            Assert.Null(DeviceQuery.QueryMibValues(device, new[] { toner }, DateTime.Now));
            device.ipAddress = "127.0.0.2";
            Assert.Equal("Black Toner", DeviceQuery.QueryMibValues(device, new[] { toner }, DateTime.Now).valueQueryResultListe.Single().artikelNr);
        }

        [Fact]
        public void AnHtmlValueIsReadFromADeviceThatKeepsTheLoginConnectionOpen()
        {
            TcpListener device = new TcpListener(IPAddress.Parse("127.0.0.5"), 80);
            device.Start();
            // The accept loop runs until Stop makes AcceptSocket throw; each connection is served
            // on its own task.
            Task.Run(() => { while (true) { Socket connection = device.AcceptSocket(); Task.Run(() => AnswerKeepingAlive(connection)); } });
            MibValue page = new MibValue { name = "toner", method = MibValue.TYPE_HTML, htmlUrl = "/status.html", queryString = "Toner: ", htmlSearchStrEnd = "%" };
            SnmpQueryResult result = null;
            // The query runs on a background thread with a time limit, so a client waiting for the
            // connection to close fails the test instead of hanging the run.
            Thread query = new Thread(() => result = MibValueQuery.QueryValue("127.0.0.5", page, null, null)) { IsBackground = true };
            query.Start();
            bool done = query.Join(TimeSpan.FromSeconds(20));
            // Stopped before the asserts, so the port is freed even when the query did not finish.
            device.Stop();
            Assert.True(done);
            Assert.Equal("42", result.value);
        }

        /// <summary>An HTTP/1.1 device that shows the value only at /login.cgi and never closes a connection.</summary>
        private static void AnswerKeepingAlive(Socket connection)
        {
            byte[] buffer = new byte[4096];
            int length;
            // Every received chunk is taken as one request. Receive returns 0 only when the client
            // closes.
            while ((length = connection.Receive(buffer)) > 0)
            {
                string body = Encoding.ASCII.GetString(buffer, 0, length).StartsWith("GET /login.cgi") ? "Toner: 42%" : "Bitte anmelden";
                // Content-Length lets the client end the body without the connection closing.
                connection.Send(Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: " + body.Length + "\r\n\r\n" + body));
            }
        }
    }
}
