/*
 * Editable row model that maps a field key to a value and raises change notifications through
 * IANotifiyPropertyChangedBase for data binding. It keeps the field list passed to its constructor
 * and uses it as a lookup. Choosing a key whose name matches an entry in that list copies the
 * entry's default value and required flag into the row. Validation goes through IDataErrorInfo,
 * whose indexer sends every column to one Validation method.
 */
using Obnevio.ImportAgent.Config.WPF;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace Obnevio.ImportAgent.Config.Model
{
    internal class FieldMappingModel : IANotifiyPropertyChangedBase, IDataErrorInfo
    {
        private string _fieldKey;

        private string _fieldValue;

        private ObservableCollection<LFFieldModel> _allFields;

        private bool _isRequired = false;

        public FieldMappingModel(ObservableCollection<LFFieldModel> fields)
        {
            _allFields = fields;
        }

        public string FieldKey
        {
            get { return _fieldKey; }
            set
            {
                if (_fieldKey == value)
                {
                    return;
                }

                _fieldKey = value;
                OnPropertyChanged("FieldKey");
                // The lookup runs after FieldKey's own notification, so listeners see the new key
                // before FieldValue and IsRequired change. Both values go through their setters
                // and raise their own events. If no name matches, the previous value and flag
                // stay. A null field collection makes FirstOrDefault throw here.
                LFFieldModel lffm = _allFields.FirstOrDefault(r => r.Name == _fieldKey);
                if (lffm != null)
                {
                    FieldValue = lffm.DefaultValue;
                    IsRequired = lffm.IsRequired;
                }
            }
        }

        public string FieldValue
        {
            get { return _fieldValue; }
            set
            {
                if (_fieldValue == value)
                {
                    return;
                }

                _fieldValue = value;
                OnPropertyChanged("FieldValue");
            }
        }

        public bool IsRequired
        {
            get { return _isRequired; }
            set
            {
                if (_isRequired == value)
                {
                    return;
                }

                _isRequired = value;
                OnPropertyChanged("IsRequired");
            }
        }

        public ObservableCollection<LFFieldModel> AllFields
        {
            get { return _allFields; }
        }

        public bool IsTemplateField { get; set; }

        #region IDataErrorInfo members

        public bool IsValid
        {
            get { return (this[""] == null); }
        }

        public string Error
        {
            get { return null; }
        }

        /// <summary>
        /// columnName is not used, so every property gets the same message from Validation.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                return Validation();
            }
        } 

        private string Validation()
        {
            return null;
        }
        #endregion
    }
}
