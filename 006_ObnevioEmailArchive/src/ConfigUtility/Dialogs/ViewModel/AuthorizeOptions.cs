/*
 * Two independent flags, cancelled and in progress, both false at construction and settable by any
 * caller without change notification.
 */
namespace Obnevio.EmailArchive.ConfigUtility.Dialogs.ViewModel
{
    internal class AuthorizeOptions
    {
        public bool IsCancelled
        {
            get;
            set;
        }
        public bool IsInProgress
        {
            get;
            set;
        }
        public AuthorizeOptions()
        {
        }
    }
}
