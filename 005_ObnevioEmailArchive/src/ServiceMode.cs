using System;

namespace Obnevio.EmailArchive
{
    /// <summary>
    /// Combinable mode flags; note that None has the value 1 rather than zero.
    /// </summary>
    [Flags]
    public enum ServiceMode
    {
        None = 1,
        Cloud = 2,
        Performance = 4
    }
}
