/*
 * Represents one numbered piece of a content-type parameter value and turns its raw text into
 * Value as soon as it is built. Quoted text loses its backslash escapes, percent-encoded text is
 * decoded in its charset, and any other text is kept as it is. Merge appends the next-numbered
 * piece of the same parameter to this one. CompareTo orders pieces by number, so sorting the
 * pieces and then merging them in turn rebuilds the full value in the first piece.
 */
#region Namespaces

using System;
using System.Linq;
using System.Net;
using System.Text;

#endregion

namespace Obnevio.EmailArchive.Email
{
    public class ContentTypeParameterSection : IComparable<ContentTypeParameterSection>
    {
        public string Name { get; }
        public int Section { get; private set; }
        public string Charset { get; }
        public string Language { get; }
        public string OriginValue { get; private set; }
        public bool IsQuotedValue { get; }
        public bool NeedDecode { get; }

        public string Value { get; set; }

        public ContentTypeParameterSection(string name, int section, string charset, string language, string valueSegment, bool isQuotedValue, bool needDecode)
        {
            this.Name = name;
            this.Section = section;
            this.Charset = charset;
            this.Language = language;
            this.OriginValue = valueSegment;
            this.IsQuotedValue = isQuotedValue;
            this.NeedDecode = needDecode;

            this.Interpret();
        }

        private void Interpret()
        {
            if (IsQuotedValue)
            {
                this.Value = ParseQuotedString(OriginValue);
            }
            else if (NeedDecode)
            {
                // Percent escapes give bytes, which are read in Charset (UTF-8 when none is named).
                byte[] escaped = Encoding.ASCII.GetBytes((OriginValue ?? string.Empty).Replace("+", "%2B"));
                // The '+' was rewritten as %2B first because UrlDecodeToBytes turns a bare '+'
                // into a space; this way it stays a literal plus. Example: "a+b%C3%A9" read as
                // UTF-8 gives "a+bé".
                this.Value = LfMailStringUtil.GetEncoding(Charset, Encoding.UTF8).GetString(WebUtility.UrlDecodeToBytes(escaped, 0, escaped.Length));
            }
            else
            {
                this.Value = OriginValue;
            }
        }

        /// <summary>
        /// Drops each backslash and keeps the character after it as is, so a\"b becomes a"b and \\
        /// becomes one backslash. Empty or null input gives an empty string.
        /// </summary>
        private string ParseQuotedString(string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return string.Empty;
            }

            StringBuilder sb = new StringBuilder(input.Length);
            bool slashFound = false;
            foreach (char ch in input)
            {
                if (!slashFound && ch == '\\')
                {
                    slashFound = true;
                }
                else
                {
                    sb.Append(ch);
                    slashFound = false;
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Only the next number joins. With this piece at section 0, a p2 at section 1 is merged
        /// and Section becomes 1, so a section 2 can follow. A section 2 offered first, a name that
        /// differs other than in case, or a null p2 returns false and changes nothing. When this
        /// piece is percent-encoded and p2 is not, p2's Value is re-escaped with
        /// Uri.EscapeDataString ("a b" becomes "a%20b"), so the joined raw text decodes back to
        /// that value.
        /// </summary>
        public bool Merge(ContentTypeParameterSection p2)
        {
            if (p2 == null)
            {
                return false;
            }

            if (!string.Equals(Name, p2.Name, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            if (p2.Section - Section == 1)
            {
                this.Section = p2.Section;
                // Percent-encoded values are joined raw and decoded together, so escapes split
                // across sections form whole characters. Other values are joined as interpreted.
                if (NeedDecode && !IsQuotedValue)
                {
                    OriginValue += (p2.NeedDecode && !p2.IsQuotedValue) ? p2.OriginValue : Uri.EscapeDataString(p2.Value ?? string.Empty);
                    Interpret();
                }
                else
                {
                    Value += p2.Value;
                }
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Orders by section number, ascending: section 2 against section 5 gives -3.
        /// </summary>
        public int CompareTo(ContentTypeParameterSection other)
        {
            return Section - other.Section;
        }
    }
}
