/*
 * One entry of a multi-value or list field, with change notification and IDataErrorInfo.
 * Validation is off until Validate is called and then stays on for the object's life. The only
 * rule is that Value must not be null, empty or whitespace.
 */
using Obnevio.EmailArchive.ConfigUtility.LocalResources;
using Obnevio.EmailArchive.ConfigUtility.Wpf;
using System.ComponentModel;
namespace Obnevio.EmailArchive.ConfigUtility.Dialogs.Model
{
    public class LFFieldValueModel: EANotifyPropertyChangedBase, IDataErrorInfo
    {
        private bool _validationTurnedOn = false;
        private string _val;
        private bool _isExtra;

        public LFFieldValueModel()
        {
        }

        public string Value {
            set
            {
                if (_val != value)
                {
                    _val = value;
                    OnPropertyChanged("Value");
                }
            }
            get { return _val; }
        }

        public bool IsExtra
        {
            set 
            {
                // Raises IsExtra on every assignment, even when the value is unchanged, unlike
                // Value, which compares first.
                _isExtra = value;
                OnPropertyChanged("IsExtra");
            } 
            get { return _isExtra; }
        }

        #region IDataErrorInfo

        // When user clicks OK, All the Single-Line Text field, List values are validated individually
        public string Validate()
        {
            _validationTurnedOn = true;
            // Re-raising Value makes bound controls query the indexer now that validation is on;
            // the empty name then evaluates the only rule.
            OnPropertyChanged("Value");
            return this[""];
        }

        public string Error => null;

        public string this[string propertyName] => Validation(propertyName);

        private string Validation(string propertyName)
        {
            string error = null;
            if (!_validationTurnedOn)
                return error;
            if (string.IsNullOrEmpty(Value) || string.IsNullOrEmpty(Value.Trim()))
                return Resources.Error_TabGeneral_Property_Empty;
            return error;
        }
        #endregion
    }
}
