/*
 * Keeps one value mapping per field: first the chosen template's fields, then the extra fields
 * that were picked or already hold values. Every change (a new template, a reconnected repository,
 * a new field pick) reads the current values into a name-to-values dictionary with ValuesByField
 * and rebuilds FieldMappings from it with LoadFieldMappings, so entered values carry over. The
 * first build takes its values from the profile instead. IsValid validates every mapping and
 * writes the fields that have values back to the profile.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Obnevio.EmailArchive.ConfigUtility.Commands;
using Obnevio.EmailArchive.ConfigUtility.Dialogs.Model;
using Obnevio.EmailArchive.ConfigUtility.Dialogs.View;
using Obnevio.EmailArchive.ConfigUtility.Wpf;
using Obnevio.EmailArchive.Models;

namespace Obnevio.EmailArchive.ConfigUtility.Dialogs.ViewModel
{
    /// <summary>
    /// The Template Fields tab: the template given to imported mail and the values (text or tokens)
    /// of its fields and of further fields picked from the repository; written to the profile when
    /// the dialog is validated.
    /// </summary>
    public class TabTemplateFieldsViewModel : EANotifyPropertyChangedBase, ITabViewModel
    {
        private readonly IProfileInfo _profileInfo;
        /// <summary>
        /// Every repository field, or empty without a connection; it resolves the extra field names
        /// and fills the picker.
        /// </summary>
        private List<LFFieldModel> _allFields = new List<LFFieldModel>();
        private WizardCommand _addRemoveFieldsCommand;

        public TabTemplateFieldsViewModel(IProfileInfo profileInfo)
        {
            _profileInfo = profileInfo;
            FieldMappings = new ObservableCollection<LFFieldValueMappingModel>();
            OnRepositoryChanged();
        }

        public string HeaderTabTitle { get; set; }

        public Window Owner { get; set; }

        /// <summary>
        /// The repository's templates; the first entry, empty, means no template.
        /// </summary>
        public List<string> Templates { get; private set; }

        public string SelectedTemplate
        {
            // A null template reads as the empty string, which matches the "no template" entry at
            // the head of Templates.
            get { return _profileInfo.Profile.DocumentSettings.DocTemplate ?? string.Empty; }
            set
            {
                if (SelectedTemplate == value)
                {
                    return;
                }
                // The profile is written before the rebuild because LoadFieldMappings reads
                // SelectedTemplate. The old template's fields stay keys in the value dictionary,
                // so they are kept as extra fields under the new template.
                _profileInfo.Profile.DocumentSettings.DocTemplate = value;
                LoadFieldMappings(ValuesByField());
                OnPropertyChanged(nameof(SelectedTemplate));
            }
        }

        /// <summary>
        /// The template's fields, then the fields picked besides them.
        /// </summary>
        public ObservableCollection<LFFieldValueMappingModel> FieldMappings { get; private set; }

        public ICommand AddRemoveFieldsCommand
        {
            get { return _addRemoveFieldsCommand ?? (_addRemoveFieldsCommand = new WizardCommand(AddRemoveFields)); }
        }

        /// <summary>
        /// Reads templates and fields from the repository again, keeping the values entered.
        /// </summary>
        public void OnRepositoryChanged()
        {
            // Only the first call, made from the constructor while FieldMappings is empty, reads
            // the profile. Its field names must be unique ignoring case, or ToDictionary throws.
            var values = FieldMappings.Count > 0 ? ValuesByField() : _profileInfo.Profile.FieldSettings.ToDictionary(f => f.FieldName, f => f.Values, StringComparer.OrdinalIgnoreCase);
            var provider = _profileInfo.RepoInfoProvider;
            _allFields = provider.IsConnected ? provider.GetAllFields() : new List<LFFieldModel>();
            Templates = new List<string> { string.Empty };
            // Without a connection the list holds the empty entry and the current template, if one
            // is set, so the selection can still be shown. The filter keeps the empty entry from
            // being listed twice.
            Templates.AddRange(provider.IsConnected ? provider.GetTemplateNames() : new List<string> { SelectedTemplate }.Where(t => t != string.Empty));
            OnPropertyChanged(nameof(Templates));
            LoadFieldMappings(values);
        }

        /// <summary>
        /// The values entered so far, by field name.
        /// </summary>
        private Dictionary<string, List<string>> ValuesByField()
        {
            // Fields with no value still get an entry with an empty list, which is how picked but
            // empty fields survive a rebuild.
            return FieldMappings.ToDictionary(m => m.FieldName, m => GetValues(m), StringComparer.OrdinalIgnoreCase);
        }

        private static List<string> GetValues(LFFieldValueMappingModel mapping)
        {
            // Multi-value fields hold a collection; blank entries are dropped, so "a", "" and "b"
            // give "a" and "b".
            if (mapping.FieldValue is ObservableCollection<LFFieldValueModel> list)
            {
                return list.Select(v => v.Value).Where(v => !string.IsNullOrEmpty(v)).ToList();
            }
            // A single-value field holds a string. Any other object gives null here and so an
            // empty list.
            var value = mapping.FieldValue as string;
            return string.IsNullOrEmpty(value) ? new List<string>() : new List<string> { value };
        }

        /// <summary>
        /// Lists the template's fields and every other field given (picked or with values); without a connection
        /// the values are listed as text fields.
        /// </summary>
        private void LoadFieldMappings(Dictionary<string, List<string>> values)
        {
            var provider = _profileInfo.RepoInfoProvider;
            // Template fields are listed only with a connection and a chosen template.
            var templateFields = provider.IsConnected && SelectedTemplate != string.Empty ? provider.GetTemplate(SelectedTemplate).Fields : new List<LFFieldModel>();
            var mappings = templateFields.Select(f => CreateMapping(f, true, values)).ToList();
            // Names that are not template fields, compared ignoring case, are added after them in
            // dictionary order.
            foreach (var name in values.Keys.Where(n => !templateFields.Any(f => string.Equals(f.Name, n, StringComparison.OrdinalIgnoreCase))))
            {
                // A name unknown to the repository, or any name when disconnected, becomes a plain
                // string field. It is multi-value only when it has more than one value, so two
                // saved values give a multi-value text field.
                var field = _allFields.FirstOrDefault(f => string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase))
                    ?? new LFFieldModel(name, null, (int)Obnevio.RepositoryAccess.FieldType.String, values[name].Count > 1, false, null);
                mappings.Add(CreateMapping(field, false, values));
            }
            // The collection is replaced rather than refilled, so the change must be raised for
            // the view to rebind.
            FieldMappings = new ObservableCollection<LFFieldValueMappingModel>(mappings);
            OnPropertyChanged(nameof(FieldMappings));
        }

        private static LFFieldValueMappingModel CreateMapping(LFFieldModel field, bool isTemplateField, Dictionary<string, List<string>> values)
        {
            // A field with no entry gets an empty list.
            values.TryGetValue(field.Name, out var fieldValues);
            fieldValues = fieldValues ?? new List<string>();
            // The value shape (a collection for multi-value fields, a string otherwise) is the one
            // GetValues reads back.
            var mapping = new LFFieldValueMappingModel
            {
                FieldName = field.Name,
                LocalizedName = field.LocalizedName,
                IsTemplateField = isTemplateField,
                IsRequired = field.IsRequired,
                IsMultiValue = field.IsMulti,
                Type = field.Type,
                FieldValueList = field.RawField != null && field.FieldValueList != null ? new ObservableCollection<string>(field.FieldValueList) : null,
                FieldValue = field.IsMulti
                    ? new ObservableCollection<LFFieldValueModel>(fieldValues.Select(v => new LFFieldValueModel { Value = v }))
                    : (object)(fieldValues.FirstOrDefault() ?? string.Empty),
            };
            mapping.InitFieldTokens();
            return mapping;
        }

        /// <summary>
        /// Picks the fields shown besides the template's; values of fields dropped are dropped.
        /// </summary>
        private void AddRemoveFields()
        {
            // The values are read before the picker opens so that the fields kept hold their
            // values.
            var values = ValuesByField();
            // Template fields are not offered. Fields that currently have an entry start out
            // selected.
            var fields = new ObservableCollection<LFFieldSelectionModel>(_allFields
                .Where(f => !FieldMappings.Any(m => m.IsTemplateField && m.FieldName == f.Name))
                .Select(f => new LFFieldSelectionModel(f.Name, f.Type.ToString(), f.IsMulti) { IsSelected = values.ContainsKey(f.Name), FieldLocalizedName = f.LocalizedName }));
            var picker = new DialogFieldsPickerViewModel(fields);
            // Cancelling leaves the mappings unchanged.
            if (new DialogFieldsPicker(picker) { Owner = Owner }.ShowDialog() != true)
            {
                return;
            }
            foreach (var field in picker.AllFields)
            {
                // Newly picked fields start with no values, and unpicked ones lose theirs. Names
                // that are not in _allFields never appear in the picker, so they are left as they
                // are.
                if (field.IsSelected && !values.ContainsKey(field.FieldName))
                {
                    values.Add(field.FieldName, new List<string>());
                }
                else if (!field.IsSelected)
                {
                    values.Remove(field.FieldName);
                }
            }
            LoadFieldMappings(values);
        }

        /// <summary>
        /// Checks the required fields and writes every field that has a value to the profile.
        /// </summary>
        public bool IsValid
        {
            get
            {
                var valid = true;
                foreach (var mapping in FieldMappings)
                {
                    mapping.NeedValidate = true;
                    // The &= operator does not short-circuit, so every mapping is validated and
                    // marked, not only the first one that fails. An empty result means the mapping
                    // is valid.
                    valid &= string.IsNullOrEmpty(mapping.Validate(string.Empty));
                }
                if (valid)
                {
                    // The profile is written only when all mappings pass. Fields without a value
                    // are left out, so an extra field picked but left empty is not saved.
                    _profileInfo.Profile.FieldSettings = FieldMappings
                        .Select(m => new FieldSettingsDef { FieldName = m.FieldName, Values = GetValues(m) })
                        .Where(f => f.Values.Count > 0).ToList();
                }
                return valid;
            }
        }
    }
}
