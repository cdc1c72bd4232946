/*
 * Builds an LfContentType from a Content-Type value with the same three-state scan as the
 * disposition parser: media type up to the first semicolon, whitespace skipped after it, and the
 * rest kept as parameter text. Comments are stripped from the parameter text only, and
 * EncodedWordExtensions.TryParse then turns it into a dictionary. Every parameter is stored in
 * Parameters, and known names are also copied onto typed properties. For null or empty input a
 * fresh LfContentType is returned with MediaType not assigned. SetContentTypeFields checks
 * MediaType for null to apply its default.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Obnevio.EmailArchive.Email
{
  public class LfContentTypeParser
  {
    /// <summary>
    /// Type collects the media type, SemiColon skips spaces and tabs after the first ';', and
    /// Parameter copies the rest verbatim.
    /// </summary>
    enum ContentTypeParserState
    {
      Type,
      Parameter,

      SemiColon,
    }

    static readonly List<char> LwspChars = new List<char>() { ' ', '\t' };
    static char SemiColon = ';';

    public static void Parse(string contentType, out LfContentType ret)
    {
      ret = new LfContentType();
      if (!string.IsNullOrEmpty(contentType))
      {
        StringBuilder ctypeBuilder = new StringBuilder(16);
        StringBuilder paraBuilder = new StringBuilder();

        ContentTypeParserState state = ContentTypeParserState.Type;

        for (int i = 0; i < contentType.Length; i++)
        {
          switch (state)
          {
            case ContentTypeParserState.Type:
              // Example: "text/html; charset=utf-8" gives MediaType "text/html" and parameter text
              // "charset=utf-8". Whitespace and comments before the semicolon stay in the media
              // type.
              if (contentType[i] == SemiColon)
              {
                state = ContentTypeParserState.SemiColon;
              }
              else
              {
                ctypeBuilder.Append(contentType[i]);
              }
              break;
            case ContentTypeParserState.SemiColon:
              if (LwspChars.Contains(contentType[i]))
              {
                // This break leaves only the switch, so the loop keeps skipping whitespace until
                // the first non-space character starts the parameters.
                break;
              }
              else
              {
                state = ContentTypeParserState.Parameter;
                paraBuilder.Append(contentType[i]);
              }
              break;
            case ContentTypeParserState.Parameter:
              paraBuilder.Append(contentType[i]);
              break;
          }
        }

        // MediaType is assigned for every non-empty input. It becomes "" rather than null when the
        // input starts with ';', so no default media type is applied later in that case.
        ret.MediaType = ctypeBuilder.ToString();
        string paraString = paraBuilder.ToString();
        if (!string.IsNullOrEmpty(paraString))
        {
          // Comments are removed before parameter parsing so that parenthesised text is not read
          // as part of a value.
          paraString = GeneralEmailHeaderParser.RemoveComments(paraString, false);

          if (EncodedWordExtensions.TryParse(paraString, out Dictionary<string, ContentTypeParameter> parasDic))
          {
            // The case-insensitive comparer lets callers look up "Charset" and "charset" alike.
            ret.Parameters = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var keyValuePair in parasDic)
            {
              ret.Parameters.Add(keyValuePair.Key, keyValuePair.Value.Value);

              // Each known name is matched case-insensitively. Names not listed here are kept only
              // in Parameters.
              if (string.Equals(keyValuePair.Key, "boundary", StringComparison.OrdinalIgnoreCase))
              {
                ret.Boundary = keyValuePair.Value.Value;
              }
              else if (string.Equals(keyValuePair.Key, "charset", StringComparison.OrdinalIgnoreCase))
              {
                ret.CharSet = keyValuePair.Value.Value;
              }
              else if (string.Equals(keyValuePair.Key, "name", StringComparison.OrdinalIgnoreCase))
              {
                // Name is decoded as an encoded-word when possible, with the raw value as
                // fallback, as filename is in the disposition parser.
                if (!EncodedWord.Parse(keyValuePair.Value.Value, out string name))
                {
                  name = keyValuePair.Value.Value;
                }
                ret.Name = name;
              }
              else if (string.Equals(keyValuePair.Key, "id", StringComparison.OrdinalIgnoreCase))
              {
                ret.Id = keyValuePair.Value.Value;
              }
              else if (string.Equals(keyValuePair.Key, "number", StringComparison.OrdinalIgnoreCase))
              {
                int num;
                // A non-numeric number or total becomes 0; for example "number=abc" sets Number to
                // 0.
                if (!int.TryParse(keyValuePair.Value.Value, out num))
                {
                  num = 0;
                }
                ret.Number = num;
              }
              else if (string.Equals(keyValuePair.Key, "total", StringComparison.OrdinalIgnoreCase))
              {
                int total;
                if (!int.TryParse(keyValuePair.Value.Value, out total))
                {
                  total = 0;
                }
                ret.Total = total;
              }
              else if (string.Equals(keyValuePair.Key, "access-type", StringComparison.OrdinalIgnoreCase))
              {
                ret.AccessType = keyValuePair.Value.Value;
              }
              else if (string.Equals(keyValuePair.Key, "expiration", StringComparison.OrdinalIgnoreCase))
              {
                // An unparsable expiration date becomes DateTime.MinValue instead of leaving the
                // property unchanged.
                if (GeneralEmailHeaderParser.TryParseDateTime(keyValuePair.Value.Value, out DateTime expiaDate))
                {
                  ret.Expiration = expiaDate;
                }
                else
                {
                  ret.Expiration = DateTime.MinValue;
                }
              }
              else if (string.Equals(keyValuePair.Key, "size", StringComparison.OrdinalIgnoreCase))
              {
                long size;
                // IsNullOrEmpty short-circuits before long.TryParse, and either failure sets Size
                // to 0.
                if (string.IsNullOrEmpty(keyValuePair.Value.Value) || !long.TryParse(keyValuePair.Value.Value, out size))
                {
                  size = 0;
                }
                ret.Size = size;
              }
              else if (string.Equals(keyValuePair.Key, "permission", StringComparison.OrdinalIgnoreCase))
              {
                // The remaining external-body parameters are copied as raw strings without
                // decoding.
                ret.Permission = keyValuePair.Value.Value;
              }
              else if (string.Equals(keyValuePair.Key, "site", StringComparison.OrdinalIgnoreCase))
              {
                ret.Site = keyValuePair.Value.Value;
              }
              else if (string.Equals(keyValuePair.Key, "directory", StringComparison.OrdinalIgnoreCase))
              {
                ret.Directory = keyValuePair.Value.Value;
              }
              else if (string.Equals(keyValuePair.Key, "mode", StringComparison.OrdinalIgnoreCase))
              {
                ret.Mode = keyValuePair.Value.Value;
              }
              else if (string.Equals(keyValuePair.Key, "server", StringComparison.OrdinalIgnoreCase))
              {
                ret.Server = keyValuePair.Value.Value;
              }
              else if (string.Equals(keyValuePair.Key, "subject", StringComparison.OrdinalIgnoreCase))
              {
                ret.Subject = keyValuePair.Value.Value;
              }
              else if (string.Equals(keyValuePair.Key, "url", StringComparison.OrdinalIgnoreCase))
              {
                ret.URL = keyValuePair.Value.Value;
              }
            }
          }
        }
      }
    }
  }
}
