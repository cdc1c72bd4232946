/*
 * Immutable pairing of a page type's display text with its integer value; both are fixed by the
 * constructor and exposed only through getters.
 */
namespace Obnevio.EmailArchive.ConfigUtility.Dialogs.Model
{
    // Pdf page format: A4, Letter, Legal, (Slide)
    internal class LFPdfPageTypeModel
    {
        private string _displayName;
        private int _value;

        public string DisplayName
        {
            get { return _displayName; }
        }

        public int Value
        {
            get { return _value; }
        }

        public LFPdfPageTypeModel(string displayName, int value)
        {
            _displayName = displayName;
            _value = value;
        }
    }
}
