/*
 * Keeps a profile's document, electronic-document and metadata handling choices for one dialog tab
 * and binds them to the view through property-change notifications. The constructor takes the
 * modes from the profile only when an existing profile is open; otherwise it starts with
 * create-new defaults and no new version. The two boolean flags are paired with the mode fields:
 * the flag setters rewrite the mode, and the mode setters announce the flag again. The Selected
 * properties remember the last update or merge choice and push it into the mode.
 * CollectProfileInfo copies only the four modes back, not the flags or selections.
 */
using System.Windows;

using Obnevio.ImportAgent.Config.Model;
using Obnevio.ImportAgent.Config.WPF;

namespace Obnevio.ImportAgent.Config.DetailProfileDialog.ViewModel
{
  internal class DocumentHandlingTabViewModel : IANotifiyPropertyChangedBase, ITabViewModel
  {
    private DocHandling _docHandle;
    private EdocHandling _edocHandle;
    private MetadataHandling _metadataHandle;
    private bool _changeExistingDoc;
    private bool _updateExistingMeta;
    private DocHandling _selectedExistDocHandle;
    private MetadataHandling _selectedExistMetaHandle;
    private bool _newVersion;

    public DocumentHandlingTabViewModel(IProfileInfo profile)
    {
      _docHandle = profile.OpenExistingProfile ? profile.DocHandle : DocHandling.CreateNewDoc;
      _edocHandle = profile.OpenExistingProfile ? profile.EdocHandle : EdocHandling.CreateNewDoc;
      _metadataHandle = profile.OpenExistingProfile ? profile.MetadataHandle : default(MetadataHandling);
      // Both flags read the profile's stored modes directly rather than the seeded fields above.
      _changeExistingDoc = profile.DocHandle != DocHandling.CreateNewDoc;
      _updateExistingMeta = (profile.MetadataHandle == MetadataHandling.MergeMetadataWithExistingFirst) ||
                               (profile.MetadataHandle == MetadataHandling.MergeMetadataWithNewDocFirst);

      // When the flag is off, the selection falls back to appending so the update choice starts on
      // a real update mode; a create-new profile shows appending while DocHandle stays
      // CreateNewDoc.
      _selectedExistDocHandle = _docHandle;
      if (!_changeExistingDoc)
        _selectedExistDocHandle = DocHandling.UpdateExistingDocWithAppending;

      // Same fallback for metadata: a profile with ReplaceMetadata keeps MetadataHandle as
      // ReplaceMetadata while the selection shows MergeMetadataWithExistingFirst.
      _selectedExistMetaHandle = _metadataHandle;
      if (!_updateExistingMeta)
        _selectedExistMetaHandle = MetadataHandling.MergeMetadataWithExistingFirst;

      _newVersion = profile.OpenExistingProfile ? profile.NewVersion : false;
    }

    public DocHandling DocHandle
    {
      get => _docHandle;
      set
      {
        if (_docHandle == value)
          return;
        _docHandle = value;
        OnPropertyChanged("DocHandle");
        // ChangeExistingDoc is announced although its field is unchanged, so bindings re-read the
        // flag after any mode change.
        OnPropertyChanged("ChangeExistingDoc");
      }
    }

    public bool ChangeExistingDoc
    {
      get => _changeExistingDoc;
      set
      {
        if (value == _changeExistingDoc)
          return;
        _changeExistingDoc = value;
        // Turning the flag on while the mode is still create-new switches to appending, and
        // turning it off goes back to create-new, so the flag and the mode never disagree.
        if (_changeExistingDoc && DocHandle == DocHandling.CreateNewDoc)
        {
          DocHandle = DocHandling.UpdateExistingDocWithAppending;
        }
        else if (!_changeExistingDoc)
        {
          DocHandle = DocHandling.CreateNewDoc;
        }
        // Announced here as well because the DocHandle setter returns early when the mode is
        // already an update mode, which would leave the flag change unannounced.
        OnPropertyChanged("ChangeExistingDoc");
        OnPropertyChanged("DocHandle");
      }
    }

    public DocHandling SelectedExistDocHandle
    {
      get => _selectedExistDocHandle;
      set
      {
        if (_selectedExistDocHandle == value)
          return;
        _selectedExistDocHandle = value;
        // Going through DocHandle raises its notifications, but it does not set the
        // ChangeExistingDoc field.
        DocHandle = _selectedExistDocHandle;
        OnPropertyChanged("SelectedExistDocHandle");
      }
    }

    public EdocHandling EdocHandle
    {
      get => _edocHandle;
      set
      {
        if (_edocHandle == value)
          return;
        _edocHandle = value;
        OnPropertyChanged("EdocHandle");
      }
    }

    public bool UpdateExistingMeta
    {
      get => _updateExistingMeta;
      set
      {
        if (_updateExistingMeta == value)
          return;
        _updateExistingMeta = value;
        // Switching on merging from the default or replace mode picks existing-first merge; an
        // existing merge mode is kept. Switching it off leaves a merge mode for the default.
        if (_updateExistingMeta && (MetadataHandle == default(MetadataHandling) || MetadataHandle == MetadataHandling.ReplaceMetadata))
        {
          MetadataHandle = MetadataHandling.MergeMetadataWithExistingFirst;
        }
        else if (!_updateExistingMeta && (MetadataHandle == MetadataHandling.MergeMetadataWithExistingFirst || MetadataHandle == MetadataHandling.MergeMetadataWithNewDocFirst))
        {
          MetadataHandle = default(MetadataHandling);
        }
        // Needed when a merge mode is kept, since MetadataHandle's setter is then not reached.
        OnPropertyChanged("UpdateExistingMeta");
        OnPropertyChanged("MetadataHandle");
      }
    }

    public MetadataHandling MetadataHandle
    {
      get => _metadataHandle;
      set
      {
        if (_metadataHandle == value)
          return;
        _metadataHandle = value;
        OnPropertyChanged("MetadataHandle");
        OnPropertyChanged("UpdateExistingMeta");
      }
    }

    public MetadataHandling SelectedExistMetaHandle
    {
      get => _selectedExistMetaHandle;
      set
      {
        if (_selectedExistMetaHandle == value)
          return;
        _selectedExistMetaHandle = value;
        // Going through MetadataHandle raises its notifications, but it does not set the
        // UpdateExistingMeta field.
        MetadataHandle = _selectedExistMetaHandle;
        OnPropertyChanged("SelectedExistMetaHandle");
      }
    }

    public bool NewVersion
    {
      get => _newVersion;
      set
      {
        if (_newVersion == value)
          return;
        _newVersion = value;
        OnPropertyChanged("NewVersion");
      }
    }

    public string HeaderTabTitle { get; set; }

    public bool IsValid => true;

    public Window Owner { get; set; }

    /// <summary>
    /// The modes keep their values across a repository change.
    /// </summary>
    public void OnRepositoryChanged()
    {
      // Do Nothing
    }

    public void CollectProfileInfo(IProfileInfo profileInfo)
    {
      // The flags and selected choices are view-only and are not written to the profile.
      profileInfo.DocHandle = DocHandle;
      profileInfo.EdocHandle = EdocHandle;
      profileInfo.MetadataHandle = MetadataHandle;
      profileInfo.NewVersion = NewVersion;
    }
  }
}
