namespace Obnevio.EmailArchive.Utils
{
    /// <summary>
    /// A delegate type for hooking up notifications for grace period
    /// </summary>
    /// <param name="sender">The source.</param>
    /// <param name="e">The information of grace period status.</param>
    public delegate void GracePeriodHandler(object? sender, GracePeriodEventArgs e);
}
