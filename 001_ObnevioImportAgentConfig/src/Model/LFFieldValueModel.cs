/*
 * Bindable value entry: IsExtra raises change notifications through IANotifiyPropertyChangedBase,
 * while Value is a plain auto-property that raises none.
 */
using Obnevio.ImportAgent.Config.WPF;

namespace Obnevio.ImportAgent.Config.Model
{
    public class LFFieldValueModel : IANotifiyPropertyChangedBase
    {
        public string Value { get; set; }

        private bool _isExtra = false;

        public bool IsExtra
        {
            get
            {
                return _isExtra;
            }
            set
            {
                // There is no equality check, so every assignment notifies, even when the value is
                // unchanged.
                _isExtra = value;
                OnPropertyChanged("IsExtra");
            }
        }
    }
}
