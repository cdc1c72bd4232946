/*
 * Parses a header parameter list, such as name="a.docx" or RFC 2231 forms like
 * name*0*=utf-8''...;name*1*=..., into a case-insensitive dictionary from each parameter name to
 * one ContentTypeParameter. ParseInternal splits the list at ';' with a character state machine,
 * recording each section's name, number, charset, language, raw value and flags. It groups the
 * resulting ContentTypeParameterSection objects by name. Parse has MergeSections sort and join
 * each group, then wraps the result. Syntax violations throw EncodedWordException, and TryParse
 * turns any exception into false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Obnevio.EmailArchive.Email
{
    /// <summary>
    /// This class is used for parsing header contents which following standard:
    /// https://tools.ietf.org/html/rfc2047
    /// For example,a Content-Type field would be
    /// Content-Type: X-type/Y-subtype; name*0*="%5C%5C%5C%5C10.0.2.1%5CShares$%5C%E8%8D%AF%E6%95%B0%E6%8D%AE %E8%BF%9B%E5%87%BA%E4%BB%B7%E6%B8%85%E7%82%B9%E5%8D%95%E6%A0%B710%E6%9C%886%E6%97%A5.xlsx"
    /// </summary>
    public class EncodedWordExtensions
    {
        /// <summary>
        /// Space, the ASCII control characters and DEL; none of these may appear in a parameter
        /// name.
        /// </summary>
        private static readonly List<char> SpaceAndCTLChars =
            new List<char> { (char)0x20,(char)0x0, (char)0x01, (char)0x02, (char)0x03, (char)0x04, (char)0x05, (char)0x06, (char)0x07
                ,(char)0x08 ,(char)0x09 ,(char)0x0A ,(char)0x0B ,(char)0x0C ,(char)0x0D ,(char)0x0E ,(char)0x0F ,(char)0x10 ,(char)0x11
                ,(char)0x12 ,(char)0x13 ,(char)0x14 ,(char)0x15 ,(char)0x16 ,(char)0x17 ,(char)0x18 ,(char)0x19 ,(char)0x1A ,(char)0x1B
                ,(char)0x1C ,(char)0x1D ,(char)0x1E ,(char)0x1F ,(char)0x7F};

        private static readonly List<char> SpecialCharsInRfc2231
           = new List<char> { '(', ')', '<', '>', '@', ',', ';', ':', '\\', '"', '/', '[', ']', '?', '=' };

        /// <summary>
        /// '*', '\'' and '%' mark sections, delimit charset and language, and start percent
        /// escapes, so they are barred from names.
        /// </summary>
        private static readonly List<char> EscapedCharsInName = new List<char> { '*', '\'', '%' };
        /// <summary>
        /// In CheckExtendedValue this list only adds '%', since digits and letters already pass
        /// CheckNameChar. Lowercase hex digits are therefore accepted too.
        /// </summary>
        private static readonly List<char> OctetChars = new List<char>
        {
            '%','0','1','2','3','4','5','6','7','8','9','A','B','C','D','E','F'
        };

        /// <summary>
        /// Some transitions consume no character, such as StartOne to Name, Asterisk to Section,
        /// NormalEq to NormalValue, AsteriskEq, and every move to EndOne on ';'. In those cases the
        /// same character is examined again in the new state.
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

        private static bool IsAscIIChar(char c)
        {
            return c <= 0x7F;
        }

        private static bool IsWhiteSpace(char c)
        {
            return c == (char)0x20 || c == (char)0x09;
        }

        /// <summary>
        /// Only us-ASCII printable characters are allowed in Content-Type field,so need to check if current char is printable
        /// </summary>
        /// <param name="c">The char to be checking</param>
        /// <returns>Checking result</returns>
        private static bool CheckNameChar(char c)
        {
            // True for printable ASCII other than the listed special and RFC 2231 characters; any
            // character above 0x7F fails.
            return IsAscIIChar(c) && !EscapedCharsInName.Contains(c)
                && !SpecialCharsInRfc2231.Contains(c) && !SpaceAndCTLChars.Contains(c);
        }

        /// <summary>
        /// No special check for normal value characters 
        /// </summary>
        /// <param name="c">The char to be checking</param>
        /// <returns>Checking result</returns>
        private static bool CheckNormalValue(char c)
        {
            // Because every character passes, an unquoted value runs up to the next ';' and keeps
            // any spaces inside or after it.
            return true;
        }

        /// <summary>
        /// Check charactors in extended values
        /// </summary>
        /// <param name="c">The char to be checking</param>
        /// <returns>Checking result</returns>
        private static bool CheckExtendedValue(char c)
        {
            return OctetChars.Contains(c) || CheckNameChar(c);
        }

        /// <summary>
        /// Parse "Content-Type" field
        /// </summary>
        /// <param name="rawParameter"></param>
        /// <returns></returns>
        private static Dictionary<string, List<ContentTypeParameterSection>> ParseInternal(string rawParameter)
        {
            // Null or empty input yields null rather than an empty dictionary; Parse handles the
            // empty string before calling here.
            if (string.IsNullOrEmpty(rawParameter)) { return null; }
            // Keys ignore case, so "Name*0*" and "name*1*" land in the same group and are merged.
            var parameterCollection = new Dictionary<string, List<ContentTypeParameterSection>>(8, StringComparer.OrdinalIgnoreCase);

            var nameBuilder = new StringBuilder();
            var sectionBuilder = new StringBuilder();
            var charsetBuilder = new StringBuilder();
            var languageBuilder = new StringBuilder();
            var valueBuilder = new StringBuilder();

            var rawParameterLength = rawParameter.Length;
            var curIndex = 0;

            var curState = ParseState.StartOne;
            // asteriskFlag records that a section number was read, so a later '*' may only be
            // followed by '='. doubleQuotedValueFlag and extendedValueFlag become each section's
            // isQuotedValue and needDecode.
            var asteriskFlag = false;
            var doubleQuotedValueFlag = false;
            var extendedValueFlag = false;
            var escapedCharFlag = false;

            while (curIndex < rawParameterLength)
            {
                var curChar = rawParameter[curIndex];
                switch (curState)
                {
                    case ParseState.StartOne:
                        if (IsWhiteSpace(curChar))
                        {
                            curIndex++;
                        }
                        else
                        {
                            curState = ParseState.Name;
                        }
                        break;
                    case ParseState.Name:
                        // A '*' starts a section number or the extended marker, and '=' starts a
                        // plain value. A ';' ends a name that has no value, and that parameter is
                        // kept with an empty value.
                        if (curChar == '*')
                        {
                            curIndex++;
                            curState = ParseState.Asterisk;
                        }
                        else if (curChar == '=')
                        {
                            curIndex++;
                            curState = ParseState.NormalEq;
                        }
                        else if (curChar == ';')
                        {
                            curState = ParseState.EndOne;
                        }
                        else if (CheckNameChar(curChar))
                        {
                            nameBuilder.Append(curChar);
                            curIndex++;
                        }
                        else
                        {
                            // Any other character is rejected, including a space before '='.
                            throw new EncodedWordException(EncodedWordParseErrorCode.InvalidCharInParameterName);
                        }
                        break;
                    case ParseState.Asterisk:
                        if (curChar == '=')
                        {
                            curIndex++;
                            curState = ParseState.AsteriskEq;
                        }
                        else
                        {
                            if (asteriskFlag)
                            {
                                //Asterisk can't occur more than 2 times
                                throw new EncodedWordException(EncodedWordParseErrorCode.InvalidCharAfterAsterisk);
                            }
                            else if (char.IsDigit(curChar))
                            {
                                // The digit is not consumed; Section reads it along with any
                                // digits that follow.
                                curState = ParseState.Section;
                            }
                            else
                            {
                                //Non-digit char is not allowed here
                                throw new EncodedWordException(EncodedWordParseErrorCode.InvalidCharAfterAsterisk);
                            }
                        }
                        break;
                    case ParseState.Section:
                        if (curChar == '*')
                        {
                            curIndex++;
                            asteriskFlag = true;//This section has asterisk
                            curState = ParseState.Asterisk;
                        }
                        else if (curChar == '=')
                        {
                            // A section number followed directly by '=', as in name*1=value, makes
                            // an ordinary, non-extended section.
                            curIndex++;
                            asteriskFlag = true;//This section has asterisk
                            curState = ParseState.NormalEq;
                        }
                        else if (char.IsDigit(curChar))
                        {
                            curIndex++;
                            sectionBuilder.Append(curChar);
                        }
                        else
                        {
                            //Only digits are allowed in section
                            throw new EncodedWordException(EncodedWordParseErrorCode.NoneDigintCharInSection);
                        }
                        break;
                    case ParseState.NormalEq:
                        if (curChar == '"')
                        {
                            curIndex++;
                            curState = ParseState.QuotedValueStart;
                        }
                        else if (CheckNormalValue(curChar))
                        {
                            curState = ParseState.NormalValue;
                        }
                        else
                        {
                            throw new EncodedWordException(EncodedWordParseErrorCode.InvalidCharInNormalValue);
                        }
                        break;
                    case ParseState.AsteriskEq:
                        // Reached after the '=' of "*=" and consumes nothing. Only the first
                        // section (no number, or 0) carries charset'language' before its value;
                        // later extended sections start straight at the value. If that '=' was the
                        // last character, the parse ends here and throws ParameterNotCompleted.
                        extendedValueFlag = true;//This section is an extended value part
                        var sectionStr = sectionBuilder.ToString();
                        if (string.IsNullOrEmpty(sectionStr) || sectionStr == "0")
                        {
                            curState = ParseState.Charset;
                        }
                        else
                        {
                            curState = ParseState.ExtendedValue;
                        }
                        break;
                    case ParseState.NormalValue:
                        if (curChar == ';')
                        {
                            curState = ParseState.EndOne;
                        }
                        else if (CheckNormalValue(curChar))
                        {
                            valueBuilder.Append(curChar);
                            curIndex++;
                        }
                        else
                        {
                            throw new EncodedWordException(EncodedWordParseErrorCode.InvalidCharInNormalValue);
                        }
                        break;
                    case ParseState.QuotedValueStart:
                        if (escapedCharFlag)
                        {
                            valueBuilder.Append(curChar);
                            escapedCharFlag = false;
                            curIndex++;
                        }
                        else if (curChar == '\\')
                        {
                            // The backslash and the escaped character are both kept, and
                            // ContentTypeParameterSection removes the backslash later because
                            // isQuotedValue is true. An escaped '"' therefore stays in the value.
                            valueBuilder.Append(curChar);
                            escapedCharFlag = true;
                            curIndex++;
                        }
                        else if (curChar == '"')
                        {
                            curIndex++;
                            // This state never stops at ';', so semicolons inside quotes become
                            // part of the value.
                            doubleQuotedValueFlag = true;
                            curState = ParseState.QuotedValueEnd;
                        }
                        else
                        {
                            valueBuilder.Append(curChar);
                            curIndex++;
                        }
                        break;
                    case ParseState.QuotedValueEnd:
                        // After the closing quote, only spaces and tabs may come before ';' or the
                        // end of input.
                        if (curChar == ';')
                        {
                            curState = ParseState.EndOne;
                        }
                        else if (IsWhiteSpace(curChar))
                        {
                            curIndex++;
                        }
                        else
                        {
                            throw new EncodedWordException(EncodedWordParseErrorCode.CharExistedAfterClosedDoubleQuote);
                        }
                        break;
                    case ParseState.Charset:
                        // A ';' before any '\'' ends the section with the text read so far stored
                        // as the charset and an empty value.
                        if (curChar == ';')
                        {
                            curState = ParseState.EndOne;
                        }
                        else if (curChar == '\'')
                        {
                            curIndex++;
                            curState = ParseState.Language;
                        }
                        else
                        {
                            charsetBuilder.Append(curChar);
                            curIndex++;
                        }
                        break;
                    case ParseState.Language:
                        if (curChar == '\'')
                        {
                            curIndex++;
                            curState = ParseState.ExtendedValue;
                        }
                        else if (curChar == ';')
                        {
                            // The language must be closed by a second '\'' before the section
                            // ends. An empty language, as in utf-8''value, is allowed.
                            throw new EncodedWordException(EncodedWordParseErrorCode.ClosedSingleQuoteNotFound);
                        }
                        else
                        {
                            languageBuilder.Append(curChar);
                            curIndex++;
                        }
                        break;
                    case ParseState.ExtendedValue:
                        if (curChar == ';')
                        {
                            curState = ParseState.EndOne;
                        }
                        else if (CheckExtendedValue(curChar))
                        {
                            // The value is stored raw with its % escapes.
                            // ContentTypeParameterSection decodes it later using the charset.
                            valueBuilder.Append(curChar);
                            curIndex++;
                        }
                        else
                        {
                            throw new EncodedWordException(EncodedWordParseErrorCode.InvalidCharInExtendedValue);
                        }
                        break;
                    case ParseState.EndOne:
                        // Sections with an empty name, such as those made by a leading ';' or by
                        // ";;", are dropped here without error, unlike at the end of input.
                        var paraName = nameBuilder.ToString();
                        if (!string.IsNullOrEmpty(paraName))
                        {
                            var para = ConstructParameter(nameBuilder, sectionBuilder, charsetBuilder, languageBuilder, valueBuilder, doubleQuotedValueFlag, extendedValueFlag);
                            if (!parameterCollection.ContainsKey(paraName))
                            {
                                parameterCollection.Add(paraName, new List<ContentTypeParameterSection>());
                            }
                            parameterCollection[paraName].Add(para);
                        }

                        nameBuilder.Clear();
                        sectionBuilder.Clear();
                        charsetBuilder.Clear();
                        languageBuilder.Clear();
                        valueBuilder.Clear();
                        asteriskFlag = false;
                        doubleQuotedValueFlag = false;
                        extendedValueFlag = false;

                        // Consumes the ';' that the previous state left unread. Every builder and
                        // flag was reset above so nothing carries into the next parameter.
                        curIndex++;
                        curState = ParseState.StartOne;
                        break;
                }
            }
            // NormalValue, ExtendedValue and QuotedValueEnd add the last section. StartOne,
            // reached for an empty tail after ';' or only whitespace, returns what was collected.
            // Every other state throws, for example "name", "name=" or an unclosed quote.
            switch (curState)
            {
                case ParseState.NormalValue:
                case ParseState.ExtendedValue:
                case ParseState.QuotedValueEnd:
                    var paraName = nameBuilder.ToString();
                    if (!string.IsNullOrEmpty(paraName))
                    {
                        var para = ConstructParameter(nameBuilder, sectionBuilder, charsetBuilder, languageBuilder, valueBuilder, doubleQuotedValueFlag, extendedValueFlag);
                        if (!parameterCollection.ContainsKey(paraName))
                        {
                            parameterCollection.Add(paraName, new List<ContentTypeParameterSection>());
                        }
                        parameterCollection[paraName].Add(para);
                    }
                    else
                    {
                        //Only parameter name given,no value given
                        throw new EncodedWordException(EncodedWordParseErrorCode.ParameterNameNotFound);
                    }
                    return parameterCollection;
                case ParseState.StartOne:
                    return parameterCollection;
                default:
                    //non-exhaustive values are not allowed
                    throw new EncodedWordException(EncodedWordParseErrorCode.ParameterNotCompleted);
            }

        }

        /// <summary>
        /// Construct the ContentTypeParameterSection instance using given parameters
        /// </summary>
        /// <param name="nameBuilder"></param>
        /// <param name="sectionBuilder"></param>
        /// <param name="charsetBuilder"></param>
        /// <param name="languageBuilder"></param>
        /// <param name="valueBuilder"></param>
        /// <param name="isQuotedValue"></param>
        /// <param name="needDecode"></param>
        /// <returns></returns>
        private static ContentTypeParameterSection ConstructParameter(
            StringBuilder nameBuilder, StringBuilder sectionBuilder, StringBuilder charsetBuilder, StringBuilder languageBuilder, StringBuilder valueBuilder, bool isQuotedValue, bool needDecode)
        {
            var paraName = nameBuilder.ToString();
            var section = sectionBuilder.ToString();
            var charset = charsetBuilder.ToString();
            var language = languageBuilder.ToString();
            var value = valueBuilder.ToString();
            int sectionNumber;
            if (string.IsNullOrEmpty(section))
            {
                sectionNumber = 0;
            }
            else
            {
                // Section numbers must be canonical decimal: "0" is accepted, but "00" or "03"
                // throw. A number too large for int makes int.Parse throw OverflowException, which
                // TryParse also reports as false.
                if (section[0] == '0' && section.Length > 1)
                {
                    //0 in front of other numbers is not allowed,for example 00,03
                    throw new EncodedWordException(EncodedWordParseErrorCode.LeadingZerosInSection);
                }
                sectionNumber = int.Parse(section);
            }
            // The section's constructor computes Value from the quoted and extended flags passed
            // here.
            return new ContentTypeParameterSection(paraName, sectionNumber, charset, language, value, isQuotedValue, needDecode);
        }

        /// <summary>
        /// Parse a raw parameter to standard ContentTypeParameter which would be assigned to object properties directly without
        /// having to manually handle
        /// </summary>
        /// <param name="rawParameter">Raw Parameter string to be parsed</param>
        /// <returns>
        /// A `ContentTypeParameter` object representing the parameter in the raw string,the key is the parameter name
        /// e.g. name="Example.docx"
        /// key - Value Pair
        /// name - Example.docx
        /// 
        /// e.g. name*0*=us-ascii'en'changelog%2Dreport%2Emd"
        /// key - Value Pair
        /// name - changelog-report.md
        /// </returns>
        public static Dictionary<string,ContentTypeParameter> Parse(string rawParameter)
        {
            var parameters = new Dictionary<string, ContentTypeParameter>(StringComparer.OrdinalIgnoreCase);
            // An empty string returns an empty dictionary without going through ParseInternal.
            if (rawParameter == string.Empty) { return parameters; }
            var parsedParameters = ParseInternal(rawParameter);
            // ParseInternal returns null for null input, so this loop throws
            // NullReferenceException there. TryParse reports that as false.
            foreach (var paras in parsedParameters)
            {
                // Each name's sections are merged into one; a failed merge throws and the whole
                // Parse fails.
                var para = MergeSections(paras.Value);
                parameters.Add(paras.Key, new ContentTypeParameter(para));
            }
            return parameters;
        }

        /// <summary>
        /// Try to parse a raw parameter to standard ContentTypeParameter which would be assigned to object properties directly without
        /// having to manually handle.It also will return the result
        /// </summary>
        /// <param name="rawParameter">Raw Parameter string to be parsed</param>
        /// <param name="result">If the parsing procedure successds,it would be a `ContentTypeParameter` object representing the parameter in the raw string</param>
        /// <returns>Whether the parameter string parsed successfully</returns>
        public static bool TryParse(string rawParameter, out Dictionary<string, ContentTypeParameter> result)
        {
            
            // Any exception is caught and reported as false with a null result, including
            // EncodedWordException and the NullReferenceException for null input.
            try { result = EncodedWordExtensions.Parse(rawParameter); return true; }
            catch { result = null; return false; }
        }

        /// <summary>
        /// Merge content-type parameter sections with the sections whose name banning section part together to a ContentTypeParameterSection object
        /// For example:
        /// name:name*0* e.g.1
        /// name:name*0*;name*1*;name*2*;...  e.g.2
        /// </summary>
        /// <param name="paras">Parameters to be merged</param>
        /// <returns>Merged Parameter Section</returns>
        private static ContentTypeParameterSection MergeSections(List<ContentTypeParameterSection> paras)
        {
            // A single section is returned unchanged whatever its number, so name*3=x on its own
            // is accepted.
            if (paras == null || paras.Count == 0) { return null; }
            if (paras.Count == 1)
            {
                return paras[0];
            }

            //sort parameter from smallest section number to largest section number
            paras.Sort();

            //merge each with first one
            var first = paras[0];
            // Sort orders the dictionary's own list in place by section number. Each Merge
            // succeeds only when the next number is exactly one more than the last merged one, and
            // it advances first.Section. So sections 2,0,1 sort to 0,1,2 and merge, while
            // duplicates like 0,0 or gaps like 0,2 throw SectionMergeFailed.
            for (var i = 1; i < paras.Count; i++)
            {
                if (!first.Merge(paras[i])) { throw new EncodedWordException(EncodedWordParseErrorCode.SectionMergeFailed); }
            }

            // The result is the first section object itself, changed to hold the joined value and
            // the last section number.
            return first;
        }
    }
}
