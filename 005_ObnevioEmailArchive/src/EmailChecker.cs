/*
 * Moves mails one at a time from a raw queue to a processing queue after parsing them. Each call
 * to CheckRawEmails dequeues one wrapper, parses it and logs the parse outcome when logging is on.
 * It then either raises PartialMessageFound for a message/partial fragment or enqueues the wrapper
 * on the second queue. An empty raw queue raises Idle instead, so the caller sets the pace by
 * calling repeatedly.
 */
using Obnevio.EmailArchive.Email;
using System;
using System.Collections.Concurrent;
using System.Text;

namespace Obnevio.EmailArchive
{
    /// <summary>
    /// Check email import status and determine next step
    /// </summary>
    internal class EmailChecker
    {
        public event EventHandler<LfMailMessageWrapper> PartialMessageFound = delegate { };
        public event EventHandler Idle = delegate { };

        private IConcurrentQueue<LfMailMessageWrapper> _rawMails;
        private IConcurrentQueue<LfMailMessageWrapper> _emails;
        
        public EmailChecker(IConcurrentQueue<LfMailMessageWrapper> rawMails, IConcurrentQueue<LfMailMessageWrapper> emails)
        {
            _rawMails = rawMails;
            _emails = emails;
        }
        
        public void CheckRawEmails()
        {
            if (_rawMails.Dequeue(out var mailWrapper))
            {
                // The returned flags only feed the log message, so a mail with parse warnings
                // still moves on to the next stage.
                var parseResult = mailWrapper.Parse();
                if(Logging.LfEALogWrapper.IsEnabled())
                {
                    Logging.LfEALogWrapper.ParseResult(mailWrapper.UniqueId, GetLogMsg(parseResult));
                }
                
                if (IsPartialMessage(mailWrapper.Mail))
                {
                    PartialMessageFound(this, mailWrapper);
                }
                else
                {
                    _emails.Enqueue(mailWrapper);
                }
            }
            else
            {
                // Raised with null event args every time a call finds the raw queue empty.
                Idle(this, null);
            }
        }

        private string GetLogMsg(LfMailParserErrorObjs errors)
        {
            // Zero means no flag is set, so no warning text is built.
            if ((long)errors == 0)
            {
                return "Parse successfully";
            }
            var objects = Enum.GetValues(typeof(LfMailParserErrorObjs));
            StringBuilder builder = new StringBuilder(100);
            // Each named non-zero flag whose bits are all contained in errors is appended in the
            // enum's value order. For example, errors A|B gives "Warnings when parsing mail: A,
            // B", and a named combined value whose bits are all set is listed as well.
            foreach (LfMailParserErrorObjs tmp in objects)
            {
                if ((long)tmp != 0 && (tmp & errors) == tmp)
                {
                    if (builder.Length == 0)
                    {
                        builder.Append("Warnings when parsing mail: ");
                        builder.Append(tmp.ToString());
                    }
                    else
                    {
                        builder.Append(", ");
                        builder.Append(tmp.ToString());
                    }
                }
            }
            return builder.ToString();
        }

        private bool IsPartialMessage(LfMailMessage message)
        {
            // A mail counts as a fragment only with media type message/partial (case-insensitive),
            // a non-empty id and a non-zero part number. If any piece is missing, the mail takes
            // the normal path.
            return message != null &&
                   message.ContentType != null &&
                   message.ContentType.MediaType.Equals("message/partial", StringComparison.OrdinalIgnoreCase) &&
                   !String.IsNullOrEmpty(message.ContentType.Id) &&
                   message.ContentType.Number != 0;
        }
    }
}
