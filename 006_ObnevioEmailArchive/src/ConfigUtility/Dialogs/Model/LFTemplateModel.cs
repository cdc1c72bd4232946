/*
 * Holds a template's display name, value name, field models and a string-to-integer group field
 * dictionary, all fixed at construction and exposed read-only. The list and dictionary are kept as
 * the references passed in, so later changes the caller makes to them show through Fields and
 * GroupFieldsDic.
 */
using System.Collections.Generic;

namespace Obnevio.EmailArchive.ConfigUtility.Dialogs.Model
{
    public class LFTemplateModel
    {
        private string _displayName;
        private string _valueName;
        private List<LFFieldModel> _fields;
        private Dictionary<string, int> _groupFieldsDic;

        public LFTemplateModel(string displayName, string valueName, List<LFFieldModel> fields, Dictionary<string, int> groupFields)
        {
            _displayName = displayName;
            _valueName = valueName;
            _fields = fields;
            _groupFieldsDic = groupFields;
        }

        public string DisplayName
        {
            get { return _displayName; }
        }

        public string ValueName
        {
            get { return _valueName; }
        }

        public List<LFFieldModel> Fields
        {
            get { return _fields; }
        }

        public Dictionary<string, int> GroupFieldsDic
        {
            get { return _groupFieldsDic; }
        }
    }
}
