/*
 * Validates and normalises a MIME-Version value. Comments are removed and the ends trimmed, then
 * the remainder must be digits, one dot, and digits. Spaces or tabs are allowed between them but
 * dropped from the output, so "1 . 0" yields "1.0". Null or empty input returns true with the
 * input unchanged, and any failure returns false with output still equal to the input.
 */
using System;
using System.Text;

namespace Obnevio.EmailArchive.Email
{
  internal class LfMailMimeHeaderParser
  {
    private enum ParseVersionState
    {
      Left,
      Right,
    }

    private static readonly char[] LwspChars = new char[] { ' ', '\t' };

    public static bool GetMimeVersion(string input, out string output)
    {
      output = input;
      if (string.IsNullOrEmpty(input)) return true;

      string result = GeneralEmailHeaderParser.RemoveComments(input, false).Trim(LwspChars);

      StringBuilder builder = new StringBuilder(result.Length);
      ParseVersionState state = ParseVersionState.Left;

      foreach (char ch in result)
      {
        switch (state)
        {
          case ParseVersionState.Left:
            if (IsDigit(ch))
            {
              builder.Append(ch);
            }
            else if (ch == '.')
            {
              builder.Append(ch);
              state = ParseVersionState.Right;
            }
            else if (!IsWSP(ch)) return false;
            // In Left, a space or tab is skipped, while any other character that is not a digit or
            // the dot rejects the value.
            break;
          case ParseVersionState.Right:
            if (IsDigit(ch))
            {
              builder.Append(ch);
            }
            else
            {
              if (!IsWSP(ch))
              {
                // In Right, a second dot or any other non-digit, non-whitespace character rejects
                // the value.
                return false;
              }
            }
            break;
        }
      }
      // Success needs only the dot to have been reached, so "1." gives "1." and "." gives ".",
      // with no digits required on either side.
      if (state == ParseVersionState.Right)
      {
        output = builder.ToString();
        return true;
      }
      else
      {
        return false;
      }
    }

    private static bool IsDigit(char ch)
    {
      return ((ch >= '0') && (ch <= '9'));
    }

    private static bool IsWSP(char ch)
    {
      return ((ch == ' ') || (ch == '\t'));
    }
  }
}
