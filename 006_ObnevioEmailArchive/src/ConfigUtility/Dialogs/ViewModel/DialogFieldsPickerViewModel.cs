using System;
using System.Collections.ObjectModel;
using System.Linq;
using Obnevio.EmailArchive.ConfigUtility.Dialogs.Model;
using Obnevio.EmailArchive.ConfigUtility.LocalResources;
using Obnevio.EmailArchive.ConfigUtility.Wpf;

namespace Obnevio.EmailArchive.ConfigUtility.Dialogs.ViewModel
{
    /// <summary>
    /// Backs the field picker: the repository fields outside the template, selected ones first, a
    /// select-all box that follows them.
    /// </summary>
    public class DialogFieldsPickerViewModel : EANotifyPropertyChangedBase
    {
        private bool _isSelectAll;

        public DialogFieldsPickerViewModel(ObservableCollection<LFFieldSelectionModel> fields)
        {
            AllFields = new ObservableCollection<LFFieldSelectionModel>(fields
                .OrderBy(f => !f.IsSelected).ThenBy(f => f.FieldDisplayName, StringComparer.InvariantCultureIgnoreCase));
            if (AllFields.Count > 0)
            {
                IsAllChecked();
            }
        }

        public ObservableCollection<LFFieldSelectionModel> AllFields { get; }

        public string LabelContent
        {
            get { return AllFields.Count > 0 ? Resources.DialogChooseFields_Label_AvailabelFields : Resources.DialogChooseFields_Label_NoFieldsAvailable; }
        }

        /// <summary>
        /// Set by the view when the select-all box is clicked, so that unchecking it clears every field.
        /// </summary>
        public bool IsClearAll { get; set; }

        /// <summary>
        /// Checking selects every field; unchecking clears them only after a click on the box.
        /// </summary>
        public bool IsSelectAll
        {
            get { return _isSelectAll; }
            set
            {
                if (_isSelectAll == value)
                {
                    return;
                }
                _isSelectAll = value;
                foreach (var item in AllFields)
                {
                    if (value || IsClearAll)
                    {
                        item.IsSelected = value;
                    }
                }
                OnPropertyChanged(nameof(IsSelectAll));
            }
        }

        /// <summary>
        /// True when every field is selected; sets the select-all box to match.
        /// </summary>
        public bool IsAllChecked()
        {
            IsSelectAll = AllFields.All(f => f.IsSelected);
            return IsSelectAll;
        }
    }
}
