/*
 * One timestamped status message as it is stored in the XML status file, with the id and text as
 * attributes and the date as an element.
 */
using System;
using System.Xml.Serialization;

namespace Base
{
    public class StatusMeldung
    {
        [XmlAttribute("Id")]
        public int id;          // "id"
        [XmlAttribute("Meldung")]
        public string meldung;  // "meldung"
        /// <summary>
        /// DataType "date" writes only the date part, so a read-back entry has midnight as its
        /// time.
        /// </summary>
        [XmlElement(typeof(DateTime), DataType="date", ElementName = "Datum")]
        public DateTime datum = Definitions.NEVER;    // "datum"

        public StatusMeldung()
        {
        }

        public StatusMeldung(int id, DateTime datum, string meldung)
        {
            this.id = id;
            this.datum = datum;
            this.meldung = meldung;
        }
    }
}
