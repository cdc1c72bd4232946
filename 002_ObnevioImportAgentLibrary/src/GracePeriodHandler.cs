namespace Obnevio.ImportAgent.Library
{
    /// <summary>
    /// Handles LicenseChecker.OnGracePeriodExpire.
    /// </summary>
    public delegate void GracePeriodHandler(object sender, GracePeriodEventArgs e);

    /// <summary>
    /// A method that STAInvoker runs on an STA thread.
    /// </summary>
    public delegate object STAThreadStart(object[] parameters);
}
