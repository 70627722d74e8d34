using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Xml.Serialization;
using ArgosUpload;
using Base;
using Xunit;
using ZalteTec;

namespace Tests
{
    /// <summary>
    /// Base's own rules: the settings file, IP ranges, MIB matching and the local MIB listing.
    /// </summary>
    public class BaseTests
    {
        /// <summary>
        /// xunit builds a new class instance for each test, so every test gets its own folder below
        /// TestEnvironment.ExePath. Reading that field first runs TestEnvironment's static
        /// constructor, which sets EXE_PATH.
        /// </summary>
        private readonly string folder = TestEnvironment.NewFolder("base");

        /// <summary>
        /// Writes a MibDevice encrypted as MibIO reads it (what the vendor's .mib files hold).
        /// </summary>
        private static void WriteMibFile(string fileName, MibDevice mibDevice)
        {
            // The key and IV are LicenceManager's own, so MibDeviceManager can read these files
            // like the real ones.
            XmlSerializer serializer = new XmlSerializer(typeof(MibDevice));
            // The CryptoStream is disposed before the FileStream, so the final padded block is
            // written before the file closes.
            using (FileStream fs = new FileStream(fileName, FileMode.Create, FileAccess.Write))
            using (CryptoStream cs = new CryptoStream(fs, Rijndael.Create().CreateEncryptor(LicenceManager.a1B2c3D4e5F6g7H7, LicenceManager.a1B2c3D4e5F6g7H8), CryptoStreamMode.Write))
                serializer.Serialize(cs, mibDevice);
        }

        [Fact]
        public void SettingsFileRoundTripKeepsIpRanges()
        {
            string fileName = Path.Combine(folder, "settings.txt");
            MelveNiaSettings.Content content = new MelveNiaSettings.Content { kundenName = "Kunde A", scanStunde = 7 };
            content.ipRanges.Add(new IpRange("10.0.0.1-10.0.0.3"));
            content.ipRanges.Add(new IpRange("printer-01.local") { datenAbfrage = (byte)Definitions.DatenAbfrage.SnmpV3, snmpV3User = "argos" });

            // writeSettings reports failure by returning something; null means the write went
            // through.
            Assert.Null(MelveNiaSettings.writeSettings(fileName, content));
            // The file must not hold the customer name as plain text.
            Assert.DoesNotContain("Kunde A", File.ReadAllText(fileName));
            MelveNiaSettings.Content read = MelveNiaSettings.readSettings(fileName);

            Assert.Null(read.exception);
            Assert.Equal("Kunde A", read.kundenName);
            Assert.Equal(7, read.scanStunde);
            Assert.Equal(new[] { "10.0.0.1", "printer-01.local" }, read.ipRanges.Select(r => r.ipRangeString));
            Assert.Equal("10.0.0.3", read.ipRanges[0].ipRangeEnd);
            Assert.Equal(3, read.ipRanges[0].getAdressen().Count());
            Assert.Equal("argos", read.ipRanges[1].snmpV3User);
        }

        [Fact]
        public void ReadingASettingsFileThatIsNotThereGivesDefaultsWithTheException()
        {
            // readSettings does not throw on a missing file. It returns default content with the
            // exception attached.
            MelveNiaSettings.Content read = MelveNiaSettings.readSettings(Path.Combine(folder, "missing.txt"));
            Assert.NotNull(read.exception);
            Assert.Empty(read.ipRanges);
            Assert.True(read.smtpCheckCertificate);
        }

        [Fact]
        public void IpRangeManagerExpandsRangesAddressesAndHostNames()
        {
            IpRangeManager manager = new IpRangeManager();
            manager.LoadRanges(new[] {
                new IpRange("192.168.1.254-192.168.2.1"),
                new IpRange("192.168.5.7"),
                new IpRange("drucker-3.example") { snmpCommunityString = "own" },
                new IpRange("172.16.0.1") { datenAbfrage = (byte)Definitions.DatenAbfrage.SnmpV3, snmpV3User = "u", snmpV3AuthPassword = "a", snmpV3PrivPassword = "p", geraeteHersteller = "H", geraeteTyp = "T" } });
            // The default community is set after LoadRanges and still reaches ranges without their
            // own. For v1 it is carried in userName.
            manager.SetDefaultCommunityString("default");

            Assert.True(manager.isValid());
            List<IpAddressWithGeraeteTyp> addresses = manager.GetAllIpAdresses();
            Assert.Equal(new[] { "192.168.1.254", "192.168.1.255", "192.168.2.0", "192.168.2.1", "192.168.5.7", "drucker-3.example", "172.16.0.1" },
                addresses.Select(a => a.ipAddressOrHostname));
            Assert.Equal("default", addresses[0].snmpAuth.userName);
            Assert.Equal("own", addresses[5].snmpAuth.userName);
            Assert.False(addresses[5].istGeraeteTypManuellZugeordnet());
            Assert.Equal("u", addresses[6].snmpAuth.userName);
            Assert.Equal("p", addresses[6].snmpAuth.privacyPassword);
            // A range with manufacturer and type set counts as a manual assignment.
            Assert.True(addresses[6].istGeraeteTypManuellZugeordnet());

            // The scan empties the list it gets: each call gives a new one.
            addresses.Clear();
            Assert.Equal(7, manager.GetAllIpAdresses().Count);
        }

        /// <summary>
        /// One range that does not parse makes the whole manager invalid, even beside a valid one.
        /// </summary>
        [Theory]
        [InlineData("10.0.0.9-10.0.0.1")]
        [InlineData("")]
        [InlineData("10.0.0.300")]
        [InlineData("host name with spaces")]
        public void IpRangeManagerRejectsARangeThatDoesNotParse(string range)
        {
            IpRangeManager manager = new IpRangeManager();
            // The valid range comes first, so the rejection comes from the second range and not
            // from an empty list.
            manager.LoadRanges(new[] { new IpRange("10.1.1.1"), new IpRange(range) });
            Assert.False(manager.isValid());
        }

        [Fact]
        public void MibMatchingGoesThroughItsStagesInOrder()
        {
            string mibFolder = Path.Combine(folder, "Mibs");
            Directory.CreateDirectory(mibFolder);
            WriteMibFile(Path.Combine(mibFolder, "1.mib"), new MibDevice { hersteller = "H", name = "Allgemein", snmpResponseSearchStr = "Printer", istAllgemein = true });
            WriteMibFile(Path.Combine(mibFolder, "2.mib"), new MibDevice { hersteller = "H", name = "Standard", snmpResponseSearchStr = "\nOffice Printer\n" });
            WriteMibFile(Path.Combine(mibFolder, "3.mib"), new MibDevice { hersteller = "H", name = "Zitat", snmpResponseSearchStr = "\"Printer 400\"" });
            WriteMibFile(Path.Combine(mibFolder, "4.mib"), new MibDevice { hersteller = "H", name = "Und", snmpResponseSearchStr = "Office Printer 400<UND>Engine 7" });
            // A file that does not decrypt is skipped; LoadMibDevices still succeeds.
            File.WriteAllText(Path.Combine(mibFolder, "kaputt.mib"), "not encrypted");
            MibDeviceManager manager = new MibDeviceManager(new Version(1, 0), mibFolder, Path.Combine(folder, "mibListing.txt"));
            Assert.True(manager.LoadMibDevices());

            Func<string[], string> match = values => manager.getMibDeviceUeberAlias(values.Select(v => new SnmpQueryResult { value = v }).ToList())?.name;
            // Stage order is <UND>, then the quoted search, then the plain one, then the general
            // (istAllgemein) device. The first stage that hits wins, so "Engine 8" falls through
            // to Zitat.
            Assert.Equal("Und", match(new[] { "Office Printer 400", "Engine 7" }));
            Assert.Equal("Zitat", match(new[] { "Office Printer 400", "Engine 8" }));
            Assert.Equal("Standard", match(new[] { "Office Printer 500", "Nicht auslesbar" }));
            // A plain search with a miss still reaches the general device, as long as its search
            // text matches.
            Assert.Equal("Allgemein", match(new[] { "Home Printer", "" }));
            Assert.Null(match(new[] { "Scanner", "Nicht auslesbar" }));

            // A result without a value shows as "Nicht auslesbar" in aliasQueryText. The given
            // datenAbfrage is kept.
            Device device = manager.getGeraetUeberAlias(new List<SnmpQueryResult> { new SnmpQueryResult { value = "Office Printer 500" }, new SnmpQueryResult() },
                "10.0.0.5", 1, new SnmpAuth("public"));
            Assert.Equal("H Standard", device.getMibIdentifier());
            Assert.Equal("Office Printer 500, Nicht auslesbar", device.aliasQueryText);
            Assert.Equal(1, device.datenAbfrage);
            // getMibDevice finds devices by manufacturer and name, general ones included.
            Assert.Equal("Allgemein", manager.getMibDevice("H", "Allgemein").name);
            // A hit of the <UND> or quoted stage is the caller's own copy, not the loaded definition.
            foreach (string[] values in new[] { new[] { "Office Printer 400", "Engine 7" }, new[] { "Printer 400" } })
                manager.getMibDeviceUeberAlias(values.Select(v => new SnmpQueryResult { value = v }).ToList()).mibValuesArray.Add(new MibValue());
            Assert.Empty(manager.getMibDevice("H", "Und").mibValuesArray);
            Assert.Empty(manager.getMibDevice("H", "Zitat").mibValuesArray);
        }

        [Fact]
        public void LocalMibListingSurvivesAWriteAndARead()
        {
            string listing = Path.Combine(folder, "mibListing.txt");
            // The listing file does not exist yet; an unknown entry gives null.
            MibListingFileManager manager = new MibListingFileManager(listing);
            Assert.Null(manager.getMibFile("a.mib"));
            manager.setDateForMibFile("a.mib", new DateTime(2024, 3, 5, 14, 7, 9));
            manager.setDateForMibFile("b.mib", new DateTime(2024, 1, 1));
            // Setting a name again replaces its date. The entry keeps its first place instead of
            // being added twice.
            manager.setDateForMibFile("a.mib", new DateTime(2025, 3, 5, 14, 7, 9));
            manager.writeMibListingFile(listing);

            // Each line is name, tab, then day.month.year hours:minutes:seconds with two-digit
            // fields.
            Assert.Equal("a.mib\t05.03.2025 14:07:09", File.ReadAllLines(listing)[0]);
            MibListingFileManager read = new MibListingFileManager(listing);
            Assert.Equal(new DateTime(2025, 3, 5, 14, 7, 9), read.getMibFile("a.mib").lastModified);
            Assert.Equal(new DateTime(2024, 1, 1), read.getMibFile("b.mib").lastModified);
        }

        /// <summary>
        /// A suffix after the last underscore counts only if it is a non-negative integer, and it
        /// is increased. Otherwise "_1" is appended, so "a_-1" becomes "a_-1_1".
        /// </summary>
        [Theory]
        [InlineData("a_b.txt", "a_b_1.txt")]
        [InlineData("a_-1.txt", "a_-1_1.txt")]
        [InlineData("a_4.txt", "a_5.txt")]
        public void AnArchivedFileGetsTheNextUnusedName(string existing, string expected)
        {
            File.WriteAllText(Path.Combine(folder, existing), "");
            Assert.Equal(Path.Combine(folder, expected), FileHelper.GetUnusedFileName(Path.Combine(folder, existing)));
        }

        /// <summary>
        /// In these cases, a dot followed by exactly three digits after a non-zero integer part
        /// reads as a thousands separator: "1.234" gives 1234. "0.123" and "1.2345" stay decimals.
        /// </summary>
        [Theory]
        [InlineData("-1.5", -1.5)]
        [InlineData("0.123", 0.123)]
        [InlineData("1.2345", 1.2345)]
        [InlineData("1.234", 1234)]
        public void NumbersWithADotAreReadByWhereTheDotStands(string text, double expected)
        {
            Assert.Equal(expected, Base.Helpers.NumberHelper.convertToDouble(text));
        }

        [Fact]
        public void ALeapDayScheduleFallsOnTheLastDayOfFebruary()
        {
            // The setter moves the date to the current year at 08:00. In a non-leap year, February
            // 29 becomes the 28th.
            Argos.Definitions.ScheduledDay day = new Argos.Definitions.ScheduledDay { dueDate = new DateTime(2024, 2, 29) };
            Assert.Equal(new DateTime(DateTime.Now.Year, 2, DateTime.DaysInMonth(DateTime.Now.Year, 2), 8, 0, 0), day.dueDate);
        }

        [Fact]
        public void APrinterWithoutTypeTakesTheTypeOfTheChange()
        {
            // A printer with no printerType takes the one of the printer it is changed to.
            Eos.ManagedPrinter printer = new Eos.ManagedPrinter();
            printer.changeTo(new Eos.ManagedPrinter { printerType = new Eos.PrinterType { name = "Office Printer 400" } });
            Assert.Equal("Office Printer 400", printer.printerType.name);
        }
    }
}
