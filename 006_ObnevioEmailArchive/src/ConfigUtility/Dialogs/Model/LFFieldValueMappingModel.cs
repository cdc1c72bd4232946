/*
 * Describes one repository field for binding: its value, type flags that pick the editing control,
 * the menu of insertable tokens, and IDataErrorInfo validation. IsText, IsDate, IsList and
 * InitFieldTokens all read Type, so Type must be set before they are used. Validation stays silent
 * until NeedValidate is set true. When FieldValue holds a collection of LFFieldValueModel items,
 * each item's own Validate is called and the first item error surfaces here.
 */
using Obnevio.RepositoryAccess;
using Obnevio.EmailArchive.ConfigUtility.Wpf;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Obnevio.EmailArchive.ConfigUtility.LocalResources;
namespace Obnevio.EmailArchive.ConfigUtility.Dialogs.Model
{
    public class LFFieldValueMappingModel: EANotifyPropertyChangedBase, IDataErrorInfo
    {
        /// <summary>
        /// Both backing fields are typed object, so they may hold a string, a collection of
        /// LFFieldValueModel items or another value.
        /// </summary>
        private object _fieldValue;
        private object _emptyValue;

        public string FieldName { set; get; }  // Indicates the Field Name used by RepositoryAccess
        public object FieldValue
        {
            set
            {
                // Both operands are typed object, so != compares references. Assigning an equal
                // but distinct string instance, or a freshly boxed value, still counts as a change
                // and raises PropertyChanged.
                if (_fieldValue != value)
                {
                    _fieldValue = value;
                    OnPropertyChanged("FieldValue");
                }
            }
            get { return _fieldValue; }
        }
        public object EmptyValue
        {
            set
            {
                // Same reference comparison as FieldValue; only a different object raises the
                // notification.
                if (_emptyValue != value)
                {
                    _emptyValue = value;
                    OnPropertyChanged("EmptyValue");
                }
            }
            get { return _emptyValue; }
        }
        public string LocalizedName { set; get; }  // Indicates the Localized Name to be displayed on UI
        public bool IsTemplateField { set; get; }
        public bool IsSelected { set; get; }
        public bool IsRequired { set; get; }
        public bool IsMultiValue { set; get; }  // Multi-Value field: True
        public bool IsInGroup { set; get; } // Template Field: IsInGroup false; Group Field: IsInGroup true
        public ObservableCollection<string> FieldValueList { set; get; }
        public int Type { set; get; }
        public ICollection<EATokenItem> FieldTokens { set; get; } // put the field tokens

        // if the control displaying the field is a TextBox
        public bool IsText
        {
            // Date, DateTime and List are excluded here and reported by IsDate and IsList instead.
            // At most one of the three flags is true for any Type, and a type outside all three
            // sets leaves every flag false.
            get
            {
                var b = Type == (int)FieldType.Blob ||
                        Type == (int)FieldType.ShortInteger ||
                        Type == (int)FieldType.LongInteger ||
                        Type == (int)FieldType.Number ||
                        Type == (int)FieldType.String ||
                        Type == (int)FieldType.Time;
                return b;
            }
        }

        public string FieldDisplayName {
            get
            {
                // A null or empty LocalizedName falls back to FieldName, so the repository name is
                // shown until a localized one is set.
                if (!string.IsNullOrEmpty(LocalizedName))
                    return LocalizedName;
                else return FieldName;
            }
        } 

        public bool IsDate
        {
            get
            {
                var b = Type == (int)FieldType.Date ||
                        Type == (int)FieldType.DateTime;
                return b;
            }
        }

        public bool IsList
        {
            get
            {
                var b = Type == (int)FieldType.List;
                return b;
            }
        }

        // initialize field tokens
        public void InitFieldTokens()
        {
            //init
            FieldTokens = new List<EATokenItem>();

            //global token
            EATokenItem globalToken = new EATokenItem(Resources.TokenDisplayGlobalTokens, string.Empty);

            //entry token
            EATokenItem entryToken = new EATokenItem(Resources.TokenDisplayEntryTokens, string.Empty);

            //email token
            EATokenItem emailToken = new EATokenItem(Resources.TokenDisplayEmailTokens, string.Empty);

            //count token
            EATokenItem countToken = new EATokenItem(Resources.TokenDisplayCountTokens, string.Empty);


            // Type is cast to FieldType, and a value outside the handled cases reaches default,
            // which leaves FieldTokens as an empty list rather than null. FieldTokens is replaced
            // with a new list on every call, and a group is added only when its case gives it
            // children. Example: a Date field gets three groups: Global with Date, Entry with
            // ParentField, and Email with sent and received time.
            switch ((FieldType)Type)
            {
                // DateTime differs from Date only by also offering the DateTime global token.
                case FieldType.DateTime:
                    // globalToken
                    globalToken.Children = new List<EATokenItem>();
                    globalToken.Children.Add(new EATokenItem(EATokenType.Date));
                    globalToken.Children.Add(new EATokenItem(EATokenType.DateTime));
                    FieldTokens.Add(globalToken);

                    // entryToken
                    entryToken.Children = new List<EATokenItem>();
                    entryToken.Children.Add(new EATokenItem(EATokenType.ParentField));
                    FieldTokens.Add(entryToken);

                    // emailToken
                    emailToken.Children = new List<EATokenItem>();
                    emailToken.Children.Add(new EATokenItem(EATokenType.EmailSentTime));
                    emailToken.Children.Add(new EATokenItem(EATokenType.EmailReceivedTime));
                    FieldTokens.Add(emailToken);
                    break;
                case FieldType.Date:
                    // globalToken
                    globalToken.Children = new List<EATokenItem>();
                    globalToken.Children.Add(new EATokenItem(EATokenType.Date));
                    FieldTokens.Add(globalToken);

                    // entryToken
                    entryToken.Children = new List<EATokenItem>();
                    entryToken.Children.Add(new EATokenItem(EATokenType.ParentField));
                    FieldTokens.Add(entryToken);

                    // emailToken
                    emailToken.Children = new List<EATokenItem>();
                    emailToken.Children.Add(new EATokenItem(EATokenType.EmailSentTime));
                    emailToken.Children.Add(new EATokenItem(EATokenType.EmailReceivedTime));
                    FieldTokens.Add(emailToken);
                    break;
                // Blob fields offer only the ParentField entry token, with no global, email or
                // count group.
                case FieldType.Blob:
                    // entryToken
                    entryToken.Children = new List<EATokenItem>();
                    entryToken.Children.Add(new EATokenItem(EATokenType.ParentField));
                    FieldTokens.Add(entryToken);
                    break;
                case FieldType.Time:
                    // globalToken: Time
                    globalToken.Children = new List<EATokenItem>();
                    globalToken.Children.Add(new EATokenItem(EATokenType.Time));
                    FieldTokens.Add(globalToken);

                    // entryToken: Parent Field
                    entryToken.Children = new List<EATokenItem>();
                    entryToken.Children.Add(new EATokenItem(EATokenType.ParentField));
                    FieldTokens.Add(entryToken);
                    break;
                // String gets the widest set: four groups, plus a PercentSign item added directly
                // to FieldTokens rather than under a group. It is the only case offering Username,
                // EntryName, ParentName and the textual email tokens.
                case FieldType.String:
                    // globalToken
                    globalToken.Children = new List<EATokenItem>();
                    globalToken.Children.Add(new EATokenItem(EATokenType.Date));
                    globalToken.Children.Add(new EATokenItem(EATokenType.Time));
                    globalToken.Children.Add(new EATokenItem(EATokenType.DateTime));
                    globalToken.Children.Add(new EATokenItem(EATokenType.Username));
                    FieldTokens.Add(globalToken);

                    // entryToken
                    entryToken.Children = new List<EATokenItem>();
                    entryToken.Children.Add(new EATokenItem(EATokenType.EntryName));
                    entryToken.Children.Add(new EATokenItem(EATokenType.EntryID));
                    entryToken.Children.Add(new EATokenItem(EATokenType.ParentName));
                    entryToken.Children.Add(new EATokenItem(EATokenType.ParentID));
                    entryToken.Children.Add(new EATokenItem(EATokenType.ParentField));
                    FieldTokens.Add(entryToken);

                    // emailToken
                    emailToken.Children = new List<EATokenItem>();
                    emailToken.Children.Add(new EATokenItem(EATokenType.EmailSender));
                    emailToken.Children.Add(new EATokenItem(EATokenType.EmailSenderAddr));
                    emailToken.Children.Add(new EATokenItem(EATokenType.EmailRecipients));
                    emailToken.Children.Add(new EATokenItem(EATokenType.EmailRecipientAddrs));
                    emailToken.Children.Add(new EATokenItem(EATokenType.EmailCCs));
                    emailToken.Children.Add(new EATokenItem(EATokenType.EmailCCAddrs));
                    emailToken.Children.Add(new EATokenItem(EATokenType.EmailBCCs));
                    emailToken.Children.Add(new EATokenItem(EATokenType.EmailBCCAddrs));
                    emailToken.Children.Add(new EATokenItem(EATokenType.EmailSubject));
                    emailToken.Children.Add(new EATokenItem(EATokenType.EmailSentTime));
                    emailToken.Children.Add(new EATokenItem(EATokenType.EmailReceivedTime));
                    emailToken.Children.Add(new EATokenItem(EATokenType.EmailPriority));
                    emailToken.Children.Add(new EATokenItem(EATokenType.EmailConversationID));
                    emailToken.Children.Add(new EATokenItem(EATokenType.EmailUniqueMessageID));
                    FieldTokens.Add(emailToken);

                    // countToken
                    countToken.Children = new List<EATokenItem>();
                    countToken.Children.Add(new EATokenItem(EATokenType.RepositoryCount));
                    FieldTokens.Add(countToken);

                    // common %
                    FieldTokens.Add(new EATokenItem(EATokenType.PercentSign));
                    break;
                // Same single ParentField entry group as Blob.
                case FieldType.List: //List
                    // entryToken
                    entryToken.Children = new List<EATokenItem>();
                    entryToken.Children.Add(new EATokenItem(EATokenType.ParentField));
                    FieldTokens.Add(entryToken);
                    break;
                // The three numeric types share one case: numeric entry identifiers, the integer
                // form of email priority and the repository count.
                case FieldType.ShortInteger:
                case FieldType.LongInteger:
                case FieldType.Number:
                    // entryToken
                    entryToken.Children = new List<EATokenItem>();
                    entryToken.Children.Add(new EATokenItem(EATokenType.EntryID));
                    entryToken.Children.Add(new EATokenItem(EATokenType.ParentID));
                    entryToken.Children.Add(new EATokenItem(EATokenType.ParentField));
                    FieldTokens.Add(entryToken);

                    // email token
                    emailToken.Children = new List<EATokenItem>();
                    emailToken.Children.Add(new EATokenItem(EATokenType.EmailPriorityInt));
                    FieldTokens.Add(emailToken);

                    // countToken
                    countToken.Children = new List<EATokenItem>();
                    countToken.Children.Add(new EATokenItem(EATokenType.RepositoryCount));
                    FieldTokens.Add(countToken);
                    break;
                default:
                    break;
            }
        }

        #region IDataErrorInfo

        /// <summary>
        /// Re-raises both value notifications so bound controls ask the indexer again, then returns
        /// this property's error. It returns null unless NeedValidate was set true first, because
        /// the indexer checks that flag.
        /// </summary>
        public string Validate(string propertyName)
        {
            OnPropertyChanged("FieldValue");
            OnPropertyChanged("EmptyValue");
            return this[propertyName];
        }

        /// <summary>
        /// The object-level error is always null; errors are reported only per property through the
        /// indexer.
        /// </summary>
        public string Error => null;

        public string this[string propertyName] => Validation(propertyName);

        /// <summary>
        /// Starts false, so the indexer returns null for every property until a caller sets it;
        /// nothing in this class sets it.
        /// </summary>
        public bool NeedValidate { get; set; } = false;

        private string Validation(string propertyName)
        {
            string error = null;
            if (!NeedValidate)
                return error;
            // An empty property name asks for all rules, so both the FieldValue block and the
            // EmptyValue block run. Only required fields are checked. A null FieldValue, or one
            // that is neither a string nor an LFFieldValueModel collection, passes.
            if (propertyName == "FieldValue" || propertyName == "")
            {
                if (IsRequired)
                {
                    // A collection is checked item by item and the first item error is returned.
                    // Calling each item's Validate also switches that item's own validation on for
                    // good. Example: items "a" and "  " give the empty-field error from the second
                    // item.
                    if (FieldValue is string && string.IsNullOrEmpty(FieldValue as string))
                        return Resources.Error_TabGeneral_Property_Empty;
                    else if (FieldValue is ObservableCollection<LFFieldValueModel>)
                    {
                        var modelList = FieldValue as ObservableCollection<LFFieldValueModel>;
                        foreach (var model in modelList)
                        {
                            string err = model.Validate();
                            if (!string.IsNullOrEmpty(err))
                                return err;
                        }
                    }
                }
            }
            // The EmptyValue key inspects FieldValue, not EmptyValue: a required field whose value
            // collection has no items fails. With an empty name and an empty collection, the loop
            // above finds no item errors and this block supplies the error.
            if (propertyName == "EmptyValue" || propertyName == "")
            {
                if (IsRequired)
                {
                    if (FieldValue is ObservableCollection<LFFieldValueModel>)
                    {
                        var modelList = FieldValue as ObservableCollection<LFFieldValueModel>;
                        if (modelList.Count == 0)
                            return Resources.Error_TabGeneral_Property_Empty;
                    }
                }
            }
            return error;
        }

        #endregion
    }
}
