/*
 * Pair of link labels, source and target, set by the constructor and still settable afterwards.
 */
namespace Obnevio.EmailArchive.ConfigUtility.Dialogs.Model
{
    public class LFLinkModel
    {
        public LFLinkModel(string sourceLabel, string targetLabel)
        {
            SourceLabel = sourceLabel;
            TargetLabel = targetLabel;
        }
        public string SourceLabel { get; set;}
        public string TargetLabel { get; set; }
    }
}
