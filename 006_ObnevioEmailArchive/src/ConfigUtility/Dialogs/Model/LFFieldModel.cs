/*
 * Read-mostly description of one template field, keeping the raw FieldInfo alongside the name,
 * default value, type and format details. The two constructors fill different subsets: the first
 * sets IsRequired but leaves Format at 0 and FormatPattern and Currency null, while the second
 * sets the format details but leaves IsRequired false. For list-typed fields the allowed values
 * are fetched from RawField the first time FieldValueList is read.
 */
using Obnevio.RepositoryAccess;
using System.Collections.Generic;

namespace Obnevio.EmailArchive.ConfigUtility.Dialogs.Model
{
    public class LFFieldModel
    {
        private string _name;
        private string _defaultValue;
        private int _type;
        private bool _isMulti;
        private int _format;
        private string _formatPattern;
        private string _currency;
        private bool _isRequired;
        private List<string> _fieldValueList;

        public LFFieldModel(string name, string defaultValue, int type, bool isMulti, bool isRequired,FieldInfo rawField)
        {
            _name = name;
            _defaultValue = defaultValue;
            _type = type;
            _isMulti = isMulti;
            _isRequired = isRequired;
            RawField = rawField;

            _fieldValueList = null;
        }
        public LFFieldModel(string name, string defaultValue, int type, bool isMulti, int format, string formatPattern,string currency,
            FieldInfo rawField)
        {
            _name = name;
            _defaultValue = defaultValue;
            _type = type;
            _isMulti = isMulti;
            _format = format;
            _formatPattern = formatPattern;
            _currency = currency;
            RawField = rawField;

            _fieldValueList = null;
        }

        public string Name
        {
            get { return _name; }
        }

        public string DefaultValue
        {
            get { return _defaultValue; }
        }
        public string LocalizedName { set; get; }  // Localized name
        public int Type
        {
            get { return _type; }
        }

        public bool IsMulti
        {
            get { return _isMulti; }
        }

        public int Format
        {
            get { return _format; }
        }

        public string FormatPattern
        {
            get { return _formatPattern; }
        }

        public string Currency
        {
            get { return _currency; }
        }

        public bool IsRequired
        {
            get { return _isRequired; }
            set { _isRequired = value; }
        }

        /// <summary>
        /// Only a non-null result is cached. A field that is not a list type gets null from
        /// GetFieldValueList, which is not kept, so every read calls it again. Assigning a list
        /// through the setter replaces the cached one.
        /// </summary>
        public List<string> FieldValueList
        {
            get
            {
                // Lazy init
                if (_fieldValueList == null)
                    _fieldValueList = GetFieldValueList(this);
                return _fieldValueList;
            }
            set { _fieldValueList = value; }
        }

        // The Field information obtained by API
        public FieldInfo RawField { set; get; }

        /// <summary>
        /// get the template's fields
        /// </summary>
        /// <param name="field">LFFieldDef</param>
        /// <returns>if field type is not list, return null, else return the field's value collection</returns>
        private List<string> GetFieldValueList(LFFieldModel field)
        {
            // Type holds the integer form of FieldType, so a List field is recognised by comparing
            // against the cast enum value; for any other type no values are fetched.
            if (field.Type != (int)FieldType.List)
                return null;

            return field.RawField.GetItemList();
        }
    }
}
