/*
 * Backs the schedule tab of the profile dialog: whether the profile is enabled, whether it imports
 * always or only in listed time segments, and the editable list of those segments. Each pair of
 * opposite booleans is kept complementary by setters that set each other, and the equality guard
 * ends the mutual calls. Segments are added or edited through a modal dialog and removed according
 * to their own IsSelected flag. Validation stays silent until the container first asks IsValid;
 * after that, an empty list on an enabled, time-restricted profile is an error. CollectProfileInfo
 * writes the values back into the profile.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

using Obnevio.ImportAgent.Config.Model;
using Obnevio.ImportAgent.Config.LocalResources;
using Obnevio.ImportAgent.Config.WPF;
using Obnevio.ImportAgent.Library;

using WinForms = System.Windows.Forms;

namespace Obnevio.ImportAgent.Config.DetailProfileDialog.ViewModel
{
    class ScheduleTabViewModel : IANotifiyPropertyChangedBase, IDataErrorInfo, ITabViewModel
    {
        #region Fields

        /// <summary>
        /// Enabled/disabled and always/specified-times are each stored as two flags so both options
        /// can be bound separately; each pair must stay opposite.
        /// </summary>
        bool _isProfileEnabled;
        bool _isProfileDisabled;

        bool _importAlways;
        bool _importAtSpecifiedTimes;

        ObservableCollection<ScheduleSegment> _importSchedules;
        ScheduleSegment _selectedSchedule;

        //start commands
        ConfigCommand _addCommand;
        ConfigCommand _editCommand;
        ConfigCommand _removeCommand;
        //end commands

        bool _validationTurnedOn;
        #endregion

        #region Constructor

        public ScheduleTabViewModel(IProfileInfo profile)
        {
            // A new profile starts enabled and importing always; an existing one keeps its stored
            // values.
            _isProfileEnabled = profile.OpenExistingProfile ? profile.IsProfileEnabled : true;
            _isProfileDisabled = !_isProfileEnabled;

            _importAlways = profile.OpenExistingProfile ? profile.ImportAlways : true;
            _importAtSpecifiedTimes = !_importAlways;

            // The schedules are copied into a new collection, so add, edit and remove change only
            // this tab's list until CollectProfileInfo passes it to the profile.
            if(profile.ImportSchedules != null)
                _importSchedules = new ObservableCollection<ScheduleSegment>(profile.ImportSchedules);
            else
                _importSchedules = new ObservableCollection<ScheduleSegment>();

            // Validation starts off so the tab shows no error before the container's first IsValid
            // check.
            _validationTurnedOn = false;
        }
        #endregion

        #region public Properties


        #region Bidding properties

        public bool IsProfileEnabled
        {
            get { return _isProfileEnabled; }
            set
            {
                if (_isProfileEnabled == value)
                    return;

                _isProfileEnabled = value;
                // Setting the opposite flag calls back into this setter, which returns at the
                // guard because the value already matches. For example, setting false stores false
                // and sets IsProfileDisabled to true, and the inner IsProfileEnabled = false
                // returns at once.
                IsProfileDisabled = !IsProfileEnabled;

                OnPropertyChanged("IsProfileEnabled");
                // Raising ImportSchedules makes bindings re-read the list and its validation
                // result, which depends on this flag.
                OnPropertyChanged("ImportSchedules");
            }
        }

        public bool IsProfileDisabled
        {
            get { return _isProfileDisabled; }
            set
            {
                if (_isProfileDisabled == value)
                    return;

                _isProfileDisabled = value;
                IsProfileEnabled = ! IsProfileDisabled;

                OnPropertyChanged("IsProfileDisabled");
            }
        }

        public bool ImportAlways
        {
            get { return _importAlways; }
            set
            {
                if (_importAlways == value)
                    return;

                _importAlways = value;
                ImportAtSpecifiedTimes = !_importAlways;

                OnPropertyChanged("ImportAlways");
                // As with IsProfileEnabled, the list's validation result depends on this flag, so
                // the list change is announced again.
                OnPropertyChanged("ImportSchedules");
            }
        }

        public bool ImportAtSpecifiedTimes
        {
            get { return _importAtSpecifiedTimes; }
            set
            {
                if (_importAtSpecifiedTimes == value)
                    return;

                _importAtSpecifiedTimes = value;
                ImportAlways = ! _importAtSpecifiedTimes;

                OnPropertyChanged("ImportAtSpecifiedTimes");
            }
        }

        public ObservableCollection<ScheduleSegment> ImportSchedules
        {
            get { return _importSchedules; }
            set
            {
                if (_importSchedules == value)
                    return;

                _importSchedules = value;
                OnPropertyChanged("ImportSchedules");
            }
        }

        public ScheduleSegment SelectedSchedule
        {
            get { return _selectedSchedule; }
            set
            {
                if (_selectedSchedule == value)
                    return;

                _selectedSchedule = value;
                OnPropertyChanged("SelectedSchedule");
            }
        }
        #endregion

        #region Commands

        public ICommand AddCommand
        {
            get
            {
                // Each command is built once; its can-execute delegate reads the current flags and
                // selection every time it is queried.
                if(_addCommand == null)
                    _addCommand = new ConfigCommand(() => { AddSchedule(); }, () => { return CanAddSchedule; });

                return _addCommand;
            }
        }

        public ICommand EditCommand
        {
            get
            {
                if (_editCommand == null)
                    _editCommand = new ConfigCommand(() => { EditSchedule(); }, () => {return CanEditSchedule; });

                return _editCommand;
            }
        }

        public ICommand RemoveCommand
        {
            get
            {
                if (_removeCommand == null)
                    _removeCommand = new ConfigCommand(() => { RemoveSchedule(); }, () => { return CanRemoveSchedule; });

                return _removeCommand;
            }
        }
        #endregion
        #endregion

        #region Command Behaviors

        void AddSchedule()
        {
            AddScheduleSegDlg addDlg = new AddScheduleSegDlg();

            // The dialog is modal over the owner window, and the segment is appended only when the
            // dialog returns OK.
            if( addDlg.ShowDialog(Owner.GetWin32Window()) == WinForms.DialogResult.OK )
            {
                ScheduleSegment segment = addDlg.Segment;
                ImportSchedules.Add(segment);
                // ObservableCollection already reports the add; this notice refreshes bindings to
                // the property itself.
                OnPropertyChanged("ImportSchedules");
            }
        }
        void EditSchedule()
        {
            // The selected segment is replaced at its own index so the list order is unchanged,
            // and the new segment becomes the selection.
            ScheduleSegment oldGroup = SelectedSchedule;
            AddScheduleSegDlg editDlg = new AddScheduleSegDlg(SelectedSchedule);
            if( editDlg.ShowDialog(Owner.GetWin32Window()) == WinForms.DialogResult.OK )
            {
                int idx = ImportSchedules.IndexOf(oldGroup);
                ImportSchedules.RemoveAt(idx);
                ImportSchedules.Insert(idx, editDlg.Segment);
                SelectedSchedule = editDlg.Segment;
            }
        }
        void RemoveSchedule()
        {
            // Walks backwards so a removal does not shift items still to be visited. With items 0,
            // 1 and 2 and the last two selected, 2 is removed and then 1.
            for(int i = ImportSchedules.Count - 1; i >= 0; i--)
            {
                if (ImportSchedules[i].IsSelected)
                    ImportSchedules.RemoveAt(i);
            }
            OnPropertyChanged("ImportSchedules");
        }

        bool CanAddSchedule
        {
            // Segments can be added only for an enabled profile that imports at specified times.
            get { return _isProfileEnabled && !_importAlways; }
        }

        bool CanEditSchedule
        {
            get 
            {
                // Counts IsSelected flags rather than using SelectedSchedule, so editing needs
                // exactly one segment with IsSelected set.
                int count = 0;
                foreach (ScheduleSegment segment in ImportSchedules)
                {
                   if(segment.IsSelected)
                        count++;
                }
                return _isProfileEnabled && !_importAlways && count == 1; 
            }
        }

        bool CanRemoveSchedule
        {
            get 
            {
                int count = 0;
                foreach(ScheduleSegment segment in ImportSchedules)
                {
                    if (segment.IsSelected)
                        count++;
                }
                // Removing needs at least one selected segment.
                return _isProfileEnabled && !_importAlways && count > 0;
            }
        }
        #endregion

        #region ITabViewModel Members

        public string HeaderTabTitle { get; set; }

        public bool IsValid
        {
            get 
            {
                // Once turned on, validation stays on; the notice makes the list show its error
                // right away.
                _validationTurnedOn = true;
                OnPropertyChanged("ImportSchedules");
                // The indexer returns null when the schedule rule passes; Validation applies the
                // same rule for this name as for ImportSchedules.
                return this[""] == null;
            }
        }
        public Window Owner { get; set; }

        public void CollectProfileInfo(IProfileInfo profileInfo)
        {
            profileInfo.IsProfileEnabled = IsProfileEnabled;

            profileInfo.ImportAlways        = ImportAlways;
            // Only the enabled flag, the import mode and the segment list are written; the
            // disabled and specified-times flags are their opposites.
            profileInfo.ImportSchedules     = ImportSchedules;
        }
        public void OnRepositoryChanged()
        {
            //do nothing
        }
        #endregion

        #region IDataErrorInfo Members

        /// <summary>
        /// No object-level error is reported; errors come only through the indexer.
        /// </summary>
        public string Error { get { return null; } }

        public string this[string propertyName] { get { return Validation(propertyName); } }

        private string Validation(string propertyName)
        {
            if (!_validationTurnedOn)
                return null;

            // Segments are required only when the profile is enabled and imports at specified
            // times; a disabled or always-importing profile may have an empty list.
            if ((propertyName == "ImportSchedules" || propertyName == "") && IsProfileEnabled && !ImportAlways)
            {
                // A null list counts the same as an empty one.
                if (ImportSchedules == null || ImportSchedules.Count == 0)
                    return Resource.MustSpecifySchedule;
            }
            return null;
        }
        #endregion
    }
}
