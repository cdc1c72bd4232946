/*
 * Stores tags as key/value pairs, with keys compared under the invariant culture ignoring case,
 * and converts them to display text and to and from a key===value||| save string.
 */
using System;
using System.Collections;
using System.Collections.Specialized;

namespace Obnevio.ImportAgent.Library
{
    public class TagListDictionary : ListDictionary
    {
        /// <summary>
        /// With this comparer "Invoice" and "invoice" are the same key, so adding both throws
        /// ArgumentException from ListDictionary.Add.
        /// </summary>
        public TagListDictionary() : base(StringComparer.InvariantCultureIgnoreCase)
        {
        }

        /// <summary>
        /// Entries with an empty value use the TagWithoutComment format with the key only; the rest
        /// use TagWithComment with key and value.
        /// </summary>
        public override string ToString()
        {
            string retVal = "";

            foreach (DictionaryEntry de in this)
            {
                if (de.Value.ToString().Length == 0)
                {
                    retVal += string.Format(Resources.ResMan.GetString("TagWithoutComment"), de.Key);
                }
                else
                {
                    retVal += string.Format(Resources.ResMan.GetString("TagWithComment"), de.Key, de.Value);
                }
            }

            return retVal;
        }

        /// <summary>
        /// Each entry is written as key===value followed by |||, including the last, so one tag
        /// "Invoice" with value "paid" saves as "Invoice===paid|||".
        /// </summary>
        public string GetSaveString()
        {
            string retVal = "";

            foreach (DictionaryEntry de in this)
            {
                retVal += string.Format("{0}==={1}|||", de.Key, de.Value);
            }

            return retVal;
        }
        /// <summary>
        /// Null or empty input gives an empty dictionary. Keys differing only in case, which
        /// GetSaveString never writes, make dict.Add throw ArgumentException.
        /// </summary>
        public static TagListDictionary Parse(string s)
        {
            TagListDictionary dict = new TagListDictionary();

            if (s == null || s == "") return dict;

            while (s.Length > 0)
            {
                string entry = "";
                string key = "";
                string value = "";

                int delim = s.IndexOf("|||");
                if (delim >= 0)
                {
                    entry = s.Substring(0, delim);
                    s = s.Remove(0, delim + 3);
                }
                else
                {
                    entry = s;
                    s = "";
                }

                // Empty pieces, such as the one left after a trailing |||, are skipped.
                if (entry != "")
                {
                    // Splits at the first "===", so any later "===" stays in the value; an entry
                    // without "===" becomes a key with an empty value.
                    delim = entry.IndexOf("===");
                    if (delim >= 0)
                    {
                        key = entry.Substring(0, delim);
                        value = entry.Substring(delim + 3);
                    }
                    else
                    {
                        key = entry;
                        value = "";
                    }

                    // An entry that starts with "===" has an empty key and is dropped.
                    if (key != "")
                    {
                        dict.Add(key, value);
                    }
                }
            }

            return dict;
        }
    }
}
