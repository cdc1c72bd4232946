using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Obnevio.EmailArchive.ConfigUtility.Wpf
{
    /// <summary>
    /// Base of the view models and models bound by the views: raises PropertyChanged by name.
    /// </summary>
    public abstract class EANotifyPropertyChangedBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
