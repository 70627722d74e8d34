/*
 * Wraps one user-facing message text with a flag saying whether it reports an error.
 */
namespace MelveNia
{
    public class HinweisItemView : Base.INotify
    {
        public string meldung { get; set; }
        public bool error { get; set; }

        public HinweisItemView(string meldung, bool error)
        {
            this.meldung = meldung;
            this.error = error;
        }
    }
}
