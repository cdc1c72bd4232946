/*
 * Tag with a name, description, type and comment text. Setting Comments marks the tag chosen and
 * raises notifications for both IsChosen and Comments, even when the text is unchanged. The
 * constructors write the backing field directly, so a comment passed at construction leaves
 * IsChosen false. An omitted description or comment defaults to an empty string, and an omitted
 * type to LFTagType.Information.
 */
using Obnevio.EmailArchive.ConfigUtility.LocalResources;
using Obnevio.EmailArchive.ConfigUtility.Wpf;

namespace Obnevio.EmailArchive.ConfigUtility.Dialogs.Model
{
    public class LFTagModel : EANotifyPropertyChangedBase
    {
        private string _comment;
        public bool IsChosen { get; set; }
        public string TagName { get; private set; }
        public string Description { get; private set; }
        public string Comments
        {
            set
            {
                IsChosen = true;
                _comment = value;
                OnPropertyChanged("IsChosen");
                OnPropertyChanged("Comments");
            }
            get
            {
                return _comment;
            }
        }
        public LFTagType Type { get; private set; }
        public LFTagModel(string tagName, string description, string comments, LFTagType type)
        {
            TagName = tagName;
            Description = description;
            _comment = comments;
            Type = type;
        }
        public LFTagModel(string tagName, string description, LFTagType type)
            : this(tagName, description, "", type)
        {
        }
        public LFTagModel(string tagName, LFTagType type)
            : this(tagName, "", "", type)
        {
        }
        public LFTagModel(string tagName)
            : this(tagName, "", "", LFTagType.Information)
        {
        }
    }
}
