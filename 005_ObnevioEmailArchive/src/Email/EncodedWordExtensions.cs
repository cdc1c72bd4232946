/*
 * Parses a header parameter list such as a=1; title*0*=utf-8''a%20b; title*1*=c into a dictionary
 * keyed by parameter name, ignoring case. ParseInternal reads the string once with a character
 * state machine and collects each parameter's name, section number, charset, language and value in
 * shared StringBuilders. On each ';' and at the end of input it hands them to ConstructParameter
 * and groups the resulting sections under their name. Parse then merges each name's sections into
 * one ContentTypeParameter. Malformed text raises EncodedWordException, and TryParse turns any
 * exception into a false result.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;

namespace Obnevio.EmailArchive.Email
{
	/// <summary>
	/// Carries the error code for the rule the parser found broken; TryParse catches it along with
	/// any other exception.
	/// </summary>
	public class EncodedWordException : Exception
	{
		public EncodedWordParseErrorCode ErrorCode { get; }

		public EncodedWordException(EncodedWordParseErrorCode errorCode)
		{
			ErrorCode = errorCode;
		}
	}

	/// <summary>
	/// EncodedWordExtension is used for decoding the Encoded-word extension defined in RFC 2231
	/// </summary>
	public class EncodedWordExtensions
	{
		/// <summary>
		/// Space plus the ASCII control chars 0x00 to 0x1F and 0x7F; CheckNameChar rejects these,
		/// so they can appear neither in a name nor in an extended value.
		/// </summary>
		private static readonly List<char> SpaceAndCTLChars = new List<char>()
		{
			' ', '\x00', '\x01', '\x02', '\x03', '\x04', '\x05', '\x06', '\x07', '\x08', '\x09', '\x0A', '\x0B', '\x0C', '\x0D', '\x0E', '\x0F',
			'\x10', '\x11', '\x12', '\x13', '\x14', '\x15', '\x16', '\x17', '\x18', '\x19', '\x1A', '\x1B', '\x1C', '\x1D', '\x1E', '\x1F', '\x7F'
		};

		/// <summary>
		/// CheckNameChar rejects these separators, so an unescaped '=' or '/' inside an extended
		/// value throws InvalidCharInExtendedValue.
		/// </summary>
		private static readonly List<char> SpecialCharsInRfc2231 = new List<char>()
		{
			'(', ')', '<', '>', '@', ',', ';', ':', '\\', '\"', '/', '[', ']', '?', '='
		};

		/// <summary>
		/// RFC 2231 defines that in parameter name start with escaped characters, the character set will also be expected.
		/// occurance of character %x27 ("'") in parameter name definition represents that it is escape character for chars '*', '\'' and '%'
		/// </summary>
		private static readonly List<char> EscapedCharsInName = new List<char>
		{
			'*', '\'', '%'
		};

		/// <summary>
		/// These let percent escapes such as %2F through CheckExtendedValue even though
		/// CheckNameChar bars '%'. Lowercase hex letters pass as ordinary name chars.
		/// </summary>
		private static readonly List<char> OctetChars = new List<char>
		{
			'%', '0', '1', '2', '3', '4', '5', '6', '7', '8', '9', 'A', 'B', 'C', 'D', 'E', 'F'
		};

		/// <summary>
		/// Check whether the input char is a ascii char (char code is between 0 and 127).
		/// </summary>
		private static bool IsAscIIChar(char c)
		{
			return c <= 0x7f;
		}

		/// <summary>
		/// Check whether the input char is space or horizontal tab
		/// </summary>
		private static bool IsWhiteSpace(char c)
		{
			return c == ' ' || c == '\t';
		}

		/// <summary>
		/// 'a', '-' and '.' pass, while '=', ' ', '*' and 'é' fail.
		/// </summary>
		private static bool CheckNameChar(char c)
		{
			return IsAscIIChar(c) &&
				!EscapedCharsInName.Contains(c) &&
				!SpecialCharsInRfc2231.Contains(c) &&
				!SpaceAndCTLChars.Contains(c);
		}

		/// <summary>
		/// Accepts every char, so an unquoted value runs to the next ';' or the end of input and
		/// keeps any spaces inside it.
		/// </summary>
		private static bool CheckNormalValue(char c)
		{
			return true;
		}

		/// <summary>
		/// Percent escapes are stored exactly as written; this parser does not decode them.
		/// </summary>
		private static bool CheckExtendedValue(char c)
		{
			return OctetChars.Contains(c) || CheckNameChar(c);
		}

		/// <summary>
		/// Plain parameters go Name, NormalEq, then NormalValue or QuotedValueStart and
		/// QuotedValueEnd. A sectioned plain one such as a*1=x goes Name, Asterisk, Section,
		/// NormalEq. Extended ones go through Asterisk (plus Section when numbered) to AsteriskEq,
		/// then to Charset and Language or straight to ExtendedValue. EndOne stores the result and
		/// returns to StartOne.
		/// </summary>
		private enum ParseState
		{
			StartOne,
			Name,
			Asterisk,
			Section,
			AsteriskEq,
			NormalEq,
			NormalValue,
			QuotedValueStart,
			QuotedValueEnd,
			Charset,
			Language,
			ExtendedValue,
			EndOne
		}

		/// <summary>
		/// Each state either consumes ch by advancing characterIndex, or only switches state so the
		/// next state reads the same char again. Sections are grouped but not merged: for a=1;
		/// b*0=x; b*1=y the result holds a with one section and b with two, in input order.
		/// </summary>
		private static Dictionary<string, List<ContentTypeParameterSection>> ParseInternal(string rawParameter)
		{
			if (String.IsNullOrEmpty(rawParameter))
			{
				return null;
			}

			// Because names ignore case, Title*0 and TITLE*1 fall into one list, stored under the
			// spelling seen first.
			Dictionary<string, List<ContentTypeParameterSection>> rawParameters = new Dictionary<string, List<ContentTypeParameterSection>>(8, StringComparer.OrdinalIgnoreCase);

			StringBuilder nameBuilder = new StringBuilder();
			StringBuilder sectionBuilder = new StringBuilder();
			StringBuilder charsetBuilder = new StringBuilder();
			StringBuilder languageBuilder = new StringBuilder();
			StringBuilder valueBuilder = new StringBuilder();

			int rawParameterLength = rawParameter.Length;
			int characterIndex = 0;

			ParseState parseState = ParseState.StartOne;

			// needDecode marks that section digits have been read. Once it is set, Asterisk
			// accepts only '=', so a*1*= is allowed but a*1*2 throws.
			bool needDecode = false;
			bool isQuotedValue = false;
			bool isEscaped = false;
			// Set on reaching '*=' and passed to ConstructParameter as its needDecode argument.
			bool needCalculateCharset = false;

			while (characterIndex < rawParameterLength)
			{
				char ch = rawParameter[characterIndex];
				switch (parseState)
				{
					case ParseState.StartOne:
						// Skip WSP
						if (IsWhiteSpace(ch))
						{
							characterIndex++; // Skip it
						}
						else
						{
							// The char is left unconsumed for Name to read, so an input that
							// starts with ';' goes straight to EndOne with an empty name.
							parseState = ParseState.Name;
						}
						break;
					case ParseState.Name:
						if (ch == '*')
						{
							characterIndex++; // Skip the *
							parseState = ParseState.Asterisk;
						}
						else if (ch == '=')
						{
							characterIndex++; // Skip the =
							parseState = ParseState.NormalEq;
						}
						else if (ch == ';')
						{
							// A bare name such as inline; ends the parameter with an empty value.
							// The ';' is left for EndOne to skip.
							parseState = ParseState.EndOne;
						}
						else if (CheckNameChar(ch))
						{
							nameBuilder.Append(ch);
							characterIndex++; // Saved and skip it
						}
						else
						{
							throw new EncodedWordException(EncodedWordParseErrorCode.InvalidCharInParameterName);
						}
						break;
					case ParseState.Asterisk:
						if (ch == '=')
						{
							characterIndex++; // Skip the =
							parseState = ParseState.AsteriskEq;
						}
						else
						{
							// Digits are not consumed here, so Section collects them all and a*12=
							// reads section 12.
							if (needDecode)
							{
								throw new EncodedWordException(EncodedWordParseErrorCode.InvalidCharAfterAsterisk);
							}
							else if (Char.IsDigit(ch))
							{
								parseState = ParseState.Section;
							}
							else
							{
								throw new EncodedWordException(EncodedWordParseErrorCode.InvalidCharAfterAsterisk);
							}
						}
						break;
					case ParseState.Section:
						if (ch == '*')
						{
							characterIndex++; // Skip the *
							needDecode = true;
							parseState = ParseState.Asterisk;
						}
						else if (ch == '=')
						{
							characterIndex++; // Skip the =
							needDecode = true;
							parseState = ParseState.NormalEq;
						}
						else if (Char.IsDigit(ch))
						{
							characterIndex++; // Saved and skip it
							sectionBuilder.Append(ch);
						}
						else
						{
							throw new EncodedWordException(EncodedWordParseErrorCode.NoneDigintCharInSection);
						}
						break;
					case ParseState.NormalEq:
						// A leading '"' is consumed and starts a quoted value; any other char is
						// left for NormalValue to collect.
						if (ch == '"')
						{
							characterIndex++; // Skip the "
							parseState = ParseState.QuotedValueStart;
						}
						else if (CheckNormalValue(ch))
						{
							parseState = ParseState.NormalValue;
						}
						else
						{
							throw new EncodedWordException(EncodedWordParseErrorCode.InvalidCharInNormalValue);
						}
						break;
					case ParseState.AsteriskEq:
						// Check if sectionBuilder is zero or null
						needCalculateCharset = true;
						// This state consumes nothing. The charset'language' prefix is expected
						// only when the section is empty or "0", as in title*0*=utf-8'en'a%20b,
						// while title*1*=c%20d goes straight to ExtendedValue.
						string section = sectionBuilder.ToString();
						if (String.IsNullOrEmpty(section) || section == "0")
						{
							parseState = ParseState.Charset;
						}
						else
						{
							parseState = ParseState.ExtendedValue;
						}
						break;
					case ParseState.NormalValue:
						if (ch == ';')
						{
							parseState = ParseState.EndOne;
						}
						else if (CheckNormalValue(ch))
						{
							valueBuilder.Append(ch);
							characterIndex++; // Saved and skip it
						}
						else
						{
							throw new EncodedWordException(EncodedWordParseErrorCode.InvalidCharInNormalValue);
						}
						break;
					case ParseState.QuotedValueStart:
						// A backslash is kept in the value and the char after it is taken
						// literally. For the quoted text a\"b the stored value is a\"b, and only
						// an unescaped quote closes the value.
						if (isEscaped)
						{
							valueBuilder.Append(ch);
							isEscaped = false;
							characterIndex++; // Saved and skip it
						}
						else if (ch == '\\')
						{
							// Check whether is not a esaped char
							valueBuilder.Append(ch);
							isEscaped = true;
							characterIndex++; // Saved and skip it
						}
						else if (ch == '"')
						{
							characterIndex++; // Skip the "
							isQuotedValue = true;
							parseState = ParseState.QuotedValueEnd;
						}
						else
						{
							valueBuilder.Append(ch);
							characterIndex++; // Saved and skip it
						}
						break;
					case ParseState.QuotedValueEnd:
						// After the closing quote only spaces or tabs may come before ';' or the
						// end of input, so a="x" y throws.
						if (ch == ';')
						{
							parseState = ParseState.EndOne;
						}
						else if (IsWhiteSpace(ch))
						{
							characterIndex++; // Skip
						}
						else
						{
							throw new EncodedWordException(EncodedWordParseErrorCode.CharExistedAfterClosedDoubleQuote);
						}
						break;
					case ParseState.Charset:
						// A ';' before any single quote ends the parameter with the charset text
						// and no value.
						if (ch == ';')
						{
							parseState = ParseState.EndOne;
						}
						else if (ch == '\'')
						{
							characterIndex++; // Skip
							parseState = ParseState.Language;
						}
						else
						{
							charsetBuilder.Append(ch);
							characterIndex++; // Saved and skip it
						}
						break;
					case ParseState.Language:
						if (ch == '\'')
						{
							characterIndex++; // Skip
							parseState = ParseState.ExtendedValue;
						}
						else
						{
							// A ';' before the second single quote throws. An empty language, as
							// in utf-8''x, is allowed.
							if (ch == ';')
							{
								throw new EncodedWordException(EncodedWordParseErrorCode.ClosedSingleQuoteNotFound);
							}
							else
							{
								languageBuilder.Append(ch);
								characterIndex++;    //Saved and skip it
							}
						}
						break;
					case ParseState.ExtendedValue:
						if (ch == ';')
						{
							parseState = ParseState.EndOne;
						}
						else if (CheckExtendedValue(ch))
						{
							valueBuilder.Append(ch);
							characterIndex++; // Saved and skip it
						}
						else
						{
							throw new EncodedWordException(EncodedWordParseErrorCode.InvalidCharInExtendedValue);
						}
						break;
					case ParseState.EndOne:
						// Reached only after a ';' has been seen but not yet consumed. An empty
						// name, from input such as ;; or =x;, stores nothing.
						string name = nameBuilder.ToString();
						if (!String.IsNullOrEmpty(name))
						{
							ContentTypeParameterSection rawPara = ConstructParameter(nameBuilder, sectionBuilder, charsetBuilder,
								languageBuilder, valueBuilder, isQuotedValue, needCalculateCharset);
							// Add it to target collection
							if (!rawParameters.ContainsKey(name))
							{
								rawParameters.Add(name, new List<ContentTypeParameterSection>());
							}

							rawParameters[name].Add(rawPara);
						}

						// Without these resets the next parameter would inherit the previous name,
						// section digits or charset.
						nameBuilder.Clear();
						sectionBuilder.Clear();
						charsetBuilder.Clear();
						languageBuilder.Clear();
						valueBuilder.Clear();
						needDecode = false;
						isQuotedValue = false;
						needCalculateCharset = false;

						characterIndex++; // Skip ;
						parseState = ParseState.StartOne;

						break;
				}
			}

			// Input may end inside a value, or in StartOne after a trailing ';' or spaces. Ending
			// anywhere else, as with a, a=, a*=utf-8 or an unclosed quote, throws
			// ParameterNotCompleted.
			if (parseState == ParseState.NormalValue ||
				parseState == ParseState.ExtendedValue ||
				parseState == ParseState.QuotedValueEnd)
			{
				// End up with value, it is a legal end
				string name = nameBuilder.ToString();
				if (!String.IsNullOrEmpty(name))
				{
					ContentTypeParameterSection rawPara = ConstructParameter(nameBuilder, sectionBuilder, charsetBuilder,
						languageBuilder, valueBuilder, isQuotedValue, needCalculateCharset);
					// Add it to target collection
					if (!rawParameters.ContainsKey(name))
					{
						rawParameters.Add(name, new List<ContentTypeParameterSection>());
					}

					rawParameters[name].Add(rawPara);
				}
				else
				{
					// Nameless text such as =x throws only when it ends the input; followed by ';'
					// it is dropped in EndOne.
					throw new EncodedWordException(EncodedWordParseErrorCode.ParameterNameNotFound);
				}
			}
			else if (parseState != ParseState.StartOne)
			{
				throw new EncodedWordException(EncodedWordParseErrorCode.ParameterNotCompleted);
			}

			return rawParameters;
		}

		/// <summary>
		/// Empty section text means section 0. Text like 01 throws LeadingZerosInSection, and
		/// digits beyond int range make int.Parse throw OverflowException.
		/// </summary>
		private static ContentTypeParameterSection ConstructParameter(StringBuilder nameBuilder, StringBuilder sectionBuilder, StringBuilder charsetBuilder,
			StringBuilder languageBuilder, StringBuilder valueBuilder, bool isQuotedValue, bool needDecode)
		{
			// Create a parameter
			string name = nameBuilder.ToString();
			string section = sectionBuilder.ToString();
			string charset = charsetBuilder.ToString();
			string language = languageBuilder.ToString();
			string value = valueBuilder.ToString();
			int sectionNumber = 0;
			if (!string.IsNullOrEmpty(section))
			{
				if (section[0] == '0' && section.Length > 1)
				{
					throw new EncodedWordException(EncodedWordParseErrorCode.LeadingZerosInSection);
				}

				sectionNumber = int.Parse(section);
			}

			ContentTypeParameterSection paraSection = new ContentTypeParameterSection(
				name, sectionNumber, charset, language,
				value, isQuotedValue, needDecode);

			return paraSection;
		}

		/// <summary>
		/// Parse the parameter string defined in the raw header value. Also Process RFC 2231 encoded word decoding.
		/// </summary>
		public static Dictionary<string, ContentTypeParameter> Parse(string rawParameter)
		{
			// Each name's sections are merged before wrapping, so title*0 and title*1 come out as
			// a single title entry.
			Dictionary<string, ContentTypeParameter> parameters = new Dictionary<string, ContentTypeParameter>(StringComparer.OrdinalIgnoreCase);

			Dictionary<string, List<ContentTypeParameterSection>> rawParameters = ParseInternal(rawParameter);

			foreach (KeyValuePair<string, List<ContentTypeParameterSection>> rawParaPair in rawParameters)
			{
				// Process it
				ContentTypeParameterSection section = MergeSections(rawParaPair.Value);
				parameters.Add(rawParaPair.Key, new ContentTypeParameter(section));
			}

			return parameters;
		}

		/// <summary>
		/// Parse the parameter string defined in the raw header value. Also Process RFC 2231 encoded word decoding.
		/// </summary>
		/// <param name="result">The output result dictionary</param>
		public static bool TryParse(string rawParameter, out Dictionary<string, ContentTypeParameter> result)
		{
			// Any exception, including EncodedWordException and OverflowException, yields false
			// and a null result.
			try
			{
				result = Parse(rawParameter);
				return true;
			}
			catch
			{
				result = null;
				return false;
			}
		}

		/// <summary>
		/// A single section is returned as it is. Otherwise the list is sorted in place using the
		/// section type's own ordering, Merge is called on the first section with each later one,
		/// and the first refusal throws SectionMergeFailed.
		/// </summary>
		private static ContentTypeParameterSection MergeSections(List<ContentTypeParameterSection> paras)
		{
			if (paras == null || paras.Count == 0)
			{
				return null;
			}

			if (paras.Count == 1)
			{
				return paras[0];
			}

			// Sort the section based on the Section numbers
			paras.Sort();
			ContentTypeParameterSection firstSection = paras[0];

			for (int i = 1; i < paras.Count; i++)
			{
				if (!firstSection.Merge(paras[i]))
				{
					throw new EncodedWordException(EncodedWordParseErrorCode.SectionMergeFailed);
				}
			}

			return firstSection;
		}
	}
}
