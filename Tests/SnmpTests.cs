using System;
using System.Linq;
using Base;
using GalsaRo;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Base's SNMP reads (SNMP_sharp through GalsaRo.SnmpV1 and SnmpV3) against the printer stand-in:
    /// Debian's snmpd with stubs/printer/snmpd.conf on 127.0.0.2, .3 and .4, which
    /// stubs/printer/start.sh starts (run it before the tests).
    /// </summary>
    public class SnmpTests
    {
        private const string Printer = "127.0.0.2";
        /// <summary>
        /// No agent listens on this address.
        /// </summary>
        private const string NoAgent = "127.0.0.9";
        private const string SysDescr = "1.3.6.1.2.1.1.1.0";
        private const string SerialNumber = "1.3.6.1.2.1.43.5.1.1.17.1";
        private const string PageCounter = "1.3.6.1.2.1.43.10.2.1.4.1.1";
        private const string TonerLevel = "1.3.6.1.2.1.43.11.1.1.9.1.1";
        private const string TonerMax = "1.3.6.1.2.1.43.11.1.1.8.1.1";
        private const string SupplyDescription = "1.3.6.1.2.1.43.11.1.1.6.1.1";

        /// <summary>The accesses: v1 with community "public", v3 authPriv SHA1/AES-128 and MD5/DES.</summary>
        private static (IDataAccess access, SnmpAuth auth) Access(string name)
        {
            switch (name)
            {
                case "v1": return (new SnmpV1(), new SnmpAuth("public"));
                case "v3-sha-aes": return (new SnmpV3(), V3("argos", Definitions.SnmpAuthProtokoll.SHA1, "authpass123", Definitions.SnmpPrivacyProtokoll.AES128));
                case "v3-md5-des": return (new SnmpV3(), V3("argosmd5", Definitions.SnmpAuthProtokoll.MD5, "authpass123", Definitions.SnmpPrivacyProtokoll.DES));
                default: throw new ArgumentException(name);
            }
        }

        /// <summary>
        /// Both v3 users share the privacy password; only user, auth protocol, auth password and
        /// privacy protocol differ.
        /// </summary>
        private static SnmpAuth V3(string user, Definitions.SnmpAuthProtokoll auth, string authPassword, Definitions.SnmpPrivacyProtokoll privacy) =>
            new SnmpAuth(user, "", (byte)auth, authPassword, (byte)privacy, "privpass123");

        [Theory]
        [InlineData("v1")]
        [InlineData("v3-sha-aes")]
        [InlineData("v3-md5-des")]
        public void AliasValuesAreSysDescrAndHrDeviceDescr(string name)
        {
            var (access, auth) = Access(name);
            var alias = SNMP_sharp.GetAliasValues("127.0.0.3", access, auth);

            Assert.Equal(new[] { "Office Printer 400", "OfficeJet Printer 400" }, alias.Select(a => a.value));
            Assert.All(alias, a => Assert.Null(a.exception));
            // The combined alias joins the values with ", " in query order.
            Assert.Equal("Office Printer 400, OfficeJet Printer 400", SnmpBase.getCombinedAlias(alias));
        }

        [Theory]
        [InlineData("v1")]
        [InlineData("v3-sha-aes")]
        [InlineData("v3-md5-des")]
        public void GetValueReadsTextCounterAndNumbers(string name)
        {
            var (access, auth) = Access(name);

            Assert.Equal("SN400123", SNMP_sharp.GetValue("127.0.0.4", SerialNumber, access, auth).value);
            Assert.Equal("123456", SNMP_sharp.GetValue(Printer, PageCounter, access, auth).value);
            Assert.Equal("30", SNMP_sharp.GetValue(Printer, TonerLevel, access, auth).value);
            // Spaces around the OID are trimmed before the query.
            Assert.Equal("120", SNMP_sharp.GetValue(Printer, " " + TonerMax + " ", access, auth).value);
        }

        [Theory]
        [InlineData("v1")]
        [InlineData("v3-sha-aes")]
        [InlineData("v3-md5-des")]
        public void OctetsDecodeAsFloatAndAsText(string name)
        {
            var (access, auth) = Access(name);

            // The same private OIDs are decoded once as a float and once as text.
            Assert.Equal("100", SNMP_sharp.GetValueAsFloatFromHex(Printer, "1.3.6.1.4.1.99999.1.1", access, auth).value);
            Assert.Equal("1", SNMP_sharp.GetValueAsFloatFromHex(Printer, "1.3.6.1.4.1.99999.1.2", access, auth).value);
            Assert.Equal("TONER-OK", SNMP_sharp.GetValueAsStringFromHex(Printer, "1.3.6.1.4.1.99999.1.3", access, auth).value);
            Assert.Equal("00-1A-2B-FF", SNMP_sharp.GetValueAsStringFromHex(Printer, "1.3.6.1.4.1.99999.1.4", access, auth).value);
        }

        [Theory]
        [InlineData("v1")]
        [InlineData("v3-sha-aes")]
        [InlineData("v3-md5-des")]
        public void SubtreeJoinsTheTableColumn(string name)
        {
            var (access, auth) = Access(name);

            SnmpQueryResult levels = SNMP_sharp.GetValuesFromSubtree(Printer, TonerLevel, access, auth);
            Assert.Null(levels.exception);
            // Subtree values are joined with "\n" in table order, so a caller can split and sum
            // them: 30 + 60 + 90 = 180.
            Assert.Equal("30\n60\n90", levels.value);
            Assert.Equal(180, levels.value.Split('\n').Sum(int.Parse));
            Assert.Equal("Black Toner\nCyan Toner\nMagenta Toner", SNMP_sharp.GetValuesFromSubtree(Printer, SupplyDescription, access, auth).value);
        }

        [Theory]
        [InlineData("v1")]
        [InlineData("v3-sha-aes")]
        [InlineData("v3-md5-des")]
        public void WalkListsEveryObjectOfThePrinter(string name)
        {
            var (access, auth) = Access(name);
            SnmpWalk walk = SNMP_sharp.GetWalk(Printer, "SN400123", "Office Printer 400", access, auth);

            Assert.Equal(Printer, walk.ipAdresse);
            Assert.Equal("SN400123", walk.serialNr);
            Assert.DoesNotContain(walk.walkLines, l => l.type == "Abfragefehler");
            // 21 objects below 1.3.6.1.2.1 and 4 private ones, each at least once.
            Assert.Equal(25, walk.walkLines.Where(l => l.oid != null && l.oid.StartsWith("1.3.6.1.") && l.oid != "1.3.6.1.2.1")
                                          .Select(l => l.oid).Distinct().Count());
            AssertLine(walk, SysDescr, "OctetString", "Office Printer 400");
            AssertLine(walk, "1.3.6.1.2.1.1.2.0", "ObjectIdentifier", "1.3.6.1.4.1.99999.400");
            AssertLine(walk, SerialNumber, "OctetString", "SN400123");
            AssertLine(walk, PageCounter, "Counter32", "123456");
            AssertLine(walk, "1.3.6.1.2.1.43.11.1.1.9.1.3", "Integer32", "90");
            AssertLine(walk, "1.3.6.1.4.1.99999.1.3", "OctetString", "TONER-OK");
        }

        private static void AssertLine(SnmpWalk walk, string oid, string type, string value)
        {
            SnmpWalk.QueryResult line = walk.walkLines.First(l => l.oid == oid);
            Assert.Equal(type, line.type);
            Assert.Equal(value, line.value);
        }

        [Theory]
        [InlineData("v3-sha-aes")]
        [InlineData("v3-md5-des")]
        public void SnmpV3BulkWalkListsTheMib2Objects(string name)
        {
            var (_, auth) = Access(name);
            // The v3 bulk walk stays below 1.3.6.1.2.1, so the 4 private objects are missing here:
            // 21 and not 25.
            var lines = new SnmpV3().GetWalk("127.0.0.4", auth);

            Assert.Equal(21, lines.Count);
            Assert.All(lines, l => Assert.StartsWith("1.3.6.1.2.1.", l.oid));
            Assert.Contains(lines, l => l.oid == SerialNumber && l.type == "OctetString" && l.value == "SN400123");
            Assert.Contains(lines, l => l.oid == PageCounter && l.type == "Counter32" && l.value == "123456");
        }

        [Theory]
        [InlineData("v1")]
        [InlineData("v3-sha-aes")]
        [InlineData("v3-md5-des")]
        public void AnAddressWithoutAgentIsNotReadable(string name)
        {
            var (access, auth) = Access(name);
            // An unreachable agent does not throw: the value becomes "Nicht auslesbar" and the
            // exception is kept.
            SnmpQueryResult result = SNMP_sharp.GetValue(NoAgent, SysDescr, access, auth);

            Assert.Equal("Nicht auslesbar", result.value);
            Assert.NotNull(result.exception);
        }

        [Fact]
        public void AMissingObjectOverV1AndAWrongV3PasswordAreNotReadable()
        {
            SnmpQueryResult missing = SNMP_sharp.GetValue(Printer, "1.3.6.1.2.1.43.99.1", new SnmpV1(), new SnmpAuth("public"));
            SnmpQueryResult wrongPassword = SNMP_sharp.GetValue(Printer, SysDescr, new SnmpV3(),
                V3("argos", Definitions.SnmpAuthProtokoll.SHA1, "wrongpass1", Definitions.SnmpPrivacyProtokoll.AES128));

            // A missing object over v1 and a rejected v3 password end in the same unreadable
            // result.
            Assert.Equal("Nicht auslesbar", missing.value);
            Assert.NotNull(missing.exception);
            Assert.Equal("Nicht auslesbar", wrongPassword.value);
            Assert.NotNull(wrongPassword.exception);
        }
    }
}
