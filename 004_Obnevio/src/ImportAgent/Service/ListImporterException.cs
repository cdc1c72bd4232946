using System;

namespace Obnevio.ImportAgent.Service
{
    /// <summary>
    /// A list file could not be read or imported; the message names the line.
    /// </summary>
    public class ListImporterException : Exception
    {
        public ListImporterException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
