/*
 * Decodes RFC 2047 encoded words inside an email header value into plain text. Parse reads the
 * input once with a character state machine. It copies ordinary text and collects the charset,
 * optional language, encoding letter and payload of each "=?...?...?...?=" token, then passes them
 * to ParseEncodedText, which looks up the charset and sends the payload to base64 or Q decoding.
 * CRLF pairs are removed, and a bare CR or LF rejects the input. Whitespace between two adjacent
 * encoded words is dropped, and consecutive base64 words with the same prefix have their payloads
 * joined before decoding. Any failure returns false and leaves the output equal to the input.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Obnevio.EmailArchive.Email
{
    /// <summary>
    /// Utilities for dealing with RFC 2047 Encoded-Word data
    /// </summary>
    internal class EncodedWord
    {
        /// <summary>
        /// Characters refused inside the charset, language and encoding tokens; meeting one makes
        /// Parse return false. '?' and '*' are absent because the states consume them as delimiters
        /// before this check.
        /// </summary>
        private static List<char> SpecialsInRfc2047 = new List<char>() { '(', ')', '<', '>', '@', ',', ';', ':', '"', '/', '[', ']', '.', '=' };


        /// <summary>
        /// Returns true with the decoded text in output when the whole input is well formed; on
        /// null or empty input, or any malformed token, it returns false and output keeps the input
        /// value. Charset, language and encoding are cleared after each word, while encodedText
        /// survives when base64 payloads are being joined.
        /// </summary>
        public static bool Parse(string input, out string output)
        {
            StringBuilder outputBeforeEncodedText = new StringBuilder();
            StringBuilder charset = new StringBuilder();
            StringBuilder language = new StringBuilder();
            StringBuilder encoding = new StringBuilder();
            StringBuilder encodedText = new StringBuilder();

            // The default output if the text we are parsing doesnt have any encoding
            output = input;
            int i = 0;

            // Output was already assigned, so a null input yields false with a null output.
            if (string.IsNullOrEmpty(input))
            {
                return false;
            }

            Rfc2047ParseState state = Rfc2047ParseState.Normal;

            while (i < input.Length)
            {
                switch (state)
                {
                    case Rfc2047ParseState.Normal:
                        if (input[i] == '=')
                        {
                            // "=?" starts an encoded word; i++ skips the '?' so the Charset state
                            // begins at the first charset character. A lone '=' is ordinary text.
                            if (input.Length > i + 1 && input[i + 1] == '?')
                            {
                                state = Rfc2047ParseState.Charset;
                                i++;
                            }
                            else
                            {
                                outputBeforeEncodedText.Append(input[i]);
                            }
                        }
                        else if (input[i] == '\r')
                        {
                            // A CRLF pair is dropped from the output by skipping the LF here,
                            // which unfolds header lines; the whitespace after the break is still
                            // copied.
                            if (input.Length == (i + 1) || input[i + 1] != '\n')
                            {
                                return false; // \r without following \n in header
                            }
                            i++;
                        }
                        else if (input[i] == '\n')
                        {
                            return false; // \n without preceding \r in header
                        }
                        else
                        {
                            outputBeforeEncodedText.Append(input[i]);
                        }                        
                        break;
                    case Rfc2047ParseState.Charset:
                        if (input[i] == '?')
                        {
                            state = Rfc2047ParseState.Encoding;
                        }
                        else if (input[i] == '*')
                        {
                            // '*' separates an optional language tag from the charset, as in
                            // "=?UTF-8*en?Q?...".
                            state = Rfc2047ParseState.Language;
                        }
                        else
                        {
                            if (SpecialsInRfc2047.Contains(input[i]))
                            {
                                return false;
                            }
                            charset.Append(input[i]);
                        }
                        break;
                    case Rfc2047ParseState.Language:
                        if (input[i] == '?')
                        {
                            state = Rfc2047ParseState.Encoding;
                        }
                        else
                        {
                            if (SpecialsInRfc2047.Contains(input[i]))
                            {
                                return false;
                            }
                            language.Append(input[i]);
                        }
                        break;
                    case Rfc2047ParseState.Encoding:
                        if (input[i] == '?')
                        {
                            state = Rfc2047ParseState.EncodingText;
                        }
                        else
                        {
                            if (SpecialsInRfc2047.Contains(input[i]))
                            {
                                return false;
                            }
                            encoding.Append(input[i]);
                        }
                        break;
                    case Rfc2047ParseState.EncodingText:
                        if (input[i] == '?')
                        {
                            // A '?' inside the payload must begin the "?=" terminator; the loop's
                            // i++ then leaves i on the closing '=' when EncodingEnd runs.
                            if (input.Length == (i + 1) || input[i + 1] != '=')
                            {
                                return false;
                            }
                            state = Rfc2047ParseState.EncodingEnd;
                        }
                        else
                        {
                            // Encoded text may not contain spaces or tabs, so a word that is never
                            // closed fails instead of absorbing the rest of the header.
                            if (input[i] == ' ' || input[i] == '\t')
                            {
                                return false;
                            }
                            encodedText.Append(input[i]);
                        }
                        break;
                    case Rfc2047ParseState.EncodingEnd:

                        // Rebuilds this word's prefix, e.g. "=?UTF-8?B", to compare against the
                        // start of the next encoded word.
                        StringBuilder encodingEndTotal = new StringBuilder();
                        if (charset.Length > 0)
                        {
                            encodingEndTotal.Append("=?");
                            encodingEndTotal.Append(charset);
                        }
                        if (language.Length > 0)
                        {
                            encodingEndTotal.Append("*");
                            encodingEndTotal.Append(language);
                        }
                        if (encoding.Length > 0)
                        {
                            encodingEndTotal.Append("?");
                            encodingEndTotal.Append(encoding);
                        }

                        bool moreEncodedWordsInBase64 = false;
                        // Looks past the closing '=' only when at least two characters follow it;
                        // with exactly one, Normal processes that character; with none, the loop
                        // ends in EncodingEnd, which is accepted.
                        if (input.Length > (i + 1))
                        {
                            if (input.Length > (i + 2))
                            {
                                state = Rfc2047ParseState.Normal;
                                // Skips whitespace and CRLF pairs after the word. If the first
                                // other character starts another encoded word, i jumps to its '?'
                                // so the whitespace between the two words is discarded. Otherwise
                                // i stays on the '=' and Normal re-reads the whitespace, keeping
                                // it in the output.
                                for (int z = i + 1; z < input.Length; z++)
                                {
                                    if (input[z] == '\r')
                                    {
                                        if (input.Length < (z + 2) || input[z + 1] != '\n')
                                        {
                                            return false;
                                        }
                                        z++;
                                    }
                                    else if (input[z] == '\n')
                                    {
                                        return false;
                                    }
                                    else if (input[z] != ' ' && input[z] != '\t')
                                    {
                                        if (input[z] == '=' && z + 1 < input.Length && input[z + 1] == '?')
                                        {
                                            // Example: "=?UTF-8?B?SGVs?= =?UTF-8?B?bG8=?=": the
                                            // first payload "SGVs" has no '=' padding and the next
                                            // word has the same prefix with "B", so decoding waits
                                            // and both payloads are decoded together as
                                            // "SGVsbG8=". The comparison with "B" is
                                            // case-sensitive.
                                            moreEncodedWordsInBase64 =
                                                encoding.ToString() == "B" &&
                                                input.Substring(z).StartsWith(encodingEndTotal.ToString()) &&
                                                !encodedText.ToString().EndsWith("=");

                                            state = Rfc2047ParseState.Charset;
                                            i = z + 1;
                                            break;
                                        }
                                        state = Rfc2047ParseState.Normal;
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                state = Rfc2047ParseState.Normal;
                            }
                        }

                        // Decodes now unless the payload is being kept for joining; the decoded
                        // text is appended after the ordinary text already collected.
                        if (!moreEncodedWordsInBase64)
                        {
                            string specialEncodeWordOutput;
                            if (!ParseEncodedText(charset.ToString(), language.ToString(), encoding.ToString(), encodedText.ToString(), out specialEncodeWordOutput))
                            {
                                return false;
                            }
                            encodedText.Clear();
                            outputBeforeEncodedText.Append(specialEncodeWordOutput);
                        }
                        charset.Clear();
                        language.Clear();
                        encoding.Clear();

                        break;
                    default:
                        return false;
                }
                i++;
            }

            // Ending in any token state means an encoded word was never closed, so the input is
            // rejected.
            if (state == Rfc2047ParseState.EncodingEnd || state == Rfc2047ParseState.Normal)
            {
                output = outputBeforeEncodedText.ToString();
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Any exception from the charset lookup, the encoding choice or the decoding, such as
        /// invalid base64 or an unknown encoding letter, becomes a false return with a null output.
        /// </summary>
        private static bool ParseEncodedText(string charset, string language, string encoding, string encodedText, out string output)
        {
            output = null;
            try
            {
                Encoding encoder = LfMailStringUtil.GetEncoding(charset, Encoding.ASCII);
                LegalEncodingInRfc2047 encodingType = GetEncoding(encoding);
                output = DecodeString(encodingType, encoder, encodedText);
                return true;
            }
            catch
            {
                return false;
            }
        }

        private static string DecodeString(LegalEncodingInRfc2047 encoding, Encoding encoder, string encodedText)
        {
            // GetEncoding only produces Q or B, so every value that is not B here is Q.
            if (encoding == LegalEncodingInRfc2047.B)
            {
                return DecodeBase64(encoder, encodedText);
            }
            else
            {
                return DecodeQuotedPrintable(encoder, encodedText);
            }
        }

        private static string DecodeBase64(Encoding encoder, string encodedText)
        {
            // Convert.FromBase64String throws FormatException on a malformed payload or one of the
            // wrong length; ParseEncodedText catches it.
            byte[] inputByteArray = Convert.FromBase64String(encodedText);
            return encoder.GetString(inputByteArray);
        }

        private static string DecodeQuotedPrintable(Encoding encoder, string encodedText)
        {
            return QEncoding.Decode(encodedText, encoder);
        }

        /// <summary>
        /// Maps the encoding token to Q or B ignoring case; any other token, including an empty
        /// one, throws, and ParseEncodedText reports that as failure.
        /// </summary>
        private static LegalEncodingInRfc2047 GetEncoding(string encoding)
        {
            if (string.Equals(encoding, "q", StringComparison.OrdinalIgnoreCase))
            {
                return LegalEncodingInRfc2047.Q;
            }
            else if (string.Equals(encoding, "b", StringComparison.OrdinalIgnoreCase))
            {
                return LegalEncodingInRfc2047.B;
            }
            else
            {
                throw new Exception(string.Format("invalid encoding: {0}", encoding));
            }
        }

        /// <summary>
        /// Legal encoding in RFC 2047 encoded words
        /// </summary>
        private enum LegalEncodingInRfc2047
        {
            Q,
            B
        }

        /// <summary>
        /// States of Parse's scanner: Normal copies plain text, the next four collect the parts of
        /// "=?charset*language?encoding?text?=", and EncodingEnd runs once on the closing '=' to
        /// decode and decide what follows.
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
    }
}
