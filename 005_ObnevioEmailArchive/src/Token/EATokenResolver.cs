/*
 * Creates a token substituter and registers each token type twice, once in percent-sign form and
 * once in dollar-sign form. Both forms are resolved through a callback that carries the token
 * type. Parsing asks an IEATokenSubstituteContext for the values. A string that is exactly one
 * token gives back the typed value, while any other string goes through text substitution.
 */
using System;

namespace Obnevio.EmailArchive.Token
{
    public class EATokenResolver
    {
        private EATokenSubstituter _tokenSubstituter;

        public EATokenResolver()
        {
            _tokenSubstituter = new EATokenSubstituter();
        }

        /// <summary>
        /// Both definitions share the name from EAToken.GetTokenString and store the enum in
        /// SourceValue, which ParseFieldValue later casts back to EATokenType.
        /// </summary>
        public void RegisterToken(EATokenType token)
        {
            EATokenDefinition definition1 = new EATokenDefinition();
            definition1.AddName(EAToken.GetTokenString(token));
            definition1.Format = EATokenFormat.PercentSign;
            definition1.SourceLocation = EATokenSource.Callback;
            definition1.SourceValue = token;

            _tokenSubstituter.RegisterToken(definition1);

            EATokenDefinition definition2 = new EATokenDefinition();
            definition2.AddName(EAToken.GetTokenString(token));
            definition2.Format = EATokenFormat.DollarSign;
            definition2.SourceLocation = EATokenSource.Callback;
            definition2.SourceValue = token;

            _tokenSubstituter.RegisterToken(definition2);
        }

        /// <summary>
        /// Registers all email tokens and the server tokens.
        /// </summary>
        public void RegisterAllTokensAndServerTokens()
        {
            // Register the email tokens.
            RegisterAllTokens();

            // Register the server token.
            RegisterToken(EATokenType.Date);
            // These server tokens do not depend on a message, so the mail context answers them
            // even when its message is null.
            RegisterToken(EATokenType.Time);
            RegisterToken(EATokenType.Username);
            RegisterToken(EATokenType.LegacyWAUserName);
        }

        /// <summary>
        /// Registers all valid email tokens. 
        /// </summary>
        public void RegisterAllTokens()
        {
            RegisterToken(EATokenType.DateTime);
            RegisterToken(EATokenType.EmailSender);
            RegisterToken(EATokenType.EmailSenderAddr);
            RegisterToken(EATokenType.EmailRecipients);
            RegisterToken(EATokenType.EmailRecipientAddrs);
            RegisterToken(EATokenType.EmailCCs);
            RegisterToken(EATokenType.EmailCCAddrs);
            RegisterToken(EATokenType.EmailBCCs);
            RegisterToken(EATokenType.EmailBCCAddrs);
            RegisterToken(EATokenType.EmailSubject);
            RegisterToken(EATokenType.EmailSentTime);
            RegisterToken(EATokenType.EmailReceivedTime);
            RegisterToken(EATokenType.EmailPriority);
            RegisterToken(EATokenType.EmailPriorityInt);
            RegisterToken(EATokenType.EmailConversationID);
            RegisterToken(EATokenType.EmailUniqueMessageID);
            RegisterToken(EATokenType.EmailAttachmentName);

            // Register Obnevio Web Client's email tokens for legacy purpose.
            RegisterToken(EATokenType.LegacyWASentTime);
            RegisterToken(EATokenType.LegacyWATimeReceived);
            RegisterToken(EATokenType.LegacyWAEmailSender);
        }

        public object ParseFieldValue(string s, IEATokenSubstituteContext context)
        {
            EATokenDefinition definition;
            object value;
            // Only callback-sourced definitions are resolved here, because only they carry an
            // EATokenType in SourceValue that can be cast.
            if (_tokenSubstituter.TryGetTokenMatched(s, out definition) && definition.SourceLocation == EATokenSource.Callback)
            {
                if (context.GetEATokenValue((EATokenType)definition.SourceValue, out value))
                {
                    // Returns the context's raw object, such as a list, a DateTime or a string,
                    // rather than text, so a field can keep typed data.
                    return value;
                }
            }

            // Reached when the string is not a single callback token, or when the context returns
            // false for that token type.
            return Parse(s, context);
        }

        public string Parse(string s, IEATokenSubstituteContext context)
        {
            return _tokenSubstituter.SubstituteTokens(s, context);
        }
    }
}
