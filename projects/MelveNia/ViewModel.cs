/*
 * Holds the main window's state: customer name, scan settings, the editable list of IP ranges and
 * a list of user-facing notes, plus communication, status and update views. The communication and
 * update views receive this instance. The constructor sets default values, builds the SNMP
 * protocol choice lists and loads the device type list from encrypted .mib files. ReadRanges later
 * shares that device list with every IP range it reads back. SaveRanges and ReadRanges store the
 * IP ranges as XML inside an encrypted file, and note-list changes are run on the UI thread so
 * background work can report progress.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Xml.Serialization;

namespace MelveNia
{
    public class ViewModel : Base.INotify
    {
        public byte curTabIdx;

        private string _kundenName;
        private bool _istErsteBestellungUnterdrueckt;
        private IpRangeItemView _curIpRange;
        private bool _isBusy;
        /// <summary>
        /// Counts outstanding busy requests; isBusy only turns false again when this count returns
        /// to zero.
        /// </summary>
        private int busyCnt;
        /// <summary>
        /// Only the kundenName setter sets this; no other setter here touches it.
        /// </summary>
        public bool isDirty;
        /// <summary>
        /// Device types loaded from the .mib folder; ReadRanges hands this same list instance to
        /// each IP range it restores.
        /// </summary>
        public List<Base.MibDevice> geraeteTypenListe;

        public string productName { get; set; }
        public string productLogo { get; set; }
        public string uploadHintEmail { get; set; }
        public string uploadHintHttps { get; set; }
        public string kundenName
        {
            get { return _kundenName; }
            set
            {
                _kundenName = value;
                SendPropertyChanged("kundenName");
                isDirty = true;
            }
        }
        public bool istErsteBestellungUnterdrueckt
        {
            get { return _istErsteBestellungUnterdrueckt; }
            set
            {
                _istErsteBestellungUnterdrueckt = value;
                SendPropertyChanged("istErsteBestellungUnterdrueckt");
            }
        }
        public IpRangeItemView curIpRange
        {
            get { return _curIpRange; }
            set
            {
                _curIpRange = value;
                SendPropertyChanged("curIpRange");
                // The WPF PasswordBox.Password property cannot be data-bound, so the selected
                // range's SNMPv3 passwords are copied into the main window's boxes by hand. A null
                // selection leaves the boxes unchanged.
                if (value != null)
                {
                    MainWindow.staticHandle.authPasswordBox.Password = value.snmpV3_AuthPassword;
                    MainWindow.staticHandle.privPasswordBox.Password = value.snmpV3_PrivPassword;
                }
            }
        }
        public ObservableCollection<IpRangeItemView> ipRanges { get; set; }
        public List<Byte> authProtokolls { get; set; }
        public List<Byte> privProtokolls { get; set; }
        private DateTime _scanUhrzeit;
        public DateTime scanUhrzeit
        {
            get { return _scanUhrzeit; }
            set
            {
                _scanUhrzeit = value;
                SendPropertyChanged("scanUhrzeit");
            }
        }
        private string _snmpGetCommunityString;
        public string snmpGetCommunityString
        {
            get { return _snmpGetCommunityString; }
            set
            {
                _snmpGetCommunityString = value;
                SendPropertyChanged("snmpGetCommunityString");
            }
        }
        public bool isBusy
        {
            get { return _isBusy; }
            set
            {
                // Acts as a counter rather than a flag. Setting true twice gives busyCnt 2; one
                // false leaves it at 1 and isBusy stays true; a second false reaches 0 and clears
                // it.
                if (value)
                {
                    busyCnt++;
                }
                else
                {
                    busyCnt--;
                }
                // Extra false assignments are clamped here, so a later true still counts up from
                // zero.
                if (busyCnt < 0)
                {
                    busyCnt = 0;
                }
                if (!value && busyCnt == 0)
                {
                    _isBusy = false;
                }
                else
                {
                    _isBusy = true;
                }
                SendPropertyChanged("isBusy");
            }
        }
        public ObservableCollection<HinweisItemView> hinweiseListe { get; set; }

        public CommunicationView communicationView { get; set; }
        public ZalteTecStatusView statusView { get; set; }
        public UpdateView updateView { get; set; }


        public ViewModel(string mibFilesPath)
        {
            scanUhrzeit = new DateTime(2000, 1, 1, 10, 0, 0);
            snmpGetCommunityString = "public";

            ipRanges = new ObservableCollection<IpRangeItemView>();
            hinweiseListe = new ObservableCollection<HinweisItemView>();
            communicationView = new CommunicationView(this);
            statusView = new ZalteTecStatusView();
            updateView = new UpdateView(this);

            authProtokolls = new List<byte>();
            // Each enum value is stored as its numeric value cast to a byte, in the ascending
            // order that Enum.GetValues returns.
            foreach (var protokoll in Enum.GetValues(typeof(Base.Definitions.SnmpAuthProtokoll)))
            {
                authProtokolls.Add((byte)(int)protokoll);
            }
            privProtokolls = new List<byte>();
            foreach (var protokoll in Enum.GetValues(typeof(Base.Definitions.SnmpPrivacyProtokoll)))
            {
                privProtokolls.Add((byte)(int)protokoll);
            }

            geraeteTypenListe = new List<Base.MibDevice>();
            // A missing folder leaves the device list empty; only .mib files directly inside the
            // folder are read.
            if (System.IO.Directory.Exists(mibFilesPath))
            {
                var files = System.IO.Directory.GetFiles(mibFilesPath, "*.mib");
                foreach (var file in files)
                {
                    geraeteTypenListe.Add(Base.MibIO.readEncryptedConfig(file));
                }
            }
        }

        public void ClearHinweise()
        {
            // Invoke runs the change synchronously on the UI thread, because a bound
            // ObservableCollection must be changed there. Callers on worker threads block until it
            // finishes.
            Application.Current.Dispatcher.Invoke(() =>
            {
                hinweiseListe.Clear();
            });
        }
        public void AddHinweis(string meldung, bool error)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                hinweiseListe.Add(new HinweisItemView(meldung, error));
            });
        }
        public bool containsError()
        {
            return hinweiseListe.Any(x => x.error == true);
        }

        public bool SaveRanges(string fileName)
        {
            var success = true;
            System.IO.FileStream fileStream = null;
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(List<IpRangeItemView>));
                fileStream = new System.IO.FileStream(fileName, System.IO.FileMode.Create, System.IO.FileAccess.Write);
                var aes = System.Security.Cryptography.Rijndael.Create();
                // Encrypts with the key and IV members of Base.LicenceManager; ReadRanges must use
                // the same pair to read the file back.
                var cs = new System.Security.Cryptography.CryptoStream(fileStream,
                    aes.CreateEncryptor(Base.LicenceManager.a1B2c3D4e5F6g7H7, Base.LicenceManager.a1B2c3D4e5F6g7H8),
                    System.Security.Cryptography.CryptoStreamMode.Write);
                serializer.Serialize(cs, ipRanges.ToList());
                fileStream.Flush();
                cs.Flush();
                aes.Clear();
                // Closing the crypto stream writes its final padded block to the file, which must
                // happen before the file stream is closed.
                cs.Close();
                fileStream.Close();
                success = true;
            }
            catch (Exception)
            {
                success = false;
            }
            finally
            {
                // If an exception occurred, the file stream is closed here; after success this
                // second close has no effect.
                if (fileStream != null) fileStream.Close();
            }
            return success;
        }
        public bool ReadRanges(string fileName)
        {
            System.IO.FileStream fileStream = null;
            try
            {
                XmlSerializer deSerializer = new XmlSerializer(typeof(List<IpRangeItemView>));
                fileStream = new System.IO.FileStream(fileName, System.IO.FileMode.Open, System.IO.FileAccess.Read) { Position = 0 };
                var aes = System.Security.Cryptography.Rijndael.Create();
                var cs = new System.Security.Cryptography.CryptoStream(fileStream,
                    aes.CreateDecryptor(Base.LicenceManager.a1B2c3D4e5F6g7H7, Base.LicenceManager.a1B2c3D4e5F6g7H8),
                    System.Security.Cryptography.CryptoStreamMode.Read);
                var ranges = (List<IpRangeItemView>)deSerializer.Deserialize(cs);
                fileStream.Flush();
                cs.Flush();
                aes.Clear();
                cs.Close();
                fileStream.Close();

                // The list is cleared only after decryption and deserialization have succeeded, so
                // an unreadable file leaves the current ranges intact.
                ipRanges.Clear();
                foreach (var item in ranges)
                {
                    item.geraeteTypenListe = geraeteTypenListe;
                    // Restores the device type by matching manufacturer and type name. No match
                    // gives null, while more than one match throws and ends in a false return.
                    item.curGeraeteTypManually = geraeteTypenListe.SingleOrDefault(md => md.hersteller == item.geraeteHersteller && md.name == item.geraeteTyp);
                    ipRanges.Add(item);
                }
                // Selecting the first range also copies its passwords into the password boxes; an
                // empty file sets the selection to null.
                curIpRange = ipRanges.FirstOrDefault();
            }
            catch (System.IO.IOException)
            {
                return false;
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                if (fileStream != null) fileStream.Close();
            }
            return true;
        }
    }
}
