using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace MelveNia
{
    /// <summary>
    /// One row of the IP range grid. Saved to *.ip files by ViewModel.SaveRanges as XML (so it needs
    /// the parameterless constructor and its serialised properties need setters); the device type
    /// list, the chosen MibDevice and the built IpRange are not part of that XML.
    /// </summary>
    public class IpRangeItemView : Base.INotify
    {
        private string _userIpRange;
        private string _snmpCommunityString;
        private int _snmpVersionIdx;
        private string _snmpV3_User;
        private string _snmpV3_Context;
        private byte _snmpV3_AuthProtokoll;
        private string _snmpV3_AuthPassword;
        private byte _snmpV3_PrivProtokoll;
        private string _snmpV3_PrivPassword;
        private string _geraeteHersteller;
        private string _geraeteTyp;
        private Base.MibDevice _curGeraeteTypManually;
        private List<Base.MibDevice> _geraeteTypenListe;

        /// <summary>
        /// The text the user typed: "a-b", one address or one host name.
        /// </summary>
        public string userIpRange
        {
            get { return _userIpRange; }
            set
            {
                _userIpRange = value;
                SendPropertyChanged("userIpRange");
            }
        }
        /// <summary>
        /// Empty means the community of the customer tab.
        /// </summary>
        public string snmpCommunityString
        {
            get { return _snmpCommunityString; }
            set
            {
                _snmpCommunityString = value;
                SendPropertyChanged("snmpCommunityString");
            }
        }
        /// <summary>
        /// Index of the version combo, the same as Definitions.DatenAbfrage: 0 = v1/v2c, 1 = v3.
        /// </summary>
        public int snmpVersionIdx
        {
            get { return _snmpVersionIdx; }
            set
            {
                _snmpVersionIdx = value;
                SendPropertyChanged("snmpVersionIdx");
            }
        }
        public string snmpV3_User
        {
            get { return _snmpV3_User; }
            set
            {
                _snmpV3_User = value;
                SendPropertyChanged("snmpV3_User");
            }
        }
        /// <summary>
        /// Context and protocols have no field in the window; they are kept so that loaded values
        /// are saved again unchanged.
        /// </summary>
        public string snmpV3_Context
        {
            get { return _snmpV3_Context; }
            set
            {
                _snmpV3_Context = value;
                SendPropertyChanged("snmpV3_Context");
            }
        }
        public byte snmpV3_AuthProtokoll
        {
            get { return _snmpV3_AuthProtokoll; }
            set
            {
                _snmpV3_AuthProtokoll = value;
                SendPropertyChanged("snmpV3_AuthProtokoll");
            }
        }
        public string snmpV3_AuthPassword
        {
            get { return _snmpV3_AuthPassword; }
            set
            {
                _snmpV3_AuthPassword = value;
                SendPropertyChanged("snmpV3_AuthPassword");
            }
        }
        public byte snmpV3_PrivProtokoll
        {
            get { return _snmpV3_PrivProtokoll; }
            set
            {
                _snmpV3_PrivProtokoll = value;
                SendPropertyChanged("snmpV3_PrivProtokoll");
            }
        }
        public string snmpV3_PrivPassword
        {
            get { return _snmpV3_PrivPassword; }
            set
            {
                _snmpV3_PrivPassword = value;
                SendPropertyChanged("snmpV3_PrivPassword");
            }
        }
        /// <summary>
        /// Manufacturer and name of the manually assigned device type; both null when none is
        /// assigned. Set through curGeraeteTypManually.
        /// </summary>
        public string geraeteHersteller
        {
            get { return _geraeteHersteller; }
            set
            {
                _geraeteHersteller = value;
                SendPropertyChanged("geraeteHersteller");
            }
        }
        public string geraeteTyp
        {
            get { return _geraeteTyp; }
            set
            {
                _geraeteTyp = value;
                SendPropertyChanged("geraeteTyp");
            }
        }
        /// <summary>
        /// The device type chosen in the combo (an entry of geraeteTypenListe). Setting it sets
        /// geraeteHersteller and geraeteTyp, which are what is saved; null removes the assignment.
        /// </summary>
        [XmlIgnore]
        public Base.MibDevice curGeraeteTypManually
        {
            get { return _curGeraeteTypManually; }
            set
            {
                _curGeraeteTypManually = value;
                SendPropertyChanged("curGeraeteTypManually");
                geraeteHersteller = value?.hersteller;
                geraeteTyp = value?.name;
            }
        }
        /// <summary>
        /// The device types of the Mibs folder, shared by all rows (ViewModel.geraeteTypenListe).
        /// </summary>
        [XmlIgnore]
        public List<Base.MibDevice> geraeteTypenListe
        {
            get { return _geraeteTypenListe; }
            set
            {
                _geraeteTypenListe = value;
                SendPropertyChanged("geraeteTypenListe");
            }
        }
        /// <summary>
        /// The range as it is saved in the settings, built anew from the row's current values.
        /// </summary>
        [XmlIgnore]
        public Base.IpRange ipRange
        {
            get
            {
                return new Base.IpRange(userIpRange)
                {
                    snmpCommunityString = snmpCommunityString,
                    datenAbfrage = snmpVersionIdx == (int)Base.Definitions.DatenAbfrage.SnmpV3 ? (byte)Base.Definitions.DatenAbfrage.SnmpV3 : (byte)Base.Definitions.DatenAbfrage.SnmpV1,
                    snmpV3User = snmpV3_User,
                    snmpV3Context = snmpV3_Context,
                    snmpV3AuthProtokoll = snmpV3_AuthProtokoll,
                    snmpV3AuthPassword = snmpV3_AuthPassword,
                    snmpV3PrivProtokoll = snmpV3_PrivProtokoll,
                    snmpV3PrivPassword = snmpV3_PrivPassword,
                    geraeteHersteller = geraeteHersteller,
                    geraeteTyp = geraeteTyp
                };
            }
        }

        /// <summary>
        /// For XmlSerializer (ViewModel.ReadRanges sets the list and the device type afterwards).
        /// </summary>
        public IpRangeItemView()
        {
        }

        /// <summary>
        /// A new row, or one line of a CSV import.
        /// </summary>
        public IpRangeItemView(string userIpRange, List<Base.MibDevice> geraeteTypenListe)
        {
            _userIpRange = (userIpRange ?? string.Empty).Trim();
            _geraeteTypenListe = geraeteTypenListe;
        }

        /// <summary>
        /// A range of the loaded settings. A device type that is not in the list is kept by name,
        /// so opening and saving does not drop it.
        /// </summary>
        public IpRangeItemView(Base.IpRange range, List<Base.MibDevice> geraeteTypenListe)
        {
            _userIpRange = range.ipRangeString;
            if (!string.IsNullOrWhiteSpace(range.ipRangeEnd))
            {
                _userIpRange += "-" + range.ipRangeEnd;
            }
            _snmpCommunityString = range.snmpCommunityString;
            _snmpVersionIdx = range.datenAbfrage;
            _snmpV3_User = range.snmpV3User;
            _snmpV3_Context = range.snmpV3Context;
            _snmpV3_AuthProtokoll = range.snmpV3AuthProtokoll;
            _snmpV3_AuthPassword = range.snmpV3AuthPassword;
            _snmpV3_PrivProtokoll = range.snmpV3PrivProtokoll;
            _snmpV3_PrivPassword = range.snmpV3PrivPassword;
            _geraeteHersteller = range.geraeteHersteller;
            _geraeteTyp = range.geraeteTyp;
            _geraeteTypenListe = geraeteTypenListe;
            _curGeraeteTypManually = geraeteTypenListe?.FirstOrDefault(md => md != null && md.hersteller == _geraeteHersteller && md.name == _geraeteTyp);
        }

        /// <summary>
        /// A copy of another row ("Bereich kopieren"), passwords and device type included.
        /// </summary>
        public IpRangeItemView(IpRangeItemView other, List<Base.MibDevice> geraeteTypenListe)
        {
            _userIpRange = other.userIpRange;
            _snmpCommunityString = other.snmpCommunityString;
            _snmpVersionIdx = other.snmpVersionIdx;
            _snmpV3_User = other.snmpV3_User;
            _snmpV3_Context = other.snmpV3_Context;
            _snmpV3_AuthProtokoll = other.snmpV3_AuthProtokoll;
            _snmpV3_AuthPassword = other.snmpV3_AuthPassword;
            _snmpV3_PrivProtokoll = other.snmpV3_PrivProtokoll;
            _snmpV3_PrivPassword = other.snmpV3_PrivPassword;
            _geraeteHersteller = other.geraeteHersteller;
            _geraeteTyp = other.geraeteTyp;
            _geraeteTypenListe = geraeteTypenListe;
            _curGeraeteTypManually = other.curGeraeteTypManually;
        }
    }
}
