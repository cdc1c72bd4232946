/*
 * Splits an optional trailing :port from a server name, keeping the colons of an unbracketed IPv6
 * address, then converts the name to its ASCII IDN form.
 */
using System.Globalization;

namespace Obnevio.ImportAgent.Library
{
  public static class ServerNameParser
  {
    public static LfServerName GetLfServerName(string name)
    {
      string actualName = name;
      int? port = null;
      int index = name.LastIndexOf(':');
      if (index != -1)
      {
        int endBracket = name.IndexOf(']');
        // "[::1]:80" has ']' before the last colon, so Port is 80; "fe80::1" has several colons
        // and no bracket, so nothing is split off.
        bool hasPort = name.IndexOf(':') == index || (endBracket != -1 && endBracket < index);
        if (hasPort)
        {
          actualName = name.Substring(0, index);
          int p;
          if (int.TryParse(name.Substring(index + 1), out p))
            port = p;
        }
      }
      IdnMapping converter = new IdnMapping();
      actualName = converter.GetAscii(actualName);
      return new LfServerName() { Name = actualName, Port = port };
    }
  } 

  public class LfServerName
  {
    public string Name;
    public int? Port;
  }
}
