using Obnevio.ImportAgent.Library;
using Obnevio.RepositoryAccess;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Obnevio.ImportAgent.Config.Model
{
    /// <summary>
    /// Binds one repository field to the value chosen for it, and holds the tokens that can be
    /// offered for that field's type.
    /// </summary>
    public class LFFieldValueMappingModel
    {
        public string FieldName { get; set; }

        /// <summary>
        /// This is typed as object because a field can hold a single value or, for multi-value
        /// fields, the FieldValueList collection.
        /// </summary>
        public object FieldValue { get; set; }

        public bool IsTemplateField { get; set; }

        public bool IsSelected { get; set; }

        public bool IsRequired { get; set; }

        public bool IsMultiValue { get; set; }

        public ObservableCollection<string> FieldValueList { get; set; }

        /// <summary>
        /// This holds the numeric value of a FieldType. IsText, IsDate, IsList and InitFieldTokens
        /// all cast it back to FieldType, so it must stay within that enumeration.
        /// </summary>
        public int Type { get; set; }

        public ICollection<IATokenItem> FieldTokens { get; set; }

        public bool IsInGroup { get; set; }

        /// <summary>
        /// Blob, the integer types, Number, String and Time all count as text-entry fields here.
        /// Time is text, not a date, so it is handled apart from IsDate.
        /// </summary>
        public bool IsText
        {
            get
            {
                if (Type == (int)FieldType.Blob || Type == (int)FieldType.ShortInteger || Type == (int)FieldType.LongInteger || Type == (int)FieldType.Number || Type == (int)FieldType.String || Type == (int)FieldType.Time)
                {
                    return true;
                }

                return false;
            }
        }

        public bool IsDate
        {
            get
            {
                return Type == (int)FieldType.Date || Type == (int)FieldType.DateTime;
            }
        }

        public bool IsList
        {
            get { return Type == (int)FieldType.List; }
        }

        public LFFieldValueMappingModel()
        {
        }

        /// <summary>
        /// This rebuilds FieldTokens from scratch for the current Type, so call it again after Type
        /// changes. Each type gets only the tokens whose values suit it. For example, a number
        /// field gets page count and image size but not file names. Any type not listed falls to
        /// the default case and leaves an empty list.
        /// </summary>
        public void InitFieldTokens()
        {
            FieldTokens = new List<IATokenItem>();
            // These six are group headers. They carry only a display name and an empty value. They
            // are added to FieldTokens only after their Children list has been filled, so an
            // unused group never shows up.
            var date = new IATokenItem(Resource.TokenDisplayGlobalTokens, string.Empty);
            var email = new IATokenItem(Resource.TokenDisplayEmailTokens, string.Empty);
            var file = new IATokenItem(Resource.TokenDisplayFileTokens, string.Empty);
            var entry = new IATokenItem(Resource.TokenDisplayEntryTokens, string.Empty);
            var pages = new IATokenItem(Resource.TokenDisplayImageTokens, string.Empty);
            var count = new IATokenItem(Resource.TokenDisplayCountTokens, string.Empty);
            // The order of additions within each case is the order in which the tokens appear to
            // the user.
            switch ((FieldType)Type)
            {
                // String fields accept every token kind, including free-text values such as the
                // email body and zone text.
                case FieldType.String:
                    date.Children = new List<IATokenItem>();
                    date.Children.Add(new IATokenItem(Token.Type.Date));
                    date.Children.Add(new IATokenItem(Token.Type.Time));
                    date.Children.Add(new IATokenItem(Token.Type.DateTime));
                    date.Children.Add(new IATokenItem(Token.Type.UserName));
                    FieldTokens.Add(date);
                    // Machine name and environment variable are added at the top level, not under
                    // a group.
                    FieldTokens.Add(new IATokenItem(Token.Type.MachineName));
                    FieldTokens.Add(new IATokenItem(Token.Type.EnvironmentVariable));

                    file.Children = new List<IATokenItem>();
                    file.Children.Add(new IATokenItem(Token.Type.FileName));
                    file.Children.Add(new IATokenItem(Token.Type.FileNameOnly));
                    file.Children.Add(new IATokenItem(Token.Type.FileExtension));
                    file.Children.Add(new IATokenItem(Token.Type.FileSource));
                    file.Children.Add(new IATokenItem(Token.Type.FilePath));
                    FieldTokens.Add(file);

                    entry.Children = new List<IATokenItem>();
                    entry.Children.Add(new IATokenItem(Token.Type.EntryVolume));
                    entry.Children.Add(new IATokenItem(Token.Type.EntryID));
                    entry.Children.Add(new IATokenItem(Token.Type.EntryName));
                    entry.Children.Add(new IATokenItem(Token.Type.EntryFullPath));
                    entry.Children.Add(new IATokenItem(Token.Type.EntryTemplate));
                    FieldTokens.Add(entry);

                    email.Children = new List<IATokenItem>();
                    email.Children.Add(new IATokenItem(Token.Type.EmailRecipient));
                    email.Children.Add(new IATokenItem(Token.Type.EmailCC));
                    email.Children.Add(new IATokenItem(Token.Type.EmailBCC));
                    email.Children.Add(new IATokenItem(Token.Type.EmailSender));
                    email.Children.Add(new IATokenItem(Token.Type.EmailSenderEmailAddress));
                    email.Children.Add(new IATokenItem(Token.Type.EmailSenderDomain));
                    email.Children.Add(new IATokenItem(Token.Type.EmailSubject));
                    email.Children.Add(new IATokenItem(Token.Type.EmailImportance));
                    email.Children.Add(new IATokenItem(Token.Type.EmailAttachmentNames));
                    email.Children.Add(new IATokenItem(Token.Type.EmailSentDate));
                    email.Children.Add(new IATokenItem(Token.Type.EmailReceivedDate));
                    email.Children.Add(new IATokenItem(Token.Type.EmailBody));
                    email.Children.Add(new IATokenItem(Token.Type.EmailRecipientEmailAddress));
                    email.Children.Add(new IATokenItem(Token.Type.EmailRecipientDomain));
                    FieldTokens.Add(email);

                    pages.Children = new List<IATokenItem>();
                    pages.Children.Add(new IATokenItem(Token.Type.PathToDocumentPages));
                    pages.Children.Add(new IATokenItem(Token.Type.PageCount));
                    pages.Children.Add(new IATokenItem(Token.Type.DocumentPagesAsXml));
                    pages.Children.Add(new IATokenItem(Token.Type.ImageWidth));
                    pages.Children.Add(new IATokenItem(Token.Type.ImageHeight));
                    pages.Children.Add(new IATokenItem(Token.Type.ZoneText));
                    pages.Children.Add(new IATokenItem(Token.Type.ZoneToken));
                    pages.Children.Add(new IATokenItem(Token.Type.ImageFormat));
                    pages.Children.Add(new IATokenItem(Token.Type.ImageHorizontalResolution));
                    pages.Children.Add(new IATokenItem(Token.Type.ImageVerticalResolution));
                    pages.Children.Add(new IATokenItem(Token.Type.ImageColorMode));
                    pages.Children.Add(new IATokenItem(Token.Type.ImageCompression));
                    pages.Children.Add(new IATokenItem(Token.Type.ImageCreationDate));
                    FieldTokens.Add(pages);

                    count.Children = new List<IATokenItem>();
                    count.Children.Add(new IATokenItem(Token.Type.GeneratedArchiveCopyCounter));
                    count.Children.Add(new IATokenItem(Token.Type.GeneratedGlobalCounter));
                    count.Children.Add(new IATokenItem(Token.Type.GeneratedGlobalYearMonthCounter));
                    FieldTokens.Add(count);
                    // Every case except the default ends with a null entry followed by
                    // IATokenItem(true). Anything reading FieldTokens must allow for a null item
                    // in the list.
                    FieldTokens.Add(new IATokenItem(Token.Type.Literal));
                    FieldTokens.Add(null);
                    FieldTokens.Add(new IATokenItem(true));
                    break;
                // The numeric types share one list. It holds only tokens that produce numeric
                // values, such as IDs, counts, image dimensions and resolutions.
                case FieldType.Number:
                case FieldType.ShortInteger:
                case FieldType.LongInteger:
                    entry.Children = new List<IATokenItem>();
                    entry.Children.Add(new IATokenItem(Token.Type.EntryID));
                    entry.Children.Add(new IATokenItem(Token.Type.EntryFullPath));
                    entry.Children.Add(new IATokenItem(Token.Type.EntryTemplate));
                    FieldTokens.Add(entry);
                    email.Children = new List<IATokenItem>();
                    // EmailBodyWordCount is offered only here, because a word count is numeric,
                    // while the email body itself is text.
                    email.Children.Add(new IATokenItem(Token.Type.EmailBodyWordCount));
                    FieldTokens.Add(email);
                    pages.Children = new List<IATokenItem>();
                    pages.Children.Add(new IATokenItem(Token.Type.PageCount));
                    pages.Children.Add(new IATokenItem(Token.Type.ImageWidth));
                    pages.Children.Add(new IATokenItem(Token.Type.ImageHeight));
                    pages.Children.Add(new IATokenItem(Token.Type.ImageHorizontalResolution));
                    pages.Children.Add(new IATokenItem(Token.Type.ImageVerticalResolution));
                    FieldTokens.Add(pages);
                    count.Children = new List<IATokenItem>();
                    count.Children.Add(new IATokenItem(Token.Type.GeneratedArchiveCopyCounter));
                    count.Children.Add(new IATokenItem(Token.Type.GeneratedGlobalCounter));
                    count.Children.Add(new IATokenItem(Token.Type.GeneratedGlobalYearMonthCounter));
                    FieldTokens.Add(count);
                    FieldTokens.Add(null);
                    FieldTokens.Add(new IATokenItem(true));
                    break;
                // Date, DateTime and Time differ only in the date group: Date gets the date token,
                // DateTime gets date and date-time, and Time gets time. All three share the file
                // source and path, entry template, email sent and received dates, and image
                // creation date tokens.
                case FieldType.Date:
                    date.Children = new List<IATokenItem>();
                    date.Children.Add(new IATokenItem(Token.Type.Date));
                    FieldTokens.Add(date);
                    file.Children = new List<IATokenItem>();
                    file.Children.Add(new IATokenItem(Token.Type.FileSource));
                    file.Children.Add(new IATokenItem(Token.Type.FilePath));
                    FieldTokens.Add(file);
                    entry.Children = new List<IATokenItem>();
                    entry.Children.Add(new IATokenItem(Token.Type.EntryTemplate));
                    FieldTokens.Add(entry);
                    email.Children = new List<IATokenItem>();
                    email.Children.Add(new IATokenItem(Token.Type.EmailSentDate));
                    email.Children.Add(new IATokenItem(Token.Type.EmailReceivedDate));
                    FieldTokens.Add(email);
                    pages.Children = new List<IATokenItem>();
                    pages.Children.Add(new IATokenItem(Token.Type.ImageCreationDate));
                    FieldTokens.Add(pages);
                    FieldTokens.Add(null);
                    FieldTokens.Add(new IATokenItem(true));
                    break;
                case FieldType.DateTime:
                    date.Children = new List<IATokenItem>();
                    date.Children.Add(new IATokenItem(Token.Type.Date));
                    date.Children.Add(new IATokenItem(Token.Type.DateTime));
                    FieldTokens.Add(date);
                    file.Children = new List<IATokenItem>();
                    file.Children.Add(new IATokenItem(Token.Type.FileSource));
                    file.Children.Add(new IATokenItem(Token.Type.FilePath));
                    FieldTokens.Add(file);
                    entry.Children = new List<IATokenItem>();
                    entry.Children.Add(new IATokenItem(Token.Type.EntryTemplate));
                    FieldTokens.Add(entry);
                    email.Children = new List<IATokenItem>();
                    email.Children.Add(new IATokenItem(Token.Type.EmailSentDate));
                    email.Children.Add(new IATokenItem(Token.Type.EmailReceivedDate));
                    FieldTokens.Add(email);
                    pages.Children = new List<IATokenItem>();
                    pages.Children.Add(new IATokenItem(Token.Type.ImageCreationDate));
                    FieldTokens.Add(pages);
                    FieldTokens.Add(null);
                    FieldTokens.Add(new IATokenItem(true));
                    break;
                case FieldType.Time:
                    date.Children = new List<IATokenItem>();
                    date.Children.Add(new IATokenItem(Token.Type.Time));
                    FieldTokens.Add(date);
                    file.Children = new List<IATokenItem>();
                    file.Children.Add(new IATokenItem(Token.Type.FileSource));
                    file.Children.Add(new IATokenItem(Token.Type.FilePath));
                    FieldTokens.Add(file);
                    entry.Children = new List<IATokenItem>();
                    entry.Children.Add(new IATokenItem(Token.Type.EntryTemplate));
                    FieldTokens.Add(entry);
                    email.Children = new List<IATokenItem>();
                    email.Children.Add(new IATokenItem(Token.Type.EmailSentDate));
                    email.Children.Add(new IATokenItem(Token.Type.EmailReceivedDate));
                    FieldTokens.Add(email);
                    pages.Children = new List<IATokenItem>();
                    pages.Children.Add(new IATokenItem(Token.Type.ImageCreationDate));
                    FieldTokens.Add(pages);
                    FieldTokens.Add(null);
                    FieldTokens.Add(new IATokenItem(true));
                    break;
                // List and Blob fields get only the entry template token.
                case FieldType.List:
                case FieldType.Blob:
                    entry.Children = new List<IATokenItem>();
                    entry.Children.Add(new IATokenItem(Token.Type.EntryTemplate));
                    FieldTokens.Add(entry);
                    FieldTokens.Add(null);
                    FieldTokens.Add(new IATokenItem(true));
                    break;
                default:
                    break;
            }
        }
    }
}
