/*
 * Pairs a field name with a list of string values; both are freely settable and start null.
 */
using System.Collections.Generic;

namespace Obnevio.ImportAgent.Config.Model
{
    public class MetadataMappingModel
    {
        public string FieldName { get; set; }

        public List<string> FieldValue { get; set; }
    }
}
