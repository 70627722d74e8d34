/*
 * Describes the printer setup as a tree: a company holds printer types, a type holds the values to
 * query, and each value carries a MailGuard. A managed printer is one real device with an address,
 * and it holds a PrinterType. The levels are also linked by integer hash fields that start at -1.
 * deepCopy builds an independent copy down the whole tree, while changeTo overwrites an existing
 * object's configuration in place, matches values by name and leaves live counters and hash values
 * alone. Fields marked XmlIgnore are not stored in XML, so they hold their initial values after
 * loading.
 */
using System;

using Base;

using System.Collections.Generic;

namespace Eos
{
    public class MailGuard
    {
        /// <summary>
        /// Copies six fields; orderWasSent, mailguardWasReleased and dummyLogCreatorSwitch are not
        /// copied, so the copy has false, false and true for them.
        /// </summary>
        public MailGuard deepCopy()
        {
            MailGuard m = new MailGuard();
            m.pageCntAfterTonerOrder = this.pageCntAfterTonerOrder;
            m.pageCntAfterLastTonerOrder = this.pageCntAfterLastTonerOrder;
            m.allowTonerOrder = this.allowTonerOrder;
            m.wantsToOrderToner = this.wantsToOrderToner;
            m.pageCntAfterTonerChange = this.pageCntAfterTonerChange;
            m.detectTonerChanges = this.detectTonerChanges;
            return m;
        }
        /// <summary>
        /// The page counters start at -1, which stands apart from any count of zero or more.
        /// </summary>
        public int pageCntAfterTonerOrder = -1;
        public int pageCntAfterLastTonerOrder = -1;
        public bool allowTonerOrder = true;
        public int wantsToOrderToner = 0;
        public int pageCntAfterTonerChange = -1;
        public bool detectTonerChanges;
        private const int tonerReplacedLimit = 60;
        public bool orderWasSent = false;
        public bool mailguardWasReleased = false;
        private const int mailGuardPageThreshold = 25;

        public bool dummyLogCreatorSwitch = true;
    }

    /// <summary>
    /// Instanz eines real vorhandenen Druckers mit eeinem Netzwerkanschluß und einer IP-Adresse
    /// </summary>
    public class ManagedPrinter
    {
        public bool active = true;
        public int hashValue = -1;
        public string name = "";
        public string ipAddress = "";
        public string zensavelId = "";
        public string serialNr = "";

        /// <summary>
        /// Position innerhalb des Gebäudes bzw. im Firmengelände
        /// </summary>
        public string location = "";

        /// <summary>
        /// Person, die für den Drucker verantwortlich ist
        /// </summary>
        public string contactPerson = "";

        /// <summary>
        /// Anzumerkendes, nicht maschinenlesbares
        /// </summary>
        public string comment = "";
        public string mailAddress = "";
        public int regionIdx = -1;
        public string combinedMailAddress = "";
        public int printerTypeHash = -1;
        public PrinterType printerType;
        /// <summary>
        /// This and the next three XmlIgnore flags are runtime state only, and they hold their
        /// initial values after loading from XML.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public bool hasValidAddress = true;
        [System.Xml.Serialization.XmlIgnore]
        public bool hasValidSerialNr = true;
        /// <summary>
        /// This attribute applies to wasRecentlyAdded below; the doc comment between them does not
        /// change that.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]

        /// <summary>
        /// Bereits von einer vorausgehenden Warning- oder Errormail wurde kein Tonermail verursacht, 
        /// daher soll - nachdem der Drucker vorher aufgrund eines Papierstaus nicht auffindbar war - ein Tonerstand-Mail 
        /// versendet werden (ein Austausch kann ja auch beim Papierstau stattgefunden haben). Wenn der Drucker aber
        /// gar nicht ausgelastet wird (Warning- und Errormail-Versand beim Papierstau ist abgeschaltet), führt die 
        /// Detektion eines Papierstaus immer zum Versand einer Tonermail, was definitiv unerwünscht ist.
        /// </summary>
        public bool wasRecentlyAdded = false;
        [System.Xml.Serialization.XmlIgnore]
        public bool isChecked = false;
        public bool usesTonerMailAddress = true;
        public bool usesErrorMailAddress = true;
        public bool usesOptionalMailAddress = true;
        public bool isInPlace = true;
        public bool isConnected = true;
        public bool isHighlighted = false;
        public bool allowErrorMailTotalPrintedPages = true;
        public bool fastInterval = false;

        /// <summary>
        /// this method creates a copy of a singe ManagedPrinter instance
        /// </summary>
        /// <returns></returns>
        public ManagedPrinter deepCopy()
        {
            // Copies the stored settings and a deep copy of printerType. The runtime flags and
            // isHighlighted are not copied and take their initial values. Any exception gives
            // null, so callers must handle a null copy.
            try
            {
                ManagedPrinter p = new ManagedPrinter();

                p.active = this.active;
                p.hashValue = this.hashValue;
                p.name = this.name;
                p.ipAddress = this.ipAddress;
                p.zensavelId = this.zensavelId;
                p.serialNr = this.serialNr;
                p.location = this.location;
                p.contactPerson = this.contactPerson;
                p.comment = this.comment;
                p.mailAddress = this.mailAddress;
                p.regionIdx = this.regionIdx;
                p.printerTypeHash = this.printerTypeHash;
                p.isInPlace = this.isInPlace;
                p.isConnected = this.isConnected;
                p.allowErrorMailTotalPrintedPages = this.allowErrorMailTotalPrintedPages;
                p.combinedMailAddress = this.combinedMailAddress;
                p.usesTonerMailAddress = this.usesTonerMailAddress;
                p.usesErrorMailAddress = this.usesErrorMailAddress;
                p.usesOptionalMailAddress = this.usesOptionalMailAddress;
                p.fastInterval = this.fastInterval;

                // A printer without a type gives a copy whose printerType is also null.
                if (printerType != null)
                    p.printerType = printerType.deepCopy();

                return p;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Takes name, address, identifiers, contact, mail address, region and type from p. It
        /// keeps this printer's active, hashValue, combinedMailAddress, mail-use flags and status
        /// and interval flags. Any exception is swallowed, so a null p leaves this printer
        /// unchanged.
        /// </summary>
        public void changeTo(ManagedPrinter p)
        {
            try
            {
                this.name = p.name;
                this.ipAddress = p.ipAddress;
                this.zensavelId = p.zensavelId;
                this.serialNr = p.serialNr;
                this.location = p.location;
                this.contactPerson = p.contactPerson;
                this.comment = p.comment;
                this.mailAddress = p.mailAddress;
                this.regionIdx = p.regionIdx;
                this.printerTypeHash = p.printerTypeHash;

                // When both sides have a type, it is updated in place, so this type's values keep
                // their counters and MailGuard state. Otherwise this printer gets an independent
                // copy of p's type, or null if p has none.
                if (p.printerType != null && this.printerType != null)
                {
                    this.printerType.changeTo(p.printerType);
                }
                else
                {
                    this.printerType = p.printerType != null ? p.printerType.deepCopy() : null;
                }
            }
            catch (Exception)
            {
            }
        }

        private object setTypeLock = new object();

    }

    /// <summary>
    /// typename for monitored printer and their setting (registered via ServiceConfig interface)
    /// </summary>
    public class PrinterCompany :
            PrinterProperty
    {
        /// <summary>
        /// Copies the name, the hash and a deep copy of each type, so changes to the copy never
        /// reach this company; a null printerTypeArray throws here.
        /// </summary>
        public PrinterCompany deepCopy()
        {
            PrinterCompany p = new PrinterCompany();

            p.name = this.name;
            p.hashValue = this.hashValue;
            p.printerTypeArray = new List<PrinterType>();

            foreach (PrinterType pt in this.printerTypeArray)
            {
                p.printerTypeArray.Add(pt.deepCopy());
            }

            return p;
        }

        /// <summary>
        /// Starts as an empty list, so a new company can take types at once.
        /// </summary>
        public List<PrinterType> printerTypeArray = new List<PrinterType>();
    }

    /// <summary>
    /// Base for company, type and value: a display name and a hashValue that starts at -1.
    /// </summary>
    public class PrinterProperty
    {
        public string name;
        public int hashValue = -1;
    }

    public class PrinterType :
        PrinterProperty
    {
        public string restartOid = "";
        public string restartValue = "";
        public string restartCommunity = "";
        public int tonerBlackQuota;
        public int tonerColorQuota;
        public List<PrinterValue> printerValueArray = new List<PrinterValue>();
        public int printerCompanyHash = -1;
        public bool disableMailguard;
        public bool restartOidTopSecret;
        public bool restartValueTopSecret;
        public bool restartCommunityTopSecret;

        /// <summary>
        /// Copies all settings and deep-copies each value, so the copy shares no PrinterValue or
        /// MailGuard with this type.
        /// </summary>
        public PrinterType deepCopy()
        {
            PrinterType pt = new PrinterType();

            pt.hashValue = this.hashValue;
            pt.name = this.name;
            pt.printerCompanyHash = this.printerCompanyHash;
            pt.tonerBlackQuota = this.tonerBlackQuota;
            pt.tonerColorQuota = this.tonerColorQuota;
            pt.restartOid = this.restartOid;
            pt.restartValue = this.restartValue;
            pt.restartCommunity = this.restartCommunity;
            pt.tonerBlackQuota = this.tonerBlackQuota;
            pt.tonerColorQuota = this.tonerColorQuota;
            pt.disableMailguard = this.disableMailguard;

            pt.restartOidTopSecret = this.restartOidTopSecret;
            pt.restartValueTopSecret = this.restartValueTopSecret;
            pt.restartCommunityTopSecret = this.restartCommunityTopSecret;

            pt.printerValueArray = new List<PrinterValue>();

            foreach (PrinterValue pv in this.printerValueArray)
            {
                pt.printerValueArray.Add(pv.deepCopy());
            }

            return pt;
        }
        /// <summary>
        /// Leaves hashValue untouched and updates only values that already exist here under the
        /// same name. Values found only in pt are not added, and values found only here stay
        /// unchanged.
        /// </summary>
        public void changeTo(PrinterType pt)
        {
            this.name = pt.name;
            this.printerCompanyHash = pt.printerCompanyHash;
            this.tonerBlackQuota = pt.tonerBlackQuota;
            this.tonerColorQuota = pt.tonerColorQuota;
            this.disableMailguard = pt.disableMailguard;
            this.restartOid = pt.restartOid;
            this.restartValue = pt.restartValue;
            this.restartCommunity = pt.restartCommunity;
            this.restartOidTopSecret = pt.restartOidTopSecret;
            this.restartValueTopSecret = pt.restartValueTopSecret;
            this.restartCommunityTopSecret = pt.restartCommunityTopSecret;

            foreach (PrinterValue pv in pt.printerValueArray)
            {
                PrinterValue myPV = this.find(pv.name);

                if (myPV != null)
                {
                    myPV.changeTo(pv);
                }
            }
        }

        /// <summary>
        /// Returns the first value with exactly this name, or null if none matches; a null
        /// printerValueArray also gives null, because the exception is caught.
        /// </summary>
        public PrinterValue find(string name)
        {
            try
            {
                foreach (PrinterValue pv in printerValueArray)
                {
                    if (pv.name == name)
                    {
                        return pv;
                    }
                }
            }
            catch (Exception)
            {

            }

            return null;
        }
    }

    public class PrinterValue : PrinterProperty
    {
        public enum QUERYMETHOD
        {
            SNMP,
            HTMLPARSER,
            COMBINED,
            SNMP_ERRORSTATUS,
            HTMLPARSER_ERRORSTATUS
        }

        public enum TYPE
        {
            TOTAL_PAGES,
            SERIAL_NR,
            ZENSAVEL_ID,
            LOCATION,
            CONTACTPERSON,
            COUNTER,
            TONER,
            ERROR,
            CONSUMABLE,
        }

        public bool active = true;
        /// <summary>
        /// A new value defaults to a toner value queried over SNMP.
        /// </summary>
        public TYPE type = TYPE.TONER;
        public QUERYMETHOD method = QUERYMETHOD.SNMP;
        public string queryString = "";
        public string htmlUrl = "";
        public string htmlSearchStrEnd = ""; // no start because this information is provided by each request itself
        public string maxValue = "";
        public string tonerThreshold = "";
        public string valueStr = "";
        public string bestNr = "";
        public string capacity = "";
        public bool queryStringTopSecret = false;
        public bool maxValueTopSecret = false;
        public int printerCompanyHash = -1;
        public int printerTypeHash = -1;

        /// <summary>
        /// Counters kept next to the configuration; changeTo never touches them, so they survive a
        /// configuration update.
        /// </summary>
        public int orderedTonerCnt = 0;
        public int orderedTonerCntAfterSummary = 0;
        public int counterAfterSummary = 0;

        public MailGuard mailGuard = new MailGuard();

        /// <summary>
        /// Copies the settings, the two order counters and a deep copy of the MailGuard;
        /// counterAfterSummary is not copied and starts at 0 in the copy.
        /// </summary>
        public PrinterValue deepCopy()
        {
            PrinterValue pv = new PrinterValue();

            pv.hashValue = this.hashValue;
            pv.active = this.active;
            pv.name = this.name;
            pv.type = this.type;
            pv.method = this.method;
            pv.queryString = this.queryString;
            pv.htmlUrl = this.htmlUrl;
            pv.htmlSearchStrEnd = this.htmlSearchStrEnd;
            pv.maxValue = this.maxValue;
            pv.bestNr = this.bestNr;
            pv.capacity = this.capacity;
            pv.tonerThreshold = this.tonerThreshold;
            pv.valueStr = this.valueStr;
            pv.queryStringTopSecret = this.queryStringTopSecret;
            pv.maxValueTopSecret = this.maxValueTopSecret;
            pv.printerCompanyHash = this.printerCompanyHash;
            pv.printerTypeHash = this.printerTypeHash;
            pv.mailGuard = this.mailGuard.deepCopy();

            pv.orderedTonerCnt = this.orderedTonerCnt;
            pv.orderedTonerCntAfterSummary = this.orderedTonerCntAfterSummary;

            return pv;
        }

        /// <summary>
        /// Copies configuration only, so hashValue, valueStr, the counters and mailGuard keep this
        /// value's own state.
        /// </summary>
        public void changeTo(PrinterValue pv)
        {
            this.active = pv.active;
            this.name = pv.name;
            this.type = pv.type;
            this.method = pv.method;
            this.queryString = pv.queryString;
            this.htmlUrl = pv.htmlUrl;
            this.htmlSearchStrEnd = pv.htmlSearchStrEnd;
            this.maxValue = pv.maxValue;
            this.bestNr = pv.bestNr;
            this.capacity = pv.capacity;
            this.tonerThreshold = pv.tonerThreshold;
            this.queryStringTopSecret = pv.queryStringTopSecret;
            this.maxValueTopSecret = pv.maxValueTopSecret;
            this.printerCompanyHash = pv.printerCompanyHash;
            this.printerTypeHash = pv.printerTypeHash;
        }
    }
}
