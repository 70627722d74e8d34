using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Media;

namespace MelveNia
{
    /// <summary>
    /// What the summary tab shows of the collector: a coloured state (set by the save run after it
    /// restarted the service) and the messages and found devices of its status file.
    /// </summary>
    public class ZalteTecStatusView : Base.INotify
    {
        /// <summary>
        /// One line of the message grid; the grid makes its columns from these properties.
        /// </summary>
        public class Nachricht
        {
            public string datum { get; set; }
            public string meldung { get; set; }

            public Nachricht(string datum, string meldung)
            {
                this.datum = datum;
                this.meldung = meldung;
            }
        }

        private Brush _rectColor;

        /// <summary>
        /// Gray while unknown, LightGreen when the service runs, OrangeRed when it does not.
        /// </summary>
        public Brush rectColor
        {
            get { return _rectColor; }
            set
            {
                _rectColor = value;
                SendPropertyChanged("rectColor");
            }
        }
        public ObservableCollection<Nachricht> nachrichtenListe { get; set; }

        public ZalteTecStatusView()
        {
            _rectColor = Brushes.Gray;
            nachrichtenListe = new ObservableCollection<Nachricht>();
        }

        /// <summary>
        /// Called on the UI thread once a second with the status file's content: the messages in the
        /// order of their ids, then the found devices. Null (file missing, being written or not
        /// readable) leaves the list as it is, and so does an unchanged content, so the grid does
        /// not flicker or lose its scroll position.
        /// </summary>
        public void Update(Base.StatusManager.Serialized data)
        {
            if (data == null)
            {
                return;
            }

            List<Nachricht> neu = new List<Nachricht>();
            if (data.statusLog != null)
            {
                foreach (Base.StatusMeldung m in data.statusLog.Where(m => m != null).OrderBy(m => m.id))
                {
                    // The file keeps only the date of a message (see StatusMeldung.datum).
                    neu.Add(new Nachricht(m.datum.ToString("dd.MM.yyyy"), m.meldung));
                }
            }
            if (data.devicesList != null)
            {
                foreach (Base.GeraeteMeldung g in data.devicesList.Where(g => g != null))
                {
                    neu.Add(new Nachricht(string.Empty, "Gerät " + g.mibIdentifier + " bei IP-Adresse " + g.ipAdresse + " gefunden"));
                }
            }

            bool unveraendert = neu.Count == nachrichtenListe.Count
                && neu.Zip(nachrichtenListe, (a, b) => a.datum == b.datum && a.meldung == b.meldung).All(x => x);
            if (unveraendert)
            {
                return;
            }
            nachrichtenListe.Clear();
            foreach (Nachricht n in neu)
            {
                nachrichtenListe.Add(n);
            }
        }
    }
}
