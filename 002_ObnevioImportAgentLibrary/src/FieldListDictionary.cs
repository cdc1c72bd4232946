using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace Obnevio.ImportAgent.Library
{
    /// <summary>
    /// Field name to values, compared without case like TagListDictionary. A field's values are
    /// held as a List&lt;string&gt;, as the configuration program sets them and the service reads them.
    /// </summary>
    public class FieldListDictionary : ListDictionary
    {
        public FieldListDictionary() : base(StringComparer.InvariantCultureIgnoreCase)
        {
        }

        /// <summary>
        /// Adds the field, or adds the value to the field's values when it is already there.
        /// </summary>
        public void AddOrUpdateValue(string field, string value)
        {
            object existing = this[field];
            if (existing == null)
            {
                Add(field, new List<string> { value });
            }
            else if (existing is List<string> values)
            {
                values.Add(value);
            }
            else
            {
                this[field] = new List<string> { existing.ToString(), value };
            }
        }

        public override string ToString()
        {
            string retVal = "";
            foreach (DictionaryEntry de in this)
            {
                string value = de.Value is List<string> values ? string.Join(", ", values) : de.Value.ToString();
                retVal += string.Format(Resources.ResMan.GetString("FieldWithValue"), de.Key, value);
            }
            return retVal;
        }

        /// <summary>
        /// Reads "field===value|||" entries as TagListDictionary does; a repeated field collects
        /// its values.
        /// </summary>
        public static FieldListDictionary Parse(string s)
        {
            FieldListDictionary dict = new FieldListDictionary();
            foreach (string entry in (s ?? "").Split(new[] { "|||" }, StringSplitOptions.RemoveEmptyEntries))
            {
                int delim = entry.IndexOf("===");
                string key = delim >= 0 ? entry.Substring(0, delim) : entry;
                if (key != "")
                {
                    dict.AddOrUpdateValue(key, delim >= 0 ? entry.Substring(delim + 3) : "");
                }
            }
            return dict;
        }
    }
}
