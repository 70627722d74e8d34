/*
 * Carries one value read from a device together with a copy of the settings of the MibValue that
 * describes it, so the upload needs no MIB definition. The only constructor copies field by field
 * and throws once it reaches mibValue.name if mibValue is null.
 */
using System;

namespace Base
{
    public class ValueQueryUpload
    {
        /// <summary>
        /// The constructor reassigns every initialized field, so these empty strings hold only
        /// until it runs, and a null string in mibValue replaces them with null.
        /// </summary>
        public string wertName = String.Empty;
        public string erhaltenerWert;
        public byte abfrageMethode;
        public byte wertTyp;
        public string searchStr1 = string.Empty;
        public byte searchStrFoundAction1;
        public string searchStr2 = string.Empty;
        public byte searchStrFoundAction2;
        public string searchStr3 = string.Empty;
        public byte searchStrFoundAction3;
        public int stdSchwellwert = 0;      // 0 = not set, after query this setting is not used anymore
        public bool stdFuerSwReports = false;
        public bool stdFuerFarbReports = false;
        public double stdReportFaktor = 1;
        public string bestNr = string.Empty;
        public string artikelNr = String.Empty;
        public String kapazitaet = String.Empty;
        public bool directUpload;
        public bool istUnsichtbar = false;
        public bool istBestellungDeaktiviert = false;
        public string exceptionMessage;

        // copied from MibValue
        public ValueQueryUpload(string erhaltenerWert, MibValue mibValue, string fehlermeldung)
        {
            this.erhaltenerWert = erhaltenerWert;

            this.wertName = mibValue.name;
            this.abfrageMethode = mibValue.method;
            this. wertTyp = mibValue.type;
            this.searchStr1 = mibValue.searchStr1;
            this.searchStrFoundAction1 = mibValue.searchStrFoundAction1;
            this.searchStr2 = mibValue.searchStr2;
            this.searchStrFoundAction2 = mibValue.searchStrFoundAction2;
            this.searchStr3 = mibValue.searchStr3;
            this.searchStrFoundAction3 = mibValue.searchStrFoundAction3;
            this.stdSchwellwert = mibValue.tonerThreshold;
            this.stdFuerSwReports = mibValue.istFuerSwReports;
            this.stdFuerFarbReports = mibValue.istFuerFarbReports;
            this.stdReportFaktor = mibValue.reportFaktor;
            this.bestNr = mibValue.bestNr;
            this.artikelNr = mibValue.artikelNr;
            this.kapazitaet = mibValue.capacity;
            this.directUpload = mibValue.directUpload;
            this.istUnsichtbar = mibValue.istUnsichtbar;
            this.istBestellungDeaktiviert = mibValue.istBestellungDeaktiviert;
            // The caller's error text is kept apart from erhaltenerWert, so one upload can carry
            // both a value and an error.
            this.exceptionMessage = fehlermeldung;
        }
    }
}
