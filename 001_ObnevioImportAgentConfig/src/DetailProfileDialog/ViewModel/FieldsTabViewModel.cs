using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Obnevio.ImportAgent.Config.Model;
using Obnevio.ImportAgent.Config.WPF;

namespace Obnevio.ImportAgent.Config.DetailProfileDialog.ViewModel
{
    /// <summary>
    /// View model for the fields tab. The template and field choices live in FieldAssigningModel;
    /// this tab hands its selected fields and their values to the profile.
    /// </summary>
    internal class FieldsTabViewModel : IANotifiyPropertyChangedBase, ITabViewModel
    {
        private readonly FieldAssigningModel _fieldAssigning;
        private ConfigCommand _addRemoveFieldsCommand;
        private Window _owner;

        public FieldsTabViewModel(IProfileInfo profileInfo)
        {
            _fieldAssigning = new FieldAssigningModel(profileInfo);
            TokenContext = new FieldTokenSubstituteContext(profileInfo);
        }

        public FieldAssigningModel FieldAssigning
        {
            get { return _fieldAssigning; }
        }

        public FieldTokenSubstituteContext TokenContext { get; private set; }

        public ICommand AddRemoveFieldsCommand
        {
            get
            {
                if (_addRemoveFieldsCommand == null)
                    _addRemoveFieldsCommand = new ConfigCommand(() => _fieldAssigning.AddRemoveFieldCommand());
                return _addRemoveFieldsCommand;
            }
        }

        #region ITabViewModel Members

        public string HeaderTabTitle { get; set; }

        public bool IsValid
        {
            get { return true; }
        }

        /// <summary>
        /// The field picker dialog opens above the same window as this tab.
        /// </summary>
        public Window Owner
        {
            get { return _owner; }
            set { _owner = value; _fieldAssigning.Owner = value; }
        }

        /// <summary>
        /// Every selected field, template or individual, is saved with its values: a multi-value
        /// field with one value per row, any other field with its single text.
        /// </summary>
        public void CollectProfileInfo(IProfileInfo profileInfo)
        {
            profileInfo.TemplateName = _fieldAssigning.TemplateName;
            List<MetadataMappingModel> fields = new List<MetadataMappingModel>();
            foreach (LFFieldValueMappingModel field in _fieldAssigning.SelectedFields.Where(f => f.IsSelected))
            {
                List<string> values;
                if (field.FieldValue is ObservableCollection<LFFieldValueModel> multiValues)
                    values = multiValues.Where(v => !v.IsExtra && !string.IsNullOrEmpty(v.Value)).Select(v => v.Value).ToList();
                else
                    values = new List<string> { field.FieldValue as string ?? "" };
                fields.Add(new MetadataMappingModel { FieldName = field.FieldName, FieldValue = values });
            }
            profileInfo.ConfiguredFields = fields;
        }

        public void OnRepositoryChanged()
        {
            _fieldAssigning.OnRepositoryChanged();
        }

        #endregion
    }
}
