/*
 * Replaces tokens embedded in text with values taken from registered token definitions, and
 * declares XML-serializable profile types. IATokenSubstituter keeps an ordered list of
 * IATokenDefinition objects; SubstituteTokens scans the input once with a character state machine
 * that recognises legacy "$name$" tokens and "%(name:property,format)" tokens, plus the "$$" and
 * "%%" escapes. Each closed token goes to ReplaceToken, which finds the first definition whose
 * default-locale names match, gets its value (fixed or from the context callback) and formats it
 * by type through the locale. Tokens that match nothing are copied back unchanged.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Obnevio.ImportAgent.Library
{
  /// <summary>
  /// Describes one token: the names it answers to, grouped by locale, whether it uses the "$name$"
  /// or "%(name)" syntax, and where its value comes from.
  /// </summary>
  [Serializable]
  public sealed class IATokenDefinition
  {
    /// <summary>
    /// Maps a locale name to its token names; the empty string is the default locale, which is the
    /// only one the substituter searches.
    /// </summary>
    private Dictionary<string, List<string>> names = new Dictionary<string, List<string>>();

    public void AddName(string name) { this.AddName(name, ""); }
    /// <summary>
    /// A null locale is stored under the default key "". A null or empty name throws, so every
    /// stored name is non-empty.
    /// </summary>
    public void AddName(string name, string localeName)
    {
      if (string.IsNullOrEmpty(name))
        throw new ArgumentException("The name argument cannot be null or empty.", "name");

      if (localeName == null)
        localeName = "";

      List<string> localeNames;
      if (!this.names.TryGetValue(localeName, out localeNames))
      {
        localeNames = new List<string>();
        this.names[localeName] = localeNames;
      }

      // Duplicates are dropped with an ordinal, case-sensitive check, even though lookups compare
      // names case-insensitively.
      if (!localeNames.Contains(name))
        localeNames.Add(name);
    }
    public void ClearNames() { this.names.Clear(); }

    /// <summary>
    /// Gives a fresh enumerator over the locale keys that have at least one name, not a reusable
    /// collection.
    /// </summary>
    public IEnumerator<string> Locales { get { return this.names.Keys.GetEnumerator(); } }
    /// <summary>
    /// Uses the dictionary indexer, so asking for a locale with no names throws
    /// KeyNotFoundException rather than returning an empty array.
    /// </summary>
    public string[] GetNames(string localeName) { return this.names[localeName == null ? "" : localeName].ToArray(); }

    public IATokenFormat Format { get; set; }
    public IATokenSource SourceLocation { get; set; }
    /// <summary>
    /// For FixedString sources this is the value itself; for Callback sources ReplaceToken casts it
    /// to Token.Type and passes it to the context.
    /// </summary>
    public object SourceValue { get; set; }
    public string ObjectType { get; set; }

    public delegate object GetTokenValue(string tokenName, string argument);
    public GetTokenValue CustomCallback { get; set; }

    /// <summary>
    /// Only checks that the locale has any names at all; it does not compare a token name.
    /// </summary>
    internal bool IsNameMatch(string localeName)
    {
      return this.names.ContainsKey(localeName);
    }
  }

  /// <summary>
  /// Holds the registered definitions and turns text containing tokens into text containing their
  /// formatted values.
  /// </summary>
  public sealed class IATokenSubstituter : ICloneable
  {
    /// <summary>
    /// When true, "$$" and "%%" escapes stay doubled and every '$' and '%' in a substituted value
    /// is doubled, so a later non-escaping pass reads them as literal characters.
    /// </summary>
    public bool WillEscapeOutput { get; set; }

    /// <summary>
    /// Order of registration is the search order: the first definition whose name and syntax match
    /// wins.
    /// </summary>
    private List<IATokenDefinition> _tokens;

    public IATokenSubstituter()
    {
        this._tokens = new List<IATokenDefinition>();
    }

    /// <summary>
    /// The new list holds the same definition objects, so changing a definition affects both
    /// substituters, while registering a token affects only one.
    /// </summary>
    public IATokenSubstituter(IATokenSubstituter source)
    {
      if (source == null)
        throw new ArgumentNullException("source");

      this.WillEscapeOutput = source.WillEscapeOutput;
      this._tokens = new List<IATokenDefinition>(source._tokens);
    }

    public void RegisterToken(IATokenDefinition tokenDef)
    {
      if (tokenDef == null)
        throw new ArgumentNullException("tokenDef");

      this._tokens.Add(tokenDef);
    }

    /// <summary>
    /// Checks whether a whole string is exactly one token of a registered definition. "$Date$" is
    /// stripped to "Date" and only matches DollarSign definitions; "%(Date)" is stripped to "Date"
    /// and only matches the others. Names compare case-insensitively, and inputs under three
    /// characters or with an empty inner name fail.
    /// </summary>
    public bool TryGetTokenMatched(string input, out IATokenDefinition token)
    {
      if (string.IsNullOrEmpty(input) || input.Length < 3)
      {
        token = null;
        return false;
      }

      bool dollarSign = false;
      string alteredToken = null;

      if (input.StartsWith( "$" ) && input.EndsWith( "$" ))
      {
        dollarSign = true;
        alteredToken = input.Substring(1, input.Length - 2);
      }

      if (input.StartsWith("%(") && input.EndsWith(")"))
      {
        alteredToken = input.Substring(2, input.Length - 3);
      }

      if (string.IsNullOrEmpty(alteredToken))
      {
        token = null;
        return false;
      }

      // Definitions without default-locale names are never considered.
      for (int i = 0; i < this._tokens.Count; i++)
      {
        if (this._tokens[i].IsNameMatch(""))
        {
          if (dollarSign && this._tokens[i].Format != IATokenFormat.DollarSign)
            continue; // skip to next token definition!
          if (dollarSign == false && this._tokens[i].Format == IATokenFormat.DollarSign)
            continue; // skip to next token definition!

          string[] names = this._tokens[i].GetNames("");
          for (int j = 0; j < names.Length; j++)
          {
            if (String.Compare(names[j], alteredToken, true) == 0)
            {
              token = this._tokens[i];
              return true;
            }
          }
        }
      }
      token = null;
      return false;
    }
    
    /// <summary>
    /// Creates an OfflineLocale just for this call and disposes it after the text is produced.
    /// </summary>
    public string SubstituteTokens(string input, IIATokenSubstituteContext context)
    {
      using (Obnevio.RepositoryAccess.OfflineLocale locale = new Obnevio.RepositoryAccess.OfflineLocale())
        return this.SubstituteTokens(input, context, locale);
    }
    /// <summary>
    /// Reads the input one character at a time. Literal text is copied to output, and a token's
    /// name, property and format are gathered into separate builders. When a token's closing
    /// character arrives, ReplaceToken appends the value; if it fails, the token's raw text is
    /// copied instead. A null input or context throws ArgumentNullException.
    /// </summary>
    public string SubstituteTokens(string input, IIATokenSubstituteContext context, Obnevio.RepositoryAccess.ILfLocale locale)
    {
      if (input == null)
        throw new ArgumentNullException("input");
      if (context == null)
        throw new ArgumentNullException("context");

      StringBuilder name = new StringBuilder();
      StringBuilder prop = new StringBuilder();
      StringBuilder format = new StringBuilder();

      // State shared across states: isLegacy marks the "$name$" syntax, propUsesQuote and
      // antiQuote track quoting of the property or format, hasAny records whether anything
      // changed, and positionOfToken is where the current token's opener sits.
      bool isLegacy = false;
      bool propUsesQuote = false;
      bool hasAny = false;
      char antiQuote = '\0';
      int positionOfToken = 0;

      StringBuilder output = new StringBuilder(input.Length);

      ParseState state = ParseState.Normal;
      // Example: "a_%(Date,'yyyy')" copies "a_", starts a token at '%', collects name "Date", sees
      // ',', takes the quote character ' and collects "yyyy" until the closing quote, then ')'
      // calls ReplaceToken with name "Date", empty property and format "yyyy".
      for (int i = 0; i < input.Length; i++)
      {
        switch (state)
        {
          case ParseState.Normal:
            if (input[i] == '$')
              state = ParseState.Dollar;
            else if (input[i] == '%')
              state = ParseState.Percent;
            else
              output.Append(input[i]);
            break;
          // After a single '$': another '$' is the escape, any other character is the first letter
          // of a legacy token name.
          case ParseState.Dollar:
            if (input[i] == '$')
            {
              if (this.WillEscapeOutput)
                output.Append("$$");
              else
              {
                hasAny = true;
                output.Append('$');
              }
              state = ParseState.Normal;
            }
            else
            {
              name.Append(input[i]);
              // Points at the '$' that opened the token, so a failed token can be copied back from
              // its opener through the current character.
              positionOfToken = i - 1;
              prop.Length = 0;
              format.Length = 0;

              isLegacy = true;
              state = ParseState.TokenName;
            }
            break;
          // After a single '%': "%%" is the escape, "%(" opens a token, and any other character is
          // copied through together with the '%'.
          case ParseState.Percent:
            if (input[i] == '%')
            {
              if (this.WillEscapeOutput)
                output.Append("%%");
              else
              {
                hasAny = true;
                output.Append('%');
              }
              state = ParseState.Normal;
            }
            else if (input[i] == '(')
            {
              positionOfToken = i - 1;
              name.Length = 0;
              prop.Length = 0;
              format.Length = 0;

              isLegacy = false;
              state = ParseState.TokenName;
            }
            else
            {
              output.Append('%');
              output.Append(input[i]);
              state = ParseState.Normal;
            }
            break;
          // Collects the name. ':' leads to a property; ',' leads to a format, but only for "%("
          // tokens because legacy tokens have no format part.
          case ParseState.TokenName:
            if (input[i] == ':')
              state = ParseState.PropertyNameBegin;
            else if (input[i] == ',' && !isLegacy)
              state = ParseState.FormatBegin;
            else if (input[i] == '$' && isLegacy || input[i] == ')' && !isLegacy)
            {
              if (prop.Length != 0 || format.Length != 0)
                throw new NotSupportedException();

              // On failure the raw token text, from opener to terminator, is copied so unknown
              // tokens survive unchanged.
              if (ReplaceToken(context, isLegacy, name.ToString(), prop.ToString(), format.ToString(), output, locale))
                hasAny = true;
              else
                output.Append(input, positionOfToken, i - positionOfToken + 1);

              state = ParseState.Normal;
              name.Length = 0;
            }
            else if (input[i] == '$')
            {
              // A '$' inside a "%(" token (or a '%' in either syntax below) abandons the token:
              // its opener and collected name are written as literal text and the character starts
              // a new escape or token.
              state = ParseState.Dollar;
              output.Append(isLegacy ? "$" : "%(");
              output.Append(name);
            }
            else if (input[i] == '%')
            {
              state = ParseState.Percent;
              output.Append(isLegacy ? "$" : "%(");
              output.Append(name);
            }
            else
              name.Append(input[i]);
            break;
          // Just after ':'. A '[' starts a bracket-quoted property in which ',', '$' and ')' are
          // literal; a terminator here gives an empty property.
          case ParseState.PropertyNameBegin:
            if (prop.Length != 0)
              throw new NotSupportedException();

            if (input[i] == '[')
            {
              propUsesQuote = true;
              state = ParseState.PropertyName;
            }
            else if (input[i] == ',' && !isLegacy)
              state = ParseState.FormatBegin;
            else if (input[i] == '$' && isLegacy || input[i] == ')' && !isLegacy)
            {
              if (prop.Length != 0 || format.Length != 0)
                throw new NotSupportedException();

              if (ReplaceToken(context, isLegacy, name.ToString(), prop.ToString(), format.ToString(), output, locale))
                hasAny = true;
              else
                output.Append(input, positionOfToken, i - positionOfToken + 1);

              state = ParseState.Normal;
              name.Length = 0;
            }
            else
            {
              propUsesQuote = false;
              prop.Append(input[i]);
              state = ParseState.PropertyName;
            }
            break;
          // In a bracketed property only ']' is special; unquoted properties end at ',' (for "%("
          // tokens) or at the token's terminator.
          case ParseState.PropertyName:
            if (input[i] == ']' && propUsesQuote)
              state = ParseState.PropertyNameQuote;
            else if (input[i] == ',' && !isLegacy && !propUsesQuote)
              state = ParseState.FormatBegin;
            else if (!propUsesQuote && (input[i] == '$' && isLegacy || input[i] == ')' && !isLegacy))
            {
              if (format.Length != 0)
                throw new NotSupportedException();

              if (ReplaceToken(context, isLegacy, name.ToString(), prop.ToString(), format.ToString(), output, locale))
                hasAny = true;
              else
                output.Append(input, positionOfToken, i - positionOfToken + 1);

              state = ParseState.Normal;
              name.Length = 0;
            }
            else
              prop.Append(input[i]);
            break;
          // After a ']' inside a bracketed property. A second ']' is an escaped literal bracket,
          // so "[a]]b]" yields property "a]b". ',' or the terminator continues normally; anything
          // else abandons the token and copies its raw text.
          case ParseState.PropertyNameQuote:
            if (!propUsesQuote)
              throw new NotSupportedException();

            if (input[i] == ']')
            {
              prop.Append(']');
              state = ParseState.PropertyName;
            }
            else if (input[i] == ',' && !isLegacy)
              state = ParseState.FormatBegin;
            else if (input[i] == '$' && isLegacy || input[i] == ')' && !isLegacy)
            {
              if (format.Length != 0)
                throw new NotSupportedException();

              if (ReplaceToken(context, isLegacy, name.ToString(), prop.ToString(), format.ToString(), output, locale))
                hasAny = true;
              else
                output.Append(input, positionOfToken, i - positionOfToken + 1);
              state = ParseState.Normal;
              name.Length = 0;
            }
            else
            {
              if (format.Length != 0)
                throw new NotSupportedException();

              output.Append(input, positionOfToken, i - positionOfToken + 1);
              state = ParseState.Normal;
            }
            break;
          // Just after ','. Only reachable for "%(" tokens, since ',' never leads here for legacy
          // ones.
          case ParseState.FormatBegin:
            if (format.Length != 0 | isLegacy)
              throw new NotSupportedException();

            // A quote character opens a quoted format that ends at its matching character: '"' and
            // '\'' close themselves, '[' closes with ']'.
            if ((antiQuote = GetAntiQuote(input[i])) != '\0')
            {
              propUsesQuote = true;
              state = ParseState.Format;
            }
            else if (input[i] == ')')
            {
              if (ReplaceToken(context, isLegacy, name.ToString(), prop.ToString(), format.ToString(), output, locale))
                hasAny = true;
              else
                output.Append(input, positionOfToken, i - positionOfToken + 1);
              state = ParseState.Normal;
              name.Length = 0;
            }
            else
            {
              format.Append(input[i]);
              propUsesQuote = false;
              state = ParseState.Format;
            }
            break;
          // A quoted format takes every character up to its closing quote, including ')'; an
          // unquoted format ends at the first ')'.
          case ParseState.Format:
            if (isLegacy || propUsesQuote && antiQuote == '\0')
              throw new NotSupportedException();

            if (propUsesQuote && input[i] == antiQuote)
              state = ParseState.FormatQuote;
            else if (input[i] == ')' && !propUsesQuote)
            {
              if (ReplaceToken(context, isLegacy, name.ToString(), prop.ToString(), format.ToString(), output, locale))
                hasAny = true;
              else
                output.Append(input, positionOfToken, i - positionOfToken + 1);

              state = ParseState.Normal;
              name.Length = 0;
            }
            else
              format.Append(input[i]);
            break;
          // After a closing quote in the format. The quote doubled is one literal quote, so 'a''b'
          // yields a'b. ')' ends the token, and anything else abandons it.
          case ParseState.FormatQuote:
            if (isLegacy || !propUsesQuote || antiQuote == '\0')
              throw new NotSupportedException();

            if (input[i] == antiQuote)
            {
              format.Append(antiQuote);
              state = ParseState.Format;
            }
            else if (input[i] == ')')
            {
              if (ReplaceToken(context, isLegacy, name.ToString(), prop.ToString(), format.ToString(), output, locale))
                hasAny = true;
              else
                output.Append(input, positionOfToken, i - positionOfToken + 1);

              state = ParseState.Normal;
              name.Length = 0;
            }
            else
            {
              output.Append(input, positionOfToken, i - positionOfToken + 1);
              state = ParseState.Normal;
            }
            break;
          default:
            break;
        }
      }

      // With no replacement and no collapsed escape, the original input string is returned as-is,
      // which also covers text made only of doubled escapes while WillEscapeOutput is true.
      if (hasAny == false)
        return (input);

      // A trailing lone '$' or '%' is kept. A token still open at the end is copied raw from its
      // opener; one opened at index 0 raises NotSupportedException instead.
      if (state == ParseState.Dollar)
        output.Append('$');
      else if (state == ParseState.Percent)
        output.Append('%');
      else if (state != ParseState.Normal)
      {
        if (positionOfToken == 0)
          throw new NotSupportedException();
        output.Append(input, positionOfToken, input.Length - positionOfToken);
      }
      return output.ToString();
    }

    /// <summary>
    /// Returns a copy made by the copy constructor, sharing the definition objects.
    /// </summary>
    public object Clone() { return (new IATokenSubstituter(this)); }

    private enum ParseState
    {
      Normal,
      Dollar,
      Percent,
      TokenName,
      PropertyNameBegin,
      PropertyName,
      PropertyNameQuote,
      FormatBegin,
      Format,
      FormatQuote,
    }

    /// <summary>
    /// Used by EscapeSpecialChars in place of each character it removes.
    /// </summary>
    private const char ReplacementChar = '-';

    /// <summary>
    /// Returns false when no definition matches, the source kind is unknown, or the value's type
    /// has no formatter, in which case the caller copies the raw token text.
    /// </summary>
    private bool ReplaceToken(IIATokenSubstituteContext context, bool isLegacy, string token, string propName, string format, StringBuilder output, Obnevio.RepositoryAccess.ILfLocale locale)
    {
      IATokenDefinition tokenDef = null;
      for (int i = 0; i < this._tokens.Count; i++)
      {
        if (!this._tokens[i].IsNameMatch(""))
          continue; // skip to next token definition!

        bool found = false;
        foreach (string tokenName in this._tokens[i].GetNames(""))
        {
          if (String.Compare(tokenName, token, true) == 0)
            found = true;
        }

        // Parsed as (Format == DollarSign) == isLegacy: "$name$" tokens need DollarSign
        // definitions, "%(name)" tokens need any other format.
        if (found && this._tokens[i].Format == IATokenFormat.DollarSign == isLegacy)
        {
          tokenDef = this._tokens[i];
          break;
        }
      }
      if (tokenDef == null)
        return (false);

      object value = null;
      // The value comes either fixed from SourceValue or from the context, keyed by the Token.Type
      // stored in SourceValue.
      switch (tokenDef.SourceLocation)
      {
        case IATokenSource.FixedString:
          value = tokenDef.SourceValue;
          break;
        case IATokenSource.Callback:
          // On success a null value becomes an empty string, and a multi-value model becomes its
          // DefaultString. If the call returns false, value is whatever the context put in the out
          // parameter.
          if (context.GetIATokenValue((Token.Type)tokenDef.SourceValue, out value) == true)
          {
            if (value == null)
              value = string.Empty;
            else if (value is MultipleTokenValueModel)
              value = (value as MultipleTokenValueModel).DefaultString;
          }
          break;
        default:
          return (false);
      }

      Type vType = null;
      if (value != null)
        vType = value.GetType();
      
      // Casts SourceValue to Token.Type only for Callback definitions.
      bool isDateTokenWithNoFormat = tokenDef.SourceLocation == IATokenSource.Callback && ((Token.Type)tokenDef.SourceValue == Token.Type.Date || (Token.Type)tokenDef.SourceValue == Token.Type.DateTime || (Token.Type)tokenDef.SourceValue == Token.Type.Time);

      string s;
      // Types are checked in order, so a Date token whose value is a string takes the string
      // branch. A null value with no type reaches the final branch and returns false.
      if (vType == typeof(Int32) || vType == typeof(UInt32) || vType == typeof(Int16) || vType == typeof(UInt16) || vType == typeof(float) || vType == typeof(double) || vType == typeof(Int64) || vType == typeof(UInt64) || vType == typeof(decimal))
        s = FormatInt(locale, format, value);
      else if (vType == typeof(String) || vType == typeof(Char) || vType == typeof(Guid))
        s = value.ToString();
      else if (value != null && tokenDef.SourceLocation == IATokenSource.Callback && (Token.Type)tokenDef.SourceValue == Token.Type.Date)
      {
        // A Date callback token always goes through the date-only formatter; its value must be a
        // DateTime or the unboxing cast throws InvalidCastException.
        s = FormatDate(locale, format, (DateTime)value);

        // if the Date token has no format, remove invalid file name characters in the string. e.g. replace forward slash "/"
        if (format.Length == 0 && isDateTokenWithNoFormat) 
          s = EscapeSpecialChars(s);
      }
      else if (vType == typeof(DateTime))
      {
        s = FormatDateTime(locale, format, (DateTime)value);
        
        if (format.Length == 0 && isDateTokenWithNoFormat)
          s = EscapeSpecialChars(s);
      }
      else if (vType == typeof(Obnevio.RepositoryAccess.Common.TimeOfDay))
      {
        s = FormatTime(locale, format, (Obnevio.RepositoryAccess.Common.TimeOfDay)value);

        if (format.Length == 0 && isDateTokenWithNoFormat)
          s = EscapeSpecialChars(s);
      }
      else
        return (false);

      // Only the substituted value is doubled; the literal text around it was already handled by
      // the parser.
      if (this.WillEscapeOutput)
        output.Append(s.Replace("%", "%%").Replace("$", "$$"));
      else
        output.Append(s);
      return (true);
    }

    /// <summary>
    /// Returns '\0' for any character that does not open a quote, which tells FormatBegin to start
    /// an unquoted format.
    /// </summary>
    private static char GetAntiQuote(char ch)
    {
      switch (ch)
      {
        case '"':
        case '\'':
          return ch;
        case '[':
          return ']';
        default:
          return '\0';
      }
    }
    /// <summary>
    /// With no format the value goes through Convert.ToInt32, so floating and decimal values are
    /// rounded to the nearest integer with ties to even (2.5 gives "2") and values outside Int32
    /// range throw OverflowException. With a format the original value is passed to the locale.
    /// </summary>
    private static string FormatInt(Obnevio.RepositoryAccess.ILfLocale locale, string format, object value)
    {
      if (format.Length == 0)
        return Convert.ToInt32(value).ToString();
      return locale.FormatCustom(value, format);
    }
    /// <summary>
    /// Local and Unspecified values are converted to UTC before formatting; ToUniversalTime treats
    /// Unspecified as local time. With no format the locale's short date pattern is used.
    /// </summary>
    private static string FormatDate(Obnevio.RepositoryAccess.ILfLocale locale, string format, DateTime date)
    {
      DateTime d = date;
      if (d.Kind == DateTimeKind.Local || d.Kind == DateTimeKind.Unspecified)
        d = date.ToUniversalTime();

      if (format.Length == 0)
        return locale.FormatCustom(d, GetShortDatePattern(locale.LocaleName));
      return locale.FormatCustom(d, format);
    }
    private static string FormatDateTime(Obnevio.RepositoryAccess.ILfLocale locale, string format, DateTime dateTime)
    {
      DateTime d = dateTime;
      if (d.Kind == DateTimeKind.Local || d.Kind == DateTimeKind.Unspecified)
      {
        //Convert to UTC if ...
        //    Kind is DateTimekind.Local because I want to make sure the Offset is consistent throughout the day 
        //    Kind is DateTimeKind.Unspecified because ToOffset doesn't allow a DateTimeKind.Unspecified DateTime.
        //      This is useful for dates that we store in XML as local time (e.g. ReportProgressModel.LocalTime).
        d = dateTime.ToUniversalTime();
      }
     
      if (format.Length == 0)
        return locale.FormatCustom(d, GetShortDateTimePattern(locale.LocaleName));
      return locale.FormatCustom(d, format);
    }
    /// <summary>
    /// Maps the locale name to an LCID and reads the .NET short date pattern with user overrides
    /// enabled, then rewrites its letters for FormatCustom.
    /// </summary>
    private static string GetShortDatePattern(string localeName)
    {
      
      using (Obnevio.I18n.Locale l = Obnevio.I18n.Locale.CreateFromName(localeName))
      {
        System.Globalization.CultureInfo cGlobalization = new System.Globalization.CultureInfo(l.Lcid, true);
        return FromWinDatePattern( cGlobalization.DateTimeFormat.ShortDatePattern );
      }
    }
    /// <summary>
    /// Joins the short date and long time patterns with a space; a null part from the converters
    /// concatenates as empty text.
    /// </summary>
    private static string GetShortDateTimePattern(string localeName)
    {
      
      using (Obnevio.I18n.Locale l = Obnevio.I18n.Locale.CreateFromName(localeName))
      {
        System.Globalization.CultureInfo cGlobalization = new System.Globalization.CultureInfo(l.Lcid, true);
        string shortDatePattern = FromWinDatePattern(cGlobalization.DateTimeFormat.ShortDatePattern);

        string longTimePattern = FromWinTimePattern(cGlobalization.DateTimeFormat.LongTimePattern);

        return shortDatePattern + " " + longTimePattern;
      }
    }
    /// <summary>
    /// TimeOfDay values are not converted between time zones; with no format the locale's long time
    /// pattern is used.
    /// </summary>
    private static string FormatTime(Obnevio.RepositoryAccess.ILfLocale locale, string format, Obnevio.RepositoryAccess.Common.TimeOfDay time)
    {
      if (format.Length == 0)
        return locale.FormatCustom(time, GetLongTimePattern(locale.LocaleName));
      return locale.FormatCustom(time, format);
    }
    private static string GetLongTimePattern(string localeName)
    {
      using (Obnevio.I18n.Locale l = Obnevio.I18n.Locale.CreateFromName(localeName))
      {
        System.Globalization.CultureInfo cGlobalization = new System.Globalization.CultureInfo(l.Lcid, true);
        return FromWinTimePattern(cGlobalization.DateTimeFormat.LongTimePattern);
      }
    }

    /// <summary>
    /// Rewrites day-of-week runs to E letters, uppercase D to d, and era "gg" to "G". Longer runs
    /// are replaced first so "dddd" becomes "EEEE" rather than "EEE" plus "d". Example: "dddd, MMMM
    /// d, yyyy" becomes "EEEE, MMMM d, yyyy". An empty pattern returns null.
    /// </summary>
    private static string FromWinDatePattern(string pattern)
    {
      if (string.IsNullOrEmpty(pattern))
        return (null);

      StringBuilder output = new StringBuilder(pattern);
      return (
        output.Replace("DDDD", "EEEE")
              .Replace("Dddd", "EEEE")
              .Replace("dddd", "EEEE")
              .Replace("DDD", "EEE")
              .Replace("Ddd", "EEE")
              .Replace("ddd", "EEE")
              .Replace("DD", "dd")
              .Replace("Dd", "dd")
              .Replace("D", "d")
              .Replace("gg", "G")
              .ToString()
        );
    }
    /// <summary>
    /// Both the AM/PM marker "tt" and its short form "t" become a single "a"; "tt" goes first so it
    /// does not turn into "aa". Example: "h:mm:ss tt" becomes "h:mm:ss a".
    /// </summary>
    private static string FromWinTimePattern(string pattern)
    {
      if (string.IsNullOrEmpty(pattern))
        return (null);

      StringBuilder output = new StringBuilder(pattern);
      return (
        output.Replace("tt", "a")
              .Replace("t", "a")
              .ToString());
    }

    /// <summary>
    /// Replaces each character returned by LongPath.GetInvalidFileNameChars with ReplacementChar,
    /// so a '/' in that set becomes '-'.
    /// </summary>
    private static string EscapeSpecialChars(string source)
    {
      char[] invalidChars = LongPath.GetInvalidFileNameChars();
      foreach (var invalidChar in invalidChars)
      {
        source = source.Replace(invalidChar, ReplacementChar);
      }

      return source;
    }
  }

  /// <summary>
  /// One XML name/value pair, written as attributes named "name" and "value".
  /// </summary>
  [Serializable]
  public class IAAttributeDef
  {
    private string _value;

    [System.Xml.Serialization.XmlAttribute(AttributeName = "name")]
    public string Name { get; set; }

    [System.Xml.Serialization.XmlAttribute(AttributeName = "value")]
    public string Value
    {
      get { return this._value; }
      // Null is stored as an empty string, so Value never returns null.
      set { this._value = value == null ? "" : value; }
    }
  }

  /// <summary>
  /// A tree node with a name, its attributes and nested child elements, written under
  /// "Attributes"/"Attribute" and "Children"/"Child" wrappers.
  /// </summary>
  [Serializable]
  public class IAElementDef
  {
    /// <summary>
    /// Both lists start empty, so a new or deserialized element without those sections still has
    /// non-null lists.
    /// </summary>
    public IAElementDef()
    {
      this.Attributes = new List<IAAttributeDef>();
      this.Children = new List<IAElementDef>();
    }
    [System.Xml.Serialization.XmlAttribute(AttributeName = "name")]
    public string Name { get; set; }

    [System.Xml.Serialization.XmlArray("Attributes")]
    [System.Xml.Serialization.XmlArrayItem(typeof(IAAttributeDef), ElementName = "Attribute")]
    public List<IAAttributeDef> Attributes { get; set; }


    [System.Xml.Serialization.XmlArray("Children")]
    [System.Xml.Serialization.XmlArrayItem(typeof(IAElementDef), ElementName = "Child")]
    public List<IAElementDef> Children { get; set; }
  }

  /// <summary>
  /// XML root element "Profile", holding the schema version and one profile definition.
  /// </summary>
  [Serializable]
  [System.Xml.Serialization.XmlRootAttribute(ElementName = "Profile", IsNullable = false)]
  public class IAProfile
  {
    /// <summary>
    /// XmlSerializer runs this constructor before reading, so a document without a schemaversion
    /// attribute keeps "1.1" and a missing ProfileDef element leaves an empty definition.
    /// </summary>
    public IAProfile()
    {
      this.SchemaVersion = "1.1";
      this.ProfileDef = new IAProfileDef();
    }

    [System.Xml.Serialization.XmlAttribute(AttributeName = "schemaversion")]
    public string SchemaVersion { get; set; }

    [System.Xml.Serialization.XmlElement(ElementName = "ProfileDef")]
    public IAProfileDef ProfileDef { get; set; }
  }

   /// <summary>
   /// Top-level profile content: a name plus lists of attributes and element trees, both created
   /// empty.
   /// </summary>
   [Serializable]
   public class IAProfileDef
   {
     public IAProfileDef()
     {
       this.Attributes = new List<IAAttributeDef>();
       this.Elements = new List<IAElementDef>();
     }

     /// <summary>
     /// This attribute is written as "Name" with a capital N, unlike the lowercase "name" used by
     /// the attribute and element types.
     /// </summary>
     [System.Xml.Serialization.XmlAttribute(AttributeName = "Name")]
     public string ProfileName { get; set; }

     [System.Xml.Serialization.XmlArray("Attributes")]
     [System.Xml.Serialization.XmlArrayItem(typeof(IAAttributeDef), ElementName = "Attribute")]
     public List<IAAttributeDef> Attributes { get; set; }

     [System.Xml.Serialization.XmlArray("Elements")]
     [System.Xml.Serialization.XmlArrayItem(typeof(IAElementDef), ElementName = "Element")]
     public List<IAElementDef> Elements { get; set; }
   }
}
