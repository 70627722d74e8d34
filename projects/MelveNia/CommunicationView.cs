namespace MelveNia
{
    /// <summary>
    /// The communication tab: upload method, mail server, proxy and update permissions. Every
    /// setting marks the view model as changed (isDirty), like ViewModel.kundenName; the constructor
    /// sets the defaults on the fields so that a new view model starts clean.
    /// </summary>
    public class CommunicationView : Base.INotify
    {
        /// <summary>
        /// The entries of the mail combo, in their order.
        /// </summary>
        public enum MailType : int
        {
            standard = 0,
            eigener = 1
        }

        private ViewModel vm;

        private byte _curUploadMethod;
        private int _curMailType;
        private string _smtpMailSender;
        private string _smtpServer;
        private string _smtpUser;
        private string _smtpPassword;
        private int _smtpPort;
        private bool _smtpSSL;
        private bool _smtpCheckCertificate;
        private string _testEmail;
        private string _proxyAddress;
        private string _proxyUser;
        private string _proxyPassword;
        private bool _allowExeUpdates;
        private bool _allowMibUpdates;
        private byte _curDownloadMethod;
        private bool? _downloadsPossible;

        /// <summary>
        /// Definitions.UploadMethod: 0 = email, 1 = https.
        /// </summary>
        public byte curUploadMethod
        {
            get { return _curUploadMethod; }
            set
            {
                _curUploadMethod = value;
                SendPropertyChanged("curUploadMethod");
                vm.isDirty = true;
            }
        }
        /// <summary>
        /// A MailType. Switching shows or hides the own server (see smtpServer).
        /// </summary>
        public int curMailType
        {
            get { return _curMailType; }
            set
            {
                _curMailType = value;
                SendPropertyChanged("curMailType");
                SendPropertyChanged("smtpServer");
                vm.isDirty = true;
                updateSmtp();
            }
        }
        public string smtpMailSender
        {
            get { return _smtpMailSender; }
            set
            {
                _smtpMailSender = value;
                SendPropertyChanged("smtpMailSender");
                vm.isDirty = true;
                updateSmtp();
            }
        }
        /// <summary>
        /// Null unless the own server is chosen: the settings' smtpServer is what tells the loader
        /// and the collector (SMTP.setCustom) that an own server is used. What was typed is kept
        /// and comes back when the own server is chosen again.
        /// </summary>
        public string smtpServer
        {
            get { return curMailType == (int)MailType.eigener ? _smtpServer : null; }
            set
            {
                _smtpServer = value;
                SendPropertyChanged("smtpServer");
                vm.isDirty = true;
                updateSmtp();
            }
        }
        public string smtpUser
        {
            get { return _smtpUser; }
            set
            {
                _smtpUser = value;
                SendPropertyChanged("smtpUser");
                vm.isDirty = true;
                updateSmtp();
            }
        }
        /// <summary>
        /// Not bound (PasswordBox); MainWindow copies it in and out.
        /// </summary>
        public string smtpPassword
        {
            get { return _smtpPassword; }
            set
            {
                _smtpPassword = value;
                SendPropertyChanged("smtpPassword");
                vm.isDirty = true;
                updateSmtp();
            }
        }
        public int smtpPort
        {
            get { return _smtpPort; }
            set
            {
                _smtpPort = value;
                SendPropertyChanged("smtpPort");
                vm.isDirty = true;
                updateSmtp();
            }
        }
        public bool smtpSSL
        {
            get { return _smtpSSL; }
            set
            {
                _smtpSSL = value;
                SendPropertyChanged("smtpSSL");
                vm.isDirty = true;
                updateSmtp();
            }
        }
        public bool smtpCheckCertificate
        {
            get { return _smtpCheckCertificate; }
            set
            {
                _smtpCheckCertificate = value;
                SendPropertyChanged("smtpCheckCertificate");
                vm.isDirty = true;
                updateSmtp();
            }
        }
        /// <summary>
        /// Receiver of the test e-mail; not a setting (preset from App.config).
        /// </summary>
        public string testEmail
        {
            get { return _testEmail; }
            set
            {
                _testEmail = value;
                SendPropertyChanged("testEmail");
            }
        }
        public string proxyAddress
        {
            get { return _proxyAddress; }
            set
            {
                _proxyAddress = value;
                SendPropertyChanged("proxyAddress");
                vm.isDirty = true;
            }
        }
        public string proxyUser
        {
            get { return _proxyUser; }
            set
            {
                _proxyUser = value;
                SendPropertyChanged("proxyUser");
                vm.isDirty = true;
            }
        }
        /// <summary>
        /// Not bound (PasswordBox); MainWindow copies edits in.
        /// </summary>
        public string proxyPassword
        {
            get { return _proxyPassword; }
            set
            {
                _proxyPassword = value;
                SendPropertyChanged("proxyPassword");
                vm.isDirty = true;
            }
        }
        public bool allowExeUpdates
        {
            get { return _allowExeUpdates; }
            set
            {
                _allowExeUpdates = value;
                SendPropertyChanged("allowExeUpdates");
                vm.isDirty = true;
            }
        }
        public bool allowMibUpdates
        {
            get { return _allowMibUpdates; }
            set
            {
                _allowMibUpdates = value;
                SendPropertyChanged("allowMibUpdates");
                vm.isDirty = true;
            }
        }
        /// <summary>
        /// Definitions.DownloadMethod: 0 = ftp, 1 = https.
        /// </summary>
        public byte curDownloadMethod
        {
            get { return _curDownloadMethod; }
            set
            {
                _curDownloadMethod = value;
                SendPropertyChanged("curDownloadMethod");
                vm.isDirty = true;
            }
        }
        /// <summary>
        /// Whether downloads from the update server work at the customer's (null: not known); read
        /// from the settings and saved back unchanged.
        /// </summary>
        public bool? downloadsPossible
        {
            get { return _downloadsPossible; }
            private set
            {
                _downloadsPossible = value;
                SendPropertyChanged("downloadsPossible");
            }
        }

        public CommunicationView(ViewModel vm)
        {
            this.vm = vm;

            // the defaults of MelveNiaSettings.Content
            _curUploadMethod = (byte)Base.Definitions.UploadMethod.Email;
            _curMailType = (int)MailType.standard;
            _smtpSSL = true;
            _smtpCheckCertificate = true;
            _allowExeUpdates = true;
            _allowMibUpdates = true;
            _curDownloadMethod = (byte)Base.Definitions.DownloadMethod.Https;
            _downloadsPossible = null;
        }

        public void UpdateDownloadsPossibleHinweis(bool? downloadsPossible)
        {
            this.downloadsPossible = downloadsPossible;
        }

        /// <summary>
        /// Keeps the global mail settings (SMTP) in line with the tab, so that the test e-mail goes
        /// through the server that will be saved: the own one, or the branding's after SMTP.Reset.
        /// </summary>
        private void updateSmtp()
        {
            if (curMailType == (int)MailType.eigener)
            {
                Base.SMTP.setCustom(smtpMailSender, smtpServer, smtpUser, smtpPassword, smtpPort, smtpSSL, smtpCheckCertificate);
            }
            else
            {
                Base.SMTP.Reset();
            }
        }
    }
}
