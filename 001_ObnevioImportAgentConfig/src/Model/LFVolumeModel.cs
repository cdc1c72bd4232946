/*
 * Immutable pair of a display name and a value name, both strings set at construction and exposed
 * only through getters.
 */
namespace Obnevio.ImportAgent.Config.Model
{
    public class LFVolumeModel
    {
        private string _displayName;

        private string _valueName;

        public LFVolumeModel(string displayName, string valueName)
        {
            _displayName = displayName;
            _valueName = valueName;
        }

        public string DisplayName
        {
            get { return _displayName; }
        }

        public string ValueName
        {
            get { return _valueName; }
        }
    }
}
