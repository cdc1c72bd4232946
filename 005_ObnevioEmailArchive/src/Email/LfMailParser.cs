using System;
using System.Text;
using System.IO;

namespace Obnevio.EmailArchive.Email
{
	/// <summary>
	/// Turns a stored message into an LfMailMessage, decoding each leaf body and gathering
	/// attachments and alternate views up into the parent entity.
	/// </summary>
	public class LfMailParser : LfMailReader
	{
		#region Constructors / Destructor

		public LfMailParser()
		{
		}

		#endregion Constructors / Destructor

		#region Methods

		public bool Parse(string sEmlPath, out LfMailMessage message)
		{
			// FileMode.Open throws when the file does not exist, so a missing path surfaces as an
			// exception rather than a false result.
			using (var fileStream = System.IO.File.Open(sEmlPath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite))
			{
				return this.Parse(fileStream, out message);
			}
		}

		public bool Parse(Stream stream, out LfMailMessage message)
		{
			// Non-critical error flags still count as success here; only the CriticalError bit
			// makes this overload return false.
			LfMailParserErrorObjs result = Read(stream, out message);
			return (result & LfMailParserErrorObjs.CriticalError) != LfMailParserErrorObjs.CriticalError;
		}

		/// <summary>
		/// Unlike the stream overloads, this returns the full error flags so callers can see
		/// non-critical problems too.
		/// </summary>
		public LfMailParserErrorObjs Parse(byte[] data, out LfMailMessage message)
		{
			using (MemoryStream ms = new MemoryStream(data))
			{
				return Read(ms, out message);
			}
		}

		#endregion Methods

		#region Overridden Methods

		protected override void HandleBody(LfMailMessage message, StringBuilder mimeEntity)
		{
			// The base handler runs first so the entity's headers and body are in place before the
			// body is decoded.
			base.HandleBody(message, mimeEntity);

			string strBodyContent = mimeEntity.ToString();
			// Only entities without a multipart boundary can be attachments; multipart containers
			// are handled through their children.
			bool isAttachement = message.ContentType != null &&
								 String.IsNullOrEmpty(message.ContentType.Boundary) &&
								 IsAttachement(message);

			// The decoded bytes are both stored as the body and used as the attachment content, so
			// both share one buffer.
			byte[] buffer = GetMessageBytes(message.ContentTransferEncoding, strBodyContent);

			if (isAttachement)
			{
				SaveAttachment(message, buffer);
			}

			message.BodyContent = buffer;
		}

		/// <summary>
		/// Ensures attachments are copied to the parent message and checks for alternate views.
		/// </summary>
		/// <param name="child">The current mime entity that is being copied to the parent</param>
		/// <param name="message">The Parent MimeMessage</param>
		protected override void EndChildEntity(LfMailMessage child, LfMailMessage message, string parentBoundaryStart, bool parentBoundaryEnd)
		{
			base.EndChildEntity(child, message, parentBoundaryStart, parentBoundaryEnd);

			// Views already collected by the child are lifted one level so that nested multiparts
			// end up on the top message.
			if (child.AlternateViews != null)
			{
				foreach (var view in child.AlternateViews)
				{
					message.AlternateViews.Add(view);
				}
			}

			if (IsAlternativeView(child))
			{
				// Add it to the alternate views collection
				LfAlternateView view = new LfAlternateView(child.BodyContent);
				if (child.ContentID != null)
				{
					view.ContentId = RemoveBrackets(child.ContentID.ToString());
				}
				view.ContentType = child.ContentType;
				view.TransferEncoding = child.ContentTransferEncoding;

				message.AlternateViews.Add(view);
			}

			// Attachments are lifted the same way, so a deeply nested attachment reaches the
			// outermost message.
			if (child.Attachments != null)
			{
				foreach (var attachment in child.Attachments)
				{
					message.Attachments.Add(attachment);
				}
			}
		}

		#endregion Overridden Methods

		#region Helper Functions
		/// <summary>
		/// Any decode failure falls back to the raw ASCII bytes of the text, so a malformed body
		/// never aborts parsing.
		/// </summary>
		private byte[] GetMessageBytes(LfTransferEncoding encoding, string transferEncodedMessage)
		{
			try
			{
				switch (encoding)
				{
					case LfTransferEncoding.Base64:
						return Convert.FromBase64String(transferEncodedMessage);
					case LfTransferEncoding.QuotedPrintable:
						return QuotedPrintable.Decode(transferEncodedMessage);
					case LfTransferEncoding.UUEncode:
						return UUEncode.Decode(transferEncodedMessage);
					case LfTransferEncoding.SevenBit:
					default:
						// 7bit, 8bit (which the header processor maps to SevenBit), binary and
						// unrecognised encodings hold one byte per char, as the stream reader read
						// them, so Latin-1 gives those bytes back.
						return Encoding.GetEncoding(28591).GetBytes(transferEncodedMessage);
				}
			}
			catch
			{
				return Encoding.ASCII.GetBytes(transferEncodedMessage);
			}
		}

		// Save an attachment stream to file and add it to the messages attachment collection
		private void SaveAttachment(LfMailMessage message, byte[] buffer)
		{
			LfAttachment attachment = GetAttachmentFromStream(message, buffer);
			message.Attachments.Add(attachment);
		}

		// Gets an LfAttachment object based on the MimeEntity
		private LfAttachment GetAttachmentFromStream(LfMailMessage message, byte[] buffer)
		{
			LfAttachment attachment = new LfAttachment(buffer, message.ContentType);

			// Set the attachments properties
			if (message.ContentDisposition != null)
			{
				LfContentDisposition messageContentDisposition = message.ContentDisposition;
				LfContentDisposition attachmentContentDisposition = attachment.ContentDisposition;

				// DateTime.MinValue means the date was absent, so only real dates overwrite the
				// attachment's defaults.
				if (messageContentDisposition.CreationDate > DateTime.MinValue)
				{
					attachmentContentDisposition.CreationDate = messageContentDisposition.CreationDate;
				}

				attachmentContentDisposition.DispositionType = messageContentDisposition.DispositionType;
				attachmentContentDisposition.FileName = messageContentDisposition.FileName;
				attachmentContentDisposition.Inline = messageContentDisposition.Inline;

				if (messageContentDisposition.ModificationDate > DateTime.MinValue)
				{
					attachmentContentDisposition.ModificationDate = messageContentDisposition.ModificationDate;
				}
				if (messageContentDisposition.ReadDate > DateTime.MinValue)
				{
					attachmentContentDisposition.ReadDate = messageContentDisposition.ReadDate;
				}
				if (messageContentDisposition.Size > 0)
				{
					attachmentContentDisposition.Size = messageContentDisposition.Size;
				}
			}

			// The disposition file name wins; the content type name is only used when there is no
			// disposition or its FileName is null.
			attachment.Name = message.ContentDisposition?.FileName ?? message.ContentType.Name;

			// If the attached file is an email itself, we want to try and set the name as the subject instead to make
			// finding attachments easier
			if (message.ContentType != null &&
				message.ContentType.MediaType.Equals("message/rfc822", StringComparison.OrdinalIgnoreCase))
			{
				// Try to parse the message stream
				LfMailParser newParser = new LfMailParser();

				using (MemoryStream extractMemoryStream = new MemoryStream(buffer))
				{
					// On success the name becomes the subject plus ".eml", for example "Invoice"
					// becomes "Invoice.eml".
					if (newParser.Parse(extractMemoryStream, out var messageAttachment) && messageAttachment != null && !String.IsNullOrEmpty(messageAttachment.Subject))
					{
						// Set the attachment name as the subject instead if we were able to parse
						attachment.Name = messageAttachment.Subject + ".eml";
					}
				}
			}

			if (message.ContentID != null)
			{
				attachment.ContentId = RemoveBrackets(message.ContentID.ToString());
			}
			attachment.TransferEncoding = message.ContentTransferEncoding;

			return attachment;
		}

		private string RemoveBrackets(string parameterString)
		{
			if (parameterString == null)
			{
				return null;
			}

			// Only a value wrapped in both '<' and '>' is stripped, so "<a@b>" becomes "a@b" and
			// "<a@b" stays unchanged.
			if (parameterString.Length < 1 || parameterString[0] != '<' || parameterString[parameterString.Length - 1] != '>')
			{
				return parameterString;
			}

			return parameterString.Substring(1, parameterString.Length - 2);
		}

		#endregion // Helper Functions
	}
}
