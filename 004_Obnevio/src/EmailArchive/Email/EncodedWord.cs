/*
 * Decodes RFC 2047 encoded words such as =?charset?B?text?= or =?charset?Q?text?= inside a header
 * value into plain text. Parse walks the input once with a state machine, copying ordinary text
 * and collecting each word's charset, optional language, encoding letter and payload. At the
 * closing ?= it passes these to ParseEncodedText, which picks the decoder through GetEncoding and
 * runs Base64 or Q decoding via DecodeString. Adjacent B words with the same prefix are joined
 * before decoding, and any malformed input makes Parse return false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Obnevio.EmailArchive.Email
{

    /// <summary>
    /// Encoded Word is used to represent non-US-ASC-II characters
    /// Syntax:
    /// encoded-word := "=?" charset "?" encoding "?" encoded-text "?="
    /// For instance:
    /// 1.为你定制===》=?chinese-traditional?b?5Li65L2g5a6a5Yi2?=
    /// 2.Merry Christmas====》 =?ISO-8859-1?Q?Merry_Christmas?=
    /// You could find more details about this standard in RFC2047.
    /// </summary>
    internal class EncodedWord
    {
        /// <summary>
        /// Characters not allowed in the charset, language and encoding tokens; finding one there
        /// makes Parse return false at once.
        /// </summary>
        private static List<char> SpecialsInRfc2047 = new List<char> { '(', ')', '<', '>', '@', ',', ';', ':', '"', '/', '[', ']', '.', '=' };

        /// <summary>
        /// Normal copies plain text, and Charset, Language and Encoding collect the tokens between
        /// '?' marks. EncodingText collects the payload, and EncodingEnd handles the position just
        /// after the closing ?=.
        /// </summary>
        private enum Rfc2047ParseState
        {
            Normal,
            Charset,
            Language,
            Encoding,
            EncodingText,
            EncodingEnd
        }

        private enum LegalEncodingInRfc2047
        {
            Q,
            B
        }

        /// <summary>
        /// Returns true with the decoded text in output, or false with output left as the original
        /// input, which also happens for null or empty input. The index is advanced inside the
        /// switch as well as by the loop, so each state must leave index on the last character it
        /// consumed.
        /// </summary>
        public static bool Parse(string input,out string output)
        {
            var outputBuilder = new StringBuilder();
            var charset = new StringBuilder();
            var language = new StringBuilder();
            var encoding = new StringBuilder();
            var encodedText = new StringBuilder();
            output = input;
            var index = 0;
            if (string.IsNullOrEmpty(input)) { return false; }
            Rfc2047ParseState state = Rfc2047ParseState.Normal;
            for (; index < input.Length; index++)
            {
                switch (state)
                {
                    case Rfc2047ParseState.Normal:
                        if (input[index] == '=')
                        {
                            // A '=' opens an encoded word only when '?' follows it. Index moves
                            // onto that '?', so the loop's increment starts Charset on the next
                            // character. A lone '=' is copied as text.
                            if (input.Length > index + 1 && input[index + 1] == '?')
                            {
                                state = Rfc2047ParseState.Charset;
                                index += 1;
                            }
                            else
                            {
                                outputBuilder.Append(input[index]);
                            }
                        }
                        else if(input[index]=='\r')//LWSP allowed in canonical encoding
                        {
                            // A CRLF pair is folding whitespace and is dropped, while any
                            // whitespace after it is copied. A bare CR or a bare LF makes the
                            // whole parse fail.
                            if (input.Length==index+1 || input[index+1] != '\n') { return false; }
                            index++;
                        }
                        else if (input[index] == '\n')
                        {
                            return false;
                        }
                        else
                        {
                            outputBuilder.Append(input[index]);
                        }
                        break;
                    case Rfc2047ParseState.Charset:
                        if (input[index] == '?')
                        {
                            state = Rfc2047ParseState.Encoding;
                        }
                        else if (input[index] == '*')
                        {
                            // A '*' begins an optional language tag between the charset and the
                            // next '?'.
                            state = Rfc2047ParseState.Language;
                        }
                        else
                        {
                            if (SpecialsInRfc2047.Contains(input[index])) { return false; }
                            charset.Append(input[index]);
                        }
                        break;
                    case Rfc2047ParseState.Language:
                        if (input[index] == '?')
                        {
                            state = Rfc2047ParseState.Encoding;
                        }
                        else
                        {
                            if (SpecialsInRfc2047.Contains(input[index])) { return false; }
                            language.Append(input[index]);
                        }
                        break;
                    case Rfc2047ParseState.Encoding:
                        if (input[index] == '?')
                        {
                            state = Rfc2047ParseState.EncodingText;
                        }
                        else
                        {
                            if (SpecialsInRfc2047.Contains(input[index])) { return false; }
                            encoding.Append(input[index]);
                        }
                        break;
                    case Rfc2047ParseState.EncodingText:
                        if (input[index] == '?')
                        {
                            // Inside the payload, a '?' must start the closing ?= or the input is
                            // rejected. Spaces and tabs are rejected there as well.
                            if (input.Length == index + 1 || input[index + 1] != '=') { return false; }
                            // Index is still on the '?'. The loop's increment moves it onto the
                            // '=', where EncodingEnd then runs.
                            state = Rfc2047ParseState.EncodingEnd;
                        }
                        else
                        {
                            if (input[index] == ' ' || input[index] == '\t') { return false; }
                            encodedText.Append(input[index]);
                        }
                        break;
                    case Rfc2047ParseState.EncodingEnd:
                        // Rebuilds "=?charset*language?encoding" for the word just closed. The
                        // next word can be joined with this one only if it starts with exactly
                        // this prefix.
                        var currentParsingEncodedWordBuilder = new StringBuilder();//Rebuild original string to detect if there're two conjuncted encoded-word
                        if (charset.Length > 0)
                        {
                            currentParsingEncodedWordBuilder.Append("=?");
                            currentParsingEncodedWordBuilder.Append(charset);
                        }
                        if (language.Length > 0)
                        {
                            currentParsingEncodedWordBuilder.Append("*");
                            currentParsingEncodedWordBuilder.Append(language);
                        }
                        if (encoding.Length > 0)
                        {
                            currentParsingEncodedWordBuilder.Append("?");
                            currentParsingEncodedWordBuilder.Append(encoding);
                        }
                        var continueBorrow = false;
                        // The scan below looks past spaces, tabs and CRLF pairs after ?=. If it
                        // reaches another =?, index jumps to that '?', so whitespace between two
                        // encoded words is dropped. If it reaches other text, index stays on the
                        // '=' and Normal later copies the whitespace.
                        if (input.Length>index+1)
                        {
                            if (input.Length>index+2)
                            {
                                state = Rfc2047ParseState.Normal;
                                for (var i = index + 1; i < input.Length; i++)
                                {
                                    if (input[i] == '\r')
                                    {
                                        if (input.Length < i + 2 || input[i + 1] != '\n') { return false; }
                                        i++;
                                    }
                                    else if (input[i] == '\n')
                                    {
                                        return false;
                                    }
                                    else if (input[i] != '\t' && input[i] != ' ')
                                    {
                                        // Joining requires the encoding to be exactly "B", the
                                        // same prefix on the next word, and a payload not ending
                                        // in '='. For example, =?UTF-8?B?SGVs?= =?UTF-8?B?bG8=?=
                                        // keeps "SGVs", appends "bG8=" and decodes "SGVsbG8="
                                        // once, giving "Hello".
                                        if (input[i] == '=' && input[i + 1] == '?')
                                        {
                                            //consider suffix=,if the last charactor of the encoded text is =,no continueBorrow allowed
                                            continueBorrow = encoding.ToString() == "B" &&
                                                input.Substring(i).StartsWith(currentParsingEncodedWordBuilder.ToString()) &&
                                                !encodedText.ToString().EndsWith("=");
                                            state = Rfc2047ParseState.Charset;
                                            index = i + 1;
                                            break;
                                        }
                                        else
                                        {
                                            state = Rfc2047ParseState.Normal;
                                            break;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // When exactly one character follows ?=, it is left for Normal on
                                // the next iteration.
                                state = Rfc2047ParseState.Normal;
                            }
                        }

                        // When joining, encodedText is kept so the next payload is appended to it.
                        // Charset, language and encoding are still cleared so the next word's
                        // tokens are read afresh.
                        if (!continueBorrow)
                        {
                            // A decoding failure in any one word fails the whole parse.
                            if(!ParseEncodedText(charset.ToString(),language.ToString(),encoding.ToString(),encodedText.ToString(),out var decodedText))
                            {
                                return false;
                            }
                            encodedText.Clear();
                            outputBuilder.Append(decodedText);
                        }
                        charset.Clear();
                        language.Clear();
                        encoding.Clear();
                        break;
                    default:
                        return false;
                }
            }
            // Ending in Normal or EncodingEnd means every encoded word was closed. Ending
            // mid-word, as in "=?utf-8?B?abc", returns false.
            if (state == Rfc2047ParseState.EncodingEnd || state == Rfc2047ParseState.Normal)
            {
                output = outputBuilder.ToString();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Maps the charset name to an Encoding through LfMailStringUtil.GetEncoding with ASCII
        /// passed as the default, then decodes. Any exception becomes false, such as an unknown
        /// encoding letter from GetEncoding or invalid Base64 from Convert.FromBase64String.
        /// </summary>
        private static bool ParseEncodedText(string charset,string language,string encoding, string encodedText, out string output)
        {
            output = null;
            try
            {
                var encoder = LfMailStringUtil.GetEncoding(charset, Encoding.ASCII);
                var localEncoding = GetEncoding(encoding);
                output = DecodeString(localEncoding, encoder, encodedText);
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Beutifulize an encoded Text,e.g. q-encoding to literal text and b-encoding to Base64 encoding text
        /// </summary>
        /// <param name="encoding">Encodign type identifier</param>
        /// <param name="encoder">Encoding instance</param>
        /// <param name="encodedText">The pre-converted string</param>
        /// <returns>Converted output</returns>
        private static string DecodeString(LegalEncodingInRfc2047 encoding, Encoding encoder, string encodedText)
        {
            if (encoding == LegalEncodingInRfc2047.B)
            {
                return DecodeBase64(encoder, encodedText);
            }
            else
            {
                return DecodeQuotedPrintable(encoder, encodedText);
            }
        }

        /// <summary>
        /// Decode to Base64 encoding text
        /// </summary>
        /// <param name="encoder">Encoding instance</param>
        /// <param name="encodedText">The pre-converted string</param>
        /// <returns>Base64 encoding text</returns>
        private static string DecodeBase64(Encoding encoder, string encodedText)
        {
            // Base64 yields raw bytes, which become text only through the charset's Encoding. A
            // multi-byte character split across two words survives only because Parse joins their
            // payloads before this step.
            var buffer = Convert.FromBase64String(encodedText);
            return encoder.GetString(buffer);
        }

        /// <summary>
        /// Decode to literal text
        /// </summary>
        /// <param name="encoder">Encoding instance</param>
        /// <param name="encodedText">The pre-converted string</param>
        /// <returns>literal text</returns>
        private static string DecodeQuotedPrintable(Encoding encoder, string encodedText)
        {
            return QEncoding.Decode(encodedText, encoder);
        }

        /// <summary>
        /// Get the coding type from given name
        /// </summary>
        /// <param name="encoding">Encoding type identifier</param>
        /// <returns>Specific encoding type</returns>
        /// <exception cref="Exception">``encoding`` given doesn't match any concrete encoding type here</exception>
        private static LegalEncodingInRfc2047 GetEncoding(string encoding)
        {
            // This comparison ignores case, unlike the exact "B" check that decides joining in
            // Parse.
            if (string.Equals(encoding,BuiltinConstant.Email_EncodedWord_Encoding_Q,StringComparison.OrdinalIgnoreCase))
            {
                return LegalEncodingInRfc2047.Q;
            }
            else if (string.Equals(encoding, BuiltinConstant.Email_EncodedWord_Encoding_B, StringComparison.OrdinalIgnoreCase))
            {
                return LegalEncodingInRfc2047.B;
            }
            else
            {
                throw new Exception(string.Format("invalid encoding: {0}", encoding));
            }
        }
    }

    /// <summary>
    /// Thrown by the parameter parser in EncodedWordExtensions. The constructor passes no message
    /// to Exception, so ErrorCode is what tells which rule failed.
    /// </summary>
    public class EncodedWordException : Exception
    {
        public EncodedWordParseErrorCode ErrorCode { get; }

        public EncodedWordException(EncodedWordParseErrorCode errorCode)
        {
            this.ErrorCode = errorCode;
        }
    }
}
