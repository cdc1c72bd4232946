/*
 * Base for view models that raise PropertyChanged.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Obnevio.ImportAgent.Config.WPF
{
    public abstract class IANotifiyPropertyChangedBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name, and copying the handler first
        /// means an unsubscribe between the check and the call cannot leave it null.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
