using System;

namespace Obnevio.EmailArchive
{
    /// <summary>
    /// The import exception.
    /// </summary>
    public class ImportException : Exception
    {
        /// <summary>
        /// The wrapped exception supplies Message and StackTrace, so these overrides require a
        /// non-null wrapped exception.
        /// </summary>
        private Exception _ex;
        public override string Message { get { return _ex.Message; } }
        public override string StackTrace { get { return _ex.StackTrace; } }

        /// <summary>
        /// Gets the state the import when the exception occurred.
        /// </summary>
        public ImportObjType State { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ImportException"/> class.
        /// </summary>
        /// <param name="ex">The exception.</param>
        /// <param name="state">The import state.</param>
        public ImportException(Exception ex, ImportObjType state)
        {
            // No null check here; a null exception only fails later when Message or StackTrace is
            // read.
            _ex = ex;
            State = state;
        }
    }
}
