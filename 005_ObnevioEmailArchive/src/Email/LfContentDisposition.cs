/*
 * Holds a parsed Content-Disposition header: type, inline flag, file name, three dates, size and
 * the other parameters. TryParse removes comments from the text, lets LfContentDispositionParser
 * fill the out values and copies each one into a new instance.
 */
using System;
using System.Collections.Generic;

namespace Obnevio.EmailArchive.Email
{
	public class LfContentDisposition
	{
		public LfContentDisposition()
		{
		}

		public static bool TryParse(string contentDisposition, out LfContentDisposition lfContentDispositon)
		{
			try
			{
				contentDisposition = GeneralEmailHeaderParser.RemoveComments(contentDisposition, replaceBySpace: true);
				bool inline;
				string dispositionType;
				string fileName;
				DateTime creationDate;
				DateTime modificationDate;
				DateTime readDate;
				Dictionary<string, string> parameters;
				long size;

				// An exception thrown here or by RemoveComments is caught below and turns the
				// result into false.
				LfContentDispositionParser.Parse(contentDisposition, out inline, out dispositionType, out fileName, out creationDate, out modificationDate, out readDate, out parameters, out size);

				lfContentDispositon = new LfContentDisposition();
				lfContentDispositon.CreationDate = creationDate;
				lfContentDispositon.DispositionType = dispositionType;
				lfContentDispositon.FileName = fileName;
				lfContentDispositon.Inline = inline;
				lfContentDispositon.ModificationDate = modificationDate;
				lfContentDispositon.ReadDate = readDate;
				lfContentDispositon.Size = size;
				lfContentDispositon.Parameters = parameters;
				return true;
			}
			catch
			{
				// On failure the out value is a fresh instance, not null, so its dates stay
				// DateTime.MinValue, Size stays 0 and Parameters stays null.
				lfContentDispositon = new LfContentDisposition();
				return false;
			}
		}

		public DateTime CreationDate { get; set; }

		public string DispositionType { get; set; }

		public string FileName { get; set; }

		public bool Inline { get; set; }

		public DateTime ModificationDate { get; set; }

		public Dictionary<string, string> Parameters { get; set; }

		public DateTime ReadDate { get; set; }

		public long Size { get; set; }
	}
}
