/*
 * Reads an Outlook message's sender, recipients, subject, times and importance once, in the
 * constructor, into values that cannot be changed from outside. A missing value gets a fallback,
 * so the string values never hold null. One helper splits the recipients by kind into a list of
 * names and a list of addresses.
 */
using System;
using System.Linq;
using MsgReader.Outlook;
using Obnevio.ImportAgent.Library;

namespace Obnevio.ImportAgent.Service
{
    /// <summary>
    /// The mail properties of an Outlook .msg file that its tokens offer: sender, recipients by
    /// kind (names and addresses), subject, sent and received times and priority.
    /// </summary>
    public class EmailInfo
    {
        public EmailInfo(OutlookStorage.Message message)
        {
            From = message.Sender?.DisplayName ?? string.Empty;
            FromAddr = message.Sender?.Email ?? string.Empty;
            To = GetRecipients(message, RecipientType.To, false);
            ToAddr = GetRecipients(message, RecipientType.To, true);
            CC = GetRecipients(message, RecipientType.Cc, false);
            CCAddr = GetRecipients(message, RecipientType.Cc, true);
            BCC = GetRecipients(message, RecipientType.Bcc, false);
            BCCAddr = GetRecipients(message, RecipientType.Bcc, true);
            Subject = message.Subject ?? string.Empty;
            // An unknown sent time becomes DateTime.MinValue; a known one is converted to this
            // machine's local time.
            SentTime = message.SentOn?.LocalDateTime ?? DateTime.MinValue;
            // A missing received time falls back to the sent time, so a message with neither time
            // gets DateTime.MinValue for both.
            ReceivedTime = message.ReceivedOn?.LocalDateTime ?? SentTime;
            // A message without an importance counts as Normal; Priority keeps the enum member's
            // name and PriorityInt its numeric value.
            MessageImportance importance = message.Importance ?? MessageImportance.Normal;
            Priority = importance.ToString();
            PriorityInt = (int)importance;
        }

        public string From { get; private set; }
        public string FromAddr { get; private set; }
        public MultipleTokenValueModel To { get; private set; }
        public MultipleTokenValueModel ToAddr { get; private set; }
        public MultipleTokenValueModel CC { get; private set; }
        public MultipleTokenValueModel CCAddr { get; private set; }
        public MultipleTokenValueModel BCC { get; private set; }
        public MultipleTokenValueModel BCCAddr { get; private set; }
        public string Subject { get; private set; }
        public DateTime SentTime { get; private set; }
        public DateTime ReceivedTime { get; private set; }
        public string Priority { get; private set; }
        public int PriorityInt { get; private set; }

        private static MultipleTokenValueModel GetRecipients(OutlookStorage.Message message, RecipientType type, bool addresses)
        {
            // Keeps the recipients of the given kind in message order and takes either the address
            // or the display name; with none of that kind, the model gets an empty array.
            return new MultipleTokenValueModel(message.Recipients
                .Where(r => r.Type == type)
                .Select(r => addresses ? r.Email : r.DisplayName)
                .ToArray());
        }
    }
}
