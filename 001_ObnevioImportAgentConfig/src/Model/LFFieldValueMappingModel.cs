/*
 * Describes one field offered for value mapping: its name, value and flags, plus a type code
 * stored as an int. The IsText, IsDate and IsList properties read that code as a FieldType.
 * InitFieldTokens uses the same code to build FieldTokens, a two-level list of token groups whose
 * children are the tokens that suit that type. FieldTokens stays null until InitFieldTokens is
 * called, and each call replaces it with a fresh list.
 */
using Obnevio.ImportAgent.Library;
using Obnevio.RepositoryAccess;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Obnevio.ImportAgent.Config.Model
{
    public class LFFieldValueMappingModel
    {
        public string FieldName { get; set; }

        public object FieldValue { get; set; }

        public bool IsTemplateField { get; set; }

        public bool IsSelected { get; set; }

        public bool IsRequired { get; set; }

        public bool IsMultiValue { get; set; }

        public ObservableCollection<string> FieldValueList { get; set; }

        /// <summary>
        /// Holds a FieldType value as an int, and every classification below compares against it.
        /// An int that matches no FieldType member makes IsText, IsDate and IsList all false.
        /// </summary>
        public int Type { get; set; }

        public ICollection<IATokenItem> FieldTokens { get; set; }

        public bool IsInGroup { get; set; }

        /// <summary>
        /// Covers Blob, both integer kinds, Number, String and Time, so Time counts as text and not
        /// as a date. For example, Type set to (int)FieldType.Time gives IsText true and IsDate
        /// false.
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
        /// Switches on the type code and adds, in a fixed order, only the groups that received
        /// children; groups a case does not use are dropped. Every handled case ends the list with
        /// a null entry followed by IATokenItem(true). A type code with no case leaves FieldTokens
        /// empty but not null.
        /// </summary>
        public void InitFieldTokens()
        {
            FieldTokens = new List<IATokenItem>();
            // Each group header pairs a display resource with an empty string and starts with no
            // Children, so a case assigns Children before adding the group.
            var date = new IATokenItem(Resource.TokenDisplayGlobalTokens, string.Empty);
            var email = new IATokenItem(Resource.TokenDisplayEmailTokens, string.Empty);
            var file = new IATokenItem(Resource.TokenDisplayFileTokens, string.Empty);
            var entry = new IATokenItem(Resource.TokenDisplayEntryTokens, string.Empty);
            var pages = new IATokenItem(Resource.TokenDisplayImageTokens, string.Empty);
            var count = new IATokenItem(Resource.TokenDisplayCountTokens, string.Empty);
            switch ((FieldType)Type)
            {
                // String fields get the widest set: six groups in the order global, file, entry,
                // email, image and count, and only here does the global group also offer Username.
                case FieldType.String:
                    date.Children = new List<IATokenItem>();
                    date.Children.Add(new IATokenItem(Token.Type.Date));
                    date.Children.Add(new IATokenItem(Token.Type.Time));
                    date.Children.Add(new IATokenItem(Token.Type.DateTime));
                    date.Children.Add(new IATokenItem(Token.Type.Username));
                    FieldTokens.Add(date);

                    file.Children = new List<IATokenItem>();
                    file.Children.Add(new IATokenItem(Token.Type.Filename));
                    file.Children.Add(new IATokenItem(Token.Type.Extension));
                    file.Children.Add(new IATokenItem(Token.Type.FilePath));
                    FieldTokens.Add(file);

                    entry.Children = new List<IATokenItem>();
                    entry.Children.Add(new IATokenItem(Token.Type.EntryID));
                    entry.Children.Add(new IATokenItem(Token.Type.EntryName));
                    FieldTokens.Add(entry);

                    email.Children = new List<IATokenItem>();
                    email.Children.Add(new IATokenItem(Token.Type.EmailRecipients));
                    email.Children.Add(new IATokenItem(Token.Type.EmailCCs));
                    email.Children.Add(new IATokenItem(Token.Type.EmailBCCs));
                    email.Children.Add(new IATokenItem(Token.Type.EmailSender));
                    email.Children.Add(new IATokenItem(Token.Type.EmailSenderAddr));
                    email.Children.Add(new IATokenItem(Token.Type.EmailSubject));
                    email.Children.Add(new IATokenItem(Token.Type.EmailPriority));
                    email.Children.Add(new IATokenItem(Token.Type.EmailSentTime));
                    email.Children.Add(new IATokenItem(Token.Type.EmailReceivedTime));
                    email.Children.Add(new IATokenItem(Token.Type.EmailRecipientAddrs));
                    FieldTokens.Add(email);

                    pages.Children = new List<IATokenItem>();
                    pages.Children.Add(new IATokenItem(Token.Type.PageCount));
                    pages.Children.Add(new IATokenItem(Token.Type.Width));
                    pages.Children.Add(new IATokenItem(Token.Type.Height));
                    pages.Children.Add(new IATokenItem(Token.Type.ImageType));
                    pages.Children.Add(new IATokenItem(Token.Type.TakenDate));
                    FieldTokens.Add(pages);

                    count.Children = new List<IATokenItem>();
                    count.Children.Add(new IATokenItem(Token.Type.Count));
                    FieldTokens.Add(count);
                    FieldTokens.Add(null);
                    FieldTokens.Add(new IATokenItem(true));
                    break;
                // The three numeric types share one branch that offers only numeric tokens: entry
                // ID, page count, width, height and count. These fill the entry, image and count
                // groups, followed by the closing pair.
                case FieldType.Number:
                case FieldType.ShortInteger:
                case FieldType.LongInteger:
                    entry.Children = new List<IATokenItem>();
                    entry.Children.Add(new IATokenItem(Token.Type.EntryID));
                    FieldTokens.Add(entry);
                    pages.Children = new List<IATokenItem>();
                    pages.Children.Add(new IATokenItem(Token.Type.PageCount));
                    pages.Children.Add(new IATokenItem(Token.Type.Width));
                    pages.Children.Add(new IATokenItem(Token.Type.Height));
                    FieldTokens.Add(pages);
                    count.Children = new List<IATokenItem>();
                    count.Children.Add(new IATokenItem(Token.Type.Count));
                    FieldTokens.Add(count);
                    FieldTokens.Add(null);
                    FieldTokens.Add(new IATokenItem(true));
                    break;
                // Date fields get the Date token, the file path, email sent and received times,
                // and the taken date. There is no entry group and no count group.
                case FieldType.Date:
                    date.Children = new List<IATokenItem>();
                    date.Children.Add(new IATokenItem(Token.Type.Date));
                    FieldTokens.Add(date);
                    file.Children = new List<IATokenItem>();
                    file.Children.Add(new IATokenItem(Token.Type.FilePath));
                    FieldTokens.Add(file);
                    email.Children = new List<IATokenItem>();
                    email.Children.Add(new IATokenItem(Token.Type.EmailSentTime));
                    email.Children.Add(new IATokenItem(Token.Type.EmailReceivedTime));
                    FieldTokens.Add(email);
                    pages.Children = new List<IATokenItem>();
                    pages.Children.Add(new IATokenItem(Token.Type.TakenDate));
                    FieldTokens.Add(pages);
                    FieldTokens.Add(null);
                    FieldTokens.Add(new IATokenItem(true));
                    break;
                // Same as Date, except that the global group also offers DateTime after Date.
                case FieldType.DateTime:
                    date.Children = new List<IATokenItem>();
                    date.Children.Add(new IATokenItem(Token.Type.Date));
                    date.Children.Add(new IATokenItem(Token.Type.DateTime));
                    FieldTokens.Add(date);
                    file.Children = new List<IATokenItem>();
                    file.Children.Add(new IATokenItem(Token.Type.FilePath));
                    FieldTokens.Add(file);
                    email.Children = new List<IATokenItem>();
                    email.Children.Add(new IATokenItem(Token.Type.EmailSentTime));
                    email.Children.Add(new IATokenItem(Token.Type.EmailReceivedTime));
                    FieldTokens.Add(email);
                    pages.Children = new List<IATokenItem>();
                    pages.Children.Add(new IATokenItem(Token.Type.TakenDate));
                    FieldTokens.Add(pages);
                    FieldTokens.Add(null);
                    FieldTokens.Add(new IATokenItem(true));
                    break;
                // Same as Date, except that the global group offers Time instead of Date.
                case FieldType.Time:
                    date.Children = new List<IATokenItem>();
                    date.Children.Add(new IATokenItem(Token.Type.Time));
                    FieldTokens.Add(date);
                    file.Children = new List<IATokenItem>();
                    file.Children.Add(new IATokenItem(Token.Type.FilePath));
                    FieldTokens.Add(file);
                    email.Children = new List<IATokenItem>();
                    email.Children.Add(new IATokenItem(Token.Type.EmailSentTime));
                    email.Children.Add(new IATokenItem(Token.Type.EmailReceivedTime));
                    FieldTokens.Add(email);
                    pages.Children = new List<IATokenItem>();
                    pages.Children.Add(new IATokenItem(Token.Type.TakenDate));
                    FieldTokens.Add(pages);
                    FieldTokens.Add(null);
                    FieldTokens.Add(new IATokenItem(true));
                    break;
                // List and Blob fields get no token, only the display-token checkbox.
                case FieldType.List:
                case FieldType.Blob:
                    FieldTokens.Add(null);
                    FieldTokens.Add(new IATokenItem(true));
                    break;
                // Any other type code, such as one cast from an arbitrary int, lands here and
                // leaves FieldTokens as an empty list.
                default:
                    break;
            }
        }
    }
}
