/*
 * Splits a Content-Disposition value into its disposition type and its parameter text by scanning
 * it one character at a time. It then passes the parameter text to EncodedWordExtensions.TryParse
 * and copies the filename, date and size parameters into typed out values. Characters before the
 * first semicolon form the type, spaces and tabs right after that semicolon are skipped, and
 * everything after them is parameter text. Every out value is given a default first, so the caller
 * gets defined values even for null or empty input.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Obnevio.EmailArchive.Email
{
  public class LfContentDispositionParser
  {
    /// <summary>
    /// Type collects the disposition type, SemiColon skips spaces and tabs after the first ';', and
    /// Parameter copies the rest verbatim. Only the first semicolon changes state, so later
    /// semicolons stay inside the parameter text.
    /// </summary>
    enum ContentDispositionParserState
    {
      Type,
      Parameter,

      SemiColon,
    }
    static readonly List<char> LwspChars = new List<char>() { ' ', '\t' };
    static char SemiColon = ';';

    public static void Parse(string contentDisposition, out bool inline, out string dispositionType, out string filename, out DateTime creationDate, out DateTime modificationDate, out DateTime readDate, out Dictionary<string, string> paras, out long size)
    {
      // These defaults are returned unchanged for null or empty input. Size starts at -1, which is
      // distinct from the 0 set when a size parameter is present but unparsable.
      inline = true;
      dispositionType = null;
      filename = null;
      creationDate = DateTime.MinValue;
      modificationDate = DateTime.MinValue;
      paras = null;
      readDate = DateTime.MinValue;
      size = -1;

      if (!string.IsNullOrEmpty(contentDisposition))
      {
        StringBuilder ctypeBuilder = new StringBuilder(10);
        StringBuilder paraBuilder = new StringBuilder();

        ContentDispositionParserState state = ContentDispositionParserState.Type;

        for (int i = 0; i < contentDisposition.Length; i++)
        {
          switch (state)
          {
            case ContentDispositionParserState.Type:
              // Example: "attachment; filename=a.txt" gives type "attachment" and parameter text
              // "filename=a.txt".
              if (contentDisposition[i] == SemiColon)
              {
                state = ContentDispositionParserState.SemiColon;
              }
              else
              {
                ctypeBuilder.Append(contentDisposition[i]);
              }
              break;
            case ContentDispositionParserState.SemiColon:
              if (LwspChars.Contains(contentDisposition[i]))
              {
                // This break leaves only the switch, not the for loop, so scanning moves on to the
                // next character while still skipping whitespace.
                break;
              }
              else
              {
                state = ContentDispositionParserState.Parameter;
                paraBuilder.Append(contentDisposition[i]);
              }
              break;
            case ContentDispositionParserState.Parameter:
              paraBuilder.Append(contentDisposition[i]);
              break;
            default:
              break;
          }
        }

        // The type is compared untrimmed and case-insensitively. Any value other than "inline",
        // including an empty type, sets inline to false.
        dispositionType = ctypeBuilder.ToString();
        if (string.Equals(dispositionType, "inline", StringComparison.OrdinalIgnoreCase))
        {
          inline = true;
        }
        else
        {
          inline = false;
        }

        string paraString = paraBuilder.ToString();
        if (!string.IsNullOrEmpty(paraString))
        {
          if (EncodedWordExtensions.TryParse(paraString, out Dictionary<string, ContentTypeParameter> parasDic))
          {
            // Keys are copied as parsed into a dictionary with the default comparer, while the
            // lookups for known names below match case-insensitively.
            paras = new Dictionary<string, string>();
            foreach (var keyValuePair in parasDic)
            {
              paras.Add(keyValuePair.Key, keyValuePair.Value.Value);
              if (string.Equals(keyValuePair.Key, "filename", StringComparison.OrdinalIgnoreCase))
              {
                // The filename is decoded as an encoded-word when possible; otherwise the raw
                // parameter value is kept.
                if (!EncodedWord.Parse(keyValuePair.Value.Value, out filename))
                {
                  filename = keyValuePair.Value.Value;
                }
              }
              else if (string.Equals(keyValuePair.Key, "creation-date", StringComparison.OrdinalIgnoreCase))
              {
                // A failed date parse is reset to MinValue, so nothing the parser wrote on failure
                // reaches the caller. The same applies to the two dates below.
                if (!GeneralEmailHeaderParser.TryParseDateTime(keyValuePair.Value.Value, out creationDate))
                {
                  creationDate = DateTime.MinValue;
                }
              }
              else if (string.Equals(keyValuePair.Key, "modification-date", StringComparison.OrdinalIgnoreCase))
              {
                if (!GeneralEmailHeaderParser.TryParseDateTime(keyValuePair.Value.Value, out modificationDate))
                {
                  modificationDate = DateTime.MinValue;
                }
              }
              else if (string.Equals(keyValuePair.Key, "read-date", StringComparison.OrdinalIgnoreCase))
              {
                if (!GeneralEmailHeaderParser.TryParseDateTime(keyValuePair.Value.Value, out readDate))
                {
                  readDate = DateTime.MinValue;
                }
              }
              else if (string.Equals(keyValuePair.Key, "size", StringComparison.OrdinalIgnoreCase))
              {
                // An empty or non-numeric size yields 0; a numeric one is written straight into
                // size by long.TryParse.
                if (string.IsNullOrEmpty(keyValuePair.Value.Value) || !long.TryParse(keyValuePair.Value.Value, out size))
                {
                  size = 0;
                }
              }
            }
          }
        }
      }
    }
  }
}
