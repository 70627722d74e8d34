using System;

namespace MelveNia
{
    /// <summary>
    /// The update tab. MainWindow.CheckForUpdatesBtn_Click fills it, partly from its worker thread.
    /// </summary>
    public class UpdateView : Base.INotify
    {
        private bool _isUpdating;
        private string _meldung;
        private string _messageFromCollectorUpdater;
        private string _messageFromUpdaterUpdater;
        private Exception _exceptionDuringUpdate;

        /// <summary>
        /// True while a check runs. Starting one clears the results of the last, so that an old
        /// error or message is not reported again.
        /// </summary>
        public bool isUpdating
        {
            get { return _isUpdating; }
            set
            {
                _isUpdating = value;
                SendPropertyChanged("isUpdating");
                if (value)
                {
                    messageFromCollectorUpdater = null;
                    messageFromUpdaterUpdater = null;
                    exceptionDuringUpdate = null;
                }
            }
        }
        /// <summary>
        /// The text shown on the tab.
        /// </summary>
        public string meldung
        {
            get { return _meldung; }
            set
            {
                _meldung = value;
                SendPropertyChanged("meldung");
            }
        }
        public string messageFromCollectorUpdater
        {
            get { return _messageFromCollectorUpdater; }
            set
            {
                _messageFromCollectorUpdater = value;
                SendPropertyChanged("messageFromCollectorUpdater");
            }
        }
        public string messageFromUpdaterUpdater
        {
            get { return _messageFromUpdaterUpdater; }
            set
            {
                _messageFromUpdaterUpdater = value;
                SendPropertyChanged("messageFromUpdaterUpdater");
            }
        }
        public Exception exceptionDuringUpdate
        {
            get { return _exceptionDuringUpdate; }
            set
            {
                _exceptionDuringUpdate = value;
                SendPropertyChanged("exceptionDuringUpdate");
            }
        }

        /// <summary>
        /// Takes the view model like CommunicationView; the update state needs nothing from it.
        /// </summary>
        public UpdateView(ViewModel vm)
        {
        }
    }
}
