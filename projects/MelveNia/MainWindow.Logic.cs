/*
 * Drives the collector's configuration window. The constructor loads the settings file into a
 * ViewModel that becomes the DataContext, and button handlers move between five tabs whose order
 * is given by TabIndex. Edits change the ViewModel and set isDirty. Saving runs on a
 * BackgroundWorker that validates the entries, writes them through createContent and WriteToHdd,
 * restarts the collector service and waits for upload and download marker files. A second, endless
 * worker polls the status file once a second, and update checks may relaunch the process elevated
 * with an argument that the constructor picks up.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Telerik.Windows.Controls;
using AutoUpdate;
using Base;

namespace MelveNia
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// The new modifier hides the TabIndex property that Window inherits, so inside this class
        /// TabIndex names this enum. The values follow the tab order, and the navigation handlers
        /// compare them with vm.curTabIdx to tell whether the target tab lies before the current
        /// one.
        /// </summary>
        private new enum TabIndex
        {
            kunde = 0,
            ip = 1,
            kommunikation = 2,
            zusammenfassung = 3,
            /// <summary>
            /// UpdateBtn_Click does not compare against this index; it passes a fixed false to
            /// showTab.
            /// </summary>
            update = 4
        }

        /// <summary>
        /// Set to the most recently constructed window in the constructor and null until then.
        /// </summary>
        public static MainWindow staticHandle = null;

        /// <summary>
        /// Recipient passed to both ServiceUpdater instances in CheckForUpdatesBtn_Click.
        /// </summary>
        private static string emailReceiverForUpdates = "updates@collector-vendor.example";

        /// <summary>
        /// Default only: the constructor replaces it with the branding provider's
        /// collectorServiceName before any handler uses it.
        /// </summary>
        private static string zalteTecServiceName = "ZalteTec";
        /// <summary>
        /// Collector install folder, one level above the executable folder; unlike the manager
        /// path, branding does not change it.
        /// </summary>
        private static string zalteTecPath = Path.Combine(LocalDefinitions.EXE_PATH, "../");

        /// <summary>
        /// Both manager values are overwritten in the constructor from the branding provider, so
        /// these defaults last only until the first window is built.
        /// </summary>
        private static string argosManagerServiceName = "ArgosManager";
        private static string argosManagerPath = Path.Combine(LocalDefinitions.EXE_PATH, "../", "ArgosManager");

        /// <summary>
        /// Settings file read in the constructor and written by WriteToHdd.
        /// </summary>
        private string configFileName = Path.Combine(LocalDefinitions.EXE_PATH, "settings.txt");
        private string mibFilesPath = Path.Combine(LocalDefinitions.EXE_PATH, "..\\Mibs");
        /// <summary>
        /// Status file polled by ShowCollectorStatus and cleared at the start of each save.
        /// </summary>
        private string statusFileName = Path.Combine(LocalDefinitions.EXE_PATH, "..\\status.data");

        /// <summary>
        /// Static, so it is shared by all instances and reassigned on each constructor call; it
        /// supplies service names, display names and domains.
        /// </summary>
        private static BrandingBase urls = null;
        private ViewModel vm = null;
        private StatusManager statusManager;

        /// <summary>
        /// When false, CheckForUpdatesBtn_Click installs an available update without asking. It is
        /// set false only for the elevated restart and set back to true after an update has run.
        /// </summary>
        private bool askUserBeforeUpdate = true;

        /// <summary>
        /// Replaced on every save; the previous instance receives CancelAsync, so its upload and
        /// download waits stop early.
        /// </summary>
        private System.ComponentModel.BackgroundWorker saveSettingsBgw;

        /// <summary>
        /// Order matters here: the branding provider must exist before the service names and upload
        /// hints read it. All ViewModel fields are filled before DataContext is set, and the status
        /// poller starts last.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();

            MainWindow.staticHandle = this;

            ((SolidColorBrush)FindResource("AccentColor")).Color = CLIENT_SELECTOR.accentColor;

            Universal.hideTabItems(this.TabControl);
            Animation.setWindowBounds(this.Width, this.Height);

            LicenceManager.initialize();

            // Must come before the service name and path assignments below and before the upload
            // hints, which read its strings.
            urls = ServerSelector.CreateCustomStringsProvider();

            // Overwrites the static defaults with branding values. The manager path is rebuilt
            // from managerSubdir; for example, a subdir "Mgr" gives EXE_PATH/../Mgr.
            zalteTecServiceName = urls.collectorServiceName;
            argosManagerServiceName = urls.managerServiceName;
            argosManagerPath = Path.Combine(LocalDefinitions.EXE_PATH, "../", urls.managerSubdir);

            vm = new ViewModel(mibFilesPath);
            vm.curTabIdx = (int)TabIndex.kunde;
            // Null when the app setting is missing; TestEmailBtn then asks for an address.
            vm.communicationView.testEmail = ConfigurationManager.AppSettings["TestEmailadresse"];

            //- create background worker for saving settings
            saveSettingsBgw = new System.ComponentModel.BackgroundWorker();
            // Required because EinstellungenUeberpruefenUndSpeichern calls CancelAsync on this
            // worker, and CancelAsync throws InvalidOperationException when cancellation support
            // is off.
            saveSettingsBgw.WorkerSupportsCancellation = true;
            
            statusManager = new StatusManager(statusFileName);

            // The app setting must parse as True or False, ignoring case; a missing or different
            // value makes Boolean.Parse throw, and the window is not built.
            vm.istErsteBestellungUnterdrueckt = Boolean.Parse(ConfigurationManager.AppSettings["ErsteBestellungUnterdruecken"]);

            vm.productName = ServerSelector.GetBranding();
            // Only these three branding values set a logo; any other value leaves productLogo at
            // the ViewModel's default.
            switch (ServerSelector.GetBrandingAsByte())
            {
                case (byte)ServerSelector.ArgosServerSwitch.GARDERIA_TERRA:
                    vm.productLogo = "Resources/dorsato.png";
                    break;
                case (byte)ServerSelector.ArgosServerSwitch.ZENSAVEL:
                    vm.productLogo = "Resources/pelsarix.png";
                    break;
                case (byte)ServerSelector.ArgosServerSwitch.GARDERIA_KD:
                    vm.productLogo = "Resources/dorsato.png";
                    break;
            }

            // Both hints are built once from the branding strings and are not refreshed later.
            vm.uploadHintEmail = "Datenpakete werden als Email mit verschlüsseltem Anhang an " + urls.emailUploadAddress + " verschickt.";
            vm.uploadHintHttps = "Datenpakete werden verschlüsselt an " + urls.uploadDomain + " übertragen. Falls Updates erlaubt sind, werden diese von " + urls.updateDomain + " heruntergeladen.";

            //- global static with email settings
            SMTP.Reset();

            //- Einstellungen laden
            if (File.Exists(configFileName))
            {
                // readSettings reports failure through content.exception instead of throwing. When
                // the file does not exist, the ViewModel keeps its defaults.
                MelveNiaSettings.Content content = MelveNiaSettings.readSettings(configFileName);
                if (content.exception == null)
                {
                    vm.kundenName = content.kundenName;
                    vm.communicationView.curUploadMethod = content.uploadMethod;

                    vm.communicationView.allowExeUpdates = content.allowExeUpdates;
                    vm.communicationView.allowMibUpdates = content.allowMibUpdates;
                    vm.communicationView.curDownloadMethod = content.downloadMethod;

                    // The list is rebuilt from the stored range strings, and the first entry
                    // becomes current, or null when the file holds none.
                    vm.ipRanges = new System.Collections.ObjectModel.ObservableCollection<IpRangeItemView>(content.ipRanges.Select(x => new IpRangeItemView(x, vm.geraeteTypenListe)));
                    vm.curIpRange = vm.ipRanges.FirstOrDefault();
                    // Only hour and minute are used; the date part is fixed and never read back.
                    // For example, 2:30 becomes 2000-01-01 02:30, and createContent stores back
                    // just Hour and Minute. An hour above 23 or a minute above 59 makes the
                    // DateTime constructor throw.
                    vm.scanUhrzeit = new DateTime(2000, 1, 1, content.scanStunde, content.scanMinute, 0);
                    vm.snmpGetCommunityString = content.snmpGetCommunityString;

                    //- email settings
                    if (content.smtpServer != null)
                    {
                        // A stored SMTP server switches the mail type to the customer's own
                        // server; without one, the mail type keeps its default.
                        vm.communicationView.curMailType = (int)CommunicationView.MailType.eigener;
                        vm.communicationView.smtpMailSender = content.smtpMailSender;
                        vm.communicationView.smtpServer = content.smtpServer;
                        vm.communicationView.smtpUser = content.smtpUser;
                        vm.communicationView.smtpPassword = content.smtpPassword;
                        vm.communicationView.smtpPort = content.smtpPort;
                        vm.communicationView.smtpSSL = content.smtpSSL;
                        vm.communicationView.smtpCheckCertificate = content.smtpCheckCertificate;
                        // The password box is not bound, so its content is set here and copied
                        // back by smtpPasswordTb_KeyUp.
                        smtpPasswordTb.Password = content.smtpPassword;
                    }

                    //- proxy settings
                    vm.communicationView.proxyAddress = content.proxyAddress;
                    vm.communicationView.proxyUser = content.proxyUser;
                    vm.communicationView.proxyPassword = content.proxyPassword;

                    // Hands the stored downloadsPossible flag to the communication view;
                    // createContent writes it back from there.
                    vm.communicationView.UpdateDownloadsPossibleHinweis(content.downloadsPossible);

                    // Cleared last so that values just loaded from the file do not count as
                    // unsaved changes in Window_Closing.
                    vm.isDirty = false;
                }
                else
                {
                    // The load error is shown, and the window carries on with default values.
                    System.Windows.MessageBox.Show("Fehler beim Laden der Einstellungen: " + content.exception.Message);
                }
            }
            // Set after all loading, so the bindings first see the loaded values.
            DataContext = vm;

            //- aktuallitätsprüfung
            String[] parameterListe = System.Environment.GetCommandLineArgs();
            // Index 0 holds the program path, so a length above 1 means an argument was passed.
            if (parameterListe.Length > 1)
            {
                // Damit die Updatefrage nicht wiederholt wird, wenn der Config-Prozess sich selbst mit Adminrechten startet.
                // Siehe RestartAsAdmin()-Methode
                if (parameterListe[1] == "RestartingAsAdmin_StartUpdateDirectly")
                {
                    UpdateBtn_Click(null, null);
                    // Must be false before CheckForUpdatesBtn_Click starts its worker, because
                    // that worker reads the flag once an update is found.
                    askUserBeforeUpdate = false;
                    CheckForUpdatesBtn_Click(null, null);
                }

            }
            

            //- Anzeigethread starten
            System.ComponentModel.BackgroundWorker bgw = new System.ComponentModel.BackgroundWorker();
            // ShowCollectorStatus never returns, so this worker never completes; as a thread-pool
            // background thread it does not keep the process alive at exit.
            bgw.DoWork += ShowCollectorStatus;
            bgw.RunWorkerAsync();
        }

        /// <summary>
        /// Once a second, reads the status file and hands the result to the status view through the
        /// dispatcher, so the view is changed on the UI thread. Any exception from reading or
        /// dispatching is logged, and the next round runs a second later.
        /// </summary>
        private void ShowCollectorStatus(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            /* Ergebnis des Scans anzeigen */
            while (true)
            {
                try
                {
                    System.Threading.Thread.Sleep(1000);
                    StatusManager.Serialized data = statusManager.readStatus(statusFileName);
                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                    {
                        // Auf UI-Thread Werte eintragen
                        vm.statusView.Update(data);
                    });
                }
                catch (Exception ex)
                {
                    TextLog.AddMessage(ex, false);
                }
            }
        }

        // ------------------- BUTTON CLICK -------------------
        private void KundeBtn_Click(object sender, RoutedEventArgs e)
        {
            // Passes a fixed true where the other handlers compare indices; kunde is index 0, so
            // every other tab lies after it.
            Universal.showTab(this.TabControl, this.KundeTab, this.KundeGrid, true);
            vm.curTabIdx = (int)TabIndex.kunde;
        }

        private void IpRangeBtn_Click(object sender, RoutedEventArgs e)
        {
            // The flag tells showTab whether the current tab lies after the target. For example,
            // going from zusammenfassung (3) to ip (1) gives true, while going from kunde (0)
            // gives false.
            Universal.showTab(this.TabControl, this.IpRangeTab, this.IpRangeGrid, vm.curTabIdx > (int)TabIndex.ip);
            vm.curTabIdx = (int)TabIndex.ip;
        }

        private void KommunikationBtn_Click(object sender, RoutedEventArgs e)
        {
            Universal.showTab(this.TabControl, this.KommunikationTab, this.KommunikationGrid, vm.curTabIdx > (int)TabIndex.kommunikation);
            vm.curTabIdx = (int)TabIndex.kommunikation;
        }

        private void SpeichernBtn_Click(object sender, RoutedEventArgs e)
        {
            // Only starts the worker, so validation and saving continue after the tab switch
            // below, and the summary tab fills with hints while they run.
            EinstellungenUeberpruefenUndSpeichern();
            Universal.showTab(this.TabControl, this.ZusammenfassungTab, this.ZusammenfassungGrid, vm.curTabIdx > (int)TabIndex.zusammenfassung);
            vm.curTabIdx = (int)TabIndex.zusammenfassung;
        }

        private void UpdateBtn_Click(object sender, RoutedEventArgs e)
        {
            // Fixed false because update is the highest index, so no tab lies after it.
            Universal.showTab(this.TabControl, this.UpdateTab, this.UpdateGrid, false);
            vm.curTabIdx = (int)TabIndex.update;
        }

        // ------------------- SMTP PASSWORD BOX -------------------
        private void smtpPasswordTb_KeyUp(object sender, KeyEventArgs e)
        {
            // PasswordBox.Password is not a bindable property, so each key release copies it into
            // the ViewModel.
            vm.communicationView.smtpPassword = smtpPasswordTb.Password;
        }

        // ------------------- Proxy PASSWORD BOX -------------------
        private void proxyPasswordTb_KeyUp(object sender, KeyEventArgs e)
        {
            // Same copying as for the SMTP box, for the proxy password.
            vm.communicationView.proxyPassword = proxyPasswordTb.Password;
        }

        // ------------------- IP RANGE TAB -------------------
        private void NeueIpRangeBtn_Click(object sender, RoutedEventArgs e)
        {
            // A new row starts with an empty range string and becomes current; isDirty makes
            // Window_Closing ask before exit.
            var newIpRangeItemView = new IpRangeItemView(string.Empty, vm.geraeteTypenListe);
            vm.ipRanges.Add(newIpRangeItemView);
            vm.curIpRange = newIpRangeItemView;
            vm.isDirty = true;
        }

        private void IpRangeKopierenBtn_Click(object sender, RoutedEventArgs e)
        {
            IpRangeItemView cur = vm.curIpRange;
            if (cur == null)
            {
                return;
            }
            // Built from the current row through the copy constructor and appended at the end of
            // the list, not after the source row.
            var newIpRange = new IpRangeItemView(cur, vm.geraeteTypenListe);
            vm.ipRanges.Add(newIpRange);
            vm.curIpRange = newIpRange;
            vm.isDirty = true;
        }

        private void IpRangeLoeschenBtn_Click(object sender, RoutedEventArgs e)
        {
            // Takes the row from the clicked button's DataContext, not from curIpRange, so each
            // row's delete button removes its own row.
            IpRangeItemView cur = (sender as System.Windows.Controls.Button).DataContext as IpRangeItemView;
            if (cur == null)
            {
                return;
            }
            MessageBoxResult result = MessageBox.Show("Diesen Eintrag löschen?", "Bestätigung", MessageBoxButton.YesNo);
            if (result == MessageBoxResult.Yes)
            {
                vm.ipRanges.Remove(cur);
                // After removal, the first remaining row becomes current, or null when the list is
                // empty.
                vm.curIpRange = vm.ipRanges.FirstOrDefault();
                vm.isDirty = true;
            }
        }

        // ------------------- IP RANGE IMPORT/EXPORT -------------------
        private void SaveRangesBtn_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog();
            saveFileDialog.Filter = "IP-Datei (*.ip)|*.ip";
            if (saveFileDialog.ShowDialog() == true)
            {
                vm.SaveRanges(saveFileDialog.FileName);
            }
        }

        private void ReadRangesBtn_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();
            openFileDialog.Filter = "IP-Datei (*.ip)|*.ip";
            if (openFileDialog.ShowDialog() == true)
            {
                // ReadRanges signals failure by returning false; what happens to the existing rows
                // is decided inside the ViewModel.
                if (!vm.ReadRanges(openFileDialog.FileName))
                {
                    MessageBox.Show("IP-Datei konnte nicht gelesen werden.");
                }
            }
        }

        private void CsvImportBtn_Click(object sender, RoutedEventArgs e)
        {
            MessageBoxResult result = MessageBox.Show("Import von IP-Adressen oder Hostnamen beginnen?" + "\n\n" + "Hinweis: Daten müssen in der ersten Spalte stehen, die Trennzeichen müssen Semikolons sein.", "Import starten", MessageBoxButton.YesNo);
            if (result == MessageBoxResult.No) return;
            
            Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();
            openFileDialog.Filter = "CSV-Dateien (*.csv)|*.csv";
            if (openFileDialog.ShowDialog() == true)
            {
                var lines = File.ReadAllLines(openFileDialog.FileName);
                foreach (string line in lines)
                {
                    string[] fields = line.Split(';');
                    var newIpRangeItemView = new IpRangeItemView(fields[0], vm.geraeteTypenListe);
                    vm.ipRanges.Add(newIpRangeItemView);
                }
                vm.isDirty = true;
            }
        }

        // ------------------- SNMP V3 PASSWORD BOXES -------------------
        private void authPasswordBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Ignored when no row is current; the value goes to the row last selected through the
            // focus and drop-down handlers below.
            if (vm.curIpRange != null)
            {
                vm.curIpRange.snmpV3_AuthPassword = authPasswordBox.Password;
            }
        }

        private void privPasswordBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (vm.curIpRange != null)
            {
                vm.curIpRange.snmpV3_PrivPassword = privPasswordBox.Password;
            }
        }

        // ------------------- Möglichkeit, user IP range auswählen ohne Text zu ändern -------------------
        private void RadWatermarkTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            // Focusing a row's text box makes that row current without editing it, so the SNMPv3
            // password boxes and the copy button act on it.
            RadWatermarkTextBox radWatermarkTextBox = sender as RadWatermarkTextBox;
            IpRangeItemView ipRangeItemView = radWatermarkTextBox.DataContext as IpRangeItemView;
            vm.curIpRange = ipRangeItemView;
        }

        /// <summary>
        /// Same selection as the focus handler, triggered by opening the row's combo box.
        /// </summary>
        private void RadComboBox_DropDownOpened(object sender, EventArgs e)
        {
            RadComboBox comboBox = sender as RadComboBox;
            IpRangeItemView ipRangeItemView = comboBox.DataContext as IpRangeItemView;
            vm.curIpRange = ipRangeItemView;
        }

        /// <summary>
        /// Same selection again, for keyboard focus on the combo box.
        /// </summary>
        private void RadComboBox_GotFocus(object sender, RoutedEventArgs e)
        {
            RadComboBox comboBox = sender as RadComboBox;
            IpRangeItemView ipRangeItemView = comboBox.DataContext as IpRangeItemView;
            vm.curIpRange = ipRangeItemView;
        }

        // ------------------- COMMUNICATION TAB -------------------
        private void TestEmailBtn(object sender, RoutedEventArgs e)
        {
            // Writes a small zip file as an attachment, sends it with the static SMTP settings,
            // and reports the outcome both as a hint and as a message box.
            try
            {
                // Checked first, so no attachment is written without a recipient.
                if (String.IsNullOrWhiteSpace(vm.communicationView.testEmail))
                {
                    MessageBox.Show("Bitte eine Email-Adresse für den Test angeben!");
                    return;
                }

                // Written next to the executable and overwritten on each test.
                String attachmentFileName = Path.Combine(LocalDefinitions.EXE_PATH, "testmailAttachment.data");

                // write some dummy zip content
                ZipHelper.ZipContent zipContent = new ZipHelper.ZipContent();
                zipContent.fileName = "test.argosData";
                zipContent.fileContent = "Hier steht nur ein Hurz drin!";
                ZipHelper.WriteZipFile(attachmentFileName, zipContent);

                // sendTextMail reports failure by returning false; exceptions from it or from the
                // zip step fall through to the catch below.
                if (SMTP.sendTextMail(vm.communicationView.testEmail, "Test-Email von " + vm.kundenName, "Dies ist eine Testnachricht von der Installation bei Kunde " + vm.kundenName + " um den Mailversand zu testen. Im Anhang befindet sich ein verschlüsseltes Datenpaket von " + vm.productName + ".", attachmentFileName))
                {
                    String message = "Test-Email erfolgreich an " + vm.communicationView.testEmail + " verschickt.";
                    // The second argument of AddHinweis marks the hint as an error: false here,
                    // true in the failure branch.
                    vm.AddHinweis(message, false);
                    MessageBox.Show(message);
                }
                else
                {
                    String message = "Test-Email konnte nicht verschickt werden!";
                    vm.AddHinweis(message, true);
                    MessageBox.Show(message);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Unerwarteter Fehler: " + ex.Message + ex.StackTrace);
            }
        }

        // ------------------- SETTINGS / SUMMARY TAB -------------------
        private void EinstellungenUeberpruefenUndSpeichern()
        {
            // allowSaving is captured by both lambdas: DoWork clears it when a check fails, and
            // RunWorkerCompleted reads it afterwards to show the blocking message. The file is
            // written only when the customer name is set and all ranges are valid; the manager
            // service state is reported but does not block saving.
            bool allowSaving = true;

            // Stops the marker waits of a still-running earlier save through CancellationPending;
            // that save's other steps still run to their end. The field then points to a fresh
            // worker.
            saveSettingsBgw.CancelAsync();
            saveSettingsBgw = new System.ComponentModel.BackgroundWorker();
            saveSettingsBgw.WorkerSupportsCancellation = true;

            saveSettingsBgw.DoWork += (s, e) =>
            {
                try
                {
                    /** Zurücksetzen der Textbox im Hinweisereich */
                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                    {
                        // The status file, hint list and message list are cleared on the UI thread
                        // through the dispatcher before any new hint is added.
                        statusManager.ClearStatusFile();
                        vm.ClearHinweise();
                        vm.statusView.nachrichtenListe.Clear();
                    });

                    // Kundennamen prüfen
                    if (String.IsNullOrWhiteSpace(vm.kundenName))
                    {
                        allowSaving = false;
                        vm.AddHinweis("Name des Kunden muss angegeben werden", true);
                    }
                    else
                    {
                        vm.AddHinweis("Name des Kunden angegeben", false);
                    }

                    //  Ip Bereiche prüfen
                    IpRangeManager ipRangeManager = new IpRangeManager();
                    // The manager gets every row's range string, and isValid fails the whole check
                    // if any one of them is wrong.
                    ipRangeManager.LoadRanges(from x in vm.ipRanges select x.ipRange);
                    if (ipRangeManager.isValid())
                    {
                        // Counts all addresses by enumerating them.
                        int addressCnt = ipRangeManager.GetAllIpAdresses().Count();
                        string addressCntStr = " Adressen";
                        // Only exactly one address takes the singular; zero uses the plural.
                        if (addressCnt == 1)
                        {
                            addressCntStr = " Adresse";
                        }

                        // Estimated duration = 5 × addresses / threads × 5 seconds. For example,
                        // 200 addresses with 10 threads give 500 s, which is over 2 minutes and
                        // under an hour, so the hint reads "8 Min."; 4000 s would read "1.1 Std.".
                        int maxThreadCnt = ThreadHelper.getMaxThreadCnt(addressCnt);
                        string dauerStr = null;
                        TimeSpan ts = TimeSpan.FromSeconds(5.0 * addressCnt / maxThreadCnt * 5.0); 
                        if (ts.TotalHours > 1)
                            dauerStr = ts.TotalHours.ToString("N1") + " Std.";
                        else if (ts.TotalMinutes > 2)
                            dauerStr = ts.TotalMinutes.ToString("N0") + " Min.";
                        else
                            dauerStr = ts.TotalSeconds.ToString("N0") + " Sek.";

                        vm.AddHinweis("IP-Bereich korrekt angegeben (" + addressCnt.ToString() + addressCntStr + ", Scandauer ca. " + dauerStr + ")", false);
                    }
                    else
                    {
                        allowSaving = false;
                        vm.AddHinweis("Ein IP-Bereich wurde nicht korrekt angegeben", true);
                    }

                    // ARGOSMANAGER dienst prüfen
                    try
                    {
                        // This check only adds a hint; an exception from the service query becomes
                        // an error hint instead of ending the save.
                        if (ServiceHelper.isRunning(argosManagerServiceName))
                        {
                            vm.AddHinweis(urls.managerDisplayName + "-Dienst wurde gestartet", false);
                        }
                        else
                        {
                            vm.AddHinweis(urls.managerDisplayName + "-Dienst ist nicht gestartet", true);
                        }
                    }
                    catch (Exception ex)
                    {
                        vm.AddHinweis(urls.managerDisplayName + "-Dienst: " + ex.Message, true);
                    }

                    // es wird gespeichert - prüfen, ob der dienst auch gestartet werden kann
                    if (allowSaving)
                    {
                        // The marker files are looked for one folder above the executable folder.
                        String uploadSuccessfulFileName = Path.Combine(LocalDefinitions.EXE_PATH + "\\..", "UploadSuccessful.txt");
                        String downloadSuccessfulFileName = Path.Combine(LocalDefinitions.EXE_PATH + "\\..", "DownloadSuccessful.txt");

                        // Written before the collector restart, so the restarted service can read
                        // the new settings.
                        WriteToHdd();

                        // zaltetec dienst neu starten
                        if (ServiceHelper.isRunning(zalteTecServiceName))
                        {
                            // A running collector is stopped and started; a stopped one is only
                            // started. In both cases its state is checked 500 ms later and sets
                            // the status rectangle color.
                            vm.AddHinweis("Starte " + urls.collectorDisplayName + " neu um Einstellungen zu testen...", false);
                            ServiceHelper.stop(zalteTecServiceName);
                            ServiceHelper.start(zalteTecServiceName);
                        }
                        else
                        {
                            vm.AddHinweis("Starte " + urls.collectorDisplayName + "...", false);
                            ServiceHelper.start(zalteTecServiceName);
                        }

                        System.Threading.Thread.Sleep(500);
                        if (ServiceHelper.isRunning(zalteTecServiceName))
                        {
                            vm.AddHinweis(urls.collectorDisplayName + "-Dienst wurde gestartet", false);
                            vm.statusView.rectColor = Brushes.LightGreen;
                        }
                        else
                        {
                            vm.AddHinweis(urls.collectorDisplayName + "-Dienst ist nicht gestartet", true);
                            vm.statusView.rectColor = Brushes.OrangeRed;
                        }

                        // verbindung überprüfen
                        vm.AddHinweis("Prüfe Verbindung zu Server...", false);
                        System.Threading.Thread.Sleep(500); // es kann etwas dauern bis der zaltetec die neuen einstellungen hat

                        // s is this worker; the tests poll its CancellationPending so they stop
                        // when a newer save cancels it.
                        var backgroundWorker = s as System.ComponentModel.BackgroundWorker;
                        TestUploads(uploadSuccessfulFileName, backgroundWorker);

                        // The download test runs only when executable or MIB updates are allowed.
                        if(vm.communicationView.allowExeUpdates || vm.communicationView.allowMibUpdates)
                        {
                            TestDownloads(downloadSuccessfulFileName, backgroundWorker);
                        }
                    }

                    // On a normal end, the save button is re-enabled on the UI thread; after an
                    // exception, the completed handler does this instead.
                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                    {
                        vm.isBusy = false;
                        SpeichernBtn.IsEnabled = !vm.isBusy;
                    });
                }
                catch (Exception ex)
                {
                    // Storing the exception in Result, rather than letting it escape, keeps
                    // e.Error null, so RunWorkerCompleted can read Result without it throwing.
                    e.Result = ex;
                }
            };

            // Runs on the UI thread after DoWork. A non-null Result can only be the stored
            // exception, because DoWork sets Result nowhere else.
            saveSettingsBgw.RunWorkerCompleted += (s, e) =>
            {
                if (e.Result != null)
                {
                    vm.isBusy = false;
                    SpeichernBtn.IsEnabled = !vm.isBusy;
                    MessageBox.Show("Fehler: " + e.Result?.ToString());
                }
                // Also shown after an exception, since allowSaving keeps whatever value DoWork had
                // reached by then.
                if (!allowSaving)
                {
                    MessageBox.Show("Speichern wurde wegen fehlerhafter Einstellungen verhindert. Bitte die angegeben Fehlermeldungen im Hinweisbereich überprüfen!");
                }

            };

            // run
            vm.isBusy = true;
            // Disabled during the run so a second click cannot start overlapping saves; re-enabled
            // at the end of DoWork, or in RunWorkerCompleted when DoWork failed.
            SpeichernBtn.IsEnabled = !vm.isBusy;
            saveSettingsBgw.RunWorkerAsync();
        }

        /// <summary>
        /// Checks every 500 ms for about 10 seconds, roughly 20 checks, for a marker file whose
        /// text parses as a date. The marker counts if it is less than 5 minutes older than the
        /// test start; a newer one gives a negative difference and counts too. For example, with a
        /// start of 10:00, a marker of 09:57 passes and one of 09:54 fails. On cancellation it
        /// returns without adding a hint.
        /// </summary>
        private void TestDownloads(string downloadSuccessfulFileName, System.ComponentModel.BackgroundWorker bgw)
        {
            DateTime started = DateTime.Now;
            bool downloadSucceeded = false;
            do
            {
                System.Threading.Thread.Sleep(500);
                if (bgw.CancellationPending)
                {
                    return;
                }
                if (File.Exists(downloadSuccessfulFileName))
                {
                    string markerText = File.ReadAllText(downloadSuccessfulFileName);
                    DateTime markerTime = new DateTime();
                    if (DateTime.TryParse(markerText, out markerTime))
                    {
                        if ((started - markerTime).TotalMinutes < 5) // not older than 5min
                        {
                            downloadSucceeded = true;
                            break;
                        }
                    }
                }
            } while ((DateTime.Now - started).TotalSeconds <= 10);

            string feedback = "Download-Test war nicht erfolgreich.";
            if (downloadSucceeded)
            {
                feedback = "Download-Test erfolgreich!";
            }
            // The error flag is the negation of success, so a failed test appears as an error
            // hint.
            vm.AddHinweis(feedback, !downloadSucceeded);
        }

        /// <summary>
        /// Same procedure as TestDownloads, for the upload marker; an unparsable or old marker just
        /// keeps the loop going until the time limit.
        /// </summary>
        private void TestUploads(String uploadSuccessfulFileName, System.ComponentModel.BackgroundWorker bgw)
        {
            DateTime started = DateTime.Now;
            bool uploadSucceeded = false;
            do
            {
                // Checks every 500 ms for up to about 10 seconds; like in TestDownloads, a marker
                // counts only if its timestamp is less than 5 minutes before the test started.
                System.Threading.Thread.Sleep(500);
                if (bgw.CancellationPending)
                {
                    // Returns without a hint when a newer save has cancelled this worker.
                    return;
                }
                if (File.Exists(uploadSuccessfulFileName))
                {
                    DateTime markerTime;
                    if (DateTime.TryParse(File.ReadAllText(uploadSuccessfulFileName), out markerTime) && (started - markerTime).TotalMinutes < 5)
                    {
                        uploadSucceeded = true;
                        break;
                    }
                }
            } while ((DateTime.Now - started).TotalSeconds <= 10);

            string feedback = "Upload-Test war nicht erfolgreich.";
            if (uploadSucceeded)
            {
                feedback = "Upload-Test erfolgreich!";
            }
            vm.AddHinweis(feedback, !uploadSucceeded);
        }

        // ------------------- --------------- -------------------

        private MelveNiaSettings.Content createContent()
        {
            // Collects the ViewModel state into the record that WriteToHdd passes to
            // writeSettings. It mirrors what the constructor loads, plus
            // istErsteBestellungUnterdrueckt, which is read from the app settings and only written
            // here; the scan time keeps only hour and minute.
            return new MelveNiaSettings.Content()
            {
                kundenName = vm.kundenName,
                istErsteBestellungUnterdrueckt = vm.istErsteBestellungUnterdrueckt,

                // upload method
                uploadMethod = vm.communicationView.curUploadMethod,

                // email settings
                smtpMailSender = vm.communicationView.smtpMailSender,
                smtpUser = vm.communicationView.smtpUser,
                smtpPassword = vm.communicationView.smtpPassword,
                smtpServer = vm.communicationView.smtpServer,
                smtpPort = vm.communicationView.smtpPort,
                smtpSSL = vm.communicationView.smtpSSL,
                smtpCheckCertificate = vm.communicationView.smtpCheckCertificate,

                // proxy settings
                proxyAddress = vm.communicationView.proxyAddress,
                proxyUser = vm.communicationView.proxyUser,
                proxyPassword = vm.communicationView.proxyPassword,

                ipRanges = vm.ipRanges.Select(x => x.ipRange).ToList(),
                scanStunde = vm.scanUhrzeit.Hour,
                scanMinute = vm.scanUhrzeit.Minute,
                snmpGetCommunityString = vm.snmpGetCommunityString,

                // updates / downloads
                allowExeUpdates = vm.communicationView.allowExeUpdates,
                allowMibUpdates = vm.communicationView.allowMibUpdates,
                downloadMethod = vm.communicationView.curDownloadMethod,
                downloadsPossible = vm.communicationView.downloadsPossible
            };
        }

        /// <summary>
        /// Runs on the save worker. writeSettings reports failure by returning the exception. On
        /// null, isDirty is cleared; on error, isDirty stays set, so closing still warns.
        /// </summary>
        private void WriteToHdd()
        {
            Exception e = MelveNiaSettings.writeSettings(configFileName, createContent());
            if (e == null)
            {
                vm.AddHinweis("Einstellungen gespeichert", false);
                vm.isDirty = false; // speichern des views aktualisiert daten nicht im main-viewmodel
            }
            else
            {
                vm.AddHinweis("Einstellungen konnten nicht gespeichert werden: " + e.Message, true);
            }
        }

        /// <summary>
        /// On a worker, reads the installed collector version, then the manager version, stopping
        /// with an error message at the first one that cannot be read. Only when both are known are
        /// the server versions fetched. If either is newer, the user is asked unless
        /// askUserBeforeUpdate is false, a non-elevated process restarts elevated, and both
        /// updaters run performUpdateIfNecessary. The completed handler joins both messages into
        /// meldung or shows the stored exception.
        /// </summary>
        private void CheckForUpdatesBtn_Click(object sender, RoutedEventArgs ea)
        {
            var bgw = new System.ComponentModel.BackgroundWorker();
            bgw.DoWork += (s, e) =>
            {
                try
                {
                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                    {
                        vm.updateView.isUpdating = true;
                        vm.updateView.meldung = "Suche nach Update für Collector-Dienst...";
                    });

                    // < Collector >
                    DownloadParameters ftpParamsCollector = DownloadParameters.getFtpForUpdater(urls);
                    DownloadParameters httpsParamsCollector = DownloadParameters.getHttpsForUpdater(urls);
                    CommunicationView cV = vm.communicationView;
                    // Each ServiceUpdater gets its own work folder under the executable path, the
                    // service name and install path, the customer name, the download method with
                    // FTP and HTTPS parameters, and the proxy settings.
                    ServiceUpdater suCollector = new ServiceUpdater(Path.Combine(LocalDefinitions.EXE_PATH, "ManualUpdateForCollector"), zalteTecServiceName, zalteTecPath, vm.kundenName, cV.curDownloadMethod, ftpParamsCollector, httpsParamsCollector, cV.proxyAddress, cV.proxyUser, cV.proxyPassword, emailReceiverForUpdates);

                    Version versionCollector = suCollector.GetInstalledVersion();
                    if (versionCollector == null)
                    {
                        // Without a collector version the manager is not checked, and its message
                        // keeps whatever value it had before.
                        vm.updateView.messageFromCollectorUpdater = "Fehler: Die installierte Version des Collector-Dienstes konnte nicht ermittelt werden!";
                    }
                    else
                    {
                        // </Collector>
                        // < Manager >
                        DownloadParameters ftpParamsManager = DownloadParameters.getFtpForCollector(urls);
                        DownloadParameters httpsParamsManager = DownloadParameters.getHttpsForCollector(urls);
                        ServiceUpdater suManager = new ServiceUpdater(Path.Combine(LocalDefinitions.EXE_PATH, "ManualUpdateForUpdater"), argosManagerServiceName, argosManagerPath, vm.kundenName, cV.curDownloadMethod, ftpParamsManager, httpsParamsManager, cV.proxyAddress, cV.proxyUser, cV.proxyPassword, emailReceiverForUpdates);

                        Version versionManager = suManager.GetInstalledVersion();
                        if (versionManager == null)
                        {
                            vm.updateView.messageFromUpdaterUpdater = "Fehler: Die installierte Version des Updater-Dienstes konnte nicht ermittelt werden!";
                        }
                        else
                        {
                            // </Manager>
                            // < Gemeinsam >
                            Version serverVersionCollector = suCollector.getAktuelleVersionVomServer();
                            Version serverVersionManager = suManager.getAktuelleVersionVomServer();

                            // An update is offered when either service has a newer server version;
                            // for example, collector 1.2 installed and 1.3 on the server is
                            // enough, even if the manager is current.
                            bool updateCollectorAvailable = serverVersionCollector > versionCollector;
                            bool updateManagerAvailable = serverVersionManager > versionManager;
                            bool update = updateCollectorAvailable || updateManagerAvailable;

                            if (update) // ein update ist verfügbar
                            {
                                if (askUserBeforeUpdate)
                                {
                                    // Invoke blocks the worker until the user answers, so update
                                    // is already settled when it is read below.
                                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                                    {
                                        MessageBoxResult result = MessageBox.Show("Es steht ein Update zur Verfügung. Soll die Installation durchgeführt werden?", "Bestätigung", MessageBoxButton.YesNo);
                                        if (result == MessageBoxResult.No)
                                        {
                                            update = false;
                                            vm.updateView.messageFromCollectorUpdater = "Update wurde vom Benutzer abgelehnt.";
                                            vm.updateView.messageFromUpdaterUpdater = "Update wurde vom Benutzer abgelehnt.";
                                        }
                                    });
                                }
                            }
                            else
                            {
                                vm.updateView.messageFromCollectorUpdater = "Es ist bereits die neueste Version installiert, daher wurden keine Änderungen vorgenommen.";
                                vm.updateView.messageFromUpdaterUpdater = "Es ist bereits die neueste Version installiert, daher wurden keine Änderungen vorgenommen.";
                            }

                            // Without admin rights, the process relaunches elevated and exits; the
                            // new instance repeats the check from its constructor without asking.
                            bool restartAsAdmin = !IsRunningAsAdministrator();
                            if (update && restartAsAdmin)
                            {
                                RestartAsAdmin();
                            }

                            if (update) // ein update ist verfügbar
                            {
                                vm.updateView.messageFromCollectorUpdater = suCollector.performUpdateIfNecessary();
                                vm.updateView.messageFromUpdaterUpdater = suManager.performUpdateIfNecessary();
                                // Restored so that later manual checks ask again after an elevated
                                // run.
                                askUserBeforeUpdate = true;
                            }
                        }
                    }
                    // </Gemeinsam>

                }
                catch (Exception ex)
                {
                    // Kept on the update view so the completed handler can read it.
                    vm.updateView.exceptionDuringUpdate = ex;
                }
            };

            bgw.RunWorkerCompleted += (s, e) =>
            {
                // Runs on the UI thread after the worker, whichever branch it took.
                vm.updateView.isUpdating = false;
                Exception ex = vm.updateView.exceptionDuringUpdate;
                if (ex != null)
                {
                    vm.updateView.meldung = "Update wurde wegen eines Fehlers abgebrochen!";
                    MessageBox.Show("Es ist ein Fehler aufgetreten:\n" + ex.Message);
                }
                else
                {
                    vm.updateView.meldung = "Ergebnis für Collector-Dienst:\n" + vm.updateView.messageFromCollectorUpdater
                        + "\n\n"
                        + "Ergebnis für Updater-Dienst:\n" + vm.updateView.messageFromUpdaterUpdater
                        + "\n\nÜberprüfung auf Updates abgeschlossen.";
                }
            };

            bgw.RunWorkerAsync();
        }

        /// <summary>
        /// The runas verb with shell execute asks Windows for elevation, and the argument makes the
        /// new instance's constructor open the update tab and update without asking.
        /// Environment.Exit ends this process at once, so none of the caller's later steps run
        /// here. If the elevation prompt is refused, Process.Start throws before Exit, and the
        /// exception reaches the caller's catch.
        /// </summary>
        private void RestartAsAdmin()
        {
            System.Diagnostics.ProcessStartInfo psi = new System.Diagnostics.ProcessStartInfo(System.Reflection.Assembly.GetEntryAssembly().CodeBase);
            psi.UseShellExecute = true;
            psi.Verb = "runas";
            psi.Arguments = "RestartingAsAdmin_StartUpdateDirectly";
            System.Diagnostics.Process.Start(psi);
            Environment.Exit(0);
        }
        
        /// <summary>
        /// With UAC on, an Administrators member in a non-elevated process gets false, because the
        /// filtered token does not carry the role.
        /// </summary>
        public static bool IsRunningAsAdministrator()
        {
            var identity = System.Security.Principal.WindowsIdentity.GetCurrent();
            var principal = new System.Security.Principal.WindowsPrincipal(identity);

            return principal.IsInRole(System.Security.Principal.WindowsBuiltInRole.Administrator);
        }

        //////////////////////////////////////////////////////////////////////
        //////////////////////////////////////////////////////////////////////
        //////////////////////////////////////////////////////////////////////
        //////////////////////////////////////////////////////////////////////
        //////////////////////////////////////////////////////////////////////

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Unsaved changes are asked about first; only when there are none does containsError
            // lead to a second prompt. Answering No cancels the close.
            if (vm.isDirty)
            {
                MessageBoxResult result = MessageBox.Show("Es gibt Änderungen die noch nicht gespeichert wurden. Trotzdem dieses Programm beenden?", "Bestätigung", MessageBoxButton.YesNo);
                if (result == MessageBoxResult.No)
                {
                    e.Cancel = true;
                    return;
                }
            }
            else
            {
                //- kann nur beenden wenn alle aktuellen einstellungen OK sind!
                if (vm.containsError())
                {
                    MessageBoxResult result = MessageBox.Show("Achtung: Es sind Fehler bei der Überprüfung festgestellt worden. Trotzdem dieses Programm beenden?", "Bestätigung", MessageBoxButton.YesNo);
                    if (result == MessageBoxResult.No)
                    {
                        e.Cancel = true;
                        return;
                    }
                }
            }
        }
    }
}
