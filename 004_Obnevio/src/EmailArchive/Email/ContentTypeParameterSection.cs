using System;
using System.Linq;
using System.Net;
using System.Text;

namespace Obnevio.EmailArchive.Email
{
    /// <summary>
    /// One numbered piece of a parameter, e.g. the "name*1*" part. Sorting uses the section number
    /// only, so sections are ordered before Merge joins them.
    /// </summary>
    public class ContentTypeParameterSection : IComparable<ContentTypeParameterSection>
    {
        /// <summary>
        /// Parameter Name
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Segment number of this Parameter
        /// If one parameter can't be written on a single line,the encoder SHOULD use continuations
        /// to keep each line reasonably short and to ensure that no encoded line exceeds the RFC 2045
        /// limit(highest limit is 998 characters, including CRLF). Every new line or line break can increase the number of sections.
        /// The order of these continuations is assigned through the use of an additional part
        /// in the name, which is separated from the attribute by the asterisk character ("*").
        /// e.g.
        ///Content-Type: message/external-body;
        ///  name*0*="%5C%5C%5C%5C10.0.2.1%5CShares$%5C%E8%8D
        ///  %AF%E6%95%B0%E6%8D%AE%20%E8%BF%9B%E5%87%BA%E4%BB%B7%E6%B8%85
        ///  %E7%82%B9%E5%8D%95%E6%A0%B710%E6%9C%886%E6%97%A5.xlsx
        /// </summary>
        public int Section { get; private set; }

        /// <summary>
        /// Charset name,e.g. us-ascii 
        /// </summary>
        public string Charset { get; }

        /// <summary>
        /// Laungage idementifier,e.g. zh-cn
        /// </summary>
        public string Language { get; }

        /// <summary>
        /// Raw value when constructed
        /// </summary>
        public string OriginValue { get; private set; }

        /// <summary>
        /// Determine if this parameter is a quoted in the string representation
        /// e.g. name*0*="%5C%5C%5C%5C10.0.2.1%5CShares$%5C%E8%8D
        ///  %AF%E6%95%B0%E6%8D%AE%20%E8%BF%9B%E5%87%BA%E4%BB%B7%E6%B8%85
        ///  %E7%82%B9%E5%8D%95%E6%A0%B710%E6%9C%886%E6%97%A5.xlsx"
        /// </summary>
        public bool IsQuotedValue { get; }

        /// <summary>
        /// Dertermine if this parameter need decode using percent decoding
        /// e.g. name*0*=%5C%5C%5C%5C10.0.2.1%5CShares$%5C%E8%8D
        ///  %AF%E6%95%B0%E6%8D%AE%20%E8%BF%9B%E5%87%BA%E4%BB%B7%E6%B8%85
        ///  %E7%82%B9%E5%8D%95%E6%A0%B710%E6%9C%886%E6%97%A5.xlsx
        /// </summary>
        public bool NeedDecode { get; }

        /// <summary>
        /// Interepreted parameter Value
        /// If the ContentTypeParameter is a quoted string,the value will be unquoted;
        /// If it's an extended Value,the value will be un-percent encoded
        /// </summary>
        public string Value { get; set; }

        /// <summary>
        /// Create ContentTypeParameter instanse with give properties
        /// </summary>
        /// <param name="name">Parameter name</param>
        /// <param name="section">Segment number of this parameter</param>
        /// <param name="charset">Charset,e.g. us-ascii</param>
        /// <param name="language">Language identifier,e.g. zh-cn</param>
        /// <param name="valueSegment">Parameter value segment</param>
        /// <param name="isQuotedValue">Determine this parameter is a quoted value</param>
        /// <param name="needDecode">Determine this parameter need percent decoding for its value</param>
        public ContentTypeParameterSection(string name, int section, string charset, string language, string valueSegment, bool isQuotedValue, bool needDecode)
        {
            this.Name = name;
            // After Merge, Section holds the highest number merged so far, not the original
            // number.
            this.Section = section;
            this.Charset = charset;
            this.Language = language;
            this.OriginValue = valueSegment;
            this.IsQuotedValue = isQuotedValue;
            this.NeedDecode = needDecode;

            // Value is computed here. Merge extends OriginValue and recomputes Value for
            // percent-encoded values, and appends to Value directly otherwise.
            this.Interpret();
        }

        /// <summary>
        /// Interpret origin parameter value according to IsQuotedValue and NeedDecode
        /// </summary>
        private void Interpret()
        {
            // Quoting wins over percent decoding. A quoted extended value keeps its % sequences
            // undecoded.
            if (this.IsQuotedValue)
            {
                this.Value = ParseQuotedString(this.OriginValue);
            }
            else if (this.NeedDecode)
            {
                // Percent escapes give bytes, which are read in Charset (UTF-8 when none is named).
                // Sequences that don't form valid escapes are left as they are.
                byte[] escaped = Encoding.ASCII.GetBytes((this.OriginValue ?? string.Empty).Replace("+", "%2B"));
                this.Value = LfMailStringUtil.GetEncoding(this.Charset, Encoding.UTF8).GetString(WebUtility.UrlDecodeToBytes(escaped, 0, escaped.Length));
            }
            else
            {
                this.Value = this.OriginValue;
            }
        }

        /// <summary>
        /// Parse the Content-type value to un-quoted literal string representation
        /// </summary>
        /// <param name="input">value of the Content-type parameter to be parsed</param>
        /// <returns>Literal string representation</returns>
        private string ParseQuotedString(string input)
        {
            // Null and empty both become an empty value.
            if (string.IsNullOrEmpty(input)) { return string.Empty; }
            var builder = new StringBuilder(input.Length);

            var ignoreNextCharFlag = false; // flag record weather to consume next char
            foreach (var c in input)
            {
                // A backslash escapes the next character: it is dropped and the next character is
                // kept literally. E.g. a\"b\\c becomes a"b\c. A single trailing backslash is
                // dropped.
                if (!ignoreNextCharFlag && c == '\\')
                {
                    ignoreNextCharFlag = true;
                }
                else
                {
                    builder.Append(c);
                    ignoreNextCharFlag = false;
                }
            }
            return builder.ToString();
        }

        /// <summary>
        /// Merge other ContentTypeParameterSection into this one
        /// </summary>
        /// <param name="p2">Segment to be merged</param>
        /// <returns></returns>
        public bool Merge(ContentTypeParameterSection p2)
        {
            // Returns false rather than throwing. The caller turns false into SectionMergeFailed.
            if (p2 == null) { return false; }
            if (!string.Equals(this.Name, p2.Name, StringComparison.OrdinalIgnoreCase)) { return false; }

            // Only the next consecutive section is accepted. E.g. with sections 0,1,3, the 3 is
            // rejected after 1, and so is a duplicate 1.
            if (p2.Section - this.Section == 1)
            {
                this.Section = p2.Section;
                // Percent-encoded values are joined raw and decoded together, so escapes split
                // across sections form whole characters. Other values are joined as interpreted.
                if (this.NeedDecode && !this.IsQuotedValue)
                {
                    this.OriginValue += (p2.NeedDecode && !p2.IsQuotedValue)
                        ? p2.OriginValue
                        : Uri.EscapeDataString(p2.Value ?? string.Empty);
                    this.Interpret();
                }
                else
                {
                    this.Value += p2.Value;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Compare this ContentTypeParameterSection object with the other one
        /// </summary>
        /// <param name="other"></param>
        /// <returns>
        /// Less than 0 if this instance precedes other in the sort order. Zero if this instance occurs in the
        /// same position in the sort order as other. Greater than zero if this instance follows other in the sort order.
        /// </returns>
        public int CompareTo(ContentTypeParameterSection other)
        {
            // Plain subtraction is fine here because section numbers come from int.Parse of digit
            // strings and are non-negative, so the difference cannot overflow. A null argument
            // throws.
            return this.Section - other.Section;
        }
    }
}
