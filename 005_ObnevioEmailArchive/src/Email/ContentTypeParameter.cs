/*
 * Holds one content-type parameter as a name, a charset, a language and a value, none of which
 * change after construction; it is filled field by field or copied from a section.
 */
namespace Obnevio.EmailArchive.Email
{
    public class ContentTypeParameter
    {
        public string Name { get; }
        public string Charset { get; }
        public string Language { get; }
        public string Value { get; }

        public ContentTypeParameter(string name, string charset, string language, string value)
        {
            Name = name;
            Charset = charset;
            Language = language;
            Value = value;
        }

        /// <summary>
        /// Takes the section's Value as it stands at this call; a later merge into that section
        /// does not show here.
        /// </summary>
        public ContentTypeParameter(ContentTypeParameterSection section)
        {
            Name = section.Name;
            Charset = section.Charset;
            Language = section.Language;
            Value = section.Value;
        }
    }
}
