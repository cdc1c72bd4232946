/*
 * Immutable pair of a display label and an integer value: the constructor sets both, the
 * properties only read them, and nothing raises change notifications.
 */
namespace Obnevio.EmailArchive.ConfigUtility.Dialogs.Model
{
    class EADocumentHandleModel
    {
        private string _displayName;
        private int _value;

        public string DisplayName
        {
            get
            {
                return _displayName;
            }
        }

        public int Value
        {
            get
            {
                return _value;
            }
        }

        public EADocumentHandleModel(string displayName, int value)
        {
            _displayName = displayName;
            _value = value;
        }
    }
}
