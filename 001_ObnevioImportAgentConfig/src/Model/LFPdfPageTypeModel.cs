/*
 * Immutable pair of a display name string and an int value, both set at construction and exposed
 * only through getters.
 */
namespace Obnevio.ImportAgent.Config.Model
{
    internal class LFPdfPageTypeModel
    {
        private string _displayName;

        private int _valueName;

        public LFPdfPageTypeModel(string displayName, int valueName)
        {
            _displayName = displayName;
            _valueName = valueName;
        }

        public string DisplayName
        {
            get { return _displayName; }
        }

        public int ValueName
        {
            get { return _valueName; }
        }
    }
}
