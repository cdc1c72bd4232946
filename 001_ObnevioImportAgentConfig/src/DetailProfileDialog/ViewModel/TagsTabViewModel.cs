/*
 * Lists the tags returned by the repository helper for a profile tab, marks the ones the profile
 * uses, and writes the chosen ones back. InitialTagList builds the list from the helper using a
 * map of selected names to comments, then sorts chosen tags first and by name. OnRepositoryChanged
 * gathers the current choices and rebuilds the list from them. CollectProfileInfo copies the
 * chosen tags into a case-insensitive dictionary on the profile.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using Obnevio.ImportAgent.Config.Model;
using Obnevio.ImportAgent.Config.WPF;

namespace Obnevio.ImportAgent.Config.DetailProfileDialog.ViewModel
{
  internal class TagsTabViewModel : IANotifiyPropertyChangedBase, ITabViewModel
  {
    private ObservableCollection<LFTagModel> _allTags;

    public ObservableCollection<LFTagModel> AllTags => _allTags;

    public TagsTabViewModel(IProfileInfo profileInfo)
    {
      InitialTagList(profileInfo.DocLfTags);
    }

    public string HeaderTabTitle { get; set; }

    public bool IsValid => true;

    public System.Windows.Window Owner { get; set; }

    public void CollectProfileInfo(IProfileInfo profileInfo)
    {
      IDictionary<string, string> newTagsDic = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
      foreach (LFTagModel tag in _allTags)
      {
        if (tag.IsChosen)
        {
          // Add throws if two chosen tags have names that differ only in case, since the
          // dictionary ignores case.
          newTagsDic.Add(tag.TagName, tag.Comments);
        }
      }
      profileInfo.DocLfTags = newTagsDic;
    }

    public void OnRepositoryChanged()
    {
      // Initialize new available tag list
      IDictionary<string, string> selectedTagDict = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
      // Choices are read from the current list before InitialTagList replaces it.
      foreach (LFTagModel tagMode in AllTags)
      {
        if (tagMode.IsChosen)
        {
          selectedTagDict.Add(tagMode.TagName, tagMode.Comments);
        }
      }
      InitialTagList(selectedTagDict);
      // The collection object is replaced, so AllTags is announced for bindings to pick up the new
      // instance.
      OnPropertyChanged("AllTags");
    }

    private void InitialTagList(IDictionary<string, string> selectedTags)
    {
      List<LFTagModel> allTags = Utils.RepositoryUtil.RepUtil.GetAllTags(selectedTags);
      if (allTags != null)
      {
        // Nulls sort last, then chosen tags come before unchosen ones, then names compare ignoring
        // case; a chosen "b" precedes an unchosen "a".
        allTags.Sort(delegate (LFTagModel x, LFTagModel y)
        {
          if (x == null && y == null) return 0;
          else if (x == null) return 1;
          else if (y == null) return -1;
          else if (x.IsChosen != y.IsChosen)
            return x.IsChosen ? -1 : 1;
          else
            return string.Compare(x.TagName, y.TagName, StringComparison.InvariantCultureIgnoreCase);
        });
        _allTags = new ObservableCollection<LFTagModel>(allTags);
      }
      else
      {
        // A null result becomes an empty list, so AllTags is never null.
        _allTags = new ObservableCollection<LFTagModel>();
      }
    }
  }
}
