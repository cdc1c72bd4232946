/*
 * Prepares and tracks the field list for the field picker dialog. The constructor sets aside
 * fields whose names are in the template list and keeps only the ticked ones among them. It sorts
 * the remaining fields ticked-first, then by name; AllFieldsIncludeTemplateFields later appends
 * the kept template fields. Setting IsSelectAll to true ticks every field, but a false value
 * unticks them only when IsClearAll is already true, so callers set IsClearAll before changing
 * IsSelectAll. IsAllChecked both reports the state and writes IsSelectAll.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Obnevio.ImportAgent.Config.Model;
using System.Collections.ObjectModel;
using Obnevio.ImportAgent.Config.WPF;
using System;
using Obnevio.ImportAgent.Config.LocalResources;

namespace Obnevio.ImportAgent.Config.Dialogs.ViewModel
{
    public class IAFieldsPickerViewModel : IANotifiyPropertyChangedBase
    {
        #region binding properties
        public string Title
        {
            get { return _title; }
            set
            {
                if (_title == value)
                    return;

                _title = value;
                OnPropertyChanged("Title");
            }
        }
        public string LabelContent
        {
            get { return _labelContent; }
            set
            {
                if (_labelContent == value)
                {
                    return;
                }

                _labelContent = value;
                OnPropertyChanged("LabelContent");
            }
        }
        public ICommand HelpCommand
        {
            get
            {
                // The command is built on first read and then reused; Help does nothing.
                return _helpCommand ?? (_helpCommand = new ConfigCommand(Help));
            }
        }
        public LFFieldSelectionModel SelectedField
        {
            get
            {
                return _selectedField;
            }

            // When IsClickOnSelectField is set, the current field's tick flips before the new
            // value is stored, even if the same field is assigned again. The flag is then reset,
            // so each raised flag causes exactly one flip.
            set
            {
                if (this.IsClickOnSelectField)
                {
                    _selectedField.IsSelected = !_selectedField.IsSelected;
                    this.IsClickOnSelectField = false;
                }

                if (this._selectedField == value)
                {
                    return;
                }

                this._selectedField = value;
                this.OnPropertyChanged("SelectedField");
            }
        }

        public bool IsSelectAll
        {
            get { return _isSelectAll; }
            // Only a real change reaches UpdateAllFieldsSelection, and the fields are rewritten
            // before listeners hear of the change.
            set
            {
                if (_isSelectAll == value)
                {
                    return;
                }

                _isSelectAll = value;

                //update field's selection
                UpdateAllFieldsSelection();

                OnPropertyChanged("IsSelectAll");
            }
        }
        public bool IsNoFieldsAvailable
        {
            get { return _isNoFieldsAvailable; }
            set
            {
                if (_isNoFieldsAvailable == value)
                {
                    return;
                }

                _isNoFieldsAvailable = value;
                OnPropertyChanged("IsNoFieldsAvailable");
            }
        }

        public bool IsSelectButtonEnabled
        {
            // Derived from _isNoFieldsAvailable, which the constructor sets when no non-template
            // fields remain.
            get { return !_isNoFieldsAvailable; }
        }
        /// <summary>
        /// whether clear all check
        /// </summary>
        public bool IsClearAll
        {
            get;
            set;
        }
        public ObservableCollection<LFFieldSelectionModel> AllFields
        {
            get
            {
                return _allFields;
            }
            // Replacing the collection recomputes the label text and raises its change before
            // AllFields itself is raised.
            set
            {
                if (_allFields == value)
                {
                    return;
                }

                _allFields = value;

                UpdateLabel();

                OnPropertyChanged("AllFields");
            }
        }

        public ObservableCollection<LFFieldSelectionModel> AllFieldsIncludeTemplateFields
        {
            // Every read adds each set-aside template field, marked IsTemplateField, to _allFields
            // in place and returns that same collection, so the addition also shows in anything
            // bound to AllFields.
            get
            {
                foreach (LFFieldSelectionModel item in _selectedTemplateFields)
                {
                    item.IsTemplateField = true;
                    _allFields.Add(item);
                }
                return _allFields;
            }
        }

        #endregion binding properties

        #region constructor
        public IAFieldsPickerViewModel(ObservableCollection<LFFieldSelectionModel> fields, List<string> templateFields)
        {
            this._title = DialogResources.WinTitle_ChooseFields;

            // Example: fields A (ticked), B and T (ticked) with templateFields [T] give _allFields
            // [A, B] and _selectedTemplateFields [T]; an unticked T would end up in neither.
            IEnumerable<LFFieldSelectionModel> fieldsWithoutTemplateField = fields.Where(t => !templateFields.Contains(t.FieldName));

            this._selectedTemplateFields = fields.Where(t => t.IsSelected && templateFields.Contains(t.FieldName)).ToList();

            this._allFields = new ObservableCollection<LFFieldSelectionModel>(SortFields(fieldsWithoutTemplateField));

            this._oriFields = fields;

            //set to false.
            IsClearAll = false;

            _labelContent = DialogResources.Label_Available_Fields;

            if (this._allFields.Count > 0)
            {
                this._selectedField = this._allFields[0];

                //update the buttons
                IsAllChecked();

                // IsAllChecked has just written IsSelectAll while IsClearAll is still false, so a
                // false result leaves the ticks unchanged. When every field is ticked, IsClearAll
                // becomes true so that unticking the header later clears every field.
                if (this.IsSelectAll)
                {
                    // set the clear all
                    this.IsClearAll = true;
                }
            }
            else
            {
                // With no fields, _selectedField stays null and IsSelectButtonEnabled reports
                // false.
                this._isNoFieldsAvailable = true;
            }
        }
        #endregion constructor

        #region private helper

        private void Help()
        {

        }

        /// <summary>
        /// Returns null for null input. Otherwise it puts nulls last, ticked fields before unticked
        /// ones, and breaks ties by name using invariant rules and ignoring case: b (unticked), A
        /// (ticked), c (ticked) become A, c, b.
        /// </summary>
        List<LFFieldSelectionModel> SortFields(IEnumerable<LFFieldSelectionModel> fields)
        {
            if (fields == null)
            {
                return null;
            }

            List<LFFieldSelectionModel> cachedFields = fields.ToList();
            cachedFields.Sort((x, y) =>
            {
                if (x == null && y == null)
                {
                    return 0;
                }

                if (x == null)
                {
                    return 1;
                }

                if (y == null)
                {
                    return -1;
                }

                if (x.IsSelected == y.IsSelected)
                {
                    return string.Compare(x.FieldName, y.FieldName, StringComparison.InvariantCultureIgnoreCase);
                }

                return x.IsSelected ? -1 : 1;
            });


            return cachedFields;
        }

        private void UpdateLabel()
        {
            // A single field is enough to show the available-fields label.
            if (_allFields.Count >= 1)
            {
                _labelContent = DialogResources.Label_Available_Fields;
            }
            else
            {
                _labelContent = DialogResources.Label_No_Fields_Available;
            }

            OnPropertyChanged("LabelContent");
        }

        /// <summary>
        /// IsSelectAll true ticks every field; otherwise IsClearAll true unticks every field; with
        /// both false, nothing changes.
        /// </summary>
        internal void UpdateAllFieldsSelection()
        {
            foreach (LFFieldSelectionModel field in _allFields)
            {
                if (IsSelectAll)
                {
                    field.IsSelected = true;
                }
                else if (IsClearAll)
                {
                    field.IsSelected = false;
                }
            }
        }
        #endregion

        #region util methods
        /// <summary>
        /// Stops at the first unticked field, and an empty list counts as all checked. Assigning
        /// IsSelectAll here can run UpdateAllFieldsSelection, so a call may also rewrite the ticks.
        /// </summary>
        public bool IsAllChecked()
        {
            bool bResult = true;

            foreach (LFFieldSelectionModel field in _allFields)
            {
                if (field.IsSelected == false)
                {
                    bResult = false;
                    break;
                }
            }

            if (bResult == true)
            {
                this.IsSelectAll = true;
            }
            else
            {
                this.IsSelectAll = false;
            }

            return bResult;
        }

        /// <summary>
        /// Stops at the first ticked field, and an empty list counts as cleared. Unlike
        /// IsAllChecked, it changes no state.
        /// </summary>
        public bool IsAllCleared()
        {
            bool bRes = true;

            foreach (LFFieldSelectionModel field in _allFields)
            {
                if (field.IsSelected == true)
                {
                    bRes = false;
                    break;
                }
            }
            return bRes;
        }

        public void UpdateSelectedField()
        {
            this.SelectedField.IsSelected = !this.SelectedField.IsSelected;
        }
        /// <summary>
        /// One-shot flag consumed by the SelectedField setter.
        /// </summary>
        public bool IsClickOnSelectField { get; set; }

        #endregion
        #region private memebers
        private string _title;

        ObservableCollection<LFFieldSelectionModel> _oriFields;

        private ObservableCollection<LFFieldSelectionModel> _allFields;

        private List<LFFieldSelectionModel> _selectedTemplateFields;
        // commands
        private ICommand _helpCommand;

        private bool _isSelectAll;

        private string _labelContent;

        private LFFieldSelectionModel _selectedField;

        private bool _isNoFieldsAvailable;
        #endregion private memebers
    }
}
