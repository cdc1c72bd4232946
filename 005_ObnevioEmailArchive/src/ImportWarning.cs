using System;

namespace Obnevio.EmailArchive
{
    /// <summary>
    /// The import warning.
    /// </summary>
    public class ImportWarning
    {
        /// <summary>
        /// Gets or sets the exception that caused the warning.
        /// </summary>
        public Exception Exception { get; set; }

        /// <summary>
        /// Gets or sets the import object type the warning applies to.
        /// </summary>
        public ImportObjType Type { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ImportWarning"/> class.
        /// </summary>
        /// <param name="ex">The exception.</param>
        /// <param name="type">The import object type.</param>
        public ImportWarning(Exception ex, ImportObjType type)
        {
            // Both values are stored as given; a null exception is accepted.
            Exception = ex;
            Type = type;
        }
    }
}
