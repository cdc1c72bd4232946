namespace Obnevio.ImportAgent.Service
{
    /// <summary>
    /// Settings of a cleanup operation, set by the operation's constructor before it runs.
    /// </summary>
    public partial class IABPProcessWrapper
    {
        protected void SetProperty(string name, object value)
        {
            bpProcess.SetProperty(name, value);
        }
    }
}
