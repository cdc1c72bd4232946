using System.Collections.Specialized;

namespace Obnevio.ImportAgent.Library
{
    /// <summary>
    /// The file filters of a profile, e.g. "*.pdf". Stored as "filter|||" for each entry.
    /// </summary>
    public class CustomStringCollection : StringCollection
    {
        public override string ToString()
        {
            string[] items = new string[Count];
            CopyTo(items, 0);
            return string.Join("; ", items);
        }

        /// <summary>
        /// Splits a stored string at "|||" and skips empty entries. Null gives an empty collection.
        /// </summary>
        public static CustomStringCollection Parse(string s)
        {
            CustomStringCollection retVal = new CustomStringCollection();
            foreach (string entry in (s ?? "").Split(new[] { "|||" }, System.StringSplitOptions.RemoveEmptyEntries))
            {
                retVal.Add(entry);
            }
            return retVal;
        }
    }
}
