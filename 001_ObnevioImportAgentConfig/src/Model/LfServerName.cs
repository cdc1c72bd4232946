using System;

namespace Obnevio.ImportAgent.Config.Model
{
	public class LfServerName
	{
		public string Name { get; set; }
		public int Port { get; set; }

		/* Parse the indicated string to obtain the name and port portions, describing
		 * the indicated host.
		 * We use the infamous TryGetServerAndPort pattern here to indicate we will always succeed in processing the input.  
		 * Invalid inputs will simply return some "null" outputs.
		 */
		public void GetServerAndPort(string server)
		{
			// Any input with no usable port yields the whole string as Name and Port 0; null or
			// empty input gives a null or empty Name.
			Name = server;
			Port = 0;

			if (!string.IsNullOrEmpty(server))
			{
				// find the rightmost :
				int colonAt = server.LastIndexOf(':');

				if (colonAt != -1)
				{
					// protect against ipv6 and potential others
					int bracketAt = server.IndexOf(']');
					// Splits only when there is one colon, or a closing bracket before the last
					// colon, so a bare IPv6 address such as ::1 stays whole in Name.
					if (server.IndexOf(':') == colonAt || (bracketAt != -1 && bracketAt < colonAt))
					{
						// we found one colon, or it is a IPv6 address of the form [::1]:8080 (bracket before colon)
						string portPart = server.Substring(colonAt + 1);
						Name = server.Substring(0, colonAt);

						int number;
						// A port part that does not parse leaves Port at 0, but Name has already
						// lost the colon and text after it.
						if (Int32.TryParse(portPart, out number))
						{
							Port = number;
						}
					}
				}
			}
		}
	}
}
