/*
 * Collects constants shared across the program: German texts for unreadable, missing or manually
 * assigned values, mail subject lines, a remote-command interval, culture objects, marker file
 * names, numeric thresholds, and enums. The enums give numbers to commands, permissions, order
 * types, query protocols, value types, service levels and SNMP security options. Every field is
 * const or static, so the class is used without an instance. Every enum has an explicit int base
 * and explicit numbers, so each value stays stable when it is stored as a number or cast to a
 * byte, as Device.datenAbfrage is.
 */
using System;

namespace Base
{
    public class Definitions
    {
        /// <summary>
        /// These are fixed German texts that stand in for a value, and they match the de-DE
        /// formatting used below.
        /// </summary>
        public const string NOT_READABLE = "Nicht auslesbar";
        public const string NOT_AVAILABLE = "Nicht verfügbar";
        public const string SERIALNR_UNKNOWN = "unbekannt";
        public const string MIB_USERASSIGNED = "manuell zugeordnet";

        /// <summary>
        /// Each kind of mail has its own fixed subject. All six values differ, so a subject names
        /// exactly one kind.
        /// </summary>
        public const string HEARTBEAT_MAILSUBJECT = "Heartbeat";
        public const string EXCEPTION_MAILSUBJECT = "Exception";
        public const string LOG_MAILSUBJECT = "Log";
        public const string DEVICEQUERY_MAILSUBJECT = "DeviceQueryResult";
        public const string WALK_MAILSUBJECT = "Walk";
        public const string COMMANDCONFIRM_MAILSUBJECT = "CommandConfirmation";

        /// <summary>
        /// As a const, this is compiled into every assembly that reads it, so changing it needs
        /// those assemblies rebuilt.
        /// </summary>
        public const int RemoteCommandsIntervalInMinutes = 15;

        public const char LF_CHAR = '\n';
        public const char TAB_CHAR = '\t';

        /// <summary>
        /// This is a far-future date used as "no date" where a non-nullable DateTime is needed.
        /// StatusMeldung.datum and DeviceQueryUpload.abfrageDatum start with it.
        /// </summary>
        public static DateTime NEVER = new DateTime(9999, 01, 01);

        /// <summary>
        /// These are shared culture objects. deDE formats DateHelper's month names and
        /// DeviceQueryUpload's mibFileDatumStr, so those strings come out in German form whatever
        /// the machine's culture is.
        /// </summary>
        public static System.Globalization.CultureInfo deDE = new System.Globalization.CultureInfo("de-DE");
        public static System.Globalization.CultureInfo enUS = new System.Globalization.CultureInfo("en-US");

        public const string DownloadSuccessFileName = "DownloadSuccessful.txt";
        public const string UploadSuccessFileName = "UploadSuccessful.txt";

        /// <summary>
        /// Unlike the const values above, these four are plain static ints. Code can change them at
        /// run time, and every later reader then sees the new value.
        /// </summary>
        public static int offlineSchwelleFuerKundenHinweis = 72;
        public static int offlineSchwelleFuerEmail = 72;

        public static int offlineSchwelleFuerGeraeteHinweis = 336;
        public static int anzEmpfangeneWerteBisAbgerechnetWird = 72;

        /// <summary>
        /// These numbers stay outside the 0x00 to 0x02 range used by RemoteCommands.
        /// </summary>
        public enum ArgosServiceCommand : int
        {
            TestUpload = 0x80,
            TestDownload = 0x81
        }

        /// <summary>
        /// The numbers rise in the order listed, 0, 1, 100, 128 and 255, so casting to int orders
        /// the levels, and the top value still fits in a byte.
        /// </summary>
        public enum BerechtigungTyp : int
        {
            KundeLimited = 0x00,
            Kunde = 0x01,
            SupportLimited = 0x64,
            Support = 0x80,
            Administrator = 0xff
        }

        public enum BestellungCSV : int
        {
            ohne = 0,
            CO_Import = 1
        }

        public enum BestellungTyp : int
        {
            normal = 0,
            manuell = 1,
            ohneMailversand = 2
        }

        public enum DatenAbfrage : int
        {
            SnmpV1 = 0,
            SnmpV3 = 1,
        }

        public enum DownloadMethod : int
        {
            Ftp = 0,
            Https = 1
        }

        public enum HttpUploadReturnValues : int
        {
            Erfolg = 0,
            Fehler = 1,
            DateiNichtAkzeptiert = 2,
            DateiLeer = 3
        }

        public enum MibValueAction : int
        {
            ohne = 0,
            WertAuf100 = 1,
            WertAuf15 = 2,
            WertAuf0 = 3
        }

        /// <summary>
        /// The values run from 0 to 10 without gaps, so a stored byte maps back by a plain cast.
        /// </summary>
        public enum MibValueQueryMethod : int
        {
            Snmp = 0,
            HtmlParser = 1,
            Combined = 2,
            Snmp_ErrorStatus = 3,
            HtmlParser_ErrorStatus = 4,
            SnmpSubtree = 5,
            SnmpFloatAlsHex = 6,
            SnmpAddAllValuesFromSubtree = 7,
            SnmpOidsAndOperators = 8,
            SnmpStringAlsHex = 9,
            SnmpSearchValueInSubtree = 10
        }

        /// <summary>
        /// The numbering runs from 0 to 21 without gaps, so a zero byte reads as ohne.
        /// </summary>
        public enum MibValueTyp : int
        {
            ohne = 0,
            GesamtseitenZaehler = 1,
            SerienNr = 2,
            SystemId = 3,
            Standort = 4,
            Ansprechpartner = 5,
            ZaehlerSW = 6,
            ZaehlerFarbe = 7,
            ZaehlerScan = 8,
            ZaehlerGesamtOhneKopie = 9,
            TonerSW = 10,
            TonerFarbe = 11,
            Status = 12,
            Verbrauchsmaterial = 13,
            Displaymeldung = 14,
            MacAdresse = 15,
            ZaehlerScanFarbeOhneKopie = 16,
            ZaehlerScanSWohneKopie = 17,
            ZaehlerA4SW = 18,
            ZaehlerA3SW = 19,
            ZaehlerA4Farbe = 20,
            ZaehlerA3Farbe = 21
        }

        public enum RemoteCommands : int
        {
            RESTART_COLLECTOR = 0x00,
            SET_IPRANGE = 0x01,
            GET_WALK = 0x02
        }

        public enum ServiceLevel : int
        {
            /// Service Level wird nicht besonders berücksichtigt
            ohne = 0x00,
            /// Kundenperspektive: Immer die aktuellen 15% anmailen, wenn abfrageMethode = snmpAddAllValuesFromSubtree. Abgerechnet werden nur Zählerstände. Ausnahme: Mindestpreis nach X Zählerständen
            Counter = 0x01,
            /// Kundenperspektive: Immer die aktuellen 15% anmailen, wenn abfrageMethode = snmpAddAllValuesFromSubtree. Abgerechnet werden Zählerstände und Meldungen. Ausnahme: Mindestpreis nach X Zählerständen
            CounterAndSupplies = 0x02,
            /// Kundenperspektive: Immer die aktuellen 15% anmailen, wenn abfrageMethode = snmpAddAllValuesFromSubtree. Abgerechnet werden Zählerstände, Meldungen, Hardwaremeldungen MIT Bild-Anhang. Ausnahme: Mindestpreis nach X Zählerständen
            CounterAndSuppliesPlus = 0x03,
            /// Kundenperspektive: Immer auf volle 15% SOFORT anmailen (manuell), wenn abfrageMethode = snmpAddAllValuesFromSubtree. Keine Meldungen mit Taskflow. Keine Mindestpreisschwelle
            PremiumToner = 0x04,
            /// Kundenperspektive: Immer auf volle 25% SOFORT anmailen (manuell), wenn abfrageMethode snmpAddAllValuesFromSubtree. Keine Meldungen mit Taskflow Bild-Anhang. Keine Mindestpreisschwelle
            PremiumPlus = 0x05
        }

        /// <summary>
        /// The authentication and privacy protocols are two independent choices, each numbered 0 to
        /// 4, as used with SNMPv3 (DatenAbfrage.SnmpV3).
        /// </summary>
        public enum SnmpAuthProtokoll : int
        {
            MD5 = 0,
            SHA1 = 1,
            SHA256 = 2,
            SHA384 = 3,
            SHA512 = 4
        }

        public enum SnmpPrivacyProtokoll : int
        {
            DES = 0,
            TripleDES = 1,
            AES128 = 2,
            AES192 = 3,
            AES256 = 4
        }

        public enum UploadMethod : int
        {
            Email = 0,
            Https = 1
        }
    }
}
