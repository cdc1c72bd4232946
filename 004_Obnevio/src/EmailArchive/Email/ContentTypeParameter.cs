namespace Obnevio.EmailArchive.Email
{
    /// <summary>
    /// Final, merged form of one content-type parameter. All continuation sections have already
    /// been joined into Value.
    /// </summary>
    public class ContentTypeParameter
    {
        /// <summary>
        /// Parameter name
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Charset,default is null means no Charset
        /// </summary>
        public string Charset { get; }

        /// <summary>
        /// Laungage,default is null means no Language
        /// </summary>
        public string Language { get; }

        /// <summary>
        /// Interepreted parameter Value
        /// If the ContentTypeParameter is a quoted string,the value will be unquoted;
        /// If it's an extended Value,the value will be un-percent encoded
        /// </summary>
        public string Value { get; }

        /// <summary>
        /// Create ContentTypeParameter instanse with give properties
        /// </summary>
        /// <param name="name">Parameter name</param>
        /// <param name="charset">Charset</param>
        /// <param name="language">Language</param>
        /// <param name="value">Parameter value</param>
        public ContentTypeParameter(string name, string charset, string language, string value)
        {
            // Values are stored as given, with no unquoting or decoding. Callers pass in values
            // that are already interpreted.
            this.Name = name;
            this.Charset = charset;
            this.Language = language;
            this.Value = value;
        }

        /// <summary>
        /// Merge content-type parameter sections with the sections with same section part together to a ContentTypeParameter object
        /// </summary>
        /// <param name="section">Merged Parameter Section</param>
        public ContentTypeParameter(ContentTypeParameterSection section)
        {
            // Copies the merged section. Section number and the raw value are dropped here. A null
            // section throws, which happens when Parse gets an empty list from MergeSections.
            this.Name = section.Name;
            this.Charset = section.Charset;
            this.Language = section.Language;
            this.Value = section.Value;
        }
    }
}
