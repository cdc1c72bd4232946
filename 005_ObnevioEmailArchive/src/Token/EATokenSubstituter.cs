using System.Collections.Generic;
using System.Text;
using System;
using Obnevio.I18n;
using Obnevio.RepositoryAccess;
using Obnevio.RepositoryAccess.Common;

namespace Obnevio.EmailArchive.Token
{
    /// <summary>
    /// A general token substitution framework that supports:
    /// 1. Date/time fields and expression
    /// 2. Partial support of Obnevio token format
    /// 3. Change or retrieve token values through callback interface
    /// The format is similar to the token format in many Obnevio applications. 
    /// It contains a string where any EA tokens are enclosed in % (), for example:
    /// $INTEGRATOR$Date$INTEGRATOR$ - date token
    /// $INTEGRATOR$Time$INTEGRATOR$ - time token
    /// $INTEGRATOR$DateTime$INTEGRATOR$ - date time token
    /// $INTEGRATOR$Username$INTEGRATOR$ - user name token
    /// %(Date;YYMMDD) - formatted date token
    /// %(Time;h:mm:ss tt) - formatted time token
    /// %(DateTime;YYMMDD-hh:mm:ss) - formatted date time token
    /// %(UserName[fieldcode];'string format') - user defined token
    /// 
    /// You can use %% to escape the string.
    /// </summary>
    public sealed class EATokenSubstituter : ICloneable
    {
        #region Private Constants
        /// <summary>
        /// Character a replacement may substitute for a disallowed one; nothing in this class reads
        /// it.
        /// </summary>
        private const char ReplacementChar = '-';
        #endregion

        #region Internal Types

        // -- The token substitution parser has the following states
        private enum ParseState
        {
            Normal,                // Normal state, analyzing just regular strings
            Dollar,                // Parsed a single $
            Percent,               // Parsed a single %
            TokenName,             // Reading token
            PropertyNameBegin,     // Parsed : and waiting for '['
            PropertyName,          // Reading %###(Token; format~[field] for property field names
            PropertyNameQuote,     // Parsed ~ for property field names
            FormatBegin,           // Parsed ; or ( and waiting for " or letter
            Format,                // Parsing the format string
            FormatQuote            // Parsed ~ for dates/etc
        }
        #endregion

        #region Private Parameters
        /// <summary>
        /// Registration order matters: lookups return the first definition whose name and format
        /// match, so an earlier registration shadows a later one with the same name.
        /// </summary>
        private List<EATokenDefinition> tokens;
        #endregion

        #region Public Properties

        /// <summary>
        /// Get or set whether the substitutor should escape % and $ to prevent further token substitution
        /// This is turned off by default. Change the setting if you are substituting repeatedly.
        /// Note token substitutor does not know if you are substituting once or repeatedly. Be aware
        /// to change the setting yourself.
        /// For subsequent applications to properly use tokens you substitute here, we recommend you turn
        /// this setting on.
        /// </summary>
        public bool WillEscapeOutput { get; set; }

        #endregion

        #region Constructors
        /// <summary>
        /// Create a new instance of the token substituter class
        /// </summary>
        public EATokenSubstituter()
        {
            tokens = new List<EATokenDefinition>();
        }        
        /// <summary>
        /// Create an instance of the token substituter by cloning another instance.
        /// </summary>
        /// <param name="source">The instance to clone from</param>
        public EATokenSubstituter(EATokenSubstituter source)
        {
            if (source == null)
                throw new ArgumentNullException("source");

            this.WillEscapeOutput = source.WillEscapeOutput;
            // Copies the list, not the definitions, so both instances share the same
            // EATokenDefinition objects while registering separately.
            this.tokens = new List<EATokenDefinition>(source.tokens);
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Register a new token for substitution
        /// </summary>
        /// <param name="tokenDef">The definition of the token</param>
        public void RegisterToken(EATokenDefinition tokenDef)
        {
            if (tokenDef == null)
                throw new ArgumentNullException("tokenDef");

            tokens.Add(tokenDef);
        }

        /// <summary>
        /// Determine if a string contains a token that we have registered,
        /// e.g. input of DATE, TIME, or field name etc.
        /// </summary>
        /// <param name="input">The string to token match</param>
        /// <param name="token">The token definition of the token in input, null if no token found</param>
        /// <returns>true if the string contains a token, false otherwise</returns>
        public bool TryGetTokenMatched(string input, out EATokenDefinition token)
        {
            // -- Check length so string with one beginning and one ending $ or % are rejected appropriately.
            if (string.IsNullOrEmpty(input) || input.Length < 3)
            {
                token = null;
                return false;
            }

            // -- Get the token name from the input string
            bool legacy = false;
            string match = null;

            // -- Should strip the $
            if (input.StartsWith("$") && input.EndsWith("$"))
            {
                legacy = true;
                // For "$Date$" this yields "Date"; only legacy-format definitions can then match.
                match = input.Substring(1, input.Length - 2);
            }
            // An input such as "%(x)$" fails this test but already passed the dollar test above;
            // "$%(Date)$" passes both, so match becomes "%(Date)" and legacy stays true.
            if (input.StartsWith("%(") && input.EndsWith(")"))
                match = input.Substring(2, input.Length - 3);

            // -- Input token has no content
            if (string.IsNullOrEmpty(match))
            {
                token = null;
                return false;
            }

            // -- Try to find a match
            for (int i = 0; i < tokens.Count; i++)
            {
                // -- If the token cannot find any name, should ignore it
                // always ignore locale-specific tokens in this function
                // since each upgrade we would need to do some localization-related work   
                // using "" assumes US-English locale name.         
                if (!tokens[i].IsNameMatch(""))
                    continue;

                // -- Skip if the token is an in-proper format
                if ((legacy && tokens[i].Format != EATokenFormat.DollarSign) ||
                    (!legacy && tokens[i].Format == EATokenFormat.DollarSign))
                    continue;

                // -- Compare all names of the token and see if any match
                foreach (string name in tokens[i].GetNames(""))
                {
                    // Case-insensitive comparison, so "date" matches a definition named "Date".
                    if (string.Compare(name, match, true) == 0)
                    {
                        token = tokens[i];
                        return true;
                    }
                }
            }

            token = null;
            return false;
        }

        /// <summary>
        /// Substitute tokens with actual values
        /// </summary>
        /// <param name="input">The input string to perform token substitution</param>
        /// <param name="context">The context to use for token substitution</param>
        /// <returns>The resulting string with tokens replaced with actual real-time values</returns>
        public string SubstituteTokens(string input, IEATokenSubstituteContext context)
        {
            // The locale is disposed when the call returns, so nothing formatted here may keep a
            // reference to it.
            using (Obnevio.RepositoryAccess.OfflineLocale locale = new Obnevio.RepositoryAccess.OfflineLocale())
            {
                return this.SubstituteTokens(input, context, locale);
            }
        }

        /// <summary>
        /// Substitute tokens with actual values
        /// </summary>
        /// <param name="input">The input string to perform token substitution</param>
        /// <param name="context">The context to use for token substitution</param>
        /// <param name="locale">The locale to use for token substitution</param>
        /// <returns>The resulting string with tokens replaced with actual real-time values</returns>        
        public string SubstituteTokens(string input, IEATokenSubstituteContext context, ILfLocale locale)
        {
            // Null input gives an empty string rather than an exception; a null context still
            // throws below.
            if (input == null)
                return "";

            if (context == null)
                throw new ArgumentNullException("context");

            // Temporary buffers
            StringBuilder tokenBuff = new StringBuilder(), propertyNameBuff = new StringBuilder(),
                formatBuff = new StringBuilder();
            bool isLegacy = false, isQuote = false;
            char antiQuote = '\0';
            // Single pass through the input; every character is consumed by exactly one state of
            // this machine.
            ParseState state = ParseState.Normal;
            // Index of the opening $ or % of the current token, so an unmatched token can be
            // copied back verbatim.
            int startIndex = 0;
            StringBuilder output = new StringBuilder(input.Length);

            // Indicate if any token had been substituted.
            bool anyTokenSubstituted = false;

            for (int i = 0; i < input.Length; i++)
            {
                switch (state)
                {
                    case ParseState.Normal:

                        // 1. If we see a $
                        if (input[i] == '$')
                        {
                            // Enter sub-state Dollar, wait for next char to see what's coming next
                            state = ParseState.Dollar;                            
                        }

                        // 2. If we see a '%'
                        else if (input[i] == '%')
                        {
                            // Enter sub-state Percent, wait for next char
                            state = ParseState.Percent;
                        }

                        // 3. We saw other chars
                        else
                        {
                            output.Append(input[i]);
                        }
                        break;

                    case ParseState.Dollar:
                    {
                        // 1. If we see another $ not in a token
                        if (input[i] == '$')
                        {
                            // 1.1 Append one $ if we are outputing for display
                            if (!this.WillEscapeOutput)
                            {
                                // We substituted
                                anyTokenSubstituted = true;

                                // "$$" collapses to "$" and counts as a substitution, so the
                                // rebuilt output is returned instead of the raw input.
                                output.Append('$');
                            }
                            // 1.2 Append two $$ for others
                            else
                            {
                                // With escaping on, "$$" is kept doubled so a later pass still
                                // sees a literal dollar; this alone does not count as a
                                // substitution.
                                output.Append("$$");
                            }

                            // Go back to normal
                            state = ParseState.Normal;
                        }

                        // 2. If we see the beginning of token
                        else
                        {
                            // Add it to the Token Name Buffer
                            tokenBuff.Append(input[i]);                            
                            // Note the beginning of the string for output since we don't know if the token will be matched
                            startIndex = i-1;
                            // Clear token property name
                            propertyNameBuff.Length = 0;
                            // Clear format
                            formatBuff.Length = 0;
                            // Indicate this token uses $ markers
                            isLegacy = true;
                            // Go to sub-state TokenName
                            state = ParseState.TokenName;
                        }
                        break;
                    }

                    case ParseState.Percent:
                    {
                        // 1. If we see another % not in a token
                        if (input[i] == '%')
                        {
                            // 1.1 Append one % if we are outputing for display
                            if (!this.WillEscapeOutput)
                            {
                                // We substituted
                                anyTokenSubstituted = true;

                                output.Append('%');
                            }
                            // 1.2 Append two % for others
                            else
                            {
                                output.Append("%%");
                            }

                            // Go back to normal
                            state = ParseState.Normal;
                        }
                        // 2.if we see the beginning of a token
                        else if (input[i] == '(')
                        {
                            // Points at the '%' before '('; for "ab%(Date)" that is 2, and a
                            // failed match copies "%(Date)" back.
                            startIndex = i-1;
                            tokenBuff.Length = 0;
                            propertyNameBuff.Length = 0;
                            formatBuff.Length = 0;
                            isLegacy = false;
                            state = ParseState.TokenName;
                        }
                        // 3. Just a % in string
                        else
                        {
                            // A lone % followed by any other character is kept as written, e.g.
                            // "5%x" stays "5%x".
                            output.Append('%');
                            output.Append(input[i]);
                            state = ParseState.Normal;
                        }
                        break;
                    }
                        // -- Parse the token 
                    case ParseState.TokenName:
                    {
                        // 1.1 For a normal token, if we see another ':' :
                        if (input[i] == ':')
                        {
                            // 1.1.1 Note the token name is over and we gor a property name 
                            state = ParseState.PropertyNameBegin;
                        }
                        // 1.2 Format string can be specified only if it's normal token
                        else if (input[i] == ';' && !isLegacy)
                        {
                            // 1.2.1 Note this is the end of token name and we are starting a format text
                            state = ParseState.FormatBegin;
                        }
                        // 1.4 If we see the end of a token
                        else if ((input[i] == '$' && isLegacy) || (input[i] == ')' && !isLegacy))
                        {
                            // Both buffers are always empty in this state, since they are cleared
                            // at token start and only filled in later states.
                            if (propertyNameBuff.Length != 0 || formatBuff.Length != 0)
                                throw new NotSupportedException();
                            // 1.4.1 Token name is complete, replace token accordingly
                            if (ReplaceToken(context, isLegacy, tokenBuff.ToString(), propertyNameBuff.ToString(), formatBuff.ToString(), output, locale))
                                // We replaced the token
                                anyTokenSubstituted = true;
                            else
                                // -- None of the tokens matched, ignore the bogus token and just copy
                                output.Append(input, startIndex, i - startIndex + 1);
                            // Every branch that closes a token clears tokenBuff, because the $
                            // path appends to it rather than resetting it.
                            state = ParseState.Normal;
                            tokenBuff.Length = 0;
                        }
                        
                        // -- We never forgive any unclosed token. 
                        // 1.5 We have the start like %abc$, treat it like abc
                        else if (input[i] == '$')
                        {
                            state = ParseState.Dollar;
                            // An unclosed token is flushed literally and parsing restarts at the
                            // new marker: "%(ab$" emits "%(ab" then enters the dollar state.
                            output.Append(isLegacy ? "$" : "%(");
                            output.Append(tokenBuff);
                        }

                        // 1.6 We have the start like $abc%, treat it like abc
                        else if (input[i] == '%')
                        {
                            state = ParseState.Percent;
                            output.Append(isLegacy ? "$" : "%(");
                            output.Append(tokenBuff);
                        }

                        // 1.7 Normal chars, just append
                        else
                            tokenBuff.Append(input[i]);

                        break;
                    }

                    // -- After a ':' we have a field token mapping we expect a '[' for field token mapping
                    // -- Otherwise it will not be a legal token.
                    case ParseState.PropertyNameBegin:
                    {
                        // 1.1 Empty property name specified, that's not right.
                        if (propertyNameBuff.Length != 0) throw new NotSupportedException();

                        // 1.2 Note if we have the start of a property name token like JobName[7]
                        if (input[i] == '[')
                        {
                            // A bracketed name such as "Field[7]" is read until ']'; ';' and the
                            // closing marker do not end it there.
                            isQuote = true;
                            state = ParseState.PropertyName;
                        }
                        
                        // 1.2 Format string can be specified only if it's normal token
                        else if (input[i] == ';' && !isLegacy)
                        {
                            // 1.2.1 Note this is the end of token name and we are starting a format text
                            state = ParseState.FormatBegin;
                        }
                        
                        // 1.4 If we see the end of a token
                        else if ((input[i] == '$' && isLegacy) || (input[i] == ')' && !isLegacy))
                        {
                            if (propertyNameBuff.Length != 0 || formatBuff.Length != 0)
                                throw new NotSupportedException();

                            // 1.4.1 Token name is complete, replace token accordingly
                            if (ReplaceToken(context, isLegacy, tokenBuff.ToString(), propertyNameBuff.ToString(), formatBuff.ToString(), output, locale))
                                // We replaced a token
                                anyTokenSubstituted = true;
                            else
                                // -- None of the tokens matched, ignore the bogus token and just copy
                                output.Append(input, startIndex, i - startIndex + 1);
                            state = ParseState.Normal;
                            tokenBuff.Length = 0;
                        }
                        
                        // Note that we only call OnProperty here for string property mapping
                        // otherwise this char is unexpected and we are expecting the token name end or '['
                        else
                        {
                            // An unbracketed property name runs until ';' or the closing marker.
                            isQuote = false;
                            propertyNameBuff.Append(input[i]);
                            state = ParseState.PropertyName;
                        }
                        break;
                    }

                    // -- After the '[' we have the string property assignment of the token, end in a ']'
                    case ParseState.PropertyName:
                    {
                        // 1.1 Quote is ending like [%~xx--aa]
                        if (input[i] == ']' && isQuote)
                            state = ParseState.PropertyNameQuote;
                        // Format name can be specified anytime in a property name
                        else if (input[i] == ';'  && !isLegacy && !isQuote)
                        {
                            state = ParseState.FormatBegin;
                        }
                        // Append only if we are not at the end of a token
                        else if (!isQuote && ((input[i] == '$' && isLegacy) || (input[i] == ')' && !isLegacy)))
                        {
                            // Throw exception if we have reached the end of token
                            if (formatBuff.Length != 0) throw new NotSupportedException();

                            if (ReplaceToken(context, isLegacy, tokenBuff.ToString(), propertyNameBuff.ToString(), formatBuff.ToString(), output, locale))
                                // We replaced the token
                                anyTokenSubstituted = true;
                            else
                                // -- None of the tokens matched, ignore the bogus token and just copy
                                output.Append(input, startIndex, i - startIndex + 1);
                            state = ParseState.Normal;
                            tokenBuff.Length = 0;
                        }
                        else
                            propertyNameBuff.Append(input[i]);
                        break;
                    }

                    // -- After the ending ']' we expect a closing ":" for the next property name, or the closing delimiter for end of token
                    case ParseState.PropertyNameQuote:
                    {
                        if (!isQuote) throw new NotSupportedException();

                        // 1.1. Another ] is needed to close the property name
                        //"%Imgdate~tag[z1]z2" must be replaced by "12/06/2005z2"
                        if (input[i] == ']')
                        {
                            // "]]" inside a bracketed name is an escaped ']' that stays part of
                            // the name.
                            propertyNameBuff.Append(']');
                            state = ParseState.PropertyName;
                        }
                        // Format name can only be specified at this point for a property name with quotes
                        else if (input[i] == ';'  && !isLegacy)
                        {
                            state = ParseState.FormatBegin;
                        }
                        // 1.2 We have met the end of token, substitute it.
                        else if ((input[i] == '$' && isLegacy) || (input[i] == ')' && !isLegacy))
                        {
                            if (formatBuff.Length != 0) throw new NotSupportedException();

                            // replace token accordingly
                            if (ReplaceToken(context, isLegacy, tokenBuff.ToString(), propertyNameBuff.ToString(), formatBuff.ToString(), output, locale))
                                // We replaced the token
                                anyTokenSubstituted = true;
                            else
                                // -- None of the tokens matched, ignore the bogus token and just copy
                                output.Append(input, startIndex, i - startIndex + 1);

                            state = ParseState.Normal;
                            tokenBuff.Length = 0;
                        }
                        // 1.3 If it's anything else, it's illegal. Copy whatever we have
                        else
                        {
                            if (formatBuff.Length != 0) throw new NotSupportedException();

                            // Any other character after the closing ']' aborts the token and
                            // copies it raw; tokenBuff is not cleared on this path.
                            output.Append(input, startIndex, i - startIndex + 1);
                            state = ParseState.Normal;
                        }
                        break;
                    }

                    case ParseState.FormatBegin:
                    {
                        if (formatBuff.Length != 0 || isLegacy) throw new NotSupportedException();

                        // -- Note format has the double-quote syntax like property name
                        if ((antiQuote = GetAntiQuote(input[i])) != 0)
                        {
                            // Note that we are starting a qutoed format text
                            isQuote = true;
                            // Go on parsing the format
                            state = ParseState.Format;
                            break;
                        }

                        // Empty formats, just end the token
                        else if (input[i] == ')')
                        {
                            // replace token accordingly
                            if (ReplaceToken(context, isLegacy, tokenBuff.ToString(), propertyNameBuff.ToString(), formatBuff.ToString(), output, locale))
                                // We replaced the token
                                anyTokenSubstituted = true;
                            else
                                // -- None of the tokens matched, ignore the bogus token and just copy
                                output.Append(input, startIndex, i - startIndex + 1);

                            state = ParseState.Normal;
                            tokenBuff.Length = 0;
                        }
                        else
                        {
                            formatBuff.Append(input[i]);
                            // Note that this is a non-quoted format text
                            isQuote = false;
                            // Go on parsing the format
                            state = ParseState.Format;
                        }
                        break;
                    }
                    
                    // -- In a qutoed format text
                    case ParseState.Format:
                    {
                        if (isLegacy || (isQuote && antiQuote == 0)) throw new NotSupportedException();

                        // 1.1 We have met a closing " for the format text
                        if (isQuote && input[i] == antiQuote)
                        {
                            // The only allowed situaton is double quote
                            state = ParseState.FormatQuote;
                        }
                        // 1.2 If we have met the end of token. Inside a quoted format ')' is text
                        else if (input[i] == ')' && !isQuote)
                        {
                            // Go ahead to substitute
                            if (ReplaceToken(context, isLegacy, tokenBuff.ToString(), propertyNameBuff.ToString(), formatBuff.ToString(), output, locale))
                                // We replaced this token
                                anyTokenSubstituted = true;
                            else
                                // -- None of the tokens matched, ignore the bogus token and just copy
                                output.Append(input, startIndex, i - startIndex + 1);

                            state = ParseState.Normal;
                            tokenBuff.Length = 0;
                        }
                        // 1.3 Just write this char
                        else
                            formatBuff.Append(input[i]);
                        break;
                    }

                    case ParseState.FormatQuote:
                    {
                        // This has to a quoted token
                        if (isLegacy || !isQuote || antiQuote == 0) throw new NotSupportedException();

                        // 1.1 Double-quote !! write an quote char
                        if (input[i] == antiQuote)
                        {
                            // A doubled closing quote puts one quote char into the format:
                            // "%(Date;'h''m')" gives the format h'm.
                            formatBuff.Append(antiQuote);
                            // Back to parsing format text
                            state = ParseState.Format;
                        }
                        // 1.2 End of token
                        else if (input[i] == ')')
                        {
                            // Go ahead to substitute
                            if (ReplaceToken(context, isLegacy, tokenBuff.ToString(), propertyNameBuff.ToString(), formatBuff.ToString(), output, locale))
                                // We replaced a token
                                anyTokenSubstituted = true;
                            else
                                // -- None of the tokens matched, ignore the bogus token and just copy
                                output.Append(input, startIndex, i - startIndex + 1);

                            state = ParseState.Normal;
                            tokenBuff.Length = 0;
                        }
                        else
                        {
                            // Text after a closing quote other than a second quote or ')' aborts
                            // the token and copies it raw.
                            output.Append(input, startIndex, i - startIndex + 1);
                            state = ParseState.Normal;
                        }
                        break;
                    }
                } // switch(state)
            } // for(...)

            // -- If there are no token replaced, just return the original string.
            if (anyTokenSubstituted == false)
                return input;

            // -- If we were still trying to parse token while we are done with the string, that implies we have
            // -- not parsed the token correctly. 
            if (state == ParseState.Dollar)
                output.Append('$');
            else if (state == ParseState.Percent)
                output.Append('%');
            else if (state != ParseState.Normal)
            {
                // An unfinished token at index 0 throws; elsewhere its raw text is appended
                // unchanged.
                if (startIndex==0) 
                    throw new NotSupportedException();
                output.Append(input, startIndex, input.Length-startIndex);
            }

            return output.ToString();
        }

        /// <summary>
        /// Create a copy of this token substituter
        /// </summary>
        /// <returns>A new token substituter with the same settings and tokens</returns>
        public object Clone()
        {
            return new EATokenSubstituter(this);
        }

        #endregion

        #region Private Helpers
        /// <summary>
        /// Returns false when no definition matches, when the source location is unknown, or when
        /// the value type cannot be formatted; the caller then copies the token text raw.
        /// </summary>
        private bool ReplaceToken(IEATokenSubstituteContext context, bool isLegacy, string token, string propName, string format, StringBuilder output, ILfLocale locale)
        {
            // -- Find token that matches the token or field name, not in a callback, return false if fail
            EATokenDefinition matchingToken = null;
            for (int i = 0; i < tokens.Count; i++)
            {
                // Only names for the "" locale are considered, the same rule TryGetTokenMatched
                // uses.
                if (!tokens[i].IsNameMatch(""))
                    continue;

                bool matched = false;
                foreach (string name in tokens[i].GetNames(""))
                {
                    if (string.Compare(name, token, true) == 0)
                    {
                        matched = true;
                        break;
                    }
                }
                if (matched)
                {
                    // A name match with the wrong marker style is skipped, not rejected, so a
                    // later definition with the same name and the other style can still match.
                    if ((tokens[i].Format == EATokenFormat.DollarSign) != isLegacy)
                        continue;

                    matchingToken = tokens[i];
                    break;
                }
            }

            if (matchingToken == null)
                return false;
            
            // -- Gets the token value
            object value;
            switch (matchingToken.SourceLocation)
            {
                case EATokenSource.FixedString:
                    value = matchingToken.SourceValue;
                    break;
                case EATokenSource.Callback:

                    // Ask callback for the value and normalize it when it is found
                    if (context.GetEATokenValue((EATokenType)matchingToken.SourceValue, out value))
                   {
                       if (value == null)
                       {
                           value = string.Empty;
                       }
                       else if(value is string)
                       {
                           string stringValue = value as string;
                           // Split the value if it contains multiple strings :
                           // Reference - http://msdn.microsoft.com/en-us/library/bb386042.aspx 
                           if (stringValue.Contains("\u000C"))
                           {
                               // Multi-valued strings joined by form feed become
                               // semicolon-separated: "a\fb" becomes "a;b".
                               string[] strs = stringValue.Split('\u000C');
                               value = string.Join(";", strs);

                           }
                       }
                       else if (value is List<string>)
                       {
                           List<string> stringValue = value as List<string>;
                           value = string.Join(";", stringValue.ToArray());
                       }
                   }
                        break;
                default:
                    return false;
            }

            // -- Try to format the value according to value type
            string strValue;

            Type valueType = null;
            if (value != null)
                valueType = value.GetType();

            if (valueType == typeof(int) || valueType == typeof(uint) || valueType == typeof(short) || valueType == typeof(ushort) || valueType == typeof(float) || valueType == typeof(double) || valueType == typeof(long) || valueType == typeof(ulong) || valueType == typeof(decimal))
            {
                // With no format, every numeric type is written with its own default string
                // form, keeping fractions and the full range of the type.
                strValue = FormatInt(locale, format, value);
            }
            else if (valueType == typeof(string) || valueType == typeof(char) || valueType == typeof(Guid))
            {
                strValue = value.ToString();
            }
            else if (valueType == typeof(DateTime))
            {
                // Only a token sourced from EATokenType.Date uses the date-only pattern; all other
                // DateTime values include the time.
                if (matchingToken.SourceValue is EATokenType && (EATokenType)matchingToken.SourceValue == EATokenType.Date)
                {
                    strValue = FormatDate(locale, format, (DateTime)value);
                }
                else
                {
                    strValue = FormatDateTime(locale, format, (DateTime)value);
                }                
            }
            else if (valueType == typeof(TimeOfDay))
            {
                strValue = FormatTime(locale, format, (TimeOfDay)value);
            }
            else
            {
                return false;
            }

            // -- Copy the value to output
            if (this.WillEscapeOutput)
                output.Append(strValue.Replace("%", "%%").Replace("$", "$$"));
            else
                output.Append(strValue);
            return true;
        }

        /// <summary>
        /// Obtain the symmetric ending quote char for an opening quote char
        /// </summary>
        /// <param name="ch">An opening quote char</param>
        /// <returns>An ending quote char, \0 if ch is not a quote char</returns>
        private static char GetAntiQuote(char ch)
        {
            switch (ch)
            {
                case '\"':
                case '\'':
                    return ch;
                case '[':
                    return ']';
                default:
                    return '\0';
            }
        }

        private static string FormatInt(ILfLocale locale, string format, object value)
        {
            if (format.Length == 0)
                return value.ToString();

            // -- Use the format string to format the integer value
            else
                return locale.FormatCustom(value, format);
        }

        private static string FormatDate(ILfLocale locale, string format, DateTime date)
        {
            DateTime gmtDate = (DateTime)date;
            // Local and Unspecified values are shifted to UTC before formatting, so a 10:00 local
            // time at UTC+2 prints as 08:00.
            if (gmtDate.Kind == DateTimeKind.Local || gmtDate.Kind == DateTimeKind.Unspecified)
                gmtDate = date.ToUniversalTime();

            // -- Note if the format string is empty, we should use the localized pattern
            if (format.Length == 0)
                return locale.FormatCustom(gmtDate, GetShortDatePattern(locale.LocaleName));

            // -- Use the format string to format the date
            else
                return locale.FormatCustom(gmtDate, format);
        }

        private static string FormatDateTime(ILfLocale locale, string format, DateTime dateTime)
        {
            DateTime gmtTime = (DateTime)dateTime;
            if (gmtTime.Kind == DateTimeKind.Local || gmtTime.Kind == DateTimeKind.Unspecified)
                gmtTime = dateTime.ToUniversalTime();

            // -- Note if the format string is empty, we should use the localized pattern
            if (format.Length == 0)
                return locale.FormatCustom(gmtTime, GetShortDateTimePattern(locale.LocaleName));

            // -- Use the format string to format the date
            else
                return locale.FormatCustom(gmtTime, format);
        }

        private static string GetShortDatePattern(string localeName)
        {
            using(Locale nativeLocale = Locale.CreateFromName(localeName))
            {
                // The culture is looked up through the locale's LCID with user overrides on, so
                // machine regional settings can change the default pattern.
                return FromWinDatePattern(new System.Globalization.CultureInfo(nativeLocale.Lcid,true).DateTimeFormat.ShortDatePattern);
            }
        }

        private static string GetShortDateTimePattern(string localeName)
        {
            using(Locale nativeLocale = Locale.CreateFromName(localeName))
            {
                System.Globalization.DateTimeFormatInfo dateTimeFormat = new System.Globalization.CultureInfo(nativeLocale.Lcid,true).DateTimeFormat;
                string date = FromWinDatePattern(dateTimeFormat.ShortDatePattern);
                string time = FromWinTimePattern(dateTimeFormat.LongTimePattern);
                // Default date-time pattern is the short date and the long time joined by one
                // space.
                return date + " " + time;
            }
        }

        private static string FormatTime(ILfLocale locale, string format, TimeOfDay time)
        {
            // -- Note if the format string is empty, we should use the localized pattern
            if (format.Length == 0)
                return locale.FormatCustom(time, GetLongTimePattern(locale.LocaleName));

            // -- Use the format string to format the time string
            else
                return locale.FormatCustom(time, format);
        }

        private static string GetLongTimePattern(string localeName)
        {
            using(Locale nativeLocale = Locale.CreateFromName(localeName))
            {
                return FromWinTimePattern(new System.Globalization.CultureInfo(nativeLocale.Lcid,true).DateTimeFormat.LongTimePattern);
            }
        }

        /// <summary>
        /// Convert a Windows date pattern to ILib XDateTime format
        /// </summary>
        private static string FromWinDatePattern(string pattern)
        {
            if (string.IsNullOrEmpty(pattern))
                return null;
            StringBuilder s = new StringBuilder(pattern);

            // Day of month/Day of Week, etc
            return s.Replace("DDDD", "EEEE").Replace("Dddd", "EEEE").Replace("dddd", "EEEE")
                .Replace("DDD", "EEE").Replace("Ddd", "EEE").Replace("ddd", "EEE")
                .Replace("DD", "dd").Replace("Dd", "dd").Replace("D", "d")
                .Replace("gg", "G").ToString();
        }
        /// <summary>
        /// Convert a Windows time pattern to ILib XDateTime format
        /// </summary>
        private static string FromWinTimePattern(string pattern)
        {
            if (string.IsNullOrEmpty(pattern))
                return null;
            StringBuilder s = new StringBuilder(pattern);

            // AM/PM designator
            return s.Replace("tt", "a").Replace("t", "a").ToString();
        }
        #endregion
    }
}
