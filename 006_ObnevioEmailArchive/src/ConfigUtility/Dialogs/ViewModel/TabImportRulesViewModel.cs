/*
 * Backs an import-rules tab that edits a profile's EARuleDef either through a simple form with
 * From, Subject and To fields or as raw serialized text. On construction the profile's rule set is
 * mapped into the form by ConvertEARuleToViewModelInternal and also serialized into
 * AdvancedRulesContent. Any rule set the form cannot express clears IsSimpleRule and switches to
 * the text view. AdvancedCommand rebuilds the text from the form, and SimpleCommand parses the
 * text and maps it back into the form. Validation through IDataErrorInfo stays silent until
 * IsValid is first read; that getter then checks whichever view is active and, when nothing fails,
 * writes the rule set back into the profile.
 */
using Obnevio.EmailArchive.ConfigUtility.Commands;
using Obnevio.EmailArchive.ConfigUtility.Dialogs.ViewModel;
using Obnevio.EmailArchive.ConfigUtility.Utils;
using Obnevio.EmailArchive.ConfigUtility.Wpf;
using Obnevio.EmailArchive.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using WLocalRes = Obnevio.EmailArchive.ConfigUtility.LocalResources.Resources;
using Obnevio.EmailArchive.ConfigUtility.Dialogs.Model;
using System.Windows;

namespace Obnevio.EmailArchive.ConfigUtility.Dialogs.ViewModel
{
    /// <summary>
    /// Implements IDataErrorInfo so bindings can ask for errors one property at a time; the indexer
    /// called with an empty name returns the first error for the whole tab, which is what IsValid
    /// uses.
    /// </summary>
    class TabImportRulesViewModel : EANotifyPropertyChangedBase, IDataErrorInfo, ITabViewModel
    {
        /// <summary>
        /// Rule keys the simple form knows; rule keys are compared with these ignoring case, so a
        /// key written in other casing still lands in its field.
        /// </summary>
        static private readonly string _ruleKeyFrom = "EmailFromAddr";
        static private readonly string _ruleKeySubject = "EmailSubject";
        static private readonly string _ruleKeyTo = "EmailSentToAddrs";

        /// <summary>
        /// Operator names as they appear in serialized rules; ToString("G") yields the enum member
        /// name, the same text GetRuleOperator writes. This lets the ordinal, case-sensitive
        /// comparisons in ConvertEARuleToViewModelInternal read generated rules back.
        /// </summary>
        static private readonly string _ruleRegOperator = Operator.MatchRegex.ToString("G");
        static private readonly string _ruleContainOperator = Operator.Contain.ToString("G");
        static private readonly string _ruleEqualOperator = Operator.Equal.ToString("G");
        static private readonly string _ruleIsInOperator = Operator.AnyIn.ToString("G");

        /// <summary>
        /// Set by the first IsValid read and never cleared, so no errors appear before the tab has
        /// been validated once.
        /// </summary>
        private bool _validationTurnedOn = false;

        readonly IProfileInfo _profileInfo;

        #region Backtrace information for simple tab
        /// <summary>
        /// True while the current rule set fits the simple form: one conjunctive, non-negated level
        /// without groups, at most one rule per known key, and only operators the form supports.
        /// </summary>
        bool _isSimpleRule;

        public bool IsSimpleRule
        {
            get { return _isSimpleRule; }
            set
            {
                if (_isSimpleRule == value)
                    return;
                _isSimpleRule = value;
                OnPropertyChanged("IsSimpleRule");
            }
        }

        /// <summary>
        /// Per-field flags; only configured fields become rules in GenerateRuleDefFromSimplePage
        /// and only they are checked by Validation.
        /// </summary>
        bool _isFromConfigured = false;

        bool _isSubjectConfigured = false;

        bool _isToConfigured = false;
        #endregion

        #region Advanced Tab
        WizardCommand _advancedCommand = null;
        public ICommand AdvancedCommand
        {
            get
            {
                if (_advancedCommand == null)
                {
                    _advancedCommand = new WizardCommand(() => AdvancedOptions());
                }
                return _advancedCommand;
            }
        }

        WizardCommand _simpleCommand = null;
        public ICommand SimpleCommand
        {
            get
            {
                if (_simpleCommand == null)
                {
                    _simpleCommand = new WizardCommand(() => SimpleOptions());
                }
                return _simpleCommand;
            }
        }

        ActionCommand _deleteFromAddressCommand = null;
        public ICommand DeleteFromMailCommand
        {
            get
            {
                if (_deleteFromAddressCommand == null)
                {
                    _deleteFromAddressCommand = new ActionCommand(o => DeleteFromAddress(o));
                }
                return _deleteFromAddressCommand;
            }
        }

        ActionCommand _deleteToAddressCommand = null;
        public ICommand DeleteToMailCommand
        {
            get
            {
                if (_deleteToAddressCommand == null)
                {
                    _deleteToAddressCommand = new ActionCommand(o => DeleteToAddress(o));
                }
                return _deleteToAddressCommand;
            }
        }

        /// <summary>
        /// True when the raw text is the active editor; while it is, SaveToProfile and Validation
        /// use AdvancedRulesContent even if IsSimpleRule is still true.
        /// </summary>
        bool _shouldShowAdvancedView = false;

        /// <summary>
        /// Rule set serialized without namespaces; it becomes the profile's rule set whenever the
        /// advanced view is active at save time.
        /// </summary>
        string _advancedRulesContent;
        #endregion

        #region From Tab
        string _fromContent;

        /// <summary>
        /// Address list used when the From operator is IsIn; every other operator uses FromContent
        /// instead.
        /// </summary>
        ObservableCollection<EAMailModel> _fromContentList;

        RuleOperatorAvailable _fromOperator;

        /// <summary>
        /// Text of the address being typed for the list; an empty-list error is reported under this
        /// property name.
        /// </summary>
        string _fromContentNewItem;
        #endregion

        #region Subject Tab
        RuleOperatorAvailable _subjectOperator;

        string _subjectContent;
        #endregion

        #region To Tab
        string _toContent;

        string _toContentNewItem;

        ObservableCollection<EAMailModel> _toContentList;

        RuleOperatorAvailable _toOperator;
        #endregion


        /// <summary>
        /// The lists exist before InitializeRulesFromProfile runs, so deletes and validation always
        /// have a collection even when the profile holds no IsIn rule.
        /// </summary>
        public TabImportRulesViewModel(IProfileInfo profileInfo)
        {
            _profileInfo = profileInfo;

            _fromContentList = new ObservableCollection<EAMailModel>();
            _toContentList = new ObservableCollection<EAMailModel>();
            InitializeRulesFromProfile();
        }

        #region Init rules
        private void InitializeRulesFromProfile()
        {
            // Mapping and serialization both read the same profile RuleDef, so the form and the
            // text start from one source.
            EARuleDef rules = _profileInfo.Profile.RuleDef;
            ConvertEARuleToViewModel(rules);

            AdvancedRulesContent = FileSerializeUtil.SerializeWithoutNs(_profileInfo.Profile.RuleDef);

            // New profiles default the To operator to IsIn; this runs after mapping, so it
            // overrides whatever operator the mapping left while keeping IsToConfigured as the
            // mapping set it.
            if (!_profileInfo.IsExistingProfile)
            {
                ToOperator = RuleOperatorAvailable.IsIn;
            }
        }

        private void InitializeRulesFromAdvancedTextbox()
        {
            // Parses the user's text with the same serializer that produced it and maps the result
            // into the form; a parse exception propagates to the caller.
            EARuleDef rules = FileSerializeUtil.DeserializeContent(AdvancedRulesContent, typeof(EARuleDef)) as EARuleDef;
            ConvertEARuleToViewModel(rules);
        }

        private void ConvertEARuleToViewModel(EARuleDef rules)
        {
            ConvertEARuleToViewModelInternal(rules);
            // The advanced view is shown exactly when the mapping gave up on the simple form.
            ShouldShowAdvancedView = IsSimpleRule ? false : true;
        }

        private void ConvertEARuleToViewModelInternal(EARuleDef rules)
        {
            // Flags are reset first, but content values and lists are not, so a field absent from
            // the new rule set keeps its old text while marked unconfigured.
            this.IsSimpleRule = true;
            this.IsToConfigured = false;
            this.IsFromConfigured = false;
            this.IsSubjectConfigured = false;
            
            // Only a top-level AND with no negation and no nested groups can be shown as
            // independent fields; anything else goes straight to the final else.
            if (rules.IsConjunction && !rules.IsNegated && rules.RuleGroups.Count == 0)
            {
                // An empty rule list still counts as simple, with all three fields unconfigured.
                if (rules.Rules.Count == 0)
                {
                    return;
                }
                // The simple form holds one rule per key, so a repeated key cannot be shown.
                if (rules.Rules.GroupBy(r => r.Key, StringComparer.OrdinalIgnoreCase).Any(g => g.Count() > 1))
                {
                    IsSimpleRule = false;
                    return;
                }
                // Each branch either fills one field or clears IsSimpleRule and returns; fields
                // filled by earlier rules keep their values after such a return. Example: a To
                // rule with AnyIn followed by a Subject rule with AnyIn leaves IsToConfigured true
                // and IsSimpleRule false.
                foreach (var rule in rules.Rules)
                {
                    if (String.Equals(rule.Key, _ruleKeyTo, StringComparison.OrdinalIgnoreCase))
                    {
                        // AnyIn is the only operator allowed several values, and it is tested
                        // before the count check: three addresses with AnyIn load into
                        // ToContentList, while three values with Equal leave the simple form.
                        if (String.Equals(rule.Operator, _ruleIsInOperator))
                        {
                            IsToConfigured = true;
                            ToOperator = RuleOperatorAvailable.IsIn;
                            ToContentList = new ObservableCollection<EAMailModel>(rule.Value.Select(p => new EAMailModel { Value = p }));
                        }
                        else if (rule.Value.Count > 1)
                        {
                            IsSimpleRule = false;
                            return;
                        }
                        else if (String.Equals(rule.Operator, _ruleRegOperator))
                        {
                            IsToConfigured = true;
                            ToOperator = RuleOperatorAvailable.MatchesRegularExpression;
                            // Regex and Equal rules show their single value, or an empty string
                            // when the list is empty.
                            ToContent = this.GetValueFromRegularExpression(rule.Value);
                        }
                        else if (String.Equals(rule.Operator, _ruleEqualOperator))
                        {
                            IsToConfigured = true;
                            ToOperator = RuleOperatorAvailable.Equals;
                            ToContent = this.GetSingleValueFromContainsList(rule.Value);
                        }
                        else
                        {
                            // Contain, or any other operator text, has no place in the To field,
                            // so the rule set goes to the advanced view.
                            IsSimpleRule = false;
                            return;
                        }
                    }
                    else if (String.Equals(rule.Key, _ruleKeyFrom, StringComparison.OrdinalIgnoreCase))
                    {
                        // The From key follows exactly the same rules as the To key above.
                        if (String.Equals(rule.Operator, _ruleIsInOperator))
                        {
                            IsFromConfigured = true;
                            FromOperator = RuleOperatorAvailable.IsIn;
                            FromContentList = new ObservableCollection<EAMailModel>(rule.Value.Select(p => new EAMailModel { Value = p }));
                        }
                        else if (rule.Value.Count > 1)
                        {
                            IsSimpleRule = false;
                            return;
                        }
                        else if (String.Equals(rule.Operator, _ruleRegOperator))
                        {
                            IsFromConfigured = true;
                            FromOperator = RuleOperatorAvailable.MatchesRegularExpression;
                            FromContent = this.GetValueFromRegularExpression(rule.Value);
                        }
                        else if (String.Equals(rule.Operator, _ruleEqualOperator))
                        {
                            IsFromConfigured = true;
                            FromOperator = RuleOperatorAvailable.Equals;
                            FromContent = this.GetSingleValueFromContainsList(rule.Value);
                        }
                        else
                        {
                            IsSimpleRule = false;
                            return;
                        }
                    }
                    else
                    {
                        // For every other key the multi-value check comes first, so a Subject rule
                        // with two values is not simple whatever its operator.
                        if (rule.Value.Count > 1)
                        {
                            IsSimpleRule = false;
                            return;
                        }
                        else if (String.Equals(rule.Key, _ruleKeySubject, StringComparison.OrdinalIgnoreCase))
                        {
                            // Subject accepts Contain besides regex and Equal, but never AnyIn.
                            if (String.Equals(rule.Operator, _ruleRegOperator))
                            {
                                IsSubjectConfigured = true;
                                SubjectOperator = RuleOperatorAvailable.MatchesRegularExpression;
                                SubjectContent = GetValueFromRegularExpression(rule.Value);
                            }
                            else if (String.Equals(rule.Operator, _ruleEqualOperator))
                            {
                                IsSubjectConfigured = true;
                                SubjectOperator = RuleOperatorAvailable.Equals;
                                SubjectContent = GetSingleValueFromContainsList(rule.Value);
                            }
                            else if (String.Equals(rule.Operator, _ruleContainOperator))
                            {
                                IsSubjectConfigured = true;
                                SubjectOperator = RuleOperatorAvailable.Contains;
                                SubjectContent = GetSingleValueFromContainsList(rule.Value);
                            }
                            else
                            {
                                IsSimpleRule = false;
                                return;
                            }
                        }
                        else
                        {
                            // A key other than the three known ones cannot be shown in the form.
                            IsSimpleRule = false;
                            return;
                        }
                    }
                }
            }
            else
            {
                // Disjunctions, negations and nested groups are kept only in the advanced text.
                IsSimpleRule = false;
            }
        }
        #endregion

        #region Advanced Tab commands
        public bool ShouldShowAdvancedView
        {
            get { return _shouldShowAdvancedView; }
            set
            {
                if (_shouldShowAdvancedView == value)
                    return;
                _shouldShowAdvancedView = value;
                OnPropertyChanged("ShouldShowAdvancedView");
            }
        }

        public string AdvancedRulesContent
        {
            get { return _advancedRulesContent; }
            set
            {
                if (_advancedRulesContent == value)
                    return;
                _advancedRulesContent = value;
                OnPropertyChanged("AdvancedRulesContent");
            }
        }

        /// <summary>
        /// After removal the list is also raised by name, so validation bound to FromContentList is
        /// re-read; arguments that are not EAMailModel are ignored.
        /// </summary>
        private void DeleteFromAddress(object item)
        {
            EAMailModel model = item as EAMailModel;

            if (model != null)
            {
                this.FromContentList.Remove(model);
                OnPropertyChanged("FromContentList");
            }
        }

        private void DeleteToAddress(object item)
        {
            EAMailModel model = item as EAMailModel;
            if (model != null)
            {
                this.ToContentList.Remove(model);
                OnPropertyChanged("ToContentList");
            }
        }

        /// <summary>
        /// Switching back parses the text and remaps it. If the result still does not fit, the
        /// mapping has already set ShouldShowAdvancedView to true, and the message explains why the
        /// view stays. Parse or mapping errors are shown the same way, leaving the form as far as
        /// the mapping got.
        /// </summary>
        private void SimpleOptions()
        {
            try
            {
                InitializeRulesFromAdvancedTextbox();

                if (this.ShouldShowAdvancedView)
                {
                    // Throwing here reuses the catch below so the info text is shown through
                    // MessageBoxUtil.ShowException.
                    throw new Exception(WLocalRes.TabImportRules_Info_StayOnAdvancedView);
                }
            }
            catch (Exception ex)
            {
                MessageBoxUtil.ShowException(ex);
                return;
            }
        }

        /// <summary>
        /// Text is regenerated from the form only while the form is authoritative; for a rule set
        /// that never fit the form, the text loaded or edited earlier is kept. No validation runs
        /// first, so incomplete form input is serialized as it stands.
        /// </summary>
        private void AdvancedOptions()
        {
            if (IsSimpleRule)
            {
                EARuleDef rule = GenerateRuleDefFromSimplePage();
                this.AdvancedRulesContent = FileSerializeUtil.SerializeWithoutNs(rule);
            }
            this.ShouldShowAdvancedView = true;
        }
        #endregion

        #region From Tab

        /// <summary>
        /// Also raises FromContent so the error for that field is re-read when the field is
        /// switched on or off.
        /// </summary>
        public bool IsFromConfigured
        {
            get { return _isFromConfigured; }
            set
            {
                if (value == _isFromConfigured)
                {
                    return;
                }
                _isFromConfigured = value;
                OnPropertyChanged("IsFromConfigured");
                OnPropertyChanged("FromContent");
            }
        }

        public RuleOperatorAvailable FromOperator
        {
            get
            {
                return _fromOperator;
            }
            set
            {
                if (value == _fromOperator)
                {
                    return;
                }
                _fromOperator = value;
                OnPropertyChanged("FromOperator");
            }
        }

        public string FromContent
        {
            get { return _fromContent; }
            set
            {
                if (value == _fromContent)
                {
                    return;
                }
                _fromContent = value;
                OnPropertyChanged("FromContent");
            }
        }

        public ObservableCollection<EAMailModel> FromContentList
        {
            get { return _fromContentList; }
            set
            {
                if (_fromContentList == value)
                {
                    return;
                }
                _fromContentList = value;
                OnPropertyChanged("FromContentList");
            }
        }

        public string FromContentNewItem
        {
            get { return _fromContentNewItem; }
            set
            {
                if (value == _fromContentNewItem)
                {
                    return;
                }
                _fromContentNewItem = value;
                OnPropertyChanged("FromContentNewItem");
            }
        }
        #endregion

        #region Subject Tab
        /// <summary>
        /// Unlike From and To this raises only its own name; Validation has no Subject check to
        /// refresh.
        /// </summary>
        public bool IsSubjectConfigured
        {
            get { return _isSubjectConfigured; }
            set
            {
                if (value == _isSubjectConfigured)
                {
                    return;
                }
                _isSubjectConfigured = value;
                OnPropertyChanged("IsSubjectConfigured");
            }
        }
        public RuleOperatorAvailable SubjectOperator
        {
            get
            {
                return _subjectOperator;
            }
            set
            {
                if (value == _subjectOperator)
                {
                    return;
                }
                _subjectOperator = value;
                OnPropertyChanged("SubjectOperator");
            }
        }

        public string SubjectContent
        {
            get { return _subjectContent; }
            set
            {
                if (value == _subjectContent)
                {
                    return;
                }
                _subjectContent = value;
                OnPropertyChanged("SubjectContent");
            }
        }

        #endregion

        #region To Tab

        /// <summary>
        /// Also raises ToContent so the error for that field is re-read when the field is switched
        /// on or off.
        /// </summary>
        public bool IsToConfigured
        {
            get { return _isToConfigured; }
            set
            {
                if (value == _isToConfigured)
                {
                    return;
                }
                _isToConfigured = value;
                OnPropertyChanged("IsToConfigured");
                OnPropertyChanged("ToContent");
            }
        }

        public RuleOperatorAvailable ToOperator
        {
            get
            {
                return _toOperator;
            }
            set
            {
                if (value == _toOperator)
                {
                    return;
                }
                _toOperator = value;
                OnPropertyChanged("ToOperator");
            }
        }

        public string ToContent
        {
            get { return _toContent; }
            set
            {
                if (value == _toContent)
                {
                    return;
                }
                _toContent = value;
                OnPropertyChanged("ToContent");
            }
        }

        public string ToContentNewItem
        {
            get { return _toContentNewItem; }
            set
            {
                if (value == _toContentNewItem)
                {
                    return;
                }
                _toContentNewItem = value;
                OnPropertyChanged("ToContentNewItem");
            }
        }

        public ObservableCollection<EAMailModel> ToContentList
        {
            get { return _toContentList; }
            set
            {
                if (_toContentList == value)
                {
                    return;
                }
                _toContentList = value;
                OnPropertyChanged("ToContentList");
            }
        }
        #endregion

        #region Utility functions
        /// <summary>
        /// Returns the first value, or an empty string for a null or empty list, so a rule loaded
        /// without values shows an empty field.
        /// </summary>
        private string GetValueFromRegularExpression(List<string> vals)
        {
            if (vals == null || vals.Count == 0)
            {
                return String.Empty;
            }
            return vals[0];
        }

        /// <summary>
        /// Gives the same result as GetValueFromRegularExpression; used for Equal and Contain
        /// rules.
        /// </summary>
        private string GetSingleValueFromContainsList(List<string> vals)
        {
            if (vals == null || vals.Count == 0)
            {
                return String.Empty;
            }
            return vals[0];
        }
        #endregion

        #region ITabViewModel
        /// <summary>
        /// Set by the host; no code in this class reads it.
        /// </summary>
        public string HeaderTabTitle
        {
            get;
            set;
        }

        /// <summary>
        /// Set by the host; no code in this class reads it.
        /// </summary>
        public Window Owner { get; set; }

        /// <summary>
        /// Does nothing; no state in this class depends on the repository.
        /// </summary>
        public void OnRepositoryChanged()
        {
        }

        /// <summary>
        /// Reading this property has side effects: it turns validation on, raises change events for
        /// the editors of the active view so their errors are re-read, and saves to the profile
        /// when valid.
        /// </summary>
        public bool IsValid
        {
            get
            {
                _validationTurnedOn = true;
                if (!IsSimpleRule || ShouldShowAdvancedView)
                {
                    OnPropertyChanged("AdvancedRulesContent");
                }
                else
                {
                    OnPropertyChanged("FromContent");
                    OnPropertyChanged("ToContent");
                    OnPropertyChanged("FromContentList");
                    OnPropertyChanged("FromContentNewItem");
                    OnPropertyChanged("ToContentList");
                    OnPropertyChanged("ToContentNewItem");
                }

                // The empty name asks Validation for the first error across every field of the
                // active view; null means nothing failed.
                bool isValid = this[""] == null;
                if (isValid)
                {
                    this.SaveToProfile();
                }
                return isValid;
            }
        }

        private void SaveToProfile()
        {
            // Same condition as Validation uses, so what is saved matches what was just checked.
            if (this._isSimpleRule && !this.ShouldShowAdvancedView)
            {
                EARuleDef rule = GenerateRuleDefFromSimplePage();
                _profileInfo.Profile.RuleDef = rule;
            }
            else
            {
                // Re-parses the text; for IsValid to reach this, Validation has just parsed the
                // same text without error.
                EARuleDef rules = FileSerializeUtil.DeserializeContent(this.AdvancedRulesContent, typeof(EARuleDef)) as EARuleDef;
                _profileInfo.Profile.RuleDef = rules;
            }
        }

        /// <summary>
        /// Builds one flat rule list in the order From, Subject, To, one rule per configured field;
        /// with all three fields off the result holds no rules.
        /// </summary>
        private EARuleDef GenerateRuleDefFromSimplePage()
        {
            EARuleDef rule = new EARuleDef();

            if (this._isFromConfigured)
            {
                // IsIn stores the whole address list; any other operator stores FromContent as one
                // value.
                if (this.FromOperator == RuleOperatorAvailable.IsIn)
                {
                    Models.Rule r = GenerateNewRule(_ruleKeyFrom, FromContentList, FromOperator);
                    rule.Rules.Add(r);
                }
                else
                {
                    Models.Rule r = GenerateNewRule(_ruleKeyFrom, FromContent, FromOperator);
                    rule.Rules.Add(r);
                }
            }

            if (this._isSubjectConfigured)
            {
                Models.Rule r = GenerateNewRule(_ruleKeySubject, SubjectContent, SubjectOperator);
                rule.Rules.Add(r);
            }

            if (this._isToConfigured)
            {
                if (this.ToOperator == RuleOperatorAvailable.IsIn)
                {
                    Models.Rule r = GenerateNewRule(_ruleKeyTo, ToContentList, ToOperator);
                    rule.Rules.Add(r);
                }
                else
                {
                    Models.Rule r = GenerateNewRule(_ruleKeyTo, ToContent, ToOperator);
                    rule.Rules.Add(r);
                }
            }

            return rule;
        }

        /// <summary>
        /// A null text becomes one empty string, so the rule always has exactly one value. Example:
        /// FromContent null with Equals gives Value [""] and Operator "Equal".
        /// </summary>
        private Models.Rule GenerateNewRule(string ruleKey, string val, RuleOperatorAvailable op)
        {
            string rOp = GetRuleOperator(op);

            var ruleVal = new List<string>();
            ruleVal.Add(val ?? String.Empty);

            Models.Rule r = new Models.Rule
            {
                Key = ruleKey,
                Operator = rOp,
                Value = ruleVal
            };
            return r;
        }

        /// <summary>
        /// A null or empty list gives a rule with no values; the simple-view check rejects an empty
        /// IsIn list before saving, but AdvancedOptions serializes whatever the form holds.
        /// </summary>
        private Models.Rule GenerateNewRule(string ruleKey, ObservableCollection<EAMailModel> val, RuleOperatorAvailable op)
        {
            string rOp = GetRuleOperator(op);

            var ruleVal = new List<string>();
            if (val != null && val.Count > 0)
            {
                ruleVal.AddRange(val.Select(p => p.Value));
            }
            Models.Rule r = new Models.Rule
            {
                Key = ruleKey,
                Operator = rOp,
                Value = ruleVal
            };
            return r;
        }

        /// <summary>
        /// Maps form operators to enum names via Convert.ToString, which gives the same text as
        /// ToString("G"); any other value yields null.
        /// </summary>
        private string GetRuleOperator(RuleOperatorAvailable op)
        {
            if (op == RuleOperatorAvailable.MatchesRegularExpression)
            {
                return Convert.ToString(Operator.MatchRegex);
            }
            else if (op == RuleOperatorAvailable.Equals)
            {
                return Convert.ToString(Operator.Equal);
            }
            else if (op == RuleOperatorAvailable.Contains)
            {
                return Convert.ToString(Operator.Contain);
            }
            else if (op == RuleOperatorAvailable.IsIn)
            {
                return Convert.ToString(Operator.AnyIn);
            }
            return null;
        }

        #endregion

        #region IDataErrorInfo
        /// <summary>
        /// No object-level error; all errors are reported through the indexer.
        /// </summary>
        public string Error
        {
            get
            {
                return null;
            }
        }

        public string this[string propertyName]
        {
            get
            {
                return Validation(propertyName);
            }
        }

        /// <summary>
        /// Returns the first error for propertyName, or null; an empty name checks everything that
        /// applies to the active view.
        /// </summary>
        private string Validation(string propertyName)
        {
            // only enable validation after "Ok" button has been clicked.
            // otherwise, deserialize backup performs real time validation and shows error.
            if (!_validationTurnedOn)
            {
                return null;
            }

            // In the advanced view only AdvancedRulesContent or the empty name is checked, and its
            // result, error or null, is returned at once. Other names fall through to the simple
            // checks, whose guards are false here, so they get null.
            if (!this.IsSimpleRule || this.ShouldShowAdvancedView)
            {
                if (propertyName == nameof(AdvancedRulesContent) || propertyName == "")
                {
                    try
                    {
                        // Any exception from parsing or casting becomes the error text shown to
                        // the user.
                        EARuleDef inputRules = (EARuleDef)FileSerializeUtil.DeserializeContent(this.AdvancedRulesContent, typeof(EARuleDef));
                        return ValidateRule(inputRules);
                    }
                    catch (Exception ex)
                    {
                        return ex.Message;
                    }
                }
            }

            // From info
            {
                // Each From check repeats this guard, so it applies only while the simple form is
                // active and From is on.
                if (this.IsSimpleRule && IsFromConfigured && !ShouldShowAdvancedView)
                {
                    if (propertyName == nameof(FromContent) || propertyName == "")
                    {
                        if (FromOperator == RuleOperatorAvailable.Equals)
                        {
                            string val = FromContent;
                            // ValidateMailAddress may rewrite the value through ref; on success it
                            // is written back to FromContent, which raises FromContent from inside
                            // validation.
                            string error = MailAddressParser.ValidateMailAddress(ref val);
                            if (string.IsNullOrEmpty(error))
                            {
                                FromContent = val;
                            }
                            else
                            {
                                return error;
                            }
                        }
                        else if (FromOperator == RuleOperatorAvailable.MatchesRegularExpression && string.IsNullOrEmpty(FromContent))
                        {
                            // A regex value only has to be non-empty; the pattern is not compiled
                            // here, and other operators get no content check.
                            return WLocalRes.Error_TabGeneral_Property_Empty;
                        }
                    }
                }

                if (this.IsSimpleRule && IsFromConfigured && !ShouldShowAdvancedView)
                {
                    if (propertyName == nameof(FromContentList) || propertyName == "")
                    {
                        if (FromOperator == RuleOperatorAvailable.IsIn)
                        {
                            foreach (var mail in FromContentList)
                            {
                                // Each list entry validates itself; the first entry error is
                                // returned.
                                string val = mail.Validate;
                                if (!string.IsNullOrEmpty(val))
                                {
                                    return val;
                                }
                            }
                        }
                    }
                }

                if (this.IsSimpleRule && IsFromConfigured && !ShouldShowAdvancedView)
                {
                    if (propertyName == nameof(FromContentNewItem) || propertyName == "")
                    {
                        if (FromOperator == RuleOperatorAvailable.IsIn && FromContentList.Count == 0)
                        {
                            // An empty IsIn list is reported under FromContentNewItem, the name of
                            // the entry text, rather than under the list.
                            return WLocalRes.Error_TabGeneral_Property_Empty;
                        }
                    }
                }
            }

            // To info
            {
                // The To checks mirror the From checks field for field.
                if (this.IsSimpleRule && IsToConfigured && !ShouldShowAdvancedView)
                {
                    if (propertyName == nameof(ToContent) || propertyName == "")
                    {
                        if (ToOperator == RuleOperatorAvailable.Equals)
                        {
                            string val = ToContent;
                            // As for From, a rewritten address is written back to ToContent on
                            // success.
                            string error = MailAddressParser.ValidateMailAddress(ref val);
                            if (string.IsNullOrEmpty(error))
                            {
                                ToContent = val;
                            }
                            else
                            {
                                return error;
                            }
                        }
                        else if (ToOperator == RuleOperatorAvailable.MatchesRegularExpression && string.IsNullOrEmpty(ToContent))
                        {
                            return WLocalRes.Error_TabGeneral_Property_Empty;
                        }
                    }
                }

                if (this.IsSimpleRule && IsToConfigured && !ShouldShowAdvancedView)
                {
                    if (propertyName == nameof(ToContentList) || propertyName == "")
                    {
                        if (ToOperator == RuleOperatorAvailable.IsIn)
                        {
                            foreach (var mail in ToContentList)
                            {
                                // Each list entry validates itself; the first entry error is
                                // returned.
                                string val = mail.Validate;
                                if (!string.IsNullOrEmpty(val))
                                {
                                    return val;
                                }
                            }
                        }
                    }
                }

                if (this.IsSimpleRule && IsToConfigured && !ShouldShowAdvancedView)
                {
                    if (propertyName == nameof(ToContentNewItem) || propertyName == "")
                    {
                        if (ToOperator == RuleOperatorAvailable.IsIn && ToContentList.Count == 0)
                        {
                            // An empty IsIn list is reported under ToContentNewItem rather than
                            // under the list itself.
                            return WLocalRes.Error_TabGeneral_Property_Empty;
                        }
                    }
                }
            }

            // No check applies to this name, or every applicable check passed.
            return null;
        }

        /// <summary>
        /// Checks each rule for a key, an operator that parses as an Operator member, and at least
        /// one value, then recurses into nested groups; the first error found anywhere is returned,
        /// otherwise null.
        /// </summary>
        private string ValidateRule(EARuleDef rule)
        {
            foreach (var item in rule.Rules)
            {
                if (string.IsNullOrEmpty(item.Key))
                {
                    return WLocalRes.Error_Invalid_Rule_Key;
                }
                Operator op;
                // Enum.TryParse in this overload is case-sensitive and also accepts numeric
                // strings, so "Equal" passes while "equal" fails.
                if (string.IsNullOrEmpty(item.Operator) || !Enum.TryParse(item.Operator, out op))
                {
                    return WLocalRes.Error_Invalid_Rule_Op;
                }

                if (item.Value == null || item.Value.Count == 0)
                {
                    return WLocalRes.Error_Invalid_Rule_Value;
                }
            }

            // Recursion depth follows the nesting of groups; IsConjunction and IsNegated are not
            // checked at any level.
            foreach (var item in rule.RuleGroups)
            {
                string subGroupError = ValidateRule(item);
                if (!string.IsNullOrEmpty(subGroupError))
                {
                    return subGroupError;
                }
            }
            return null;
        }

        #endregion
    }
}
