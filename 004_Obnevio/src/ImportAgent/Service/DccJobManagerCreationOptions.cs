using System;
using Obnevio.DistributedProcessing.Common;

namespace Obnevio.ImportAgent.Service
{
    /// <summary>
    /// Enum indicating how the DccJobManager should be created since we cannot create it based soley on query
    /// </summary>
    internal enum DccJobManagerCreationOptions
    {
        /// <summary>
        /// DccJobManager may or may not be null, the value is not relevant
        /// </summary>
        None,
        /// <summary>
        /// DCCJobManager will be created if its null. 
        /// </summary>
        CreateNewIfNotExist,
        /// <summary>
        /// DccJobManager will be disposed of if it exists, otherwise nothing will happen.
        /// </summary>
        DisposeCurrentOnly,
    }

}
