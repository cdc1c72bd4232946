/*
 * Tag entry whose name, description and LFTagType are fixed at construction, plus a settable
 * Comments text and IsChosen flag. The shorter constructors all chain into the four-argument one.
 * They fill a missing description or comments with empty strings and a missing type with
 * LFTagType.Information.
 */
namespace Obnevio.ImportAgent.Config.Model
{
    public class LFTagModel
    {
        public bool IsChosen { get; set; }

        public string TagName { get; private set; }

        public string Description { get; private set; }

        public string Comments { get; set; }

        public LFTagType Type { get; private set; }

        public LFTagModel(string tagName, string description, string comments, LFTagType type)
        {
            TagName = tagName;
            Description = description;
            Comments = comments;
            Type = type;
        }

        public LFTagModel(string tagName, string description, LFTagType type) : this(tagName, description, "", type)
        {
        }

        public LFTagModel(string tagName, LFTagType type) : this(tagName, "", "", type)
        {
        }

        public LFTagModel(string tagName) : this(tagName, "", "", LFTagType.Information)
        {
        }
    }
}
