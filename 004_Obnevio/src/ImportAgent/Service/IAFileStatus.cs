/*
 * Three file states; None is first, so it is the default.
 */
namespace Obnevio.ImportAgent.Service
{
    public enum IAFileStatus
    {
        None,
        Locked,
        NoProcess
    }
}
