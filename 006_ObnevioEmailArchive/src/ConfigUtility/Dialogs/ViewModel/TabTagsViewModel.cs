using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using Obnevio.EmailArchive.ConfigUtility.Dialogs.Model;
using Obnevio.EmailArchive.ConfigUtility.Wpf;
using Obnevio.EmailArchive.Models;

namespace Obnevio.EmailArchive.ConfigUtility.Dialogs.ViewModel
{
    /// <summary>
    /// The Tags tab: the repository's tags, those of the profile chosen (with their comments) and
    /// listed first; the choice is written to the profile when the dialog is validated.
    /// </summary>
    public class TabTagsViewModel : EANotifyPropertyChangedBase, ITabViewModel
    {
        private readonly IProfileInfo _profileInfo;

        public TabTagsViewModel(IProfileInfo profileInfo)
        {
            _profileInfo = profileInfo;
            AllTags = new ObservableCollection<LFTagModel>();
            OnRepositoryChanged();
        }

        public ObservableCollection<LFTagModel> AllTags { get; private set; }

        public string HeaderTabTitle { get; set; }

        public Window Owner { get; set; }

        /// <summary>
        /// Reads the repository's tags again, keeping what was chosen; without a connection the
        /// profile's tags are listed alone.
        /// </summary>
        public void OnRepositoryChanged()
        {
            var chosen = AllTags.Count > 0
                ? AllTags.Where(t => t.IsChosen).Select(t => new TagSettingsDef { TagName = t.TagName, Comment = t.Comments }).ToList()
                : _profileInfo.Profile.TagsSettings;
            var tags = _profileInfo.RepoInfoProvider.IsConnected
                ? _profileInfo.RepoInfoProvider.GetAllTags().Select(t => new LFTagModel(t.Name, t.Description, t.IsSecure ? LFTagType.Security : LFTagType.Information)).ToList()
                : chosen.Select(t => new LFTagModel(t.TagName)).ToList();
            foreach (var tag in tags)
            {
                var setting = chosen.FirstOrDefault(c => string.Equals(c.TagName, tag.TagName, System.StringComparison.OrdinalIgnoreCase));
                if (setting != null)
                {
                    tag.Comments = setting.Comment ?? string.Empty;
                }
            }
            AllTags = new ObservableCollection<LFTagModel>(tags.OrderBy(t => !t.IsChosen).ThenBy(t => t.TagName, System.StringComparer.CurrentCultureIgnoreCase));
            OnPropertyChanged(nameof(AllTags));
        }

        /// <summary>
        /// Always valid; writes the chosen tags to the profile.
        /// </summary>
        public bool IsValid
        {
            get
            {
                _profileInfo.Profile.TagsSettings = AllTags.Where(t => t.IsChosen).Select(t => new TagSettingsDef { TagName = t.TagName, Comment = t.Comments }).ToList();
                return true;
            }
        }
    }
}
