namespace Obnevio.ImportAgent.Library
{
    /// <summary>
    /// A token value made of several strings, e.g. all recipients of an email. A multi-value field
    /// takes the values one by one; anywhere else the joined DefaultString is used.
    /// </summary>
    public class MultipleTokenValueModel
    {
        public MultipleTokenValueModel(string[] values)
        {
            Values = values;
        }

        public string[] Values { get; private set; }

        public string DefaultString
        {
            get { return Values == null ? string.Empty : string.Join(", ", Values); }
        }
    }
}
