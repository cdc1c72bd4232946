/*
 * Keeps the import profile's field assignments for a repository. It loads the templates and
 * fields, and holds one list of field mappings that is split into template fields, which come from
 * the selected template, and individual fields, which the user picks. Setting SelectedTemplate
 * sets TemplateName, which runs UpdateTemplateFields to demote the old template's fields and
 * promote or add the new template's fields. AddRemoveFieldCommand opens a picker over
 * _allFieldsForSelection; OK syncs the mappings through UpdateSelectedFields, and Cancel restores
 * the picker checkmarks. Field names are matched ignoring case throughout, and these two passes
 * mark fields unselected rather than remove them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Obnevio.ImportAgent.Config.WPF;
using Obnevio.ImportAgent.Config.Dialogs.ViewModel;
using Obnevio.ImportAgent.Config.Dialogs;
using System.Windows;
using Obnevio.ImportAgent.Config.Utils;
using static Obnevio.ImportAgent.Config.Utils.RepositoryUtil;

namespace Obnevio.ImportAgent.Config.Model
{
    class FieldAssigningModel : IANotifiyPropertyChangedBase
    {
        #region Fields
        private string _templateName;
        private ObservableCollection<LFTemplateModel> _allTemplates;
        private ObservableCollection<LFFieldModel> _allFields;

        private ObservableCollection<LFFieldValueMappingModel> _selectedFields;
        private LFFieldValueMappingModel _selectedTemplateField;
        private LFFieldValueMappingModel _selectedIndividualField;

        private ObservableCollection<LFFieldSelectionModel> _allFieldsForSelection;
        private List<LFFieldSelectionModel> _selectedFieldsForSelection;

        private LFFieldValueMappingModel _selectedField;
        private LFTemplateModel _selectedTemplate;

        //This is used to get track of the last Template selction before current selection
        private string _lastTemplateName;
        #endregion

        //Constructor
        public FieldAssigningModel(IProfileInfo profileInfo)
        {
            _profileInfo = profileInfo;
            _allTemplates = new ObservableCollection<LFTemplateModel>();
            _allFields = new ObservableCollection<LFFieldModel>();

            if (profileInfo.OpenExistingProfile)
            {
                // An existing profile keeps its stored template name, with null stored as ""; a
                // new profile asks the repository for its default template.
                _templateName = profileInfo.TemplateName != null ? profileInfo.TemplateName : "";
            }
            else
            {
                _templateName = RepositoryUtil.RepUtil.GetDefaultTemplate(profileInfo.RASession);
            }
            // The last name starts equal to the current one, so UpdateTemplateFields does nothing
            // until the name actually changes.
            _lastTemplateName = _templateName;
            // LoadTemplateCommand may replace _templateName with the first template's name, or
            // with "" when there are no templates. For that reason the lookup below runs after it.
            LoadTemplateCommand();
            // Assigned to the field, not the property, so no UpdateTemplateFields pass runs during
            // construction; this is null when no template matches.
            _selectedTemplate = _allTemplates.FirstOrDefault(r => String.Compare(r.ValueName, _templateName, true) == 0);

            _allFieldsForSelection = new ObservableCollection<LFFieldSelectionModel>();
            var field = RepositoryUtil.RepUtil.ConstructFieldsMappingModel(profileInfo.ConfiguredFields);
            // The configured fields become mappings, with the selected template passed in
            // (possibly null).
            _selectedFields = new ObservableCollection<LFFieldValueMappingModel>(RepositoryUtil.RepUtil.ConstructField(field, _selectedTemplate));
            // Must run before LoadFields, which reads _selectedFieldsForSelection to set each
            // row's checkmark; _allFieldsForSelection must already exist for LoadFields to fill
            // it.
            UpdateSelectedFieldsForSelection();
            LoadFields(true);
        }

        public Window Owner { get; set; }

        /// <summary>
        /// Rebuilds the picker's remembered choices from mappings that are selected and not
        /// template fields. The new objects carry only a name, so they serve only for name
        /// matching.
        /// </summary>
        private void UpdateSelectedFieldsForSelection()
        {
            _selectedFieldsForSelection = new List<LFFieldSelectionModel>();
            foreach (var sf in _selectedFields)
            {
                if (sf.IsSelected && !sf.IsTemplateField)
                {
                    _selectedFieldsForSelection.Add(new LFFieldSelectionModel(sf.FieldName));
                }
            }
      
        }

        /// <summary>
        /// When user switches to different repository and wants to update all the information
        /// </summary>
        public void OnRepositoryChanged()
        {
            // Selection and template name are captured first, because the reload steps below can
            // change TemplateName and run UpdateTemplateFields against the old collection.
            var orginalSelectedFields = _selectedFields.Where(r => r.IsSelected).ToList();
            var orginalTemplate = TemplateName;

            // Rebuilt before LoadFields so the reloaded picker rows get their checkmarks back.
            UpdateSelectedFieldsForSelection();
            LoadFields(true);
            LoadTemplateCommand();
            // Going through the property means a missing template falls back to the first one in
            // the list, and a changed name runs UpdateTemplateFields.
            SelectedTemplate = _allTemplates.FirstOrDefault(r => String.Compare(r.ValueName, orginalTemplate, true) == 0);
           
            var originalSelectedFields = RepositoryUtil.RepUtil.UpdateField(orginalSelectedFields);
            // The mapping collection is replaced by a new instance built from the captured
            // selection and the template now selected.
            _selectedFields = new ObservableCollection<LFFieldValueMappingModel>(RepositoryUtil.RepUtil.ConstructField(originalSelectedFields, SelectedTemplate));
            OnPropertyChanged("TemplateName");
            OnPropertyChanged("SelectedIndividualFields");
            OnPropertyChanged("SelectedTemplateFields");
        }

        #region Properties
        public string TemplateName
        {
            get
            {
                return _templateName;
            }
            set
            {
                // This check is case-sensitive, but UpdateTemplateFields ignores case: changing
                // "Invoice" to "invoice" gets past here and stores the new name, yet no field
                // update runs.
                if (value == _templateName)
                {
                    return;
                }
                _templateName = value ?? "";
                // Runs after _templateName is stored, because UpdateTemplateFields compares it
                // with _lastTemplateName and reads _selectedTemplate.
                UpdateTemplateFields();
                OnPropertyChanged("TemplateName");
            }
        }

        public LFTemplateModel SelectedTemplate
        {
            get
            {
                return _selectedTemplate;
            }
            set
            {
                // Compares references, so assigning an equal but distinct template object still
                // runs the setter.
                if (_selectedTemplate == value)
                {
                    return;
                }
                // _selectedTemplate is set before TemplateName below, so UpdateTemplateFields sees
                // the new template's field list.
                _selectedTemplate = value;
                // A null value falls back to the first template, if the list has any.
                if (_selectedTemplate == null && this.AllTemplates != null && this.AllTemplates.Count > 0)
                {
                    _selectedTemplate = this.AllTemplates[0];
                }
                this.TemplateName = _selectedTemplate == null ? "" : _selectedTemplate.ValueName;
                OnPropertyChanged("SelectedTemplate");
            }
        }

        private IProfileInfo _profileInfo;

        public ObservableCollection<LFTemplateModel> AllTemplates
        {
            get
            {
                return _allTemplates;
            }
        }

        public ObservableCollection<LFFieldModel> AllFields
        {
            get
            {
                return _allFields;
            }
        }

        public LFFieldValueMappingModel SelectedTemplateField
        {
            get
            {
                return _selectedTemplateField;
            }

            set
            {
                if (_selectedTemplateField == value)
                {
                    return;
                }
                _selectedTemplateField = value;
                OnPropertyChanged("SelectedTemplateField");
            }
        }

        public ObservableCollection<LFFieldValueMappingModel> SelectedFields
        {
            get
            {
                return _selectedFields;
            }
        }

        /// <summary>
        /// Each get builds a new filtered snapshot. Adding to or removing from the returned
        /// collection does not change _selectedFields, and the view refreshes only when
        /// "SelectedIndividualFields" is raised.
        /// </summary>
        public ObservableCollection<LFFieldValueMappingModel> SelectedIndividualFields
        {
            get
            {
                return new ObservableCollection<LFFieldValueMappingModel>(_selectedFields.Where(t => !t.IsTemplateField && t.IsSelected).ToList());
            }
        }

        /// <summary>
        /// Same snapshot behaviour as SelectedIndividualFields, filtered to selected template
        /// fields.
        /// </summary>
        public ObservableCollection<LFFieldValueMappingModel> SelectedTemplateFields
        {
            get
            {
                return new ObservableCollection<LFFieldValueMappingModel>(_selectedFields.Where(t => t.IsTemplateField && t.IsSelected).ToList());
            }
        }

        public LFFieldValueMappingModel SelectedIndividualField
        {
            get
            {
                return _selectedIndividualField;
            }
            set
            {
                if (_selectedIndividualField == value)
                {
                    return;
                }
                _selectedIndividualField = value;
                OnPropertyChanged("SelectedIndividualField");
            }
        }

        public LFFieldValueMappingModel SelectedField
        {
            get
            {
              return _selectedField;
            }
            set
            {
                if (_selectedField == value)
                {
                    return;
                }
                _selectedField = value;
                OnPropertyChanged("SelectedField");
            }
        }

        #endregion

        //List all fields
        private List<string> GetTemplateFieldsNameList()
        {
            // Names come back in the order of the template's Fields.
            var list = new List<string>();
            // Returns an empty list when no template is selected.
            if (_selectedTemplate == null)
            {
                return list;
            }
            foreach (var field in _selectedTemplate.Fields)
            {
                list.Add(field.Name);
            }
            return list;
        }

        /// <summary>
        /// For command AddRemoveFieldCommand
        /// </summary>
        public void AddRemoveFieldCommand()
        {
            // The name is saved so it can be restored after the dialog, and _templateName is then
            // set directly to skip the TemplateName setter.
            var tempTemplate = TemplateName;
            // The picker gets the shared row objects, with their current checkmarks, plus the
            // template's field names.
            var viewModel = new Obnevio.ImportAgent.Config.Dialogs.ViewModel.IAFieldsPickerViewModel(_allFieldsForSelection, GetTemplateFieldsNameList());
            IAFieldsPickerDialog dialog = new IAFieldsPickerDialog(viewModel);
            dialog.Owner = this.Owner;
            if (dialog.ShowDialog().GetValueOrDefault())
            {
                _selectedFieldsForSelection = viewModel.AllFieldsIncludeTemplateFields.Where(t => t.IsSelected).ToList();
                //All fields includes template fields that are chekced
                UpdateSelectedFields();
                
                _templateName = tempTemplate;
                // If the lookup finds the current template, the setter returns at once. If it
                // finds nothing, the setter falls back to the first template, so SelectedTemplate
                // is null only when it was already null or the list is empty.
                SelectedTemplate = _allTemplates.FirstOrDefault(r => String.Compare(r.ValueName, _templateName, true) == 0);
                if (SelectedTemplate == null)
                {
                    // Only reached while SelectedTemplate is still null; it looks for a template
                    // with an empty name and clears the stored name.
                    SelectedTemplate = _allTemplates.FirstOrDefault(r => String.Compare(r.ValueName, "", true) == 0);
                    _templateName = "";
                }

                // Raised explicitly because _templateName was set without the property, and
                // UpdateSelectedFields only notifies the individual list.
                OnPropertyChanged("TemplateName");
                OnPropertyChanged("SelectedIndividualFields");
                OnPropertyChanged("SelectedTemplateFields");
            }
            else
            //Require hightlight the original select item in the dialog, when cancel is pressed (this says the popup cancel)
            {
                // Cancel: the dialog worked on the shared rows in _allFieldsForSelection, so each
                // row's IsSelected is reset to whether its name is in the remembered choices.
                // ToDictionary throws if two choices share a name ignoring case.
                Dictionary<string, LFFieldSelectionModel> field = _selectedFieldsForSelection.ToDictionary((LFFieldSelectionModel t) => t.FieldName, StringComparer.OrdinalIgnoreCase);
                foreach (var field2 in this._allFieldsForSelection)
                {
                    if (field.ContainsKey(field2.FieldName))
                    {
                        field2.IsSelected = true;
                    }
                    else
                    {
                        field2.IsSelected = false;
                    }
                }
            }
        }

        /// <summary>
        /// Update the all fields
        /// </summary>
        private void LoadFields(bool useCache)
        {
            // Both lists are cleared and refilled in place, so bound views keep the same
            // collection instances. useCache is passed on to the repository.
            _allFields.Clear();
            _allFieldsForSelection.Clear();
            foreach (var field in RepositoryUtil.RepUtil.GetAllFields(useCache))
            {
                _allFields.Add(field);
                // The type label comes from the resource key "STR_FIELDTYPE_" followed by the
                // type's string form.
                _allFieldsForSelection.Add(new LFFieldSelectionModel(field.Name, ResourceUtil.GetString("STR_FIELDTYPE_" + field.Type.ToString()), field.IsMulti));
            }
            // Checkmarks are taken from the remembered choices, which hold individual fields only,
            // so template fields load unchecked.
            var selectedFieldDic = _selectedFieldsForSelection.ToDictionary((LFFieldSelectionModel t) => t.FieldName, StringComparer.OrdinalIgnoreCase);
            foreach (var field2 in _allFieldsForSelection)
            {
                if (selectedFieldDic.ContainsKey(field2.FieldName))
                {
                    field2.IsSelected = true;
                }
                else
                {
                    field2.IsSelected = false;
                }
            }
        }

        /// <summary>
        /// This function updates the selected fields to match the fields of the current template
        /// </summary>
        public void UpdateTemplateFields()
        {
            // No work when the name is unchanged ignoring case; otherwise the new name becomes the
            // baseline for the next comparison.
            if (String.Compare(_templateName, _lastTemplateName, true) == 0)
            {
                return;
            }
            _lastTemplateName = _templateName;
            // First pass: every current template field becomes an unselected individual field, and
            // its picker entry is unchecked.
            foreach (var fieldValueMappingModel in _selectedFields)
            {
                if (fieldValueMappingModel.IsTemplateField)
                {
                    fieldValueMappingModel.IsTemplateField = false;
                    fieldValueMappingModel.IsSelected = false;
                    var templateField = _selectedFieldsForSelection.FirstOrDefault(r => String.Compare(r.FieldName, fieldValueMappingModel.FieldName, true) == 0);
                    if (templateField != null)
                    {
                        templateField.IsSelected = false;
                    }

                }
            }
            // Second pass: each field of the newly selected template is promoted if a mapping
            // already exists, or created from the repository field if none does.
            foreach (var fieldName in GetTemplateFieldsNameList())
            {
                bool isExist = false;
                // Taken from the same Fields list the names came from, so it matches by name.
                var origin = _selectedTemplate.Fields.Where(t => String.Compare(t.Name, fieldName, true) == 0).FirstOrDefault();
                foreach (var fieldValueMappingModel in _selectedFields)
                {
                    if (String.Compare(fieldName, fieldValueMappingModel.FieldName, true) == 0) //the selected field is in the template field
                    {
                        isExist = true;
                        fieldValueMappingModel.IsTemplateField = true;
                        fieldValueMappingModel.IsSelected = true;
                        // Template fields take their required flag from the template, overriding
                        // whatever the mapping had.
                        fieldValueMappingModel.IsRequired = origin.IsRequired;
                        if (_selectedTemplate.GroupFieldsDic != null && _selectedTemplate.GroupFieldsDic.ContainsKey(fieldName))
                        {
                            // The group flag is only ever set to true here, never cleared.
                            fieldValueMappingModel.IsInGroup = true;
                        }
                        break;
                    }
                }

                if (!isExist) //the field is the template field and not in the selected areas.
                {
                    // The new mapping's type, multi-value flag and default value come from the
                    // repository field of the same name.
                    var field = AllFields.Where(t => String.Compare(t.Name, fieldName, true) == 0).FirstOrDefault();
                    var newField = new LFFieldValueMappingModel();
                    newField.FieldName = fieldName;
                    newField.IsMultiValue = field.IsMulti;
                    newField.Type = field.Type;
                    // For type code 76 the field's value list is copied into a new collection
                    // owned by the mapping.
                    if (newField.Type == 76)
                    {
                        newField.FieldValueList = new ObservableCollection<String>(field.FieldValueList);
                    }
                    // A multi-value field stores a collection of LFFieldValueModel that holds the
                    // default only if it is non-empty (a default of "" gives an empty collection).
                    // A single-value field stores the default string directly.
                    if (newField.IsMultiValue)
                    {
                        var defaultValue = field.DefaultValue;
                        List<LFFieldValueModel> valueList = new List<LFFieldValueModel>();
                        if (!String.IsNullOrEmpty(defaultValue))
                        {
                            valueList.Add(new LFFieldValueModel()
                            {
                                Value = defaultValue
                            });
                        }
                        newField.FieldValue = new ObservableCollection<LFFieldValueModel>(valueList);
                    }
                    else
                    {
                        newField.FieldValue = field.DefaultValue;
                    }
                    newField.IsTemplateField = true;
                    newField.IsRequired = origin.IsRequired;
                    newField.IsSelected = true;//the only way to generate a field in template field list
                    // Called after FieldValue is set.
                    newField.InitFieldTokens();
                    if (_selectedTemplate.GroupFieldsDic != null && _selectedTemplate.GroupFieldsDic.ContainsKey(fieldName))
                    {
                        newField.IsInGroup = true;
                    }
                    _selectedFields.Add(newField);
                }

            }
            // Both snapshots are notified, because the pass above moves mappings between the
            // template and individual lists.
            OnPropertyChanged("SelectedTemplateFields");
            OnPropertyChanged("SelectedIndividualFields");
        }

        /// <summary>
        /// Load the template Command
        /// </summary>
        public void LoadTemplateCommand()
        {
            // ListAllTemplate raises TemplateName-dependent notifications, so the name is captured
            // and reassigned to the field directly. This path does not touch _selectedTemplate or
            // _lastTemplateName.
            var tempstr = TemplateName;
            ListAllTemplate();
            this._templateName = tempstr;
            if (_allTemplates.FirstOrDefault(r => String.Compare(r.ValueName, _templateName, true) == 0) == null)
            {
                // Example: a stored name "Old" missing from ["A","B"] becomes "A", and an empty
                // template list gives "".
                _templateName = _allTemplates.Count == 0 ? "" : _allTemplates[0].ValueName;
            }
            OnPropertyChanged("AllTemplates");
            OnPropertyChanged("TemplateName");
        }

        private void ListAllTemplate()
        {
            // Cleared and refilled in place so bindings to AllTemplates keep working.
            _allTemplates.Clear();
            foreach (var template in RepositoryUtil.RepUtil.GetAllTemplates())
            {
                _allTemplates.Add(template);
            }
            OnPropertyChanged("AllTemplates");
        }

        /// <summary>
        /// Update Selected Fields in template and assigned individual field
        /// </summary>
        private void UpdateSelectedFields()
        {

            //remove unselected res
            foreach (var fv in _selectedFields)
            {
                // First pass: individual fields no longer among the picked names become
                // unselected; template fields are left as they are.
                if (!fv.IsTemplateField && fv.IsSelected && _selectedFieldsForSelection.FirstOrDefault(r => String.Compare(r.FieldName, fv.FieldName, true) == 0) == null)
                {
                    fv.IsSelected = false;
                }
            }
            // Second pass: each picked name either reselects an existing mapping as an individual
            // field or adds a new mapping built from AllFields.
            foreach (var fsm in _selectedFieldsForSelection)
            {
                bool isExist = false;
                // Looked up by name ignoring case; the picked names come from rows that LoadFields
                // built from these same fields.
                var origin = AllFields.Where(t => String.Compare(t.Name, fsm.FieldName, true) == 0).FirstOrDefault();
                foreach (var fv in _selectedFields)
                {
                    if (String.Compare(fsm.FieldName, fv.FieldName, true) == 0)
                    {
                        isExist = true;
                        fv.IsSelected = true;
                        // Individual fields take the required flag from the repository field, not
                        // from the template.
                        fv.IsRequired = origin.IsRequired;
                        fv.IsTemplateField = false;//In some cases, the field is previously template field but not anymore
                        break;
                    }
                }

                if (!isExist)
                {
                    var newField = new LFFieldValueMappingModel();
                    newField.FieldName = fsm.FieldName;
                    newField.IsMultiValue = origin.IsMulti;
                    newField.Type = origin.Type;
                    if (newField.Type == 76)
                    {
                        newField.FieldValueList = new ObservableCollection<String>(origin.FieldValueList);
                    }
                    if (newField.IsMultiValue)
                    {
                        var defaultValue = origin.DefaultValue;
                        List<LFFieldValueModel> valueList = new List<LFFieldValueModel>();
                        if (!String.IsNullOrEmpty(defaultValue))
                        {
                            valueList.Add(new LFFieldValueModel()
                            {
                                Value = defaultValue
                            });
                        }
                        newField.FieldValue = new ObservableCollection<LFFieldValueModel>(valueList);
                    }
                    else
                    {
                        newField.FieldValue = origin.DefaultValue;
                    }
                    newField.IsTemplateField = false;
                    newField.IsRequired = origin.IsRequired;
                    newField.IsSelected = true;
                    newField.InitFieldTokens();
                    // The group flag is still checked against the selected template, even for
                    // individual fields.
                    if (_selectedTemplate.GroupFieldsDic != null && _selectedTemplate.GroupFieldsDic.ContainsKey(newField.FieldName))
                    {
                        newField.IsInGroup = true;
                    }
                    _selectedFields.Add(newField);
                }

            }
            // Only the individual list is notified here; AddRemoveFieldCommand raises the other
            // notifications after restoring the template.
            OnPropertyChanged("SelectedIndividualFields");
        }


    }

    /// <summary>
    /// One row in the field picker: its name, a type label and a multi-value flag. Only IsSelected
    /// raises change notification, so later changes to the other properties are not pushed to bound
    /// views.
    /// </summary>
    public class LFFieldSelectionModel : IANotifiyPropertyChangedBase
    {
        public string FieldName { get; set; }

        public string FieldType { get; set; }

        private bool _isSelected;

        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                // Skipping equal values avoids raising IsSelected when LoadFields or the cancel
                // path reassign the same checkmark.
                if (_isSelected == value)
                {
                    return;
                }
                _isSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }

        /// <summary>
        /// Never set in this code; the rows built here leave it false.
        /// </summary>
        public bool IsTemplateField { get; set; }

        public bool IsMulti { get; set; }

        public LFFieldSelectionModel()
        {
        }

        /// <summary>
        /// Name-only rows are used as remembered choices, which are compared only by FieldName.
        /// </summary>
        public LFFieldSelectionModel(string name)
        {
            FieldName = name;
        }

        public LFFieldSelectionModel(string name, string type, bool isMulti)
        {
            FieldName = name;
            FieldType = type;
            IsMulti = isMulti;
        }
    }
}
