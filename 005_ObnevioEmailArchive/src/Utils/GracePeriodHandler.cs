/*
 * Event handler delegate that carries GracePeriodEventArgs.
 */
namespace Obnevio.EmailArchive.Utils
{
    public delegate void GracePeriodHandler(object sender, GracePeriodEventArgs e);
}
