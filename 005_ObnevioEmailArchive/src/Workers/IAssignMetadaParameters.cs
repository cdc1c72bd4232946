/*
 * Metadata settings: template, a list of values per field, tag comments, and whether errors are
 * suppressed.
 */
using Obnevio.RepositoryAccess;
using System.Collections.Generic;

namespace Obnevio.EmailArchive.Workers
{
    public interface IAssignMetadaParameters
    {
        string Template { get; }
        Dictionary<string, List<string>> LFFieldValue { get; }
        Dictionary<string, string> LFTagComment { get; }
        bool SuppressErrors { get; }
    }
}
