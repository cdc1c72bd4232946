/*
 * Row model for picking a field from a list: a name, an optional localized name, a type, two
 * flags, and a selection state that notifies bindings.
 */
using Obnevio.EmailArchive.ConfigUtility.Wpf;

namespace Obnevio.EmailArchive.ConfigUtility.Dialogs.Model
{
    public class LFFieldSelectionModel : EANotifyPropertyChangedBase
    {
        private bool _isSelected;

        public string FieldName { get; set; }
        public string FieldLocalizedName { get; set; }
        /// <summary>
        /// Falls back to FieldName when FieldLocalizedName is null or empty. Because it is
        /// computed, it raises no notification when either source changes, so both must be set
        /// before binding.
        /// </summary>
        public string FieldDisplayName 
        {
            get
            {
                if(!string.IsNullOrEmpty(FieldLocalizedName))
                    return FieldLocalizedName;
                return FieldName;
            }
        }
        public string FieldType { get; set; }
        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                // Returns early on an unchanged value, so bindings see no redundant IsSelected
                // events.
                if (_isSelected == value)
                    return;
                _isSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }

        public bool IsTemplateField { get; set; }
        public bool IsMulti { get; set; }

        public LFFieldSelectionModel()
        {

        }

        public LFFieldSelectionModel(string name)
        {
            this.FieldName = name;
        }

        public LFFieldSelectionModel(string name, string type, bool isMulti)
        {
            FieldName = name; FieldType = type; IsMulti = isMulti;
        }
    }
}
