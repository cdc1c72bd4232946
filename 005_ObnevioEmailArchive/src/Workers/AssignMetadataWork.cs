using Obnevio.EmailArchive;
using Obnevio.RepositoryAccess;
using Obnevio.RepositoryAccess.Common;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Obnevio.EmailArchive.Workers
{
	/// <summary>
	/// Assigns template fields, and tags to a document.
	/// </summary>
	internal class AssignMetadataWork
	{
		/// <summary>
		/// Lazy match, so "%(A)x%(B)" matches each token separately.
		/// </summary>
		static readonly Regex rgTokenPattern = new Regex(@"\%\(.+?\)"); // Matches the Obnevio field format e.g. %(FieldName)
		public AssignMetadataWork(Session session, IAssignMetadaParameters paras)
		{
			_session = session;
			_paras = paras;
			_isValidTemplate = true;
		}

		/// <summary>
		///	Assigns template fields and tags to a document. 
		/// </summary>
		/// <remarks>Tag and fields may be assigned separately.</remarks>
		/// <param name="entry">The entry where metadata are to be assigned. </param>
		/// <returns>Returns the errors collected while assigning fields and tags; the list is empty when none occurred.</returns>
		public List<Exception> AssignMetadata(EntryInfo entry)
		{
			// Fields are assigned before tags. If errors are not suppressed, a field error
			// prevents any tag assignment.
			List<Exception> fieldsEx = AssignFields(entry);
		    List<Exception> tagsEx = AssignTags(entry);

			return MergeExceptions(fieldsEx, tagsEx);
		}

		/// <summary>
		/// Merge exceptions of fields and tags into one.
		/// </summary>
		private List<Exception> MergeExceptions(List<Exception> fieldsEx, List<Exception> tagsEx)
		{
			List<Exception> exceptions = new List<Exception>();
			if (fieldsEx != null && fieldsEx.Count > 0)
			{
				exceptions.AddRange(fieldsEx);
			}
			if (tagsEx != null && tagsEx.Count > 0)
			{
				exceptions.AddRange(tagsEx);
			}
			return exceptions;
		}

		/// <summary>
		///  Assigns template fields to a document.
		/// </summary>
		/// <param name="entry">The entry where fields are to be assigned. </param>
		/// <remarks> If errors are suppressed, errors while parsing field values or checking the template are collected and returned.
		/// Otherwise they are thrown.</remarks>
		/// <returns>Returns an array of exceptions to describe the details of all errors happens during the process.</returns>
		private List<Exception> AssignFields(EntryInfo entry)
		{
			Exception suppressedEx;
			// Must run before ConstructFieldValues, because a missing template clears
			// _isValidTemplate and field handling depends on it.
			CheckIfTemplateExist(out suppressedEx);

		    FieldValueCollection fieldValues = ConstructFieldValues(entry, out var fieldsEx);

			// Without a valid template, fields are still assigned with an empty template name.
			if(_isValidTemplate)
			{
				entry.SetTemplate(_paras.Template ?? "", fieldValues, false);
			}
			else
			{
				// assign fields to the entry without template
				entry.SetTemplate("", fieldValues, false);
			}

			if(suppressedEx != null) 
			{
				// fieldsEx is never null here, but the guard keeps the template error from being
				// lost if that changes.
				if(fieldsEx == null)
				{
					fieldsEx = new List<Exception>();
				}
				fieldsEx.Add(suppressedEx);
			}
			return fieldsEx;
		}

		/// <summary>
		/// Check if the template specified is valid.
		/// </summary>
		/// <param name="suppressedEx">The error found when errors are suppressed; otherwise null.</param>
		private void CheckIfTemplateExist(out Exception suppressedEx)
		{
			suppressedEx = null;
			if(!string.IsNullOrEmpty(_paras.Template))
			{ 
				try
				{ 
					// TEST whether the template is valid, GetInfo() would throw an exception if the template doesn't exist
					Template.GetInfo(_paras.Template, _session);
					_isValidTemplate = true;
				}
				catch(Exception ex)
				{
					_isValidTemplate = false;
					if(_paras.SuppressErrors)
					{
						suppressedEx = ex;
					}
					else  // when suppress settings is false, just thrown it out
					{
						throw;
					}
				}
			}
		}


		/// <summary>
		/// Assigns tags.
		/// </summary>
		/// <param name="entry">The entry where tags are assigned</param>
		private List<Exception> AssignTags(EntryInfo entry)
		{
			List<Exception> exceptions = new List<Exception>();
			// Each tag fails on its own. With errors suppressed the remaining tags are still
			// assigned.
			foreach (var tagComment in _paras.LFTagComment)
			{
				TagInfo tag = null;
				try
				{
					tag = Tag.GetInfo(tagComment.Key, _session);
					entry.AssignTag(tag, tagComment.Value);
				}
				catch (Exception ex)
				{
					// Without suppression the first failure stops the remaining tags.
					if(_paras.SuppressErrors)
					{
						exceptions.Add(ex);
						continue;
					}
					else
					{
						throw;
					}
				}
			}
			return exceptions;
		}

		/// <summary>
		/// Constructs field values to assign to the entry
		/// </summary>
		/// <remarks>
		/// <para>For multi-value fields, assign multi values;</para>
		/// <para>For text fields, assign the values joined by semicolons;</para>
		/// <para>Otherwise, assigns the first value as the field value.</para></remarks>
		/// <param name="entry">The entry where fields are to assigned</param>
		/// <returns>The field value collections composed by fields and assigned values.</returns>
		private FieldValueCollection ConstructFieldValues(EntryInfo entry, out List<Exception> fieldsEx)
		{
			fieldsEx = new List<Exception>();
			FieldValueCollection fieldValues = new FieldValueCollection();
			foreach (var fieldValue in _paras.LFFieldValue)
			{
				// Handle each field ,
				FieldInfo fieldInfo = null;
				try
				{
					fieldInfo = Field.GetInfo(fieldValue.Key, _session);

					List<object> values = new List<object>();

					// The finally block runs the required check even when parsing throws part way,
					// so the values parsed so far are checked before the exception reaches the
					// outer catch.
					try
					{
						if (fieldValue.Value != null)
						{
							for (int i = 0; i < fieldValue.Value.Count; i++)
							{
								string value = fieldValue.Value[i];

								object parsedValue = null;
								// With errors suppressed, each value is also checked against the
								// field constraint. A constraint failure throws, and the outer
								// catch records it and skips the whole field.
								if (_paras.SuppressErrors)
								{
									parsedValue = ParseRawValue(value, fieldInfo);
									bool isTruncated = false;
									parsedValue = CheckFieldWidth(parsedValue, fieldInfo, out isTruncated);

									if (isTruncated)
									{
										// Truncation is recorded as an error but the shortened
										// value is still assigned.
										fieldsEx.Add(new ArgumentException("Field value exceeds the field's width.", fieldInfo.Name));
									}

									CheckFieldConstraint(parsedValue, fieldInfo);

									values.Add(parsedValue);
								}
								else
								{
									parsedValue = ParseRawValue(value, fieldInfo);
									bool isTruncated = false;
									parsedValue = CheckFieldWidth(parsedValue, fieldInfo, out isTruncated);
									if (isTruncated)
									{
										fieldsEx.Add(new ArgumentException("Field value exceeds the field's width.", fieldInfo.Name));
									}

									values.Add(parsedValue);
								}
							}
						}
					}
					finally
					{
						// Only check the required field values when suppress error parameter is true.
						// If suppress errors parameter is false, the exception that it's failed to assign template will be thrown out at the next step.
						if (_paras.SuppressErrors && !CheckRequiredFieldValue(values, fieldInfo))
						{
							// Set _isValidTemplate to false when it's a required field value.
							values.Clear();
							fieldsEx.Add(new ArgumentException("Required field value should not be empty", fieldInfo.Name));
							ValidateTemplate(fieldInfo.Name);
						}
					}

					if (values.Count > 0)
					{
						if (fieldInfo.IsMultiValue)
						{
							AddMultipleValueField(fieldValues, fieldValue.Key, values, fieldInfo.IsRequired);
						}
						else if (fieldInfo.FieldType == FieldType.String)
						{
							// Text fields with several values are joined into one string. Example:
							// "a", "b" gives "a;b". Other single-value fields keep only the first
							// value.
							fieldValues[fieldValue.Key] = string.Join<object>(";", values);
						}
						else
						{
							fieldValues[fieldValue.Key] = values[0];
						}
					}
					else  // without values, null is assigned unless the field is required and errors are suppressed.
					{
						// A required field with no values is skipped when errors are suppressed.
						// Otherwise null is assigned, and the repository rejects it when
						// SetTemplate runs.
						if (!fieldInfo.IsRequired || !_paras.SuppressErrors)
						{
							// It's ok to reset the required field value to null here if SuppressErrors param is false,
							// since it will be thrown out in SetTemplate step.
							fieldValues[fieldValue.Key] = null;
						}
					}
				}
				catch (Exception ex)
				{
					if (_paras.SuppressErrors)
					{
						fieldsEx.Add(ex);
						continue;
					}
					else
					{
						throw;
					}
				}
			}
			return fieldValues;
		}

		/// <summary>
		/// Check whether the specified raw value is complied with the field constraint definded in the tempalate.
		/// </summary>
		/// <param name="rawValue">The raw value to be checked.</param>
		/// <param name="field">The field information which contains the constraint.</param>
		private void CheckFieldConstraint(object rawValue, FieldInfo field)
		{
			if (field.FieldType == FieldType.String)
			{
				CheckTextFieldConstraint(rawValue, field);
			}
			else if (field.FieldType == FieldType.ShortInteger || field.FieldType == FieldType.LongInteger || field.FieldType == FieldType.Number)
			{
				CheckNumberConstraint(rawValue, field);
			}
		}
		/// <summary>
		/// Check whether the specified parsed text value complies with the field constraint.
		/// </summary>
		/// <param name="rawValue">The value to be checked.</param>
		/// <param name="field">The field that the value belongs to.</param>
		private void CheckTextFieldConstraint(object rawValue, FieldInfo field)
		{
			string strVal = (rawValue as string);
			// The Regex constraint is skipped for empty values and for values holding a %(Name)
			// token.
			if(!string.IsNullOrEmpty(strVal) && !string.IsNullOrEmpty(field.Constraint) && !ContainsToken(strVal))
			{
				Regex reg = new Regex(field.Constraint); // create the regular expression
				if(reg != null)
				{
					if(!reg.IsMatch(strVal))
					{
						throw new ArgumentException("Field does not meet the field constraint.", field.Name);
					}
				}
			}
		}

		/// <summary>
		/// Check whether the specified parsed number value complies with the field constraint.
		/// </summary>
		/// <param name="rawValue">The value to be checked.</param>
		/// <param name="field">The field that the value belongs to.</param>
		private void CheckNumberConstraint(object rawValue, FieldInfo field)
		{
			if(rawValue != null)
			{
				string value = Convert.ToString(rawValue, CultureInfo.InvariantCulture);
				// Number constraints use the custom expression syntax that ValidateMaskedNumber
				// reads, not Regex.
				if(!string.IsNullOrEmpty(value) && !ContainsToken(value))
				{
					if(!ValidateMaskedNumber(field.Constraint, value))
					{
						throw new ArgumentException("Field does not meet the field constraint.", field.Name);
					}
				}
			}
		}

		/// <summary>
		/// Marks the template invalid and throws when the given field is one of the template's
		/// fields. This way AssignFields falls back to no template instead of failing on an empty
		/// required field.
		/// </summary>
		private void ValidateTemplate(string fieldName)
		{
			if (!_isValidTemplate || string.IsNullOrEmpty(_paras.Template))
			{
				return;
			}

			try
			{
				TemplateInfo ti = Template.GetInfo(_paras.Template, _session);
				foreach (FieldInfo field in ti.Fields)
				{
					if (field.Name.Equals(fieldName, StringComparison.OrdinalIgnoreCase))
					{
						_isValidTemplate = false;
						string msg = string.Format("Required field {0} in template {1} should not be empty.",
							fieldName, _paras.Template);
						throw new Exception(msg);
					}
				}

				_isValidTemplate = true;
			}
			catch (Exception ex)
			{
				_isValidTemplate = false;
				// Rethrowing with "throw ex" resets the stack trace to this method.
				throw ex;
			}
		}

		/// <summary>
		/// Check whether the parsed value whether exceeds the width of specified string field.
		/// </summary>
		/// <param name="raw"> The value to be checked.</param>
		/// <param name="field"> The field that the value to be checked belongs to.</param>
		/// <param name="truncated"> Mark whether the value has be truncated to adapt to the the width of the string field.</param>
		private object CheckFieldWidth(object raw, FieldInfo field, out bool truncated)
		{
			truncated = false;
			// Only String and List fields are cut. A Length of 0 or less means no width limit.
			if (field.FieldType == FieldType.String || field.FieldType == FieldType.List)
			{
				string str = raw as string;
				if (str != null && field.Length > 0 && str.Length > field.Length)
				{
					str = str.Substring(0, field.Length);
					truncated = true;
					return str;
				}
			}
			return raw;
		}

		/// <summary>
		/// Checks whether the specified raw field value is required and empty, if the field is required,
		/// and all of the field values are empty, return false.
		/// </summary>
		/// <param name="raw">The raw field value to be checked.</param>
		/// <param name="field">The field information containing the field required info.</param>
		/// <returns>Returns false, if the field is required and no value is set; Otherwise, return true;</returns>
		private bool CheckRequiredFieldValue(List<object> raw,FieldInfo field)
		{
			bool ret = true;
			if (field.IsRequired)
			{
				// Works on a copy, so the caller's list keeps its empty entries.
				List<object> fieldValues = new List<object>(raw);
				fieldValues.RemoveAll(r => IsNullOrEmpty(r));
				if (fieldValues.Count == 0)
				{
					ret = false;
				}
			}
			return ret;
		}

		private void AddMultipleValueField(FieldValueCollection fieldValues, string fieldName, List<object> values, bool isRequired)
		{
			// With no grouped fields in the template, empty values are dropped and the rest are
			// assigned as a flat array. With none left, an empty string is assigned.
			if (GetGroupFields().Count == 0)
			{
				values.RemoveAll(r => IsNullOrEmpty(r));
				if (values == null || values.Count == 0)
				{
					fieldValues[fieldName] = string.Empty;
				}
				else
				{
					fieldValues[fieldName] = values.ToArray();
				}
			}
			else
			{
				List<int> rows;
				List<object> assignedValues;
				// In a template with field groups, each value keeps its row position even when
				// empty rows are dropped.
				GetRowsAndValues(values, out rows, out assignedValues);

				if (assignedValues == null || assignedValues.Count == 0)
				{
					fieldValues[fieldName] = string.Empty;
				}
				else
				{
					fieldValues[fieldName] = assignedValues.ToArray();
					// Row numbers must match assignedValues one to one.
					fieldValues.SetFieldRowNumbers(fieldName, rows);
				}
			}
		}

		/// <summary>
		/// Get a mapping between a field that is in a group and the group ID
		/// </summary>
		private Dictionary<string, int> GetGroupFields()
		{
			// The map is built once per instance and reused. It stays empty when no template is
			// configured, and Template.GetInfo may throw if the template is missing.
			if (_groupFields != null)
			{
				return _groupFields;
			}

			_groupFields = new Dictionary<string, int>();
			if (!string.IsNullOrEmpty(_paras.Template))
			{
				TemplateInfo tempInfo = Template.GetInfo(_paras.Template, _session);
				foreach (var field in tempInfo.Fields)
				{
					int groupId = tempInfo.GetFieldGroupId(field.Name);
					// Group id 0 means the field is in no group.
					if (groupId != 0)
					{
						_groupFields.Add(field.Name, groupId);
					}
				}
			}

			return _groupFields;
		}

		/// <summary>
		/// Calculates the field row numbers from an array of values
		/// Empty values are ignored
		/// </summary>
		/// <param name="values">The list of values</param>
		/// <param name="rows">Contains the row numbers associated with each value</param>
		/// <param name="assignedValues">Contains values associated with each row, with empty values removed</param>
		private void GetRowsAndValues(List<object> values, out List<int> rows, out List<object> assignedValues)
		{
			rows = new List<int>();
			assignedValues = new List<object>();

			if (values != null)
			{
				// Row numbers start at 1 and count empty values as well. Example: "a", "", "b"
				// gives values a, b with rows 1, 3.
				int rowNumber = 1;
				foreach (var value in values)
				{
					if (value == null || (value is string && String.IsNullOrEmpty((string)value)))
					{
						++rowNumber;
					}
					else
					{
						assignedValues.Add(value);
						rows.Add(rowNumber);
						++rowNumber;
					}
				}
			}
		}

		/// <summary>
		/// Checks whether the specified value is null or empty.
		/// </summary>
		private bool IsNullOrEmpty(object value)
		{
			if (value == null)
			{
				return true;
			}

			return value is string && string.IsNullOrEmpty((string)value);
		}
		/// <summary>
		/// Parses raw value to a appropriate type according to the type of the field that the value belongs to.
		/// </summary>
		/// <param name="rawValue">The raw value to parse.</param>
		/// <param name="fieldInfo">The field that the value belongs to.</param>
		private object ParseRawValue(string rawValue, FieldInfo fieldInfo)
		{
			// An empty raw value becomes null for every type, so the Blob branch only ever throws.
			if (string.IsNullOrEmpty(rawValue))
			{
				return null;
			}

			switch (fieldInfo.FieldType)
			{
				case FieldType.Date:
					return ParseDate(fieldInfo.Name, rawValue, fieldInfo.FieldType);
				case FieldType.DateTime:
					return ParseDate(fieldInfo.Name, rawValue, fieldInfo.FieldType);
				case FieldType.Time:
					return ParseTime(fieldInfo.Name, rawValue, fieldInfo.FieldType);
				case FieldType.Number:
				case FieldType.ShortInteger:
				case FieldType.LongInteger:
					return ParseNumber(fieldInfo.Name, rawValue, fieldInfo.FieldType);
				case FieldType.Blob:
					if (string.IsNullOrEmpty(rawValue))
					{
						return null;
					}
					else
					{
						throw new ArgumentException("Data type field is not editable", fieldInfo.Name);
					}
				default:
					return rawValue;
			}
		}

		/// <summary>
		/// Parse the specified date string according to the field type.
		/// </summary>
		/// <param name="fieldName">The name of the field to which the raw value of the date belongs. </param>
		/// <param name="rawValue">The raw value  contains the date to parse. </param>
		/// <param name="type">The type of the field to which the raw value of the date belongs. </param>
		/// <returns>The formated date object.</returns>
		/// <remarks>A ArgumentException is thrown if the parsing fails.</remarks>
		private object ParseDate(string fieldName, string rawValue, FieldType type)
		{
			// Values that hold a %(Name) token pass through unparsed. Presumably the token is
			// resolved later, and the constraint checks skip such values too.
			if (ContainsToken(rawValue))
			{
				return rawValue;
			}

			DateTime ret;
			// Tries the current culture first and falls back to the invariant culture, so both
			// local and invariant formats are accepted.
			if (DateTime.TryParse(rawValue, CultureInfo.CurrentCulture, DateTimeStyles.AssumeLocal, out ret) ||
					DateTime.TryParse(rawValue, CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out ret))
			{
				if (type == FieldType.Date)
				{
					// Date fields drop the time of day and are marked as local time.
					return new DateTime(ret.Year, ret.Month, ret.Day, 0, 0, 0, DateTimeKind.Local);
				}
				else if (type == FieldType.Time)
				{
					TimeOfDay time = new TimeOfDay(ret.Hour, ret.Minute, ret.Second);

					return time;
				}
				else
				{
					return ret;
				}
			}
			else
			{
				throw new ArgumentException("Invalid field value", fieldName);
			}
		}

		private bool ContainsToken(string value)
		{
			return rgTokenPattern.IsMatch(value);
		}

		/// <summary>
		/// Parse the raw time value it's valid.
		/// </summary>
		/// <param name="fieldName">The name of the field that the raw value belongs to.</param>
		/// <param name="rawValue">The time string to be parsed.</param>
		/// <param name="type">The type of the field that the raw value belongs to. </param>
		/// <returns>The parsed time value.</returns>
		private object ParseTime(string fieldName, string rawValue, FieldType type)
		{
			if (ContainsToken(rawValue))
			{
				return rawValue;
			}

			// A time alone is parsed by putting a fixed date prefix in front of it. ParseDate then
			// keeps only hours, minutes and seconds for Time fields.
			string fullDate = "04/12/2017 ";
			return ParseDate(fieldName, fullDate + rawValue.Trim(), type);
		}

		private object ParseNumber(string fieldName, string rawValue, FieldType type)
		{
			if (ContainsToken(rawValue))
			{
				return rawValue;
			}

			if (type == FieldType.ShortInteger)
			{
				int ret;
				// NumberStyles.Any with the invariant culture accepts signs, thousands separators,
				// currency symbols and parentheses. A value that does not parse for its type falls
				// through to the exception below.
				if (int.TryParse(rawValue, NumberStyles.Any, CultureInfo.InvariantCulture, out ret))
				{
					return ret;
				}
			}
			else if (type == FieldType.LongInteger)
			{
				long ret;
				if (long.TryParse(rawValue, NumberStyles.Any, CultureInfo.InvariantCulture, out ret))
				{
					return ret;
				}
			}
			else
			{
				double ret;
				if (double.TryParse(rawValue, NumberStyles.Any, CultureInfo.InvariantCulture, out ret))
				{
					return ret;
				}
			}

			throw new ArgumentException("Invalid field value", fieldName);
		}

		/// <summary>
		/// Convert string to a number.
		/// </summary>
		private class Number : IComparable<Number>
		{
			private long first = 0; // integral part not bigger than long
			private double second = 0; // decimal part
			public Number(string numStr)
			{
				bool hasPoint = false;
				bool negative = false;
				double step = 1;
				for (int i = 0; i < numStr.Length; ++i)
				{
					char t = numStr[i];
					if (t == '-')
					{
						negative = true;
					}
					else if (t == '.')
					{
						hasPoint = true;
					}
					else if (t >= '0' && t <= '9')
					{
						if (hasPoint)
						{
							step = step / 10;
							if (negative)
							{
								// For negatives the fraction is built from the nines complement
								// ('9' is 57), and the sign fix below turns it into the distance
								// above the next lower integer. Example: "-1.25" gives first 1 and
								// second 0.7 + 0.04 = 0.74. Then first becomes -2 and second 0.74
								// + 0.01 = 0.75, and -2 + 0.75 = -1.25.
								second = second + (57 - t) * step;
							}
							else
							{
								second = second + (t - 48) * step;
							}
						}
						else
						{
							// 48 is '0'. The integral part has to fit in a long.
							first = first * 10 + t - 48;
						}
					}
				}
				if (negative)
				{
					first = -first;
					if (hasPoint)
					{
						first = first - 1;
						second = second + step;
					}
				}
			}
			public int CompareTo(Number other)
			{
				if (first > other.first)
				{
					return 1;
				}
				else if (first < other.first)
				{
					return -1;
				}

				else if (second > other.second)
				{
					return 1;
				}
				else if (second < other.second)
				{
					return -1;
				}

				return 0;
			}
		}
		// use these chars to test whether they are included in a regex sentence directly
		static char[] DigitalChars = "0123456789+-.".ToCharArray();
		static char[] TChars = "Tt".ToCharArray();
		static char[] DChars = "Dd".ToCharArray();
		static char[] RChars = "Rr".ToCharArray();
		// Find first char in source, which do not belong to notAnyOf
		private static int IndexOfNotAny(string source, char[] notAnyOf)
		{
			string notAnyOfString = new string(notAnyOf);
			for (int i = 0; i < source.Length; ++i)
			{
				if (notAnyOfString.IndexOf(source[i]) == -1)
				{
					return i;
				}
			}
			return -1;
		}
		/// <summary>
		/// Check whether the number satisfies the number constraint, evaluating the parenthesized parts first.
		/// </summary>
		/// <param name="regex"> The regex to be tested.</param>
		/// <param name="value"> The regex annotated value.</param>
		/// <returns> Return true if the masked number can satisfy the regex, else return false.</returns>
		private bool ValidateMaskedNumber(string regex, string value)
		{
			// Resolves the innermost parenthesised group first and replaces it with '@' when the
			// value satisfies it or '#' when it does not, so nesting reduces from the inside out.
			// Example: "(>5)&(<10)" with value 7 becomes "@&(<10)", then "@&@", which evaluates to
			// true.
			int bIndex = regex.IndexOf(')');
			while (bIndex >= 0)
			{
				string before = regex.Substring(0, bIndex);
				string after = regex.Substring(bIndex + 1, regex.Length - bIndex - 1);
				int aIndex = before.LastIndexOf('(');
				// A ')' with no '(' before it makes the whole constraint fail.
				if (aIndex < 0)
				{
					return false;
				}
				string reg = before.Substring(aIndex + 1, bIndex - aIndex - 1);
				before = before.Substring(0, aIndex);
				string flag = ValidateRegexWithoutPTandSpace(value, reg) ? "@" : "#";
				regex = before + flag + after;
				bIndex = regex.IndexOf(')');
			}
			// What is left after all groups are replaced is evaluated as one flat expression.
			return ValidateRegexWithoutPTandSpace(value, regex);
		}
		/// <summary>
		/// Force the regex without p, t and space to return a bool
		/// </summary>
		/// <param name="number"> The number which should be a valid masked number.</param>
		/// <param name="regex"> The regex to be tested.</param>
		/// <returns> Return true if the masked number can satisfy the regex, else return false.</returns>
		private bool ValidateRegexWithoutPTandSpace(string number, string regex)
		{
			// 1 Remove all the spaces
			regex = regex.Replace(" ", "");
			bool result = true;

			if (string.IsNullOrEmpty(regex))
			{
				return true;
			}

			// 2 process all the > < = 
			int index = regex.IndexOfAny(DigitalChars);
			while (index >= 0)
			{
				string second = string.Empty, first = string.Empty;
				// The literal comes first, as in "5<". The value is compared on the right, so "5<"
				// means 5 is less than the value.
				if (index == 0)
				{
					// A literal with nothing after it has no operator to apply.
					int interval = IndexOfNotAny(regex, DigitalChars);
					if (interval < 0)
					{
						return false;
					}
					string tempNum = regex.Substring(0, interval);
					string tempRegex = regex.Substring(interval, regex.Length - interval);
					try
					{
						first = tempRegex.Substring(0, 1);
					}
					catch
					{
						first = "a";
					}
					try
					{
						second = tempRegex.Substring(0, 2);
					}
					catch
					{
						second = "aa";
					}
					// Two-character operators are tried before one-character ones, so "<=" is not
					// read as "<" followed by "=".
					if (second.CompareTo("<=") == 0)
					{
						tempNum = CompareNumber(tempNum, number) <= 0 ? "@" : "#";
						regex = tempNum + tempRegex.Substring(2, tempRegex.Length - 2);
					}
					else if (second.CompareTo("<>") == 0)
					{
						tempNum = CompareNumber(tempNum, number) != 0 ? "@" : "#";
						regex = tempNum + tempRegex.Substring(2, tempRegex.Length - 2);
					}
					else if (second.CompareTo(">=") == 0)
					{
						tempNum = CompareNumber(tempNum, number) >= 0 ? "@" : "#";
						regex = tempNum + tempRegex.Substring(2, tempRegex.Length - 2);
					}
					else if (first.CompareTo("<") == 0)
					{
						tempNum = CompareNumber(tempNum, number) < 0 ? "@" : "#";
						regex = tempNum + tempRegex.Substring(1, tempRegex.Length - 1);
					}
					else if (first.CompareTo("=") == 0)
					{
						tempNum = CompareNumber(tempNum, number) == 0 ? "@" : "#";
						regex = tempNum + tempRegex.Substring(1, tempRegex.Length - 1);
					}
					else if (first.CompareTo(">") == 0)
					{
						tempNum = CompareNumber(tempNum, number) > 0 ? "@" : "#";
						regex = tempNum + tempRegex.Substring(1, tempRegex.Length - 1);
					}
					else
					{
						return false;
					}
				}
				else
				{
					// 3 to avoid 23#>18#
					string before = regex.Substring(0, index);        // 12 < 
					string after = regex.Substring(index, regex.Length - index);           // 23 > 18
					string actualNum = string.Empty;
					int indexTemp = IndexOfNotAny(after, DigitalChars);
					if (indexTemp < 0)
					{
						actualNum = after;
						after = string.Empty;
					}
					else
					{
						actualNum = after.Substring(0, indexTemp);
						after = after.Substring(indexTemp, after.Length - indexTemp);
					}
					try
					{
						first = after.Substring(0, 1);
					}
					catch
					{
						first = "a";
					}
					try
					{
						second = after.Substring(0, 2);
					}
					catch
					{
						second = "aa";
					}
					if (second.CompareTo("<=") == 0)
					{                                       // there's still a formula, then joint before
						actualNum = CompareNumber(actualNum, number) <= 0 ? "@" : "#";
						regex = before + actualNum + after.Substring(2, after.Length - 2);
					}
					else if (second.CompareTo("<>") == 0)
					{
						actualNum = CompareNumber(actualNum, number) != 0 ? "@" : "#";
						regex = before + actualNum + after.Substring(2, after.Length - 2);
					}
					else if (second.CompareTo(">=") == 0)
					{
						actualNum = CompareNumber(actualNum, number) >= 0 ? "@" : "#";
						regex = before + actualNum + after.Substring(2, after.Length - 2);
					}
					else if (first.CompareTo("<") == 0)
					{
						actualNum = CompareNumber(actualNum, number) < 0 ? "@" : "#";
						regex = before + actualNum + after.Substring(1, after.Length - 1);
					}
					else if (first.CompareTo("=") == 0)
					{
						actualNum = CompareNumber(actualNum, number) == 0 ? "@" : "#";
						regex = before + actualNum + after.Substring(1, after.Length - 1);
					}
					else if (first.CompareTo(">") == 0)
					{
						actualNum = CompareNumber(actualNum, number) > 0 ? "@" : "#";
						regex = before + actualNum + after.Substring(1, after.Length - 1);
					}
					else
					{
						string temp = string.Empty;             // < >
						if (index > 1)
						{
							// Takes two characters when the operator is "<=", ">=" or "<>",
							// otherwise one.
							if (before[index - 2] == '<' || before[index - 2] == '>')
							{
								temp = before.Substring(before.Length - 2, 2);
								before = before.Substring(0, before.Length - 2);
							}
							else
							{
								temp = before.Substring(before.Length - 1, 1);
								before = before.Substring(0, before.Length - 1);
							}
						}
						else
						{
							temp = before;
							before = string.Empty;
						}

						try
						{
							first = temp.Substring(0, 1);       // < 
						}
						catch
						{
							first = "a";
						}
						try
						{
							second = temp.Substring(0, 2);
						}
						catch
						{
							second = "aa";
						}
						if (second.CompareTo("<=") == 0)
						{
							actualNum = CompareNumber(number, actualNum) <= 0 ? "@" : "#";
							regex = before + actualNum + after;
						}
						else if (second.CompareTo("<>") == 0)
						{
							actualNum = CompareNumber(number, actualNum) != 0 ? "@" : "#";
							regex = before + actualNum + after;
						}
						else if (second.CompareTo(">=") == 0)
						{
							actualNum = CompareNumber(number, actualNum) >= 0 ? "@" : "#";
							regex = before + actualNum + after;
						}
						else if (first.CompareTo("<") == 0)
						{
							actualNum = CompareNumber(number, actualNum) < 0 ? "@" : "#";
							regex = before + actualNum + after;
						}
						else if (first.CompareTo("=") == 0)
						{
							actualNum = CompareNumber(number, actualNum) == 0 ? "@" : "#";
							regex = before + actualNum + after;
						}
						else if (first.CompareTo(">") == 0)
						{
							actualNum = CompareNumber(number, actualNum) > 0 ? "@" : "#";
							regex = before + actualNum + after;
						}
						else
						{
							return false;
						}
					}
				}
				index = regex.IndexOfAny(DigitalChars);
			}

			index = regex.IndexOfAny(TChars);
			while (index >= 0)
			{
				// NOT must be spelt with N and O (any case) directly before the T and have a
				// result after it. It flips that result.
				if (index < 2 || index == regex.Length - 1 || ((regex[index - 2] != 'N' && regex[index - 2] != 'n') || (regex[index - 1] != 'O' && regex[index - 1] != 'o')))
				{
					return false;
				}            
				char nextTem = regex[index + 1];
				if (nextTem == '#')
				{
					regex = regex.Substring(0, index - 2) + '@' + regex.Substring(index + 2, regex.Length - index - 2);
				}
				else if (nextTem == '@')
				{
					regex = regex.Substring(0, index - 2) + '#' + regex.Substring(index + 2, regex.Length - index - 2);
				}
				else
				{
					return false;
				}
				index = regex.IndexOfAny(TChars);
			}

			index = regex.IndexOf('!');
			while (index >= 0)
			{
				if (index == regex.Length - 1)
				{
					return false;
				}
				char next = regex[index + 1];
				if (next == '#')
				{
					regex = regex.Substring(0, index) + '@' + regex.Substring(index + 2, regex.Length - index - 2);
				}
				else if (next == '@')
				{
					regex = regex.Substring(0, index) + '#' + regex.Substring(index + 2, regex.Length - index - 2);
				}
				else
				{
					return false;
				}

				index = regex.IndexOf('!');
			}

			index = regex.IndexOfAny(DChars);
			while (index >= 0)
			{
				// AND needs a result three places before the D and one after it. Either '#' makes
				// the result '#'.
				if (index < 3 || index == regex.Length - 1 || ((regex[index - 2] != 'A' && regex[index - 2] != 'a') || (regex[index - 1] != 'N' && regex[index - 1] != 'n')))
				{
					return false;
				}

				char pre = regex[index - 3];
				string re;
				if (pre == '#')
				{
					re = "#";
				}
				else if (pre == '@')
				{
					re = "@";
				}
				else
				{
					return false;
				}

				char next = regex[index + 1];
				switch (next)
				{
					case '#':
						re = "#";
						break;
					case '@':
						break;
					default:
						return false;
				}
				regex = regex.Substring(0, index - 3) + re + regex.Substring(index + 2, regex.Length - index - 2);
				index = regex.IndexOfAny(DChars);
			}

			index = regex.IndexOf('&');
			while (index >= 0)
			{
				if (index < 1 || index == regex.Length - 1)
				{
					return false;
				}
				char pre = regex[index - 1];
				string re;
				if (pre == '#')
				{
					re = "#";
				}
				else if (pre == '@')
				{
					re = "@";
				}
				else
				{
					return false;
				}

				char next = regex[index + 1];
				switch (next)
				{
					case '#':
						re = "#";
						break;
					case '@':
						break;
					default:
						return false;
				}
				regex = regex.Substring(0, index - 1) + re + regex.Substring(index + 2, regex.Length - index - 2);
				index = regex.IndexOf('&');
			}

			index = regex.IndexOfAny(RChars);
			while (index >= 0)
			{
				// OR needs a result two places before the R and one after it. Either '@' makes the
				// result '@'.
				if (index < 2 || index == regex.Length - 1 || (regex[index - 1] != 'O' && regex[index - 1] != 'o'))
				{
					return false;
				}
				char pre = regex[index - 2];
				string re;
				if (pre == '#')
				{
					re = "#";
				}
				else if (pre == '@')
				{
					re = "@";
				}
				else
				{
					return false;
				}

				char next = regex[index + 1];
				switch (next)
				{
					case '#':
						break;
					case '@':
						re = "@";
						break;
					default:
						return false;
				}
				regex = regex.Substring(0, index - 2) + re + regex.Substring(index + 2, regex.Length - index - 2);
				index = regex.IndexOfAny(RChars);
			}

			index = regex.IndexOf('|');
			while (index >= 0)
			{
				if (index < 1 || index == regex.Length - 1)
				{
					return false;
				}
				char pre = regex[index - 1];
				string re;
				if (pre == '#')
				{
					re = "#";
				}
				else if (pre == '@')
				{
					re = "@";
				}
				else
				{
					return false;
				}

				char next = regex[index + 1];
				switch (next)
				{
					case '#':
						break;
					case '@':
						re = "@";
						break;
					default:
						return false;
				}
				regex = regex.Substring(0, index - 1) + re + regex.Substring(index + 2, regex.Length - index - 2);
				index = regex.IndexOf('|');
			}

			// The constraint holds only if exactly one '@' remains. Leftover text means a
			// malformed constraint and counts as failure.
			if (regex.Length != 1)
			{
				return false;
			}
			else
			{
				if (regex[0] != '@')
				{
					return false;
				}
			}

			return result;
		}
		/// <summary>
		/// Compare two masked-numbers without regex
		/// </summary>
		/// <param name="left">one of the two numbers which could be masked.</param>
		/// <param name="right">one of the two numbers which could be masked.</param>
		/// <returns>1 if left is bigger than right, 0 if left is equal with right, -1 if left is less than right</returns> 
		private int CompareNumber(string left, string right)
		{
			// To convert strings to Numbers
			Number leftN = new Number(left);
			Number rightN = new Number(right);
			return leftN.CompareTo(rightN);
		}


		private Session _session;
		private IAssignMetadaParameters _paras;
		private Dictionary<string, int> _groupFields;
		private bool _isValidTemplate;
	}
}
