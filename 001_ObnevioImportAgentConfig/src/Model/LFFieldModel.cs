/*
 * Holds one repository field's description: name, default value, numeric type code, multi-value
 * and required flags, an optional format code, pattern and currency, and the raw FieldInfo it came
 * from. The three constructors differ only in which optional parts they fill; the first leaves the
 * format at 0 and the pattern and currency null. Only IsRequired, FieldValueList and RawField can
 * change after construction.
 */
using System;
using System.Collections.Generic;

namespace Obnevio.ImportAgent.Config.Model
{
	public class LFFieldModel
	{
		#region Constructor
		/// <summary>
		/// New LF Field with default field value
		/// </summary>
		/// <param name="name">Field Name</param>
		/// <param name="defaultValue">default field value</param>
		/// <param name="type">Field type</param>
		/// <param name="isMulti">is Multi value field</param>
		/// <param name="isRequired">is Required field</param>
		public LFFieldModel(string name, string defaultValue, int type, bool isMulti, bool isRequired, RepositoryAccess.FieldInfo rawField)
		{
			_name = name;
			_defaultValue = defaultValue;
			_type = type;
			_isMulti = isMulti;
			_isRequired = isRequired;
			RawField = rawField;

			_fieldValueList = null;
		}

		/// <summary>
		/// The only constructor that accepts a value list; passing null here still lets
		/// FieldValueList load the list on first read.
		/// </summary>
		public LFFieldModel(string name, string defaultValue, int type, bool isMulti, bool isRequired, List<string> fieldValueList, int format, string formatPattern, string currency, RepositoryAccess.FieldInfo rawField)
		{
			_name = name;
			_defaultValue = defaultValue;
			_type = type;
			_isMulti = isMulti;
			_isRequired = isRequired;
			_fieldValueList = fieldValueList;
			_format = format;
			_formatPattern = formatPattern;
			_currency = currency;
			RawField = rawField;
		}

		public LFFieldModel(string name, string defaultValue, int type, bool isMulti, bool isRequired, int format, string formatPattern, string currency, RepositoryAccess.FieldInfo rawField)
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
			_isRequired = isRequired;
		}
		#endregion

		#region Properties
		public string Name
		{
			get { return _name; }
		}

		public string DefaultValue
		{
			get { return _defaultValue; }
		}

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
			get
			{ return _isRequired; }
			set { _isRequired = value; }
		}

		public List<string> FieldValueList
		{
			get
			{
				// A null list is fetched through Utils.RepositoryUtil.RepUtil.GetFieldValueList
				// with this model and then cached. If that call returns null, the next read tries
				// again, and assigning null through the setter forces a reload.
				if (_fieldValueList == null)
				{
					_fieldValueList = Utils.RepositoryUtil.RepUtil.GetFieldValueList(this);
				}
				return _fieldValueList;
			}
			set { _fieldValueList = value; }
		}

		public RepositoryAccess.FieldInfo RawField { get; set; }

		#endregion

		#region Private Variables
		private string _name;

		private string _defaultValue;

		private int _type;

		private bool _isMulti;

		private int _format;

		private string _formatPattern;

		private string _currency;

		private bool _isRequired;

		private List<string> _fieldValueList;
		#endregion
	}
}
