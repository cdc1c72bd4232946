/*
 * Flag values for asking for a delivery notice on success, failure or delay.
 */
namespace Obnevio.EmailArchive.Email
{
    public enum LfDeliveryNotificationOptions
    {
        Never = 0x8000000,
        None = 0x0, // No notification.
        OnSuccess = 0x1,
        OnFailure = 0x2,
        Delay = 0x4
    }
}
