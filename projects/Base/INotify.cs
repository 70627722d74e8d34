using System.ComponentModel;

namespace Base
{
    /// <summary>
    /// Base class of the view models: raises PropertyChanged for a property name.
    /// </summary>
    public class INotify : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public void SendPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
