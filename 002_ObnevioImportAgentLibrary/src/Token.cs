/*
 * Maps each Token.Type to the text shown for it in the UI and to the names typed to trigger it,
 * both read from Resource properties, and registers chosen types with an IATokenSubstituter owned
 * by each instance. An instance starts with an empty substituter, so RegisterAllTokens,
 * RegisterTokensForDelete or RegisterToken is called to give it definitions before ParseFieldValue
 * or Parse use it. Each registered type is defined twice, once in percent-sign and once in
 * dollar-sign format, with a Callback source and the Type value as its source value.
 * ParseFieldValue uses that value to ask the caller's context for a raw value and otherwise falls
 * back to plain string substitution through Parse.
 */
using System;

namespace Obnevio.ImportAgent.Library
{
    /// <summary>
    /// This class represents tokens which can be interpreted in field values
    /// </summary>
    public class Token
    {
        #region Variables
        /// <summary>
        /// Created in the constructor and owned by this instance; every Register call adds
        /// definitions to it, and both parse methods read from it, so tokens registered on one
        /// Token are not seen by another.
        /// </summary>
        private IATokenSubstituter _tokenSubstituter;
        #endregion

        #region Enumerations
        /// <summary>
        /// Inside Token the bare name Type means this enum, not System.Type, as in the cast in
        /// ParseFieldValue. Members take implicit values counting from 0 in declaration order, so
        /// inserting a member shifts the values of every member after it.
        /// </summary>
        public enum Type
        {
            /// <summary>
            /// File-based members. All five have a display name and a token string, and FilePath,
            /// FileCreateDate and FileModifiedDate also have a second name from GetQFTokenString.
            /// </summary>
            Filename,
            FilePath,
            Extension,
            FileCreateDate,
            FileModifiedDate,
            /// <summary>
            /// The Document members have token strings and are registered by RegisterAllTokens, but
            /// GetDisplayName has no case for them and returns an empty string.
            /// </summary>
            DocumentAuthor,
            DocumentComment,
            DocumentCopyright,
            DocumentTags,
            DocumentRating,
            DocumentSubject,
            DocumentTitle,
            DocumentType,
            /// <summary>
            /// Date, Time and DateTime are registered by both bulk methods, along with Username,
            /// Subdirectory and MonitoredDirectory below.
            /// </summary>
            Date,
            Time,
            DateTime,
            Count,
            Username,
            MonitoredDirectory,
            Subdirectory,
            ProfileCount,
            /// <summary>
            /// EntryID, EntryName and the three Parent members have display names and token strings
            /// but neither bulk method registers them; they only become active through a direct
            /// RegisterToken call.
            /// </summary>
            EntryID,
            RepositoryCount,
            EntryName,
            ParentName,
            ParentID,
            ParentField,
            /// <summary>
            /// PercentSign and DollarSign have display names and token strings but are not
            /// registered by either bulk method.
            /// </summary>
            PercentSign,
            DollarSign,
            /// <summary>
            /// Has a token string and is registered by RegisterAllTokens, but has no display name,
            /// so GetDisplayName returns an empty string for it.
            /// </summary>
            LegacyMonitoredDirectory,
            /// <summary>
            /// Has a display name and token string but is not among the bulk registrations.
            /// </summary>
            PageCount,
            EmailSender,
            EmailSenderAddr,
            EmailRecipients,
            EmailRecipientAddrs,
            EmailCCs,
            EmailCCAddrs,
            EmailBCCs,
            EmailBCCAddrs,
            EmailSubject,
            EmailSentTime,
            EmailReceivedTime,
            EmailPriority,
            /// <summary>
            /// Has its own token string but reuses EmailPriority's display text, so the two show
            /// identical text while being typed differently.
            /// </summary>
            EmailPriorityInt,
            EmailConversationID,
            EmailUniqueMessageID,
            Dimensions,
            Width,
            Height,
            EquipModel,
            EquipMaker,
            TakenDate,
            OriginImageSize,
            Artist,
            ImageType,
            ImageSize,
            OriginImageType,
            BitDepth,
            ImageGps,
            /// <summary>
            /// The Lf members have no case in GetDisplayName, GetTokenString or GetQFTokenString,
            /// so all three return an empty string for them, and neither bulk method registers
            /// them.
            /// </summary>
            LfComputerName,
            LfComputerDomain,
            LfApplicationPath,
            LfApplicationFolder,
            LfLogonUsername,
            LfLogonDomain,
            LfLogonDisplayName,
            LfLogonFirstName,
            LfLogonLastName,
            LfDocName,
            LfPageCount,
            LfVariable,
            LfVariable2,
            LfVariable3,
            LfRegDetails,
        };
        #endregion

        /// <summary>
        /// Gets the string that represents the specified token in the UI
        /// </summary>
        /// <param name="type">The token to represent</param>
        /// <returns>The UI String</returns>
        public static string GetDisplayName(Token.Type type)
        {
            // Each case returns one Resource property, so changing what the UI shows for a token
            // means changing that resource rather than this switch.
            switch (type)
            {
                case Token.Type.DollarSign:
                    return Resource.TokenDisplayDollarSign;
                case Token.Type.Filename:
                    return Resource.TokenDisplayFilename;
                case Token.Type.FilePath:
                    return Resource.TokenDisplayFilePath;
                case Token.Type.Extension:
                    return Resource.TokenDisplayExtension;
                case Token.Type.FileCreateDate:
                    return Resource.TokenDisplayFileCreated;
                case Token.Type.FileModifiedDate:
                    return Resource.TokenDisplayFileModified;
                case Token.Type.Date:
                    return Resource.TokenDisplayDate;
                case Token.Type.Time:
                    return Resource.TokenDisplayTime;
                case Token.Type.DateTime:
                    return Resource.TokenDisplayDateTime;
                case Token.Type.Count:
                    return Resource.TokenDisplayCount;
                case Token.Type.Username:
                    return Resource.TokenDisplayUsername;
                case Token.Type.MonitoredDirectory:
                    return Resource.TokenDisplayMonitoredDirectory;
                case Token.Type.Subdirectory:
                    return Resource.TokenDisplaySubdirectory;
                case Token.Type.ProfileCount:
                    return Resource.TokenDisplayProfileCount;
                case Token.Type.EntryID:
                    return Resource.TokenDisplayEntryID;
                case Token.Type.RepositoryCount:
                    return Resource.TokenDisplayRepositoryCount;
                case Token.Type.EntryName:
                    return Resource.TokenDisplayEntryName;
                case Token.Type.ParentName:
                    return Resource.TokenDisplayParentName;
                case Token.Type.ParentID:
                    return Resource.TokenDisplayParentID;
                case Token.Type.ParentField:
                    return Resource.TokenDisplayParentField;
                case Token.Type.PercentSign:
                    return Resource.TokenDisplayPercentSign;
                case Token.Type.PageCount:
                    return Resource.TokenDisplayPageCount;
                case Token.Type.EmailSender:
                    return Resource.TokenDisplayEmailSender;
                case Token.Type.EmailSenderAddr:
                    return Resource.TokenDisplayEmailSenderAddr;
                case Token.Type.EmailRecipients:
                    return Resource.TokenDisplayEmailRecipients;
                case Token.Type.EmailRecipientAddrs:
                    return Resource.TokenDisplayEmailRecipientAddrs;
                case Token.Type.EmailCCs:
                    return Resource.TokenDisplayEmailCCs;
                case Token.Type.EmailCCAddrs:
                    return Resource.TokenDisplayEmailCCAddrs;
                case Token.Type.EmailBCCs:
                    return Resource.TokenDisplayEmailBCCs;
                case Token.Type.EmailBCCAddrs:
                    return Resource.TokenDisplayEmailBCCAddrs;
                case Token.Type.EmailSubject:
                    return Resource.TokenDisplayEmailSubject;
                case Token.Type.EmailSentTime:
                    return Resource.TokenDisplayEmailSentTime;
                case Token.Type.EmailReceivedTime:
                    return Resource.TokenDisplayEmailReceivedTime;
                case Token.Type.EmailPriority:
                    return Resource.TokenDisplayEmailPriority;
                // Returns the same resource as EmailPriority.
                case Token.Type.EmailPriorityInt:
                    return Resource.TokenDisplayEmailPriority;
                case Token.Type.EmailConversationID:
                    return Resource.TokenDisplayEmailConversationID;
                case Token.Type.EmailUniqueMessageID:
                    return Resource.TokenDisplayEmailUniqueMessageID;
                case Token.Type.Dimensions:
                    return Resource.TokenDisplayDimensions;
                case Token.Type.Width:
                    return Resource.TokenDisplayWidth;
                case Token.Type.Height:
                    return Resource.TokenDisplayHeight;
                case Token.Type.EquipModel:
                    return Resource.TokenDisplayEquipModel;
                case Token.Type.EquipMaker:
                    return Resource.TokenDisplayEquipMaker;
                case Token.Type.TakenDate:
                    return Resource.TokenDisplayTakenDate;
                case Token.Type.OriginImageSize:
                    return Resource.TokenDisplayOriginImageSize;
                case Token.Type.Artist:
                    return Resource.TokenDisplayArtist;
                case Token.Type.ImageType:
                    return Resource.TokenDisplayImageType;
                case Token.Type.ImageSize:
                    return Resource.TokenDisplayImageSize;
                case Token.Type.OriginImageType:
                    return Resource.TokenDisplayOriginImageType;
                case Token.Type.BitDepth:
                    return Resource.TokenDisplayBitDepth;
                case Token.Type.ImageGps:
                    return Resource.TokenDisplayImageGps;
                // Reached by the Document members, LegacyMonitoredDirectory and the Lf members;
                // callers receive an empty string rather than an exception.
                default:
                    return "";
            }
        }
        /// <summary>
        /// The string for the specified token. This is the string that needs to be typed to trigger the token
        /// </summary>
        /// <param name="type">The token to translate</param>
        /// <returns>The string used to represent the token</returns>
        public static string GetTokenString(Token.Type type)
        {
            // Covers more members than GetDisplayName, including the Document members and
            // LegacyMonitoredDirectory; only the Lf members fall through to the default.
            switch (type)
            {
                case Token.Type.DollarSign:
                    return Resource.TokenStringDollarSign;
                case Token.Type.Filename:
                    return Resource.TokenStringFilename;
                case Token.Type.FilePath:
                    return Resource.TokenStringFilePath;
                case Token.Type.Extension:
                    return Resource.TokenStringExtension;
                case Token.Type.FileCreateDate:
                    return Resource.TokenStringFileCreated;
                case Token.Type.FileModifiedDate:
                    return Resource.TokenStringFileModified;
                case Token.Type.DocumentAuthor:
                    return Resource.TokenStringDocumentAuthor;
                case Token.Type.DocumentComment:
                    return Resource.TokenStringDocumentComment;
                case Token.Type.DocumentCopyright:
                    return Resource.TokenStringDocumentCopyright;
                case Token.Type.DocumentRating:
                    return Resource.TokenStringDocumentRating;
                case Token.Type.DocumentSubject:
                    return Resource.TokenStringDocumentSubject;
                case Token.Type.DocumentTags:
                    return Resource.TokenStringDocumentTags;
                case Token.Type.DocumentTitle:
                    return Resource.TokenStringDocumentTitle;
                case Token.Type.DocumentType:
                    return Resource.TokenStringDocumentType;
                case Token.Type.Date:
                    return Resource.TokenStringDate;
                case Token.Type.Time:
                    return Resource.TokenStringTime;
                case Token.Type.DateTime:
                    return Resource.TokenStringDateTime;
                case Token.Type.Count:
                    return Resource.TokenStringCount;
                case Token.Type.Username:
                    return Resource.TokenStringUsername;
                case Token.Type.MonitoredDirectory:
                    return Resource.TokenStringMonitoredDirectory;
                case Token.Type.LegacyMonitoredDirectory:
                    return Resource.TokenStringLegacyMonitoredDirectory;
                case Token.Type.Subdirectory:
                    return Resource.TokenStringSubdirectory;
                case Token.Type.ProfileCount:
                    return Resource.TokenStringProfileCount;
                case Token.Type.EntryID:
                    return Resource.TokenStringEntryID;
                case Token.Type.RepositoryCount:
                    return Resource.TokenStringRepositoryCount;
                case Token.Type.EntryName:
                    return Resource.TokenStringEntryName;
                case Token.Type.ParentName:
                    return Resource.TokenStringParentName;
                case Token.Type.ParentID:
                    return Resource.TokenStringParentID;
                case Token.Type.ParentField:
                    return Resource.TokenStringParentField;
                case Token.Type.PercentSign:
                    return Resource.TokenStringPercentSign;
                case Token.Type.PageCount:
                    return Resource.TokenStringPageCount;
                case Token.Type.EmailSender:
                    return Resource.TokenStringEmailSender;
                case Token.Type.EmailSenderAddr:
                    return Resource.TokenStringEmailSenderAddr;
                case Token.Type.EmailRecipients:
                    return Resource.TokenStringEmailRecipients;
                case Token.Type.EmailRecipientAddrs:
                    return Resource.TokenStringEmailRecipientAddrs;
                case Token.Type.EmailCCs:
                    return Resource.TokenStringEmailCCs;
                case Token.Type.EmailCCAddrs:
                    return Resource.TokenStringEmailCCAddrs;
                case Token.Type.EmailBCCs:
                    return Resource.TokenStringEmailBCCs;
                case Token.Type.EmailBCCAddrs:
                    return Resource.TokenStringEmailBCCAddrs;
                case Token.Type.EmailSubject:
                    return Resource.TokenStringEmailSubject;
                case Token.Type.EmailSentTime:
                    return Resource.TokenStringEmailSentTime;
                case Token.Type.EmailReceivedTime:
                    return Resource.TokenStringEmailReceivedTime;
                case Token.Type.EmailPriority:
                    return Resource.TokenStringEmailPriority;
                case Token.Type.EmailPriorityInt:
                    return Resource.TokenStringEmailPriorityInt;
                case Token.Type.EmailConversationID:
                    return Resource.TokenStringEmailConversationID;
                case Token.Type.EmailUniqueMessageID:
                    return Resource.TokenStringEmailUniqueMessageID;
                case Token.Type.Dimensions:
                    return Resource.TokenStringDimensions;
                case Token.Type.Width:
                    return Resource.TokenStringWidth;
                case Token.Type.Height:
                    return Resource.TokenStringHeight;
                case Token.Type.EquipModel:
                    return Resource.TokenStringEquipModel;
                case Token.Type.EquipMaker:
                    return Resource.TokenStringEquipMaker;
                case Token.Type.TakenDate:
                    return Resource.TokenStringTakenDate;
                case Token.Type.OriginImageSize:
                    return Resource.TokenStringOriginImageSize;
                case Token.Type.Artist:
                    return Resource.TokenStringArtist;
                case Token.Type.ImageType:
                    return Resource.TokenStringImageType;
                case Token.Type.ImageSize:
                    return Resource.TokenStringImageSize;
                case Token.Type.OriginImageType:
                    return Resource.TokenStringOriginImageType;
                case Token.Type.BitDepth:
                    return Resource.TokenStringBitDepth;
                case Token.Type.ImageGps:
                    return Resource.TokenStringImageGps;
                // RegisterToken passes this result straight to AddName without a check, so
                // registering an Lf member adds an empty name.
                default:
                    return "";
            }
        }
        /// <summary>
        /// Only FilePath, FileCreateDate and FileModifiedDate have a second name; the empty string
        /// returned for all others tells RegisterToken to add just one name.
        /// </summary>
        public static string GetQFTokenString(Token.Type type)
        {
            switch (type)
            {
                case Token.Type.FilePath:
                    return Resource.TokenStringQFFilePath;
                case Token.Type.FileCreateDate:
                    return Resource.TokenStringQFFileCreated;
                case Token.Type.FileModifiedDate:
                    return Resource.TokenStringQFFileModified;
                default:
                    return "";
            }
        }

        /// <summary>
        /// Each instance gets its own substituter with nothing registered yet.
        /// </summary>
        public Token() 
        {
            _tokenSubstituter = new IATokenSubstituter();
        }

        /// <summary>
        /// Adds two definitions for the same type that differ only in Format, so the same names are
        /// recognised in both percent-sign and dollar-sign form. Example: FilePath gets its
        /// TokenStringFilePath name and its TokenStringQFFilePath name in both definitions.
        /// </summary>
        public void RegisterToken(Token.Type token)
        {
            // Looked up once and reused for both definitions so they carry identical name lists.
            string qfTokenString = GetQFTokenString(token);

            IATokenDefinition tokenDef1 = new IATokenDefinition();
            // The primary name is always added first; a second name follows only for the three
            // types with a QF string.
            tokenDef1.AddName(GetTokenString(token));
            if (!String.IsNullOrEmpty(qfTokenString))
            {
                tokenDef1.AddName(qfTokenString);
            }
            tokenDef1.Format = IATokenFormat.PercentSign;
            // A Callback source is the condition ParseFieldValue checks before it asks the context
            // for a value; definitions with any other source skip that path.
            tokenDef1.SourceLocation = IATokenSource.Callback;
            // The enum is stored boxed; ParseFieldValue casts it back to Type, so this must stay a
            // Token.Type value.
            tokenDef1.SourceValue = token;
            _tokenSubstituter.RegisterToken(tokenDef1);

            // Same names, source and value as tokenDef1; only the Format below differs.
            IATokenDefinition tokenDef2 = new IATokenDefinition();
            tokenDef2.AddName(GetTokenString(token));
            if (!String.IsNullOrEmpty(qfTokenString))
            {
                tokenDef2.AddName(qfTokenString);
            }
            tokenDef2.Format = IATokenFormat.DollarSign;
            tokenDef2.SourceLocation = IATokenSource.Callback;
            tokenDef2.SourceValue = token;
            _tokenSubstituter.RegisterToken(tokenDef2);
        }

        /// <summary>
        /// Registers only six types, Date, DateTime, Time, Username, Subdirectory and
        /// MonitoredDirectory, none of which are file, document, email or image members.
        /// </summary>
        public void RegisterTokensForDelete()
        {
            RegisterToken(Token.Type.Date);
            RegisterToken(Token.Type.DateTime);
            RegisterToken(Token.Type.Time);
            RegisterToken(Token.Type.Username);
            RegisterToken(Token.Type.Subdirectory);
            RegisterToken(Token.Type.MonitoredDirectory);
        }

        /// <summary>
        /// Registers 51 types. EntryID, EntryName, ParentName, ParentID, ParentField, PercentSign,
        /// DollarSign, PageCount and the Lf members are left out and need a direct RegisterToken
        /// call.
        /// </summary>
        public void RegisterAllTokens()
        {
            RegisterToken(Token.Type.Filename);
            RegisterToken(Token.Type.FilePath);
            RegisterToken(Token.Type.Extension);
            RegisterToken(Token.Type.FileCreateDate);
            RegisterToken(Token.Type.FileModifiedDate);
            RegisterToken(Token.Type.DocumentAuthor);
            RegisterToken(Token.Type.DocumentComment);
            RegisterToken(Token.Type.DocumentCopyright);
            RegisterToken(Token.Type.DocumentRating);
            RegisterToken(Token.Type.DocumentSubject);
            RegisterToken(Token.Type.DocumentTags);
            RegisterToken(Token.Type.DocumentTitle);
            RegisterToken(Token.Type.DocumentType);
            RegisterToken(Token.Type.Date);
            RegisterToken(Token.Type.Time);
            RegisterToken(Token.Type.DateTime);
            RegisterToken(Token.Type.Count);
            RegisterToken(Token.Type.Username);
            RegisterToken(Token.Type.MonitoredDirectory);
            RegisterToken(Token.Type.LegacyMonitoredDirectory);
            RegisterToken(Token.Type.Subdirectory);
            RegisterToken(Token.Type.ProfileCount);
            RegisterToken(Token.Type.RepositoryCount);
            RegisterToken(Token.Type.EmailSender);
            RegisterToken(Token.Type.EmailSenderAddr);
            RegisterToken(Token.Type.EmailRecipients);
            RegisterToken(Token.Type.EmailRecipientAddrs);
            RegisterToken(Token.Type.EmailCCs);
            RegisterToken(Token.Type.EmailCCAddrs);
            RegisterToken(Token.Type.EmailBCCs);
            RegisterToken(Token.Type.EmailBCCAddrs);
            RegisterToken(Token.Type.EmailSubject);
            RegisterToken(Token.Type.EmailSentTime);
            RegisterToken(Token.Type.EmailReceivedTime);
            RegisterToken(Token.Type.EmailPriority);
            RegisterToken(Token.Type.EmailPriorityInt);
            RegisterToken(Token.Type.EmailConversationID);
            RegisterToken(Token.Type.EmailUniqueMessageID);
            RegisterToken(Token.Type.Dimensions);
            RegisterToken(Token.Type.Width);
            RegisterToken(Token.Type.Height);
            RegisterToken(Token.Type.EquipModel);
            RegisterToken(Token.Type.EquipMaker);
            RegisterToken(Token.Type.TakenDate);
            RegisterToken(Token.Type.OriginImageSize);
            RegisterToken(Token.Type.Artist);
            RegisterToken(Token.Type.ImageType);
            RegisterToken(Token.Type.ImageSize);
            RegisterToken(Token.Type.OriginImageType);
            RegisterToken(Token.Type.BitDepth);
            RegisterToken(Token.Type.ImageGps);

        }

        /// <summary>
        /// Parses a string that is used a field value, added to the TokenLib in the correct
        /// way for the field value type, and then converted to the correct object for the
        /// LF API
        /// </summary>
        /// <param name="s">The source string</param>
        /// <param name="context">The context to be passed to the callbacks</param>
        /// <returns>An object representing the field value, or an array of field values</returns>
        public object ParseFieldValue(string s, IIATokenSubstituteContext context)
        {
            // Filled by TryGetTokenMatched when the substituter reports a matching definition;
            // only read if that call returned true.
            IATokenDefinition foundToken;
            // Both checks must pass: a matched definition with another source location skips
            // straight to string substitution.
            if (_tokenSubstituter.TryGetTokenMatched(s, out foundToken) 
                && foundToken.SourceLocation == IATokenSource.Callback)
            {
                // Type here is Token.Type, restoring the value RegisterToken stored in
                // SourceValue.
                Type tokenSource = (Type)foundToken.SourceValue;
                object tokenValue;
                // The context decides whether it can supply a value; returning false sends the
                // input on to string substitution below.
                if (context.GetIATokenValue(tokenSource, out tokenValue))
                {
                    // The context's object is returned unchanged, so the result may be a
                    // non-string value or an array rather than text.
                    return tokenValue;
                }
            }

            // Fallback path: the result is the substituted string from Parse, so callers get
            // either the context's raw object or a string.
            return Parse(s, context);
        }

        /// <summary>
        /// Parses the given string using the TokenLib
        /// </summary>
        /// <param name="s">The input string containing tokens</param>
        /// <param name="context">The context to be passed to the callbacks</param>
        /// <returns>The output string, where tokens have been replaced with their values</returns>
        public string Parse(string s, IIATokenSubstituteContext context)
        {
            // Replacement uses the definitions registered on this instance, with the context
            // passed on to the substituter.
            return _tokenSubstituter.SubstituteTokens(s, context);
        }
    }
}
