using Obnevio.DocumentServices;
namespace Obnevio.ImportAgent.Service
{
    /// <summary>
    /// this class is designed to store the xpath name for easier use in the ExecuteProfileOcrFile class
    /// </summary>
    public class LFXMLNameSpace
    {   //---------------------------------------------------------------------
        //Following are the xpath strings for some useful nodes
        //---------------------------------------------------------------------

        /// <summary>
        /// xpath name for electrical document
        /// </summary>
        public const string LFEDOC = "LF:electronic_document";

        /// <summary>
        /// xpath name for electrical filereference
        /// </summary>
        public const string LFFILEREF = "LF:fileref";

        /// <summary>
        /// xpath name for imagepart node
        /// </summary>
        public const string LFIMAGEPART = "LF:imagepart";

        /// <summary>
        /// xpath name for locationpart node
        /// </summary>
        public const string LFLOCATIONPART = "LF:locationpart";

        /// <summary>
        /// xpath name for metadata node
        /// </summary>
        public const string LFMETADATA = "LF:metadata";

        /// <summary>
        /// xpath name for field retrieval node
        /// </summary>
        public const string LFFIELDVALUES = "LF:field_values";

        /// <summary>
        /// xpath name for page node
        /// </summary>
        public const string LFPAGE = "LF:page";

        /// <summary>
        /// xpath name for page node
        /// </summary>
        public const string LFPAGES = "LF:pages";

        /// <summary>
        /// xpath name for textpart node
        /// </summary>
        public const string LFTEXTPART = "LF:textpart";

        /// <summary>
        /// xpath name for document level node
        /// </summary>
        public const string LFDOCUMENT = "LF:document";

        /// <summary>
        /// xpath name for attribute: ocrsettings
        /// </summary>
        public const string LFOCRSETTINGS = "LF:ocrsettings";

        /// <summary>
        /// xpath name for attribute: filebase
        /// </summary>
        public const string LFFILEBASE = "LF:filebase";
        /// <summary>
        /// xpath name for attribute: ref
        /// </summary>
        public const string LFREF = "ref";

        /// <summary>
        /// xpath name for attribute: name
        /// </summary>
        public const string LFNAME = "name";
        /// <summary>
        /// xpath name for attribute: position
        /// </summary>
        public const string LFPOSITION = "position";

        /// <summary>
        /// xpath name for attribute: ispdfimage
        /// </summary>
        public const string LFISPDFIMAGE = "ispdfimage";
        //---------------------------------------------------------------------
        #region Public Static Methods
        /// <summary>
        /// Returns an xpath to the given node by prepending double slash.
        /// </summary>
        public static string GetXPath(string xstring)
        {
            // The double slash matches the node at any depth, e.g. GetXPath(LFPAGE) gives
            // "//LF:page".
            return string.Format("//{0}",xstring);
        }
        /// <summary>
        /// Returns an xpath to the given node by appending child axis
        /// </summary>
        public static string GetChildXpath(string xstring1, string xstring2 = null)
        {
            // With no second name, e.g. GetChildXpath(LFPAGES) gives "child::LF:pages".
            if (xstring2 == null)
            {
                return string.Format("child::{0}", xstring1);
            }
            else
            {
                // Only the first step has the explicit child axis, e.g. GetChildXpath(LFPAGES,
                // LFPAGE) gives "child::LF:pages/LF:page". The "LF" prefix must be bound in the
                // namespace manager used to run the query.
                return string.Format("child::{0}/{1}", xstring1, xstring2);
            }
        }
        #endregion
    }
}
