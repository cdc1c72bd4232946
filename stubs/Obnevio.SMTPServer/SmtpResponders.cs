// Stands in for Obnevio.SMTPServer (the maker's SMTP server library): the replies, session data,
// responder interfaces, default responders and factories that the Email Archive plugs into.
using System.Collections.Generic;
using Obnevio.SMTPServer.MIME;

namespace Obnevio.SMTPServer
{
    /// <summary>
    /// One SMTP reply: a three-digit code and its text. Code 0 (SmtpResponses.None) means "no reply".
    /// </summary>
    public class SmtpResponse
    {
        public SmtpResponse(int code, string message)
        {
            Code = code;
            Message = message;
        }

        public int Code { get; }

        public string Message { get; }

        public override string ToString()
        {
            return $"{Code} {Message}";
        }
    }

    /// <summary>
    /// The shared reply instances; responders return these and callers compare them by reference.
    /// </summary>
    public static class SmtpResponses
    {
        public static readonly SmtpResponse None = new SmtpResponse(0, "");
        public static readonly SmtpResponse OK = new SmtpResponse(250, "OK");
        public static readonly SmtpResponse DataStart = new SmtpResponse(354, "Start mail input; end with <CRLF>.<CRLF>");
        public static readonly SmtpResponse AddressNotAllowed = new SmtpResponse(550, "Mailbox not allowed");
        public static readonly SmtpResponse MailSizeTooLarge = new SmtpResponse(552, "Message size exceeds fixed maximum message size");
        public static readonly SmtpResponse DemoNotAllowed = new SmtpResponse(554, "Maximum number of mails for a demo licence exceeded");
    }

    /// <summary>
    /// What the responders see of one SMTP session.
    /// </summary>
    public interface ISmtpSessionInfo
    {
        /// <summary>
        /// Accounts the recipients of the current transaction were routed to; cleared with each
        /// new transaction.
        /// </summary>
        List<string> AccountIds { get; }
    }

    /// <summary>
    /// Limits the server and the responders enforce.
    /// </summary>
    public interface IConfiguredSmtpRestrictions
    {
        long MaxMailMessageSize { get; }

        long MaxNumberOfIncomingMails { get; }
    }

    /// <summary>
    /// Receives the message text of DATA: DataStart answers the DATA command, DataLine gets each
    /// line as sent (still dot-stuffed, without CRLF) and answers None to go on, DataEnd answers
    /// the final dot.
    /// </summary>
    public interface IRespondToSmtpData
    {
        SmtpResponse DataStart(ISmtpSessionInfo sessionInfo);

        SmtpResponse DataLine(ISmtpSessionInfo sessionInfo, byte[] lineBuf);

        SmtpResponse DataEnd(ISmtpSessionInfo sessionInfo);
    }

    /// <summary>
    /// Answers RCPT TO.
    /// </summary>
    public interface IRespondToSmtpRecipientTo
    {
        SmtpResponse VerifyRecipientTo(ISmtpSessionInfo sessionInfo, MailAddressWithParameters mailAddressWithParameters);
    }

    /// <summary>
    /// The responders of one session.
    /// </summary>
    public interface ISmtpResponderFactory
    {
        IRespondToSmtpData DataResponder { get; }

        IRespondToSmtpRecipientTo RecipientToResponder { get; }
    }

    /// <summary>
    /// Called once per accepted connection for that session's responders.
    /// </summary>
    public interface ICreateSmtpResponderFactory
    {
        ISmtpResponderFactory Create();
    }

    /// <summary>
    /// Holds the session's responders, the default ones unless replaced.
    /// </summary>
    public class SmtpResponderFactory : ISmtpResponderFactory
    {
        public SmtpResponderFactory(IConfiguredSmtpRestrictions configuration)
        {
            DataResponder = new SmtpDataResponder(configuration);
            RecipientToResponder = new SmtpRecipientToResponder(configuration, new XamarinEmailValidator());
        }

        public IRespondToSmtpData DataResponder { get; set; }

        public IRespondToSmtpRecipientTo RecipientToResponder { get; set; }
    }

    /// <summary>
    /// Default DATA responder: accepts the data and drops it.
    /// </summary>
    public class SmtpDataResponder : IRespondToSmtpData
    {
        public SmtpDataResponder(IConfiguredSmtpRestrictions configuration)
        {
        }

        public virtual SmtpResponse DataStart(ISmtpSessionInfo sessionInfo)
        {
            return SmtpResponses.DataStart;
        }

        public virtual SmtpResponse DataLine(ISmtpSessionInfo sessionInfo, byte[] lineBuf)
        {
            return SmtpResponses.None;
        }

        public virtual SmtpResponse DataEnd(ISmtpSessionInfo sessionInfo)
        {
            return SmtpResponses.OK;
        }
    }

    /// <summary>
    /// Default RCPT TO responder: accepts any well-formed address.
    /// </summary>
    public class SmtpRecipientToResponder : IRespondToSmtpRecipientTo
    {
        private readonly XamarinEmailValidator _validator;

        public SmtpRecipientToResponder(IConfiguredSmtpRestrictions configuration, XamarinEmailValidator validator)
        {
            _validator = validator;
        }

        public virtual SmtpResponse VerifyRecipientTo(ISmtpSessionInfo sessionInfo, MailAddressWithParameters mailAddressWithParameters)
        {
            return _validator.Validate(mailAddressWithParameters.MailBox) ? SmtpResponses.OK : SmtpResponses.AddressNotAllowed;
        }
    }
}
