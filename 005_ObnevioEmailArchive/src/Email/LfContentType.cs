/*
 * A property bag for a parsed Content-Type header: media type, charset, boundary, name and further
 * fields, with no parsing of its own.
 */
using System;
using System.Collections.Generic;

namespace Obnevio.EmailArchive.Email
{
	public class LfContentType
	{
		/// <summary>
		/// A new instance means text/plain in us-ascii; Boundary, Name and Parameters start null.
		/// </summary>
		public LfContentType()
		{
			MediaType = "text/plain";
			CharSet = "us-ascii";
		}

		public string Boundary { get; set; }

		public string CharSet
		{
			get;
			set;
		}

		public string MediaType
		{
			get;
			set;
		}

		// Used for attachments
		public string Name { get; set; }

		public Dictionary<string, string> Parameters { get; set; }

		public string Id { get; set; }

        public int Number { get; set; }

        public int Total { get; set; }

        public string AccessType { get; set; }

        public DateTime Expiration { get; set; }

        public long Size { get; set; }

        public string Permission { get; set; }

        public string Site { get; set; }

        public string Directory { get; set; }

        public string Mode { get; set; }

        public string Server { get; set; }

        public string Subject { get; set; }

        public string URL { get; set; }
    }
}
