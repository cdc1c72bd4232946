using System;

namespace Obnevio.ImportAgent.Library
{
    /// <summary>
    /// Event data telling Import Agent whether to stop and how many days remain before it stops
    /// working.
    /// </summary>
    public class GracePeriodEventArgs : EventArgs
    {
        /// <summary>
        /// When this is true, Import Agent will emergency terminate
        /// </summary>
        public bool TerminateImmediately { get; set; }
        
        /// <summary>
        /// The remianing days before the program enters deadline period where Import Agent will not work anymore.
        /// Only useful if TerminateImmediately is true
        /// </summary>
        public int RemainingDays { get; set; }
        
        /// <summary>
        /// The reason for Import Agent supporting failure.
        /// </summary>
        public string FailedReason { get; set; }
    }
}
