/*
 * Email address field for WPF binding whose validation stays silent until asked. IDataErrorInfo
 * reports nothing until Validate is read, which turns validation on for good and re-raises Value
 * so bound controls query the indexer again.
 */
using Obnevio.EmailArchive.ConfigUtility.Utils;
using Obnevio.EmailArchive.ConfigUtility.Wpf;
using System.ComponentModel;


namespace Obnevio.EmailArchive.ConfigUtility.Dialogs.Model
{
    public class EAMailModel : EANotifyPropertyChangedBase, IDataErrorInfo
    {
        private bool _validationTurnedOn;
        private string _val;

        public string Value
        {
            get
            {
                return _val;
            }
            set
            {
                _val = value;
                OnPropertyChanged("Value");
            }
        }

        public string Validate
        {
            get
            {
                _validationTurnedOn = true;
                OnPropertyChanged("Value");
                return this[""];
            }
        }

        public string Error
        {
            get { return null; }
        }

        public string this[string propertyName]
        {
            get
            {
                return this.Validation(propertyName);
            }
        }

        /// <summary>
        /// Ignores propertyName and checks only _val. MailAddressParser may rewrite the address
        /// through the ref argument, and the new text is stored without raising PropertyChanged.
        /// </summary>
        private string Validation(string propertyName)
        {
            if (!_validationTurnedOn)
                return null;

            string val = _val;
            string res = MailAddressParser.ValidateMailAddress(ref val);
            _val = val;
            return res;
        }
    }
}
