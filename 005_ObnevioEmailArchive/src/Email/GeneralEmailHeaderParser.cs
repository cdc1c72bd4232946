/*
 * Parses the text of email header fields (mailbox lists, address lists with groups, message ids,
 * keyword lists and date-times) with hand-written character state machines, one private state enum
 * per field kind. Each Parse method first passes its input through RemoveComments, then walks it
 * one character at a time, buffering pieces in StringBuilders. Each finished piece is flushed
 * through a Construct or Interpret helper that trims, checks it with the Validate methods and
 * builds the result object. Address groups reuse ParseMailboxList on their member text, and
 * display names and keywords go through ParseExtendedPhrase, which unquotes quoted strings and
 * offers unquoted runs to EncodedWord.Parse. Syntax errors throw Exception; the Try wrappers catch
 * them and return false with a default output, and no state is kept between calls apart from the
 * read-only lookup tables.
 */
using Obnevio.EmailArchive.Email.Model;
using System;
using System.Collections.Generic;
using System.Text;

namespace Obnevio.EmailArchive.Email
{
    /// <summary>
    /// This parser used rfc-5322.
    /// </summary>
    public class GeneralEmailHeaderParser
    {
        /// <summary>
        /// States of ParseAddressList: the Uncertain states hold text whose role is not known yet,
        /// since a following ':' makes it a group display name and a following ',' or the end of
        /// input makes it one whole mailbox string; GroupList gathers member text up to ';'.
        /// </summary>
        private enum AddressParseState
        {
            StartOne,
            /// <summary>
            /// Unquoted text being buffered; it may still switch to UncertainQuoted when a '"'
            /// appears.
            /// </summary>
            Uncertain,
            UncertainQuoted,
            UncertainQuotedEnd,
            /// <summary>
            /// Inside a group, between its ':' and its closing ';'.
            /// </summary>
            GroupList,
            GroupCompleted,
            EndOne
        }

        /// <summary>
        /// States of RemoveComments; Quoted and DomainLiteral copy text verbatim, so a '(' inside
        /// "..." or [...] is not taken as the start of a comment.
        /// </summary>
        private enum CommentParseState
        {
            Start,
            Normal,
            Comment,
            Quoted,
            DomainLiteral
        }
        /// <summary>
        /// States of ParseDateTime, in the order the fields appear: optional day name and comma,
        /// day, month, year, hour:minute[:second] and zone; the Before and After states swallow
        /// whitespace between fields without storing it.
        /// </summary>
        private enum DateTimeState
        {
            Start,
            DayOfWeek,
            BeforeDay,
            Day,
            AfterDay,
            Month,
            BeforeYear,
            Year,
            AfterYear,
            Hour,
            Minute,
            Second,
            BeforeZone,
            Zone,
            End
        }

        /// <summary>
        /// Sub-state of ParseExtendedPhrase while inside a quoted string: FWS means whitespace has
        /// been seen and must be validated before the next content character or closing quote.
        /// </summary>
        private enum InsideQuoted
        {
            Start,
            FWS,
            Content
        }

        private enum MailboxParseState
        {
            StartOne,
            /// <summary>
            /// Unquoted text before '&lt;' or '@' has settled its role.
            /// </summary>
            Uncertain,
            UncertainQuoted,
            UncertainQuotedEnd,
            AngleBracketStart,
            ObsRoute,
            ObsRouteDomain,
            LocalPart,
            LocalQuoted,
            LocalQuotedEnd,
            DomainPart,
            DomainLiteral,
            DomainLiteralEnd,
            /// <summary>
            /// After the closing '&gt;' of an angle-bracket address; only whitespace or ',' may
            /// follow.
            /// </summary>
            AfterDomain,
            EndOne
        }

        /// <summary>
        /// States of ParseKeywordsList: Normal is an unquoted stretch of a keyword, QuotedString is
        /// inside "...", EndOne flushes a keyword at ','.
        /// </summary>
        private enum ParseKeywordState
        {
            StartOne,
            Normal,
            QuotedString,
            EndOne
        }
        /// <summary>
        /// States of ParseMsgId: Left is the id text before '@', Right the text after it up to
        /// '&gt;', with quoted and bracketed sub-states so '@' or '&gt;' inside them do not end a
        /// part.
        /// </summary>
        private enum ParseMsgIdState
        {
            StartOne,
            Left,
            LeftQuoted,
            Right,
            DomainLiteral,
            DomainLiteralEnd,
            EndOne
        }

        /// <summary>
        /// Space and horizontal tab, passed to Trim so that only these are stripped from the ends
        /// and CR or LF at an end stays in place.
        /// </summary>
        private static readonly char[] WSP = new char[] { ' ', '\t' };

        /// <summary>
        /// Characters that cannot appear in an atom; IsAText removes them from printable ASCII.
        /// </summary>
        private static readonly List<char> Specials = new List<char>()
        {
            '(',')','<','>','[',']',':',';','@','\\',',','.','"'
        };

        /// <summary>
        /// Control characters other than NUL, tab, LF, CR and space, plus DEL; IsQtext and
        /// IsQuotedPairContentChar accept them so quoted strings with obsolete controls still
        /// parse.
        /// </summary>
        private static readonly List<char> ObsNoWsCtl = new List<char>()
        {
            '\u0001','\u0002','\u0003','\u0003','\u0004','\u0005','\u0006','\u0007','\u0008','\u000B','\u000C','\u000E','\u000F','\u0010','\u0011','\u0012','\u0013','\u0014','\u0015','\u0016','\u0017','\u0018','\u0019','\u001A','\u001B','\u001C','\u001D','\u001E','\u001F','\u007F'
        };

        /// <summary>
        /// Maps three-letter month names to 1-12 with case-insensitive keys, so "jan" and "JAN"
        /// both give 1; InterpretDateTime checks the name is exactly three letters before looking
        /// it up.
        /// </summary>
        private static readonly Dictionary<string, int> MonthLookupTable = new Dictionary<string, int>(
        StringComparer.OrdinalIgnoreCase)
        {{"Jan", 1}, {"Feb", 2}, {"Mar", 3}, {"Apr", 4}, {"May", 5}, {"Jun", 6}, {"Jul", 7}, {"Aug", 8}, {"Sep", 9}, {"Oct", 10}, {"Nov", 11}, {"Dec", 12}};

        private const char CR = '\r';
        private const char LF = '\n';
        private const string CRLF = "\r\n";
        private const char HTAB = '\t';
        private const char SP = ' ';
        private const char DQUOTE = '"';

        private static bool IsWSP(char c)
        {
            return c == SP || c == HTAB;
        }

        private static bool IsDigit(char c)
        {
            return c >= '0' && c <= '9';
        }

        /// <summary>
        /// ASCII letters only; accented or other non-ASCII letters return false, so ParseDateTime
        /// rejects them in day names, months and zones.
        /// </summary>
        private static bool IsAlpha(char c)
        {
            return (c >= 'a' && c <= 'z') ||
                (c >= 'A' && c <= 'Z');
        }

        /// <summary>
        /// Printable ASCII from '!' (0x21) to '~' (0x7E); space and every non-ASCII character
        /// return false.
        /// </summary>
        private static bool IsVChar(char c)
        {
            return c >= 0x21 && c <= 0x7E;
        }

        /// <summary>
        /// Printable ASCII except '[', '\' and ']' (0x5B-0x5D), the characters that may stand
        /// unescaped inside a domain literal.
        /// </summary>
        private static bool IsDText(char c)
        {
            return (c >= 0x21 && c <= 0x5A) ||
                (c >= 0x5E && c <= 0x7E);
        }

        /// <summary>
        /// Printable ASCII minus Specials: 'a', '+', '!' and '=' pass while '.', '@', '"' and space
        /// fail.
        /// </summary>
        private static bool IsAText(char c)
        {
            return IsVChar(c) && !Specials.Contains(c);
        }

        /// <summary>
        /// IsAText plus '.'; each character is tested alone, so where the dots stand in the string
        /// is not checked.
        /// </summary>
        private static bool IsDotAText(char c)
        {
            return (c == '.') || (IsVChar(c) && !Specials.Contains(c));
        }
        /// <summary>
        /// Single quoted-string, is a single quoted string without comment
        /// No starting and ending whsp is also accepted.
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        private static bool IsSingleQuotedString(string input)
        {
            // Null or empty input is not a quoted string; otherwise only the first and last
            // non-blank characters are tested, so the inner text is not checked here.
            if (string.IsNullOrEmpty(input))
            {
                return false;
            }
            string tmp = input.Trim(WSP);
            return tmp.StartsWith("\"") && tmp.EndsWith("\"");
        }

        /// <summary>
        /// Only the brackets at the two ends after trimming space and tab are tested;
        /// ValidateDomainLiteral checks what lies between them.
        /// </summary>
        private static bool IsDomainLiteral(string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return false;
            }
            string tmp = input.Trim(WSP);
            return tmp.StartsWith("[") && tmp.EndsWith("]");
        }

        /// <summary>
        /// Throws on empty input and on any character that is neither atext nor space or tab, so "a
        /// b" passes and "a.b" throws at the '.'.
        /// </summary>
        private static void ValidateAtom(string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                throw new Exception(string.Format("{0} is invalid atom.", input));
            }
            foreach (var c in input)
            {
                if (!(IsWSP(c) || IsAText(c)))
                {
                    throw new Exception(string.Format("{0} is invalid atom.", input));
                }
            }
        }

        /// <summary>
        /// Throws on empty input and on any character that is neither atext nor '.', so "user.name"
        /// passes while "user name" or "a@b" throw; used for local parts, domains and both halves
        /// of a message id.
        /// </summary>
        private static void ValidateDotAtom(string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                throw new Exception(string.Format("{0} is invalid atom.", input));
            }
            foreach (var c in input)
            {
                if (!IsDotAText(c))
                {
                    throw new Exception(string.Format("{0} is invalid dot-atom.", input));
                }
            }
        }

        /// <summary>
        /// Requires '[' first and ']' last with no bracket between them, except that a backslash
        /// escapes the next character, so "[a\]b]" is accepted; empty input throws.
        /// </summary>
        private static void ValidateDomainLiteral(string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                throw new Exception(string.Format("{0} is invalid domain-literal.", input));
            }
            if ((!input.StartsWith("[")) || (!input.EndsWith("]")))
            {
                throw new Exception(string.Format("{0} is invalid domain-literal.", input));
            }
            // Only the characters between the outer brackets are scanned.
            for (int i = 1; i < input.Length - 1; i++)
            {
                if (input[i] == '[' || input[i] == ']')
                {
                    throw new Exception(string.Format("{0} is invalid domain-literal.", input));
                }
                if (input[i] == '\\')
                {
                    // The escaped character is checked against the quoted-pair set and then
                    // skipped by the loop's own increment, so an escaped bracket is never seen by
                    // the bracket test.
                    i++; //skip next char.
                    if (i >= input.Length || (!IsQuotedPairContentChar(input[i])))
                    {
                        throw new Exception(string.Format("{0} is invalid domain-literal.", input));
                    }
                }
            }
        }

        /// <summary>
        /// True for CR or LF on its own; whether they come as a CRLF pair is checked by
        /// ValidateCFWS and ValidateFWS.
        /// </summary>
        private static bool IsCRLF(char c)
        {
            return c == CR || c == LF;
        }

        /// <summary>
        /// Tests a single character for space, tab, CR or LF; comments play no part since the
        /// callers see text already passed through RemoveComments.
        /// </summary>
        private static bool IsCFWS(char c)
        {
            return IsWSP(c) || IsCRLF(c);
        }

        private static bool IsObsNoWsCtl(char c)
        {
            return ObsNoWsCtl.Contains(c);
        }

        /// <summary>
        /// Characters allowed bare in a quoted string: printable ASCII except '"' and '\', plus the
        /// obsolete controls.
        /// </summary>
        private static bool IsQtext(char c)
        {
            return IsObsNoWsCtl(c) || (IsVChar(c) && c != '\"' && c != '\\');
        }

        /// <summary>
        /// Characters accepted after a backslash: printable ASCII, space, tab, NUL, CR, LF and the
        /// obsolete controls.
        /// </summary>
        private static bool IsQuotedPairContentChar(char c)
        {
            return (c == '\\' || c == '\u0000' || c == CR ||
                c == LF || IsVChar(c) || IsObsNoWsCtl(c) || IsWSP(c));
        }

        private static bool IsQcontent(char c)
        {
            return IsQtext(c) || IsQuotedPairContentChar(c);
        }

        /// <summary>
        /// Adds whitespace and '"' to qcontent; together these sets cover every character from
        /// U+0000 to U+007F, so this returns true for any ASCII character and false for anything
        /// above it.
        /// </summary>
        private static bool IsQstring(char c)
        {
            return IsQcontent(c) || IsCFWS(c) || c == '"';
        }

        /// <summary>
        /// Because IsQstring already accepts all ASCII, this and IsObsPhrase are also true for
        /// every ASCII character and false for any non-ASCII one.
        /// </summary>
        private static bool IsWord(char c)
        {
            return IsCFWS(c) || IsAText(c) || IsQstring(c);
        }

        private static bool IsObsPhrase(char c)
        {
            return IsWord(c) || c == '.';
        }

        /// <summary>
        /// Checks folded whitespace: space and tab pass freely, a CR must be followed by LF and
        /// that LF by a space or tab. So " \r\n\t" passes, "\r x" throws at the 'x', a bare LF
        /// throws, and empty input passes.
        /// </summary>
        private static void ValidateCFWS(string input)
        {
            bool crFoundLastTime = false;
            bool lfFoundLastTime = false;
            foreach (char c in input)
            {
                // After a CRLF the next character must be whitespace that continues the fold.
                if (lfFoundLastTime)
                {
                    if (!IsWSP(c))
                    {
                        throw new Exception(string.Format("{0} is invalid CFWS.", input));
                    }
                    lfFoundLastTime = false;
                }
                else if (crFoundLastTime)
                {
                    if (c != LF)
                    {
                        throw new Exception(string.Format("{0} is invalid CFWS.", input));
                    }
                    crFoundLastTime = false;
                    lfFoundLastTime = true;
                }
                else
                {
                    if (c == CR)
                    {
                        crFoundLastTime = true;
                    }
                    else if (!IsWSP(c))
                    {
                        throw new Exception(string.Format("{0} is invalid CFWS.", input));
                    }
                }
            }
            // Input ending right after CRLF has no continuation whitespace and is rejected, e.g. "
            // \r\n" throws.
            if (lfFoundLastTime)
            {
                throw new Exception("Invalid CFWS");
            }
        }

        /// <summary>
        /// Empty input throws; inputs of one or two characters must be all space or tab, so "\r\n"
        /// alone throws with the LF message.
        /// </summary>
        private static void ValidateFWS(string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                throw new Exception("Invalid FWS:Should not be null.");
            }

            if (input.Length <= 2)
            {
                for (int i = 0; i < input.Length; i++)
                {
                    if ((!IsWSP(input[i])))
                    {
                        throw new Exception("Invalid FWS:LF expected after CR.");
                    }
                }
            }

            // A leading CRLF must be followed only by space or tab: "\r\n\t " passes, "\r\n x"
            // throws; input not starting with CR goes to ValidateCFWS, which also allows
            // whitespace before a CRLF.
            if (input[0] == CR)
            {
                if (input[1] != LF)
                {
                    throw new Exception("Invalid FWS:LF expected after CR.");
                }

                for (int i = 2; i < input.Length; i++)
                {
                    if (!IsWSP(input[i]))
                    {
                        throw new Exception("Invalid FWS:syntax error.");
                    }
                }
            }
            else
            {
                ValidateCFWS(input);
            }
        }

        /// <summary>
        /// Checks a whole quoted string including its quotes: at least two characters, '"' at both
        /// ends, each inner character passing IsQstring, and each backslash followed by a
        /// quoted-pair character that is not the closing quote.
        /// </summary>
        private static void ValidateQString(string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                throw new Exception("Invalid QString:Should not be null.");
            }
            if (input.Length < 2)
            {
                throw new Exception("Invalid QString:Length longer than 1.");
            }
            if (!input.StartsWith("\"") || (!input.EndsWith("\"")))
            {
                throw new Exception("Invalid QString:syntax error.");
            }
            for (int i = 1; i < input.Length - 1; i++)
            {
                if (!IsQstring(input[i]))
                {
                    throw new Exception("Invalid QString:syntax error.");
                }

                if (input[i] == '\\')
                {
                    i++; //skip next char.
                    // A backslash right before the closing quote would escape it, so '"a\"' throws
                    // here.
                    if (i >= input.Length - 1 || (!IsQuotedPairContentChar(input[i])))
                    {
                        throw new Exception("Invalid QString:syntax error.");
                    }
                }
            }
        }

        /// <summary>
        /// Walks words separated by single dots with optional space or tab on either side of each
        /// dot; a word is a quoted string checked by ValidateQString or a run of atext. Example: 'a
        /// . "b c".d' passes as 'a', '.', '"b c"', '.', 'd'. Empty input throws.
        /// </summary>
        private static void ValidateObsLocalPart(string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                throw new Exception("Invalid ObsLocalPart:Should not be null.");
            }
            int start = 0;
            int tmp = 0;

            while (tmp < input.Length)
            {
                //check ValidateQString
                if (tmp < input.Length && input[tmp] == '\"')
                {
                    // start keeps the index of the opening quote for the Substring below.
                    start = tmp;
                    bool find = false;
                    do
                    {
                        tmp++;
                        if ((tmp >= input.Length))
                        {
                            break;
                        }
                        // A backslash skips the following character, so an escaped quote does not
                        // end the string.
                        if (input[tmp] == '\\')
                        {
                            tmp++;
                        }
                        else if (input[tmp] == '\"')
                        {
                            find = true;
                            break;
                        }
                    }
                    while (tmp < input.Length);
                    // An opening quote with no closing quote before the end throws.
                    if (!find)
                    {
                        throw new Exception("Invalid ObsLocalPart:syntax error.");
                    }
                    // The substring spans the opening to the closing quote inclusive, e.g. start 4
                    // and tmp 8 give five characters.
                    ValidateQString(input.Substring(start, tmp - start + 1));
                    // Steps past the closing quote before looking for whitespace or a dot.
                    tmp++;
                }
                else
                {
                    //atoms
                    while (tmp < input.Length && IsAText(input[tmp]))
                    {
                        tmp++;
                    }
                }

                //whsp
                while (tmp < input.Length && IsWSP(input[tmp]))
                {
                    tmp++;
                }

                if (tmp >= input.Length)
                {
                    break;
                }
                // Between words only whitespace and one '.' are allowed, so "a@b" throws at the
                // '@'.
                if (input[tmp] != '.')
                {
                    throw new Exception("Invalid ObsLocalPart:syntax error.");
                }
                tmp++;
                //whsp
                while (tmp < input.Length && IsWSP(input[tmp]))
                {
                    tmp++;
                }
            }
        }

        /// <summary>
        /// Same walk as ValidateObsLocalPart but words are atext only: "example . com" passes,
        /// while any character other than atext, space, tab or '.' throws; empty input passes.
        /// </summary>
        private static void ValidateObsDomain(string input)
        {
            int tmp = 0;
            do
            {
                //atoms
                while (tmp < input.Length && IsAText(input[tmp]))
                {
                    tmp++;
                }

                //whsp
                while (tmp < input.Length && IsWSP(input[tmp]))
                {
                    tmp++;
                }

                if (tmp >= input.Length)
                {
                    break;
                }
                // Any separator other than '.' after a word and its whitespace throws.
                if (input[tmp] != '.')
                {
                    throw new Exception("Invalid eObsDomain:syntax error.");
                }
                tmp++;
                //whsp
                while (tmp < input.Length && IsWSP(input[tmp]))
                {
                    tmp++;
                }
            }
            while (tmp <= input.Length);
        }

        /// <summary>
        /// Turns a phrase such as a display name or keyword into its displayed text. Outside quotes
        /// it gathers atext, whitespace and '.' into buf and, at each opening quote and at the end,
        /// appends EncodedWord.Parse's decoded output when that succeeds or the raw buffer
        /// otherwise. Inside quotes it drops the quote marks and backslashes, keeps space and tab,
        /// drops CR and LF, and checks whitespace with ValidateFWS before the next content.
        /// Example: '"Q. Public"' yields 'Q. Public'.
        /// </summary>
        private static string ParseExtendedPhrase(string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return string.Empty;
            }

            // Only space and tab are trimmed from the ends, so surrounding blanks never reach the
            // output; CR or LF at an end is left for the loop.
            string tmp = input.Trim(WSP);
            // True between an opening and closing '"'; an input ending with it still set throws
            // after the loop.
            bool inQuoted = false;
            // Set after a backslash inside quotes so the next character is taken literally.
            bool quotedPairFount = false;
            StringBuilder sbResult = new StringBuilder(tmp.Length);//result in unicode.
            // Whitespace seen inside quotes is also added here; this buffer is never cleared
            // within a call, so each ValidateFWS call checks all quoted whitespace gathered so
            // far.
            StringBuilder sbDelayedCfws = new StringBuilder(tmp.Length);
            StringBuilder buf = new StringBuilder(80);//may be normal word or mimeWord
            // Reset to Start at each opening quote.
            InsideQuoted insideQuotedSt = InsideQuoted.Start;

            for (int i = 0; i < tmp.Length; i++)
            {
                char c = tmp[i];
                //quoted string.
                if (inQuoted) //Start process inside quoted string.
                {

                    switch (insideQuotedSt)
                    {
                        case InsideQuoted.Start: //initial state of quoted string.
                            // Space and tab go to the output straight away while CR and LF are
                            // dropped, so a folded "\r\n " becomes a single space.
                            if (IsCFWS(c))//cfws appended to sbDelayedCfws,
                                          //only appended to sbResult until a fcontent followed.
                            {
                                insideQuotedSt = InsideQuoted.FWS;
                                sbDelayedCfws.Append(c);
                                if (!IsCRLF(c))
                                {
                                    sbResult.Append(c);
                                }
                            }
                            else if (IsQtext(c))
                            {
                                insideQuotedSt = InsideQuoted.Content;
                                sbResult.Append(c);
                            }
                            else if (c == '\\')
                            {
                                // The backslash itself is not appended; the Content state appends
                                // the next character.
                                quotedPairFount = true;
                                insideQuotedSt = InsideQuoted.Content;

                            }
                            else if (c == '"')
                            {
                                // A quote right after the opening one closes an empty quoted
                                // string that adds nothing to the result.
                                if (inQuoted)
                                {
                                    inQuoted = false;
                                    continue;
                                }
                            }
                            else
                            {
                                // Reached only by NUL or a non-ASCII character, since every other
                                // ASCII character is handled above.
                                throw new Exception("Invalid character in qcontent");
                            }
                            break;
                        case InsideQuoted.FWS:
                            if (IsQtext(c)) //fwsp + content.
                            {
                                insideQuotedSt = InsideQuoted.Content;
                                // Whitespace is validated only once content follows, so a bare CR
                                // inside quotes, as in '"a\rb"', throws here.
                                ValidateFWS(sbDelayedCfws.ToString());
                                sbResult.Append(c);
                            }
                            else if (c == '\\')
                            {
                                quotedPairFount = true;
                                insideQuotedSt = InsideQuoted.Content;
                                ValidateFWS(sbDelayedCfws.ToString());
                            }
                            else if (IsCFWS(c))
                            {
                                sbDelayedCfws.Append(c);
                                if (!IsCRLF(c))
                                {
                                    sbResult.Append(c);
                                }
                            }
                            else if (c == '"')
                            {
                                // A closing quote after whitespace also validates it; the space
                                // was already appended, so '"a "' yields 'a '.
                                inQuoted = false;
                                ValidateFWS(sbDelayedCfws.ToString());
                            }
                            else
                            {
                                throw new Exception("Invalid character in qcontent");
                            }
                            break;
                        case InsideQuoted.Content:
                            if (quotedPairFount) //Previous char is '\'
                            {
                                // Only a non-ASCII character fails this test, and it is then
                                // dropped together with the backslash.
                                if (IsQuotedPairContentChar(c)) //append \
                                {
                                    sbResult.Append(c);
                                }

                                quotedPairFount = false; //reset regardless of the content of the quoted pair.
                            }
                            else
                            {
                                // The sub-state is left as is; the next opening quote resets it to
                                // Start.
                                if (c == '"') //close quote
                                {
                                    inQuoted = false;
                                }
                                else if (c == '\\') //found quoted-pair 
                                {
                                    quotedPairFount = true;
                                }
                                else if (IsQtext(c))//is qtext, append it
                                {
                                    sbResult.Append(c);
                                }
                                else if (IsCFWS(c))//cfws appended to sbDelayedCfws,
                                                   //only appended to sbResult until a fcontent followed.
                                {
                                    insideQuotedSt = InsideQuoted.FWS;
                                    sbDelayedCfws.Append(c);
                                    if (!IsCRLF(c))
                                    {
                                        sbResult.Append(c);
                                    }
                                }
                                else
                                {
                                    throw new Exception("Invalid character in qcontent");
                                }
                            }
                            break;
                    }
                    continue;
                }
                // outside quoted string.
                if (c == '"')//start a quoted string
                {
                    string keywordInBuffer = buf.ToString();
                    string mimeWordDecoded;
                    // When EncodedWord.Parse fails the raw text is appended unchanged, so plain
                    // words pass through as written.
                    if (EncodedWord.Parse(keywordInBuffer, out mimeWordDecoded))//is mime word
                    {
                        sbResult.Append(mimeWordDecoded);
                    }
                    else
                    {
                        sbResult.Append(keywordInBuffer);
                    }
                    // Cleared so the text before this quote is not appended twice.
                    buf.Clear();
                    inQuoted = true;
                    insideQuotedSt = InsideQuoted.Start;
                }
                else
                {
                    // Outside quotes only atext, whitespace and '.' are accepted; '<', '@', ',' or
                    // a non-ASCII letter throw, so non-ASCII text in an unquoted phrase is
                    // rejected.
                    if (IsAText(c) || IsCFWS(c) || c == '.')
                    {
                        buf.Append(c);
                    }
                    else
                    {
                        throw new Exception(string.Format("Has invalid char {0} in atom.", c));
                    }

                }
            }
            // A quoted string left open at the end of the phrase throws.
            if (inQuoted)
            {
                throw new Exception("Syntax error in qutoed-string: closed '\"' not found.");
            }
            // Trailing unquoted text goes through the same decode attempt as text before an
            // opening quote.
            string lastInBuf = buf.ToString();
            if (!string.IsNullOrEmpty(lastInBuf))
            {
                string mimeWordDecoded;
                if (EncodedWord.Parse(lastInBuf, out mimeWordDecoded))//is mime word
                {
                    sbResult.Append(mimeWordDecoded);
                }
                else
                {
                    sbResult.Append(lastInBuf);
                }
            }
            return sbResult.ToString();
        }

        /// <summary>
        /// Remove comment in email header fields.
        /// </summary>
        /// <param name="input">String to be removed comments.</param>
        /// <param name="replaceBySpace">Replace comments by space if true,
        ///remove comments if is false.</param>
        /// <returns>String with comments removed.</returns>
        public static string RemoveComments(string input, bool replaceBySpace = false)
        {
            // Null or empty input yields an empty string. Otherwise the input is copied while '('
            // ... ')' comments, nested to any depth, are skipped; quoted strings and [...] are
            // copied whole. Example: "a (x (y) z) b" gives "a   b" with replaceBySpace and "a  b"
            // without it.
            if (string.IsNullOrEmpty(input))
            {
                return string.Empty;
            }
            StringBuilder sbResult = new StringBuilder(input.Length);
            // Holds the index of each open '('; only the number of entries is used, one per
            // nesting level.
            Stack<int> parenthesesCount = new Stack<int>(4);
            // Set by a backslash inside a comment so an escaped ')' or '(' does not change the
            // nesting.
            bool escaped = false;
            // Set by a backslash inside a quoted string so an escaped '"' does not end it.
            bool quotedPairFound = false;
            CommentParseState state = CommentParseState.Start;
            int idx = 0;
            while (idx < input.Length)
            {
                char ch = input[idx];
                switch (state)
                {
                    // Start differs from Normal only in how a plain character is handled: it
                    // switches to Normal without advancing, so Normal copies that character.
                    case CommentParseState.Start:
                        if (ch == '(')
                        {
                            parenthesesCount.Push(idx);
                            idx++;
                            state = CommentParseState.Comment;
                        }
                        else if (ch == '"')
                        {
                            sbResult.Append(ch);
                            idx++;
                            state = CommentParseState.Quoted;
                        }
                        else if (ch == '[')
                        {
                            sbResult.Append(ch);
                            idx++;
                            state = CommentParseState.DomainLiteral;
                        }
                        else
                        {
                            state = CommentParseState.Normal;
                        }
                        break;
                    case CommentParseState.Normal:
                        if (ch == '(')
                        {
                            parenthesesCount.Push(idx);
                            state = CommentParseState.Comment;
                            idx++;
                        }
                        else if (ch == '"')
                        {
                            sbResult.Append(ch);
                            idx++;
                            state = CommentParseState.Quoted;
                        }
                        else if (ch == '[')
                        {
                            sbResult.Append(ch);
                            idx++;
                            state = CommentParseState.DomainLiteral;
                        }
                        else
                        {
                            // Plain text is copied, including a ')' that appears outside any
                            // comment.
                            sbResult.Append(ch);
                            idx++;
                        }
                        break;
                    // Copies everything up to the matching '"'; a backslash makes the next
                    // character literal, so '\"' does not close the string.
                    case CommentParseState.Quoted:
                        sbResult.Append(ch);
                        idx++;
                        if (quotedPairFound)
                        {
                            quotedPairFound = false;
                        }
                        else if (ch == '\\')
                        {
                            quotedPairFound = true;
                        }
                        else if (ch == '"')
                        {
                            state = CommentParseState.Normal;
                        }
                        break;
                    // Copied verbatim until the first ']'; there is no escape handling inside
                    // brackets.
                    case CommentParseState.DomainLiteral:
                        sbResult.Append(ch);
                        idx++;
                        if (ch == ']')
                        {
                            state = CommentParseState.Normal;
                        }
                        break;
                    // Comment text is dropped; only the outermost ')' ends the comment and, with
                    // replaceBySpace, leaves one space in its place.
                    case CommentParseState.Comment:
                        if (escaped)
                        {
                            idx++;
                            escaped = false;
                        }
                        else if (ch == ')')
                        {
                            if (parenthesesCount.Count > 0)
                            {
                                parenthesesCount.Pop();
                                if (parenthesesCount.Count == 0)
                                {
                                    // One space per whole comment, however deeply nested, keeps
                                    // the words on either side apart.
                                    if (replaceBySpace)
                                    {
                                        sbResult.Append(SP);
                                    }
                                    idx++;
                                    state = CommentParseState.Normal;
                                }
                                else
                                {
                                    idx++;
                                }
                            }
                            else
                            {
                                throw new Exception("Syntax error in comment: Extra ')' found.");
                            }
                        }
                        else if (ch == '(') //Found no-paired parentheses, should skip one,
                                            //and handle the second with the same way.
                        {
                            parenthesesCount.Push(idx);
                            idx++; //Add error tolerant here.
                        }
                        else if (ch == '\\')
                        {
                            escaped = true;
                            idx++;
                        }
                        else
                        {
                            idx++;
                        }
                        break;
                }
            }
            // An unclosed comment runs to the end of the input and is dropped without error,
            // adding one space if replaceBySpace; an unclosed quoted string or domain literal
            // throws.
            if (state == CommentParseState.Comment)
            {
                if (replaceBySpace)
                {
                    sbResult.Append(SP);
                }
                return sbResult.ToString();
            }
            else if (state == CommentParseState.Quoted)
            {
                throw new Exception("Syntax error: closed '\"' not found.");
            }
            else if (state == CommentParseState.DomainLiteral)
            {
                throw new Exception("Syntax error: closed ']' not found.");
            }
            else
            {
                return sbResult.ToString();
            }
        }

        public static DateTimeOffset ParseDateTime(string input)
        {
            // Comments become a space so fields stay apart: "12:00(x)+0000" turns into "12:00
            // +0000", whereas "12:00+0000" would throw in the Minute state.
            input = RemoveComments(input, true);
            // One builder per field; InterpretDateTime checks their lengths and converts them.
            StringBuilder sbDayOfWeek = new StringBuilder(3);
            StringBuilder sbDay = new StringBuilder(2);
            StringBuilder sbMonth = new StringBuilder(3);
            StringBuilder sbYear = new StringBuilder(4);
            StringBuilder sbHour = new StringBuilder(2);
            StringBuilder sbMinute = new StringBuilder(2);
            StringBuilder sbSecond = new StringBuilder(2);
            StringBuilder sbZone = new StringBuilder(5);

            // Each step either consumes one character or switches state without consuming it, so
            // the new state looks at the same character again.
            DateTimeState state = DateTimeState.Start;
            int idx = 0;
            while (idx < input.Length)
            {
                char c = input[idx];
                switch (state)
                {
                    case DateTimeState.Start:
                        // Leading whitespace is skipped; a letter means a day name comes first, a
                        // digit means it is absent.
                        if (IsWSP(c))
                        {
                            idx++;
                        }
                        else if (IsAlpha(c))
                        {
                            state = DateTimeState.DayOfWeek;
                        }
                        else if (IsDigit(c))
                        {
                            state = DateTimeState.Day;
                        }
                        else
                        {
                            throw new Exception("Syntax error.");
                        }
                        break;
                    case DateTimeState.DayOfWeek:
                        // Letters up to ',' are gathered; whitespace before the comma, as in "Tue
                        // ,", throws.
                        if (c == ',')
                        {
                            idx++;
                            state = DateTimeState.BeforeDay;
                        }
                        else if (IsAlpha(c))
                        {
                            sbDayOfWeek.Append(c);
                            idx++;
                        }
                        else
                        {
                            throw new Exception("Parsing day-of-week error.");
                        }
                        break;
                    case DateTimeState.BeforeDay:
                        // Whitespace after the comma is optional, so "Tue,1 Jul" is accepted.
                        if (IsDigit(c))
                        {
                            state = DateTimeState.Day;
                        }
                        else if (IsWSP(c))
                        {
                            idx++;
                        }
                        else
                        {
                            throw new Exception("Parsing day error");
                        }
                        break;
                    case DateTimeState.Day:
                        // Digits gather until whitespace; the day must be followed by whitespace,
                        // so "1-Jul" throws.
                        if (IsDigit(c))
                        {
                            sbDay.Append(c);
                            idx++;
                        }
                        else if (IsWSP(c))
                        {
                            idx++;
                            state = DateTimeState.AfterDay;
                        }
                        else
                        {
                            throw new Exception("Parsing day error.");
                        }
                        break;
                    case DateTimeState.AfterDay:
                        if (IsAlpha(c))
                        {
                            state = DateTimeState.Month;
                        }
                        else if (IsWSP(c))
                        {
                            idx++;
                        }
                        else
                        {
                            throw new Exception("Parsing day error.");
                        }
                        break;
                    case DateTimeState.Month:
                        // Letters gather until whitespace; "Jul2003" with no space throws once a
                        // digit appears.
                        if (IsAlpha(c))
                        {
                            sbMonth.Append(c);
                            idx++;
                        }
                        else if (IsWSP(c))
                        {
                            idx++;
                            state = DateTimeState.BeforeYear;
                        }
                        else
                        {
                            throw new Exception("Parsing month error.");
                        }
                        break;
                    case DateTimeState.BeforeYear:
                        if (IsDigit(c))
                        {
                            state = DateTimeState.Year;
                        }
                        else if (IsWSP(c))
                        {
                            idx++;
                        }
                        else
                        {
                            throw new Exception("Parsing year error.");
                        }
                        break;
                    case DateTimeState.Year:
                        // Year digits gather until whitespace; the year's length decides the
                        // obsolete-year handling in InterpretDateTime.
                        if (IsDigit(c))
                        {
                            sbYear.Append(c);
                            idx++;
                        }
                        else if (IsWSP(c))
                        {
                            idx++;
                            state = DateTimeState.AfterYear;
                        }
                        else
                        {
                            throw new Exception("Parsing year error.");
                        }
                        break;
                    case DateTimeState.AfterYear:
                        if (IsDigit(c))
                        {
                            state = DateTimeState.Hour;
                        }
                        else if (IsWSP(c))
                        {
                            idx++;
                        }
                        else
                        {
                            throw new Exception("Parsing year error.");
                        }
                        break;
                    case DateTimeState.Hour:
                        // Hour ends at ':' with no whitespace allowed before it, so "10 :52"
                        // throws.
                        if (IsDigit(c))
                        {
                            sbHour.Append(c);
                            idx++;
                        }
                        else if (c == ':')
                        {
                            idx++;
                            state = DateTimeState.Minute;
                        }
                        else
                        {
                            throw new Exception("Parsing hour error.");
                        }
                        break;
                    case DateTimeState.Minute:
                        // After the minutes either ':' starts the seconds or whitespace goes
                        // straight to the zone, which makes seconds optional.
                        if (IsDigit(c))
                        {
                            sbMinute.Append(c);
                            idx++;
                        }
                        else if (c == ':')
                        {
                            idx++;
                            state = DateTimeState.Second;
                        }
                        else if (IsWSP(c))
                        {
                            idx++;
                            state = DateTimeState.BeforeZone;
                        }
                        else
                        {
                            throw new Exception("Parsing minute error.");
                        }
                        break;
                    case DateTimeState.Second:
                        if (IsDigit(c))
                        {
                            sbSecond.Append(c);
                            idx++;
                        }
                        else if (IsWSP(c))
                        {
                            idx++;
                            state = DateTimeState.BeforeZone;
                        }
                        else
                        {
                            throw new Exception("Parsing second error.");
                        }
                        break;
                    case DateTimeState.BeforeZone:
                        // The zone must start with a sign or a letter; a bare digit such as "0200"
                        // throws.
                        if (c == '+' || c == '-' || IsAlpha(c))
                        {
                            state = DateTimeState.Zone;
                        }
                        else if (IsWSP(c))
                        {
                            idx++;
                        }
                        else
                        {
                            throw new Exception("Parsing zone error.");
                        }
                        break;
                    case DateTimeState.Zone:
                        // Zone characters are gathered loosely here; InterpretDateTime and
                        // ExtractTimeZone enforce their form.
                        if (c == '+' || c == '-' || IsDigit(c) || IsAlpha(c))
                        {
                            sbZone.Append(c);
                            idx++;
                        }
                        else if (IsWSP(c))
                        {
                            idx++;
                            state = DateTimeState.End;
                        }
                        else
                        {
                            throw new Exception("Parsing zone error.");
                        }
                        break;
                    case DateTimeState.End:
                        // The first character after the whitespace that ends the zone stops the
                        // scan, so whatever follows, such as the 'x' in "+0000 x", is not
                        // inspected.
                        return InterpretDateTime(sbDayOfWeek, sbDay, sbMonth, sbYear, sbHour, sbMinute, sbSecond, sbZone);
                }
            }
            // The input may end inside the zone or after its trailing whitespace; ending earlier,
            // e.g. right after the minutes, throws.
            if (state == DateTimeState.End || state == DateTimeState.Zone)
            {
                return InterpretDateTime(sbDayOfWeek, sbDay, sbMonth, sbYear, sbHour, sbMinute, sbSecond, sbZone);
            }
            throw new Exception("Parsing date-time error.");
        }

        /// <summary>
        ///  Try parse date given by input to UTC time.
        /// </summary>
        /// <param name="input"></param>
        /// <param name="output"></param>
        /// <returns></returns>
        public static bool TryParseDateTime(string input, out DateTime output)
        {
            // Converts to UTC through UtcDateTime, so "... 10:00 +0200" gives 08:00.
            try
            {
                output = ParseDateTime(input).UtcDateTime;
                return true;
            }
            catch
            {
                // Any exception from ParseDateTime, including ones from int.Parse or the
                // DateTimeOffset constructor, becomes false.
                output = DateTime.MinValue;
                return false;
            }
        }

        /// <summary>
        /// Checks field lengths, converts them to numbers and builds the DateTimeOffset: day one or
        /// two digits, month exactly three letters, year at least two digits, hour and minute
        /// exactly two, seconds absent or two, zone present. Out-of-range values such as 31
        /// February or hour 25 are left to the DateTimeOffset constructor, which throws for them.
        /// </summary>
        private static DateTimeOffset InterpretDateTime(
            StringBuilder sbDayOfWeek,
            StringBuilder sbDay,
            StringBuilder sbMonth,
            StringBuilder sbYear,
            StringBuilder sbHour,
            StringBuilder sbMinute,
            StringBuilder sbSecond,
            StringBuilder sbZone)
        {
            string dayOfWeek = sbDayOfWeek.ToString();
            string day = sbDay.ToString();
            string month = sbMonth.ToString();
            string year = sbYear.ToString();
            string hour = sbHour.ToString();
            string minute = sbMinute.ToString();
            string second = sbSecond.ToString();
            string zone = sbZone.ToString();

            if (string.IsNullOrEmpty(day) || day.Length > 2)
            {
                throw new Exception("Day char invalid.");
            }
            if (string.IsNullOrEmpty(month) || month.Length != 3)
            {
                throw new Exception("Month char invalid");
            }
            // Years of any length from two digits up are accepted here; a run too long for an int
            // makes int.Parse throw.
            if (string.IsNullOrEmpty(year) || year.Length < 2)
            {
                throw new Exception("Year char invalid.");
            }
            if (string.IsNullOrEmpty(hour) || hour.Length != 2)
            {
                throw new Exception("Hour char invalid.");
            }
            if (string.IsNullOrEmpty(minute) || minute.Length != 2)
            {
                throw new Exception("Minute char invalid.");
            }
            if (!string.IsNullOrEmpty(second) && second.Length != 2)
            {
                throw new Exception("Second char invalid.");
            }
            if (string.IsNullOrEmpty(zone))
            {
                throw new Exception("Zone char invalid.");
            }
            // A zone not starting with a sign must be all letters, e.g. "GMT"; signed zones are
            // checked in ExtractTimeZone.
            if (zone[0] != '+' && zone[0] != '-')
            {
                foreach (char c in zone)
                {
                    if (!IsAlpha(c))
                    {
                        throw new Exception("Zone char invalid.");
                    }
                }
            }

            // The day holds only one or two digits, so parsing cannot fail.
            int intDay = int.Parse(day);
            int intMonth;
            // The three letters must name a month in MonthLookupTable, e.g. "Foo" throws.
            if (!MonthLookupTable.TryGetValue(month, out intMonth))
            {
                throw new Exception("Month string invalid.");
            }

            int intYear = int.Parse(year);
            //handle obs-year
            if (year.Length == 2)
            {
                // Two-digit years pivot at 50: "49" becomes 2049 and "50" becomes 1950;
                // three-digit years add 1900, so "103" becomes 2003.
                if (intYear >= 0 && intYear <= 49)
                {
                    intYear += 2000;
                }
                else if (intYear >= 50 && intYear <= 99)
                {
                    intYear += 1900;
                }
            }
            else if (year.Length == 3)
            {
                intYear += 1900;
            }
            // Only four-or-more-digit years can end up below 1900, e.g. "1899" throws, because
            // two- and three-digit years are at least 1900 after the step above.
            if (intYear < 1900)
            {

                throw new Exception("Year is earlier than 1900.");
            }

            int intHour = int.Parse(hour);
            int intMinute = int.Parse(minute);
            // Seconds default to 0 when absent.
            int intSecond = string.IsNullOrEmpty(second) ? 0 : int.Parse(second);

            TimeSpan timeZone = ExtractTimeZone(zone);

            // The DateTimeOffset constructor also requires the offset in whole minutes and within
            // 14 hours either way.
            return new DateTimeOffset(intYear, intMonth, intDay, intHour, intMinute, intSecond, timeZone);
        }

        /// <summary>
        /// Turns "+hhmm", "-hhmm" or a named zone into an offset; zoneStr is non-empty here because
        /// InterpretDateTime checked it.
        /// </summary>
        private static TimeSpan ExtractTimeZone(string zoneStr)
        {
            char first = zoneStr[0];
            if (first == '+' || first == '-')
            {
                // Signed zones must be exactly five characters; non-digits after the sign make
                // int.Parse throw.
                if (zoneStr.Length != 5)
                {
                    throw new Exception("Zone char invalid.");
                }
                string h = zoneStr.Substring(1, 2);
                string m = zoneStr.Substring(3, 2);
                int intHour = int.Parse(h);
                int intMinute = int.Parse(m);
                if (intMinute < 0 || intMinute > 59)
                {
                    throw new Exception("Zone minute out of range.");
                }
                // The sign applies to both parts so the span points one way: "+0530" gives 5:30
                // and "-0130" gives -1:30; hours above 14 are rejected later by the DateTimeOffset
                // constructor.
                if (first == '+')
                {
                    return new TimeSpan(intHour, intMinute, 0);
                }
                else
                {
                    return new TimeSpan(-intHour, -intMinute, 0);
                }
            }
            else //Obsolete Timezones
            {
                // Named zones compare case-insensitively; UT and GMT give zero, each daylight zone
                // is one hour east of its standard zone (EST -5, EDT -4), and any other name such
                // as "CET" throws.
                if (string.Equals(zoneStr, "UT", StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(zoneStr, "GMT", StringComparison.OrdinalIgnoreCase))
                {
                    return new TimeSpan(0, 0, 0);
                }
                if (string.Equals(zoneStr, "EDT", StringComparison.OrdinalIgnoreCase))
                {
                    return new TimeSpan(-4, 0, 0);
                }
                if (string.Equals(zoneStr, "EST", StringComparison.OrdinalIgnoreCase))
                {
                    return new TimeSpan(-5, 0, 0);
                }
                if (string.Equals(zoneStr, "CDT", StringComparison.OrdinalIgnoreCase))
                {
                    return new TimeSpan(-5, 0, 0);
                }
                if (string.Equals(zoneStr, "CST", StringComparison.OrdinalIgnoreCase))
                {
                    return new TimeSpan(-6, 0, 0);
                }
                if (string.Equals(zoneStr, "MDT", StringComparison.OrdinalIgnoreCase))
                {
                    return new TimeSpan(-6, 0, 0);
                }
                if (string.Equals(zoneStr, "MST", StringComparison.OrdinalIgnoreCase))
                {
                    return new TimeSpan(-7, 0, 0);
                }
                if (string.Equals(zoneStr, "PDT", StringComparison.OrdinalIgnoreCase))
                {
                    return new TimeSpan(-7, 0, 0);
                }
                if (string.Equals(zoneStr, "PST", StringComparison.OrdinalIgnoreCase))
                {
                    return new TimeSpan(-8, 0, 0);
                }
                throw new Exception("Zone char invalid.");
            }
        }
        /// <summary>
        /// Try parse a mailboxlist.
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static List<MailBox> ParseMailboxList(string input)
        {
            input = RemoveComments(input, true);
            List<MailBox> result = new List<MailBox>();
            // Whitespace-only or comment-only input yields an empty list rather than an error.
            if (string.IsNullOrWhiteSpace(input))
            {
                // empty list is fine
                return result;
            }
            StringBuilder sbFromDisplayName = new StringBuilder(16);
            StringBuilder sbLocalPart = new StringBuilder(16);//without '@'
            StringBuilder sbDomain = new StringBuilder(16);
            StringBuilder sbObsRoute = new StringBuilder(16);
            // Receives the display name only once '<' confirms that the buffered text is one.
            StringBuilder sbParseDisplayName = new StringBuilder(16);

            // Shared by the quoted display-name and quoted local-part states; reset at each new
            // entry.
            bool quotedPairFound = false;
            // Set when '<' is seen; '>' is accepted only while it is set, and an entry ending
            // without its '>' throws.
            bool angleBracket = false;

            MailboxParseState st = MailboxParseState.StartOne;
            int i = 0;
            while (i < input.Length)
            {
                char c = input[i];

                switch (st)
                {
                    case MailboxParseState.StartOne:
                        if (IsWSP(c))
                        {
                            i++;
                        }
                        else if (c == '"')
                        {
                            sbFromDisplayName.Append(c);
                            i++;
                            st = MailboxParseState.UncertainQuoted;
                        }
                        else if (c == ',')
                        {
                            // A ',' here means an empty entry; EndOne adds nothing because its
                            // local part and domain are empty.
                            st = MailboxParseState.EndOne;
                        }
                        else if (IsVChar(c))
                        {
                            // The character is not consumed, so Uncertain buffers it.
                            st = MailboxParseState.Uncertain;
                            //no move
                        }
                        else
                        {
                            throw new Exception("Syntax error in mailbox");
                        }
                        break;
                    case MailboxParseState.UncertainQuoted:
                        // Quote marks and backslashes are kept in the buffer so the later phrase
                        // or local-part checks see the original quoted text.
                        if (quotedPairFound)
                        {
                            sbFromDisplayName.Append(c);
                            quotedPairFound = false;
                            i++;
                        }
                        else if (c == '\\')
                        {
                            sbFromDisplayName.Append(c);
                            quotedPairFound = true;
                            i++;
                        }
                        else if (c == '"')
                        {
                            sbFromDisplayName.Append(c);
                            i++;
                            st = MailboxParseState.UncertainQuotedEnd;
                        }
                        else
                        {
                            sbFromDisplayName.Append(c);
                            i++;
                        }
                        break;
                    case MailboxParseState.UncertainQuotedEnd:
                        if (c == '<') //means the display-name quoted end
                        {
                            //close display name
                            sbParseDisplayName.Append(sbFromDisplayName.ToString());
                            angleBracket = true;
                            i++;
                            st = MailboxParseState.AngleBracketStart;
                        }
                        else if (c == '@') // merge quoted-string and 
                                           // ObsLocalPart to local-part
                        {
                            // '"john doe"@x' takes the whole quoted text as the local part;
                            // ConstructMailBox accepts it because it starts and ends with a quote.
                            sbLocalPart.Append(sbFromDisplayName.ToString());
                            i++;
                            st = MailboxParseState.DomainPart;
                        }
                        else if (c == '"')
                        {
                            sbFromDisplayName.Append(c);
                            i++;
                            st = MailboxParseState.UncertainQuoted;
                        }
                        else if (IsWSP(c))
                        {
                            sbFromDisplayName.Append(c);
                            i++;
                        }
                        else
                        {
                            //Not display name
                            sbFromDisplayName.Append(c);
                            i++;
                            st = MailboxParseState.Uncertain;
                        }
                        break;
                    case MailboxParseState.Uncertain:
                        // Unquoted text, spaces included, waits here: "John Smith <j@x>" makes
                        // "John Smith " the display name, while "john@x" makes "john" the local
                        // part.
                        if (c == '<') // close display name
                        {
                            sbParseDisplayName.Append(sbFromDisplayName.ToString());
                            angleBracket = true;
                            i++;
                            st = MailboxParseState.AngleBracketStart;
                        }
                        else if (c == '@') //Merge ObsLocalPart and display name to local-part
                        {
                            sbLocalPart.Append(sbFromDisplayName.ToString());
                            i++;
                            st = MailboxParseState.DomainPart;

                        }
                        else if (c == '"') //display name started
                        {
                            sbFromDisplayName.Append(c);
                            i++;
                            st = MailboxParseState.UncertainQuoted;
                        }

                        else if (IsVChar(c) || IsWSP(c))
                        {
                            sbFromDisplayName.Append(c);
                            i++;
                        }
                        else
                        {
                            throw new Exception("Syntax error in mail box.");
                        }
                        break;
                    case MailboxParseState.AngleBracketStart:
                        //strictly follow rfc5322, obs-route is not allowed here,although
                        //includes old RFC0822.
                        //but this method is compatible with RFC0822
                        if (IsWSP(c))
                        {
                            i++;
                        }
                        else if (c == ',' || c == '@')
                        {
                            sbObsRoute.Append(c);
                            i++;
                            st = MailboxParseState.ObsRoute;
                        }
                        else
                        {
                            st = MailboxParseState.LocalPart;
                        }
                        break;
                    case MailboxParseState.ObsRoute:
                        // A '[' switches to ObsRouteDomain so that ':' or ',' inside brackets does
                        // not end the route.
                        if (c == '[')
                        {
                            sbObsRoute.Append(c);
                            i++;
                            st = MailboxParseState.ObsRouteDomain;
                        }
                        else if (c == ':')
                        {
                            //drop sbObsRoute
                            i++;
                            st = MailboxParseState.LocalPart;
                        }
                        else
                        {
                            sbObsRoute.Append(c);
                            i++;
                        }
                        break;
                    case MailboxParseState.ObsRouteDomain:
                        if (c == ']')
                        {
                            sbObsRoute.Append(c);
                            i++;
                            st = MailboxParseState.ObsRoute;
                        }
                        else
                        {
                            sbObsRoute.Append(c);
                            i++;
                        }
                        break;

                    case MailboxParseState.LocalPart:
                        // Unquoted characters, spaces included, gather until '@'; ValidateDotAtom
                        // checks them later, so a space inside the local part throws there.
                        if (c == '"')
                        {
                            sbLocalPart.Append(c);
                            i++;
                            st = MailboxParseState.LocalQuoted;
                        }
                        else if (c == '@')
                        {
                            i++;
                            st = MailboxParseState.DomainPart;
                        }
                        else if (IsVChar(c) || IsWSP(c))
                        {
                            sbLocalPart.Append(c);
                            i++;
                        }
                        else
                        {
                            throw new Exception("Syntax error in mail box.");
                        }
                        break;
                    case MailboxParseState.LocalQuoted:
                        // A backslash and the character after it are both kept in the local part.
                        if (quotedPairFound)
                        {
                            sbLocalPart.Append(c);
                            quotedPairFound = false;
                            i++;
                        }
                        else
                        {
                            if (c == '\\')
                            {
                                sbLocalPart.Append(c);
                                quotedPairFound = true;
                                i++;
                            }
                            else if (c == DQUOTE) //close quoted-string.
                            {
                                sbLocalPart.Append(c);
                                i++;
                                st = MailboxParseState.LocalQuotedEnd;
                            }
                            else
                            {
                                sbLocalPart.Append(c);
                                i++;
                            }
                        }
                        break;
                    case MailboxParseState.LocalQuotedEnd:
                        // Only whitespace may sit between the closing quote and '@', so '"a".b@x'
                        // throws at the '.'.
                        if (c == '@')
                        {
                            i++;
                            st = MailboxParseState.DomainPart;
                        }
                        else if (IsWSP(c))
                        {
                            i++;
                        }
                        else
                        {
                            throw new Exception("Syntax error in mail box.");
                        }
                        break;
                    case MailboxParseState.DomainPart:
                        // A '[' opens a literal only if nothing but whitespace was gathered before
                        // it, so "x[1]" throws.
                        if (c == '[')
                        {
                            if (sbDomain.ToString().Trim().Length == 0)
                            {
                                sbDomain.Append(c);
                                i++;
                                st = MailboxParseState.DomainLiteral;
                            }
                            else
                            {
                                throw new Exception("Syntax error in mail box.");
                            }
                        }
                        else if (c == ',')
                        {
                            //don't move
                            st = MailboxParseState.EndOne;
                        }
                        else if (c == '>')
                        {
                            // A '>' without an earlier '<' throws.
                            if (angleBracket)
                            {
                                i++;
                                st = MailboxParseState.AfterDomain;
                            }
                            else
                            {
                                throw new Exception("Syntax error in mail box.");
                            }
                        }
                        else if (IsVChar(c) || IsWSP(c))
                        {
                            sbDomain.Append(c);
                            i++;
                        }
                        else
                        {
                            throw new Exception("Syntax error in mail box.");
                        }
                        break;
                    case MailboxParseState.DomainLiteral:
                        // Only dtext, space and tab may stand inside the brackets; a backslash is
                        // not dtext and throws here.
                        if (c == ']')
                        {
                            sbDomain.Append(c);
                            i++;
                            st = MailboxParseState.DomainLiteralEnd;
                        }
                        else if (IsDText(c) || IsWSP(c))
                        {
                            sbDomain.Append(c);
                            i++;
                        }
                        else
                        {
                            throw new Exception("Syntax error in mail box.");
                        }
                        break;
                    case MailboxParseState.DomainLiteralEnd:
                        // After ']' only whitespace, the closing '>' or a ',' may follow.
                        if (c == ',')
                        {
                            st = MailboxParseState.EndOne;
                        }
                        else if (c == '>')
                        {
                            if (angleBracket)
                            {
                                i++;
                                st = MailboxParseState.AfterDomain;
                            }
                            else
                            {
                                throw new Exception("Syntax error in mail box.");
                            }
                        }
                        else if (IsWSP(c))
                        {
                            i++;
                        }
                        else
                        {
                            throw new Exception("Syntax error in mail box.");
                        }
                        break;
                    case MailboxParseState.AfterDomain:
                        // After '>' only whitespace and ',' are allowed, so "<a@x> b" throws.
                        if (c == ',')
                        {
                            st = MailboxParseState.EndOne;
                        }
                        else if (IsWSP(c))
                        {
                            i++;
                        }
                        else
                        {
                            throw new Exception("Syntax error in mail box.");
                        }
                        break;
                    case MailboxParseState.EndOne:
                        // Entries missing a local part or domain, such as the empty slot in "a@x,
                        // ,b@y", are dropped without error.
                        if (!string.IsNullOrWhiteSpace(sbLocalPart.ToString()) &&
                            !string.IsNullOrWhiteSpace(sbDomain.ToString()))
                        {
                            MailBox box = ConstructMailBox(
                                sbParseDisplayName,
                                sbLocalPart,
                                sbDomain,
                                sbObsRoute
                                );
                            result.Add(box);
                        }
                        //Reset state after one completed.
                        sbFromDisplayName.Clear();
                        // The per-entry buffers and flags are cleared and i++ steps over the ','
                        // that led here.
                        sbParseDisplayName.Clear();
                        sbLocalPart.Clear();
                        sbDomain.Clear();
                        quotedPairFound = false;
                        angleBracket = false;
                        i++;
                        st = MailboxParseState.StartOne;
                        break;
                }
            }
            // The input must end inside or just after a domain; ending in a local part, in quotes,
            // or right after a ',' throws, so "a@x," is an error.
            switch (st)
            {
                case MailboxParseState.DomainPart:
                case MailboxParseState.DomainLiteralEnd:
                case MailboxParseState.AfterDomain:
                    break;
                default:
                    throw new Exception("Syntax error in mail box.");
            }

            // An entry that opened '<' must have passed its '>' into AfterDomain, so "Joe <j@x"
            // throws.
            if (angleBracket)
            {
                if (st == MailboxParseState.DomainPart ||
                    st == MailboxParseState.DomainLiteralEnd)
                {
                    throw new Exception("Syntax error in mail box.");
                }
            }

            //make sure last char is handled properly
            MailBox mailBox = ConstructMailBox(
                sbParseDisplayName,
                sbLocalPart,
                sbDomain,
                sbObsRoute
            );
            result.Add(mailBox);
            return result;
        }

        /// <summary>
        /// Turns the buffered pieces into a MailBox: the display name goes through
        /// ParseExtendedPhrase, the local part must be a quoted string or a dot-atom, and the
        /// domain a domain literal or a dot-atom, each trimmed of space and tab first; any failure
        /// throws and the route text is passed on as is.
        /// </summary>
        private static MailBox ConstructMailBox(
            StringBuilder sbDisplayName,
            StringBuilder sbLocal,
            StringBuilder sbDomain,
            StringBuilder sbObsRoute)
        {
            string displayName = sbDisplayName.ToString();
            string local = sbLocal.ToString();
            string domain = sbDomain.ToString();
            string obsRoute = sbObsRoute.ToString();
            displayName = ParseExtendedPhrase(displayName);
            local = local.Trim(WSP);
            if (!IsSingleQuotedString(local))
            {
                ValidateDotAtom(local);
            }
            domain = domain.Trim(WSP);
            if (!IsDomainLiteral(domain))
            {
                ValidateDotAtom(domain);
            }
            else
            {
                ValidateDomainLiteral(domain);
            }
            return new MailBox(local, domain, displayName, obsRoute);
        }

        /// <summary>
        /// Parse Address list, address can 
        /// be mixed with single destination mailbox and group header fields.
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static List<Address> ParseAddressList(string input)
        {
            // Splits an address list into single mailboxes and groups such as "Team: a@x, b@y;".
            // Text is buffered until ':' marks it as a group name or ',' marks it as one mailbox
            // string, which ConstructAddress parses with ParseMailboxList. Group member text from
            // ':' to ';' is gathered raw, commas included. Example: "Team: a@x, b@y;, c@z" gives a
            // group of two and then the single c@z.
            input = RemoveComments(input, true);
            List<Address> result = new List<Address>();
            // Only empty input returns early; whitespace-only input reaches the end in StartOne
            // and throws.
            if (string.IsNullOrEmpty(input))
            {
                return result;
            }
            //If a display name is not quoted, it may be mixed with Group lists.
            StringBuilder sbFromDisplayName = new StringBuilder(16);//also group display name
            StringBuilder sbParseDisplayName = new StringBuilder(16);
            StringBuilder sbGroupList = new StringBuilder(64);
            // Holds the raw text of one single address once ',' has ended it.
            StringBuilder sbWholeAddress = new StringBuilder(16);
            // Used only by the quoted display-name state to keep escaped quotes inside it.
            bool quotedPairFound = false;
            bool inGroup = false;
            // Set between '[' and ']' in unquoted text so ':' or ',' inside a domain literal such
            // as "a@[1:2]" does not end the entry.
            bool inBracket = false;

            AddressParseState st = AddressParseState.StartOne;
            int i = 0;
            while (i < input.Length)
            {
                char c = input[i];
                switch (st)
                {
                    case AddressParseState.StartOne:
                        if (IsWSP(c))
                        {
                            i++;
                        }
                        else if (c == '"')
                        {
                            sbFromDisplayName.Append(c);
                            i++;
                            st = AddressParseState.UncertainQuoted;
                        }
                        else if (c == ',')
                        {
                            st = AddressParseState.EndOne;
                        }
                        else if (IsVChar(c))
                        {
                            // The character is not consumed, so Uncertain buffers it.
                            st = AddressParseState.Uncertain;
                            //no move
                        }
                        else
                        {
                            throw new Exception("Syntax error in Address.");
                        }
                        break;
                    case AddressParseState.UncertainQuoted:
                        if (quotedPairFound)
                        {
                            sbFromDisplayName.Append(c);
                            quotedPairFound = false;
                            i++;
                        }
                        else if (c == '\\')
                        {
                            sbFromDisplayName.Append(c);
                            quotedPairFound = true;
                            i++;
                        }
                        else if (c == '"')
                        {
                            sbFromDisplayName.Append(c);
                            i++;
                            st = AddressParseState.UncertainQuotedEnd;
                        }
                        else
                        {
                            sbFromDisplayName.Append(c);
                            i++;
                        }
                        break;
                    case AddressParseState.UncertainQuotedEnd:
                        // '"A, B" <a@x>' keeps its comma inside the quotes; after the closing
                        // quote a ':' makes a group and a ',' ends a single address.
                        if (c == ':') //means the display-name quoted end
                        {
                            //close display name
                            sbParseDisplayName.Append(sbFromDisplayName.ToString());
                            inGroup = true;
                            i++;
                            st = AddressParseState.GroupList;
                        }
                        else if (c == ',')//regard as whole mailbox.
                        {
                            // The ',' is not consumed; EndOne steps over it.
                            sbWholeAddress.Append(sbFromDisplayName.ToString());
                            st = AddressParseState.EndOne;
                        }
                        else if (c == '"')
                        {
                            sbFromDisplayName.Append(c);
                            i++;
                            st = AddressParseState.UncertainQuoted;
                        }
                        else if (IsWSP(c))
                        {
                            sbFromDisplayName.Append(c);
                            i++;
                        }
                        else
                        {
                            //Not display name
                            sbFromDisplayName.Append(c);
                            i++;
                            st = AddressParseState.Uncertain;
                        }
                        break;
                    case AddressParseState.Uncertain:
                        // Every character, '<', '>' and '@' included, is buffered; outside
                        // brackets only ':', ',', '"' and '[' change anything, and the
                        // angle-bracket form is left for ParseMailboxList.
                        if (inBracket)
                        {
                            sbFromDisplayName.Append(c);
                            i++;
                            if (c == ']')
                            {
                                inBracket = false;
                            }
                        }
                        else if (c == ':') // close display name
                        {
                            sbParseDisplayName.Append(sbFromDisplayName.ToString());
                            inGroup = true;
                            i++;
                            st = AddressParseState.GroupList;
                        }
                        else if (c == ',')
                        {
                            sbWholeAddress.Append(sbFromDisplayName.ToString());
                            st = AddressParseState.EndOne;
                        }
                        else if (c == '"') //display name started
                        {
                            sbFromDisplayName.Append(c);
                            i++;
                            st = AddressParseState.UncertainQuoted;
                        }
                        else if (c == '[')
                        {
                            sbFromDisplayName.Append(c);
                            inBracket = true;
                            i++;
                        }
                        else
                        {
                            sbFromDisplayName.Append(c);
                            i++;
                        }
                        break;
                    case AddressParseState.GroupList:
                        // Everything up to ';' belongs to the group, commas and quotes included,
                        // and is parsed later as one mailbox list.
                        if (c == ';')
                        {
                            i++;
                            st = AddressParseState.GroupCompleted;
                        }
                        else
                        {
                            sbGroupList.Append(c);
                            i++;
                        }
                        break;
                    case AddressParseState.GroupCompleted:
                        // After ';' only whitespace and ',' may follow, so "G:;x" throws.
                        if (c == ',')
                        {
                            st = AddressParseState.EndOne;
                        }
                        else if (IsWSP(c))
                        {
                            i++;
                        }
                        else
                        {
                            throw new Exception("Syntax error in Address.");
                        }
                        break;
                    case AddressParseState.EndOne:
                        // An entry is built when any buffer has text, with inGroup deciding group
                        // or single; a lone ',' builds nothing.
                        if (
                            !string.IsNullOrWhiteSpace(sbWholeAddress.ToString()) ||
                            !string.IsNullOrWhiteSpace(sbParseDisplayName.ToString()) ||
                            !string.IsNullOrWhiteSpace(sbGroupList.ToString())
                          )
                        {
                            Address box = ConstructAddress(
                                sbWholeAddress,
                                sbParseDisplayName,
                                sbGroupList,
                                inGroup
                                );
                            result.Add(box);
                        }
                        //Reset state after one completed.
                        sbFromDisplayName.Clear();
                        sbWholeAddress.Clear();
                        sbParseDisplayName.Clear();
                        sbGroupList.Clear();
                        // inBracket is not reset here, but a ',' only ends an entry while it is
                        // false.
                        inGroup = false;
                        i++;
                        st = AddressParseState.StartOne;
                        break;
                }
            }

            // A pending single address is built from sbFromDisplayName, which still holds its raw
            // text because no ',' copied it to sbWholeAddress; a completed group is built too.
            // Ending inside a group without ';', in StartOne, or after a trailing ',' throws.
            if (st == AddressParseState.UncertainQuotedEnd || st == AddressParseState.UncertainQuoted
                || st == AddressParseState.Uncertain)
            {
                result.Add(ConstructAddress(sbFromDisplayName, sbParseDisplayName, sbGroupList, false));
            }
            else if (st == AddressParseState.GroupCompleted)
            {
                result.Add(ConstructAddress(sbWholeAddress, sbParseDisplayName, sbGroupList, true));
            }
            else
            {
                throw new Exception("Syntax error in Address.");
            }
            return result;
        }

        /// <summary>
        /// Groups need a non-blank name, which goes through ParseExtendedPhrase, and their member
        /// text goes through ParseMailboxList, so "Team:;" gets an empty member list. Single
        /// addresses are parsed with ParseMailboxList and only the first mailbox is kept, or null
        /// when none was found.
        /// </summary>
        private static Address ConstructAddress(
            StringBuilder sbMailbox,
            StringBuilder sbGroupName, //Use display-name to construct group name
            StringBuilder sbGroupList,
            bool isGroup)
        {
            Address ret;
            if (isGroup)
            {
                string groupName = sbGroupName.ToString();
                if (string.IsNullOrWhiteSpace(groupName))
                {
                    throw new Exception("Syntax error in Address: display name is empty.");
                }
                groupName = ParseExtendedPhrase(groupName);
                List<MailBox> mbs = ParseMailboxList(sbGroupList.ToString());

                Group group = new Group()
                {
                    DisplayName = groupName,
                    GroupList = mbs
                };
                ret = new Address() { MailGroup = group, IsGroup = isGroup };
            }
            else
            {
                // Every mailbox found is checked, and any error throws, even though only the first
                // one is kept.
                List<MailBox> mbs = ParseMailboxList(sbMailbox.ToString());
                //Backward compatibility
                ret = new Address() { SingleMailBox = mbs.Count == 0 ? null : mbs[0], IsGroup = isGroup };
            }
            return ret;
        }

        /// <summary>
        /// Try parse address list,Address can 
        /// be mixed with single destination mailbox and group header fields.
        /// </summary>
        /// <param name="input">The string to be parsed.</param>
        /// <param name="ret">Succeess.</param>
        /// <returns></returns>
        public static bool TryParseAddressList(string input, out List<AddressWrapper> ret)
        {
            // Each Address is wrapped in an AddressWrapper; on any exception the result is false
            // with an empty list, not null.
            try
            {
                List<Address> list = ParseAddressList(input);
                ret = new List<AddressWrapper>();
                foreach (Address a in list)
                {
                    ret.Add(new AddressWrapper(a));
                }
                return true;
            }
            catch
            {
                ret = new List<AddressWrapper>();
                return false;
            }
        }

        /// <summary>
        /// parse msgId field list; each msg-id is enclosed in angle brackets
        /// and the brackets are not kept in the result.
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static List<MsgId> ParseMsgId(string input)
        {
            input = RemoveComments(input, true);
            List<MsgId> result = new List<MsgId>();
            StringBuilder sbLeft = new StringBuilder(16);
            StringBuilder sbRight = new StringBuilder(16);
            ParseMsgIdState parseMsgIdState = ParseMsgIdState.StartOne;
            int i = 0;
            while (i < input.Length)
            {
                char c = input[i];
                switch (parseMsgIdState)
                {
                    case ParseMsgIdState.StartOne:
                        // Only space or tab may separate ids; a comma or any text outside angle
                        // brackets throws.
                        if (IsWSP(c))
                        {
                            i++;
                        }
                        else if (c == '<')
                        {
                            i++;
                            parseMsgIdState = ParseMsgIdState.Left;
                        }
                        else
                        {
                            throw new Exception("Syntax error in message id.");
                        }
                        break;
                    case ParseMsgIdState.Left:
                        // The left part runs to the first '@' outside quotes, so '"a@b"@x' keeps
                        // the quoted '@' on the left.
                        if (c == '\"')
                        {
                            sbLeft.Append(c);
                            parseMsgIdState = ParseMsgIdState.LeftQuoted;
                            i++;
                        }
                        else if (c == '@')
                        {
                            i++;
                            parseMsgIdState = ParseMsgIdState.Right;
                        }
                        else
                        {
                            sbLeft.Append(c);
                            i++;
                        }
                        break;
                    case ParseMsgIdState.LeftQuoted:
                        // A backslash copies the next character unchecked; input ending right
                        // after a backslash throws.
                        if (c == '\"')
                        {
                            sbLeft.Append(c);
                            parseMsgIdState = ParseMsgIdState.Left;
                            i++;
                        }
                        else if (c == '\\')
                        {
                            sbLeft.Append(c);
                            i++;
                            if (i >= input.Length)
                            {
                                throw new Exception("Syntax error in message id.");
                            }
                            sbLeft.Append(input[i]);
                            i++;
                        }
                        else
                        {
                            sbLeft.Append(c);
                            i++;
                        }
                        break;

                    case ParseMsgIdState.Right:
                        // The right part runs to '>', which is left unconsumed so EndOne sees it
                        // and steps past.
                        if (c == '[')
                        {
                            sbRight.Append(c);
                            i++;
                            parseMsgIdState = ParseMsgIdState.DomainLiteral;
                        }
                        else if (c == '>')
                        {
                            parseMsgIdState = ParseMsgIdState.EndOne;
                        }
                        else
                        {
                            sbRight.Append(c);
                            i++;
                        }
                        break;
                    case ParseMsgIdState.DomainLiteral:
                        // Inside brackets a backslash copies the next character as well, so an
                        // escaped ']' does not end the literal.
                        if (c == ']')
                        {
                            sbRight.Append(c);
                            i++;
                            parseMsgIdState = ParseMsgIdState.DomainLiteralEnd;
                        }
                        else if (c == '\\')
                        {
                            sbRight.Append(c);
                            i++;
                            if (i >= input.Length)
                            {
                                throw new Exception("Syntax error in message id.");
                            }
                            sbRight.Append(input[i]);
                            i++;
                        }
                        else
                        {
                            sbRight.Append(c);
                            i++;
                        }
                        break;
                    case ParseMsgIdState.DomainLiteralEnd:
                        // Only space or tab may follow ']' before the closing '>'.
                        if (IsWSP(c))
                        {
                            i++;
                        }
                        else if (c == '>')
                        {
                            parseMsgIdState = ParseMsgIdState.EndOne;
                        }
                        else
                        {
                            throw new Exception("Syntax error in message id.");
                        }
                        break;
                    case ParseMsgIdState.EndOne:
                        MsgId msgId = ConstructMsgId(sbLeft, sbRight);
                        result.Add(msgId);
                        sbLeft.Clear();
                        sbRight.Clear();
                        //move forward.
                        i++;
                        parseMsgIdState = ParseMsgIdState.StartOne;
                        break;
                }
            }

            // Ending anywhere but between ids, e.g. "<a@x" with no '>', throws.
            if (parseMsgIdState != ParseMsgIdState.StartOne)
            {
                throw new Exception("Syntax error in message id.");
            }
            return result;
        }

        /// <summary>
        /// The left side is checked as a dot-atom when it holds no quote, space or tab, and
        /// otherwise in the obsolete word-and-dot form. The right side is a dot-atom when it has no
        /// outer brackets and no blanks, a domain literal when it contains '[', and otherwise the
        /// obsolete spaced form. For example, "a . b" on the left goes to ValidateObsLocalPart and
        /// passes.
        /// </summary>
        private static MsgId ConstructMsgId(
            StringBuilder sbLeft,
            StringBuilder sbRight)
        {
            string left = sbLeft.ToString();
            string right = sbRight.ToString();
            left = left.Trim(WSP);
            // An empty or blank left part throws.
            if (string.IsNullOrEmpty(left))
            {
                throw new Exception("Syntax error in message id.");
            }
            if (!left.Contains("\"") && !left.Contains(' '.ToString()) && !left.Contains('\t'.ToString()))
            {
                ValidateDotAtom(left);
            }
            else
            {
                ValidateObsLocalPart(left);
            }
            right = right.Trim(WSP);
            // An empty or blank right part throws, e.g. "<a@>".
            if (string.IsNullOrWhiteSpace(right))
            {
                throw new Exception("Syntax error in message id.");
            }
            if (!IsDomainLiteral(right) && !right.Contains(' '.ToString()) && !right.Contains('\t'.ToString()))
            {
                ValidateDotAtom(right);
            }
            else
            {
                // A '[' that is not at the start still goes to ValidateDomainLiteral, which then
                // throws because the text must begin with '['.
                if (right.Contains("["))
                {
                    ValidateDomainLiteral(right);
                }
                else
                {
                    ValidateObsDomain(right);
                }
            }

            // Both parts are kept trimmed of outer space and tab, with inner spacing and quotes as
            // written.
            return new MsgId { IdLeft = left, IdRight = right };
        }

        /// <summary>
        /// Try to parse message id field.
        /// </summary>
        /// <param name="input"></param>
        /// <param name="ret"></param>
        /// <returns></returns>
        public static bool TryParseMsgId(string input, out List<string> ret)
        {
            // Each MsgId is turned into a string with ToString; failure yields false and an empty
            // list.
            try
            {
                List<MsgId> msgIds = ParseMsgId(input);
                ret = new List<string>();
                foreach (MsgId m in msgIds)
                {
                    ret.Add(m.ToString());
                }
                return true;
            }
            catch
            {
                ret = new List<string>();
                return false;
            }
        }

        /// <summary>
        /// Parse keyword field list and return a list object contains all the keywords.
        /// </summary>
        /// <param name="input">String that should be parsed.</param>
        /// <returns>List contains all the keywords.</returns>
        public static List<string> ParseKeywordsList(string input)
        {
            // Comments are removed without a space here, unlike the other parsers, so "a(x)b"
            // reads as "ab". Each keyword's raw text, quotes included, is buffered in sbMemo and
            // turned into its displayed form by InterpretKeyword. Whitespace runs are copied to
            // sbNormalCfws and checked with ValidateCFWS once the run is over. Example: "a, b"
            // gives "a" and "b".
            input = RemoveComments(input);
            List<string> result = new List<string>();
            if (string.IsNullOrEmpty(input))
            {
                return result;
            }
            StringBuilder sbMemo = new StringBuilder(16);
            StringBuilder sbNormalCfws = new StringBuilder();
            // Set after a backslash inside quotes; reset after each keyword.
            bool quotedPairFound = false;
            // True while inside a whitespace run that has not been checked yet.
            bool cfwsFound = false;
            // Set when a whitespace run ends; the next state step then checks the run with
            // ValidateCFWS and clears it.
            bool validationError = false;

            ParseKeywordState state = ParseKeywordState.StartOne;
            int i = 0;
            while (i < input.Length)
            {
                char c = input[i];
                switch (state)
                {
                    case ParseKeywordState.StartOne:
                        // Whitespace before a keyword goes only to sbNormalCfws, never into the
                        // keyword itself.
                        if (IsCFWS(c))
                        {
                            sbNormalCfws.Append(c);
                            i++;
                            cfwsFound = true;
                        }
                        else if (c == '"')
                        {
                            if (cfwsFound)
                            {
                                validationError = true;
                                cfwsFound = false;
                            }
                            sbMemo.Append(c);
                            i++;
                            state = ParseKeywordState.QuotedString;
                        }
                        else if (c == ',')
                        {
                            if (cfwsFound)
                            {
                                validationError = true;
                                cfwsFound = false;
                            }
                            // A ',' right after another one reaches EndOne with an empty sbMemo;
                            // ParseExtendedPhrase returns empty for it and nothing is added, so
                            // "a,,b" gives two keywords.
                            state = ParseKeywordState.EndOne;
                        }
                        else if (IsAText(c) || c == '.')
                        {
                            if (cfwsFound)
                            {
                                validationError = true;
                                cfwsFound = false;
                            }
                            // The character is not consumed, so Normal buffers it.
                            state = ParseKeywordState.Normal;
                        }
                        else
                        {
                            throw new Exception("Syntax error in keywords.");
                        }
                        break;
                    case ParseKeywordState.Normal:
                        // The pending whitespace check runs before the current character is looked
                        // at.
                        if (validationError)
                        {
                            ValidateCFWS(sbNormalCfws.ToString());
                            sbNormalCfws.Clear();
                            validationError = false;
                        }
                        if (c == ',')
                        {
                            if (cfwsFound)
                            {
                                validationError = true;
                                cfwsFound = false;
                            }
                            state = ParseKeywordState.EndOne;

                        }
                        else if (c == '"')
                        {
                            if (cfwsFound)
                            {
                                validationError = true;
                                cfwsFound = false;
                            }
                            sbMemo.Append(c);
                            i++;
                            state = ParseKeywordState.QuotedString;
                        }
                        else if (IsObsPhrase(c))
                        {
                            sbMemo.Append(c);
                            i++;
                            if (cfwsFound)
                            {
                                if (!IsCFWS(c))
                                {
                                    validationError = true;
                                    cfwsFound = false;
                                }
                                else
                                {
                                    sbNormalCfws.Append(c);
                                }
                            }
                            else
                            {
                                // Whitespace inside a keyword goes both into the keyword and into
                                // sbNormalCfws, so "a b" stays one keyword "a b".
                                if (IsCFWS(c))
                                {
                                    cfwsFound = true;
                                    sbNormalCfws.Append(c);
                                }
                            }

                        }
                        else
                        {
                            throw new Exception("Syntax error in keywords.");
                        }

                        break;
                    case ParseKeywordState.QuotedString:
                        // Inside quotes characters are checked only with IsQstring, which rejects
                        // non-ASCII ones.
                        if (validationError)
                        {
                            ValidateCFWS(sbNormalCfws.ToString());
                            sbNormalCfws.Clear();
                            validationError = false;
                        }
                        if (quotedPairFound)
                        {
                            sbMemo.Append(c);
                            quotedPairFound = false;
                            i++;
                        }
                        else
                        {
                            if (c == '\\')
                            {
                                if (cfwsFound)
                                {
                                    validationError = true;
                                    cfwsFound = false;
                                }
                                quotedPairFound = true;
                                sbMemo.Append(c);
                                i++;
                            }
                            else if (c == '"') //close quoted-string.
                            {
                                if (cfwsFound)
                                {
                                    validationError = true;
                                    cfwsFound = false;
                                }
                                sbMemo.Append(c);
                                i++;
                                state = ParseKeywordState.Normal;
                            }
                            else if (IsQstring(c))
                            {
                                sbMemo.Append(c);
                                i++;
                            }
                            else
                            {
                                throw new Exception("Syntax error in keywords.");
                            }
                        }
                        break;
                    case ParseKeywordState.EndOne:
                        if (validationError)
                        {
                            ValidateCFWS(sbNormalCfws.ToString());
                            sbNormalCfws.Clear();
                            validationError = false;
                        }
                        // Keywords that turn out empty after ParseExtendedPhrase are skipped.
                        string keyword = InterpretKeyword(sbMemo);
                        if (!string.IsNullOrEmpty(keyword))
                        {
                            result.Add(keyword);
                        }
                        sbMemo.Clear();
                        quotedPairFound = false;
                        i++;
                        state = ParseKeywordState.StartOne;
                        break;
                }
            }
            // An unquoted keyword still in progress at the end is flushed; trailing whitespace was
            // buffered into it but ParseExtendedPhrase trims it, so "a " gives "a".
            if (state == ParseKeywordState.Normal)
            {
                if (validationError || cfwsFound)
                {
                    ValidateCFWS(sbNormalCfws.ToString());
                    sbNormalCfws.Clear();
                }
                string keyword = InterpretKeyword(sbMemo);
                if (!string.IsNullOrEmpty(keyword))
                {
                    result.Add(keyword);
                }
                return result;
            }
            else if (ParseKeywordState.StartOne == state)
            {
                // Ending in StartOne means the input ended with ',' or with whitespace after one;
                // pending whitespace is still checked, so "a,\r\n" throws because the CRLF has no
                // space or tab after it.
                if (validationError || cfwsFound)
                {
                    ValidateCFWS(sbNormalCfws.ToString());
                    sbNormalCfws.Clear();
                }
                string keyword = InterpretKeyword(sbMemo);
                if (!string.IsNullOrEmpty(keyword))
                {
                    result.Add(keyword);
                }
                return result;
            }
            else
            {
                throw new Exception("Syntax error in keywords.");
            }
        }

        /// <summary>
        /// Keyword text is handled exactly like a display name: quoted parts are unquoted and
        /// unquoted runs are offered to EncodedWord.Parse.
        /// </summary>
        private static string InterpretKeyword(StringBuilder sbNormal)
        {
            return ParseExtendedPhrase(sbNormal.ToString());
        }

        /// <summary>
        /// Try parse keywords, solve mimeWord in Keywords, should return every 
        /// mimeword in one item, normal words shuold combined.
        /// </summary>
        /// <param name="input"></param>
        /// <param name="keywordList"></param>
        /// <returns></returns>
        public static bool TryParseKeywordList(string input, out List<string> keywordList)
        {
            try
            {
                keywordList = ParseKeywordsList(input);
                return true;
            }
            catch
            {
                // Unlike the other Try methods, failure here sets the output to null rather than
                // to an empty list.
                keywordList = null;
                return false;
            }
        }
    }
}
