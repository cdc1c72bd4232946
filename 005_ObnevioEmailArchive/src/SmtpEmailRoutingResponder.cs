/*
 * Decides whether an SMTP recipient is accepted: the standard recipient checks run first, then a
 * routing rule must map the address to an account. Each accepted recipient records its account id
 * on the shared session, once per distinct id, and every outcome is logged.
 */
using System;
using Obnevio.EmailArchive.Logging;
using Obnevio.SMTPServer;
using Obnevio.SMTPServer.MIME;

namespace Obnevio.EmailArchive
{
    internal class SmtpEmailRoutingResponder : IRespondToSmtpRecipientTo
    {
        IConfiguredSmtpRestrictions _configuration;
        IVerifyRoutingRule _routingRule;
        SmtpRecipientToResponder _baseRectToResponder;

        public SmtpEmailRoutingResponder(IConfiguredSmtpRestrictions configuration,
            IVerifyRoutingRule routingRule) {
            _baseRectToResponder = new SmtpRecipientToResponder(configuration, new XamarinEmailValidator());
            _configuration = configuration;
            _routingRule = routingRule;
        }

        public SmtpResponse VerifyRecipientTo(ISmtpSessionInfo sessionInfo, MailAddressWithParameters mailAddressWithParameters) {
            SmtpResponse verificationResponse = _baseRectToResponder.VerifyRecipientTo(sessionInfo, mailAddressWithParameters);
            // Any non-OK result from the base checks is returned unchanged, so the routing rule
            // only sees addresses that already passed them.
            if (verificationResponse != SmtpResponses.OK) {
                return verificationResponse;
            }

            string emailAddress = mailAddressWithParameters.MailBox;

            if (_routingRule.Verify(emailAddress, out string accountId)) {
                // Several recipients can map to one account, and this check keeps the session's
                // list free of repeats.
                if (!sessionInfo.AccountIds.Contains(accountId)) {
                    sessionInfo.AccountIds.Add(accountId);
                }

                LfEALogWrapper.SmtpRecipientAccept();
                return SmtpResponses.OK;
            }

            LfEALogWrapper.SmtpRecipientReject(emailAddress);
            return SmtpResponses.AddressNotAllowed;
        }
    }
}
