/*
 * Connects to an on-premises or cloud repository and keeps the resulting session in one shared
 * instance, reached through RepUtil. The enumeration methods then use that session to list fields,
 * templates, volumes and tags. GetAllFields caches fields in a list and in a case-insensitive
 * dictionary, and the template and mapping methods read that cache. A session must exist, and
 * fields must have been loaded, before mapping models are built or updated. The mapping methods
 * turn saved field values into UI models, reconciling them with the repository's current field
 * definitions and with a chosen template.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Obnevio.ImportAgent.Config.Model;
using Obnevio.RepositoryAccess;
using static Obnevio.ImportAgent.Library.Resources;
using System.Collections.ObjectModel;
using System.Text;
using System.Security.Principal;
using Obnevio.ImportAgent.Library;
using Obnevio.ImportAgent.Library.Common;

namespace Obnevio.ImportAgent.Config.Utils
{
    public class RepositoryUtil
    {
        /// <summary>
        /// Created on the first read of RepUtil and kept from then on; nothing in this class
        /// replaces it.
        /// </summary>
        static private RepositoryUtil _defaultUtil;
        public static RepositoryUtil RepUtil
        {
            get {
                if (_defaultUtil == null)
                {
                    _defaultUtil = new RepositoryUtil();
                }
                return _defaultUtil;
            }
        }
        /// <summary>
        /// Both field caches are filled together by GetAllFields and cleared together. The
        /// dictionary maps a field name, ignoring case, to the same model object held in the list.
        /// </summary>
        private List<LFFieldModel> _allFields;
        private Dictionary<string, LFFieldModel> _allFieldsDic;
        private List<LFTemplateModel> _allTemplates;
        private List<LFVolumeModel> _allVolumes;
        private List<LFTagModel> _allTags;
        /// <summary>
        /// Set by GetSession and GetCloudSession and used by every enumeration; it is null after a
        /// failed login.
        /// </summary>
        private Session _session;

        /// <summary>
        /// Clear all repository info
        /// </summary>
        public void ResetRepositoryInfo()
        {
            // The lists are set to null rather than emptied, so the next GetAllFields call sees
            // them as unbuilt and reloads. The session is left as it is.
            this._allFields = null;
            this._allFieldsDic = null;
            this._allTemplates = null;
            this._allVolumes = null;
            this._allTags = null;
        }

        /// <summary>
        /// Finds the repository registration, checks the connection licence for its server, then
        /// logs in. A supplied collection is searched first, matching the repository name ignoring
        /// case, and the server name too unless server is empty. Failing that, a named server is
        /// asked for its repositories, while an empty server falls back to every registered
        /// repository. Login errors are shown in a message box rather than thrown, any open
        /// connection is logged out, and null is both stored and returned.
        /// </summary>
        public Session GetSession(string server, string repository, string user, string pwd, bool useSSL, bool useWin, RepositoryRegistrationCollection lfDatabaseCollection = null)
        {
            RepositoryRegistration targetRepository = null;
            // Clearing first means a failed attempt never leaves the previous connection's session
            // or cached lists in place.
            _session = null;
            ResetRepositoryInfo();

            string serverSerial;
            Session session;

            if (lfDatabaseCollection != null)
            {
                foreach (RepositoryRegistration repo in lfDatabaseCollection)
                {
                    if (string.Compare(repo.Name, repository, true) == 0)
                    {
                        if (server == "" || string.Compare(repo.ServerName, server, true) == 0)
                        {
                            targetRepository = repo;
                            break;
                        }
                    }
                }
            }

            if (targetRepository == null)
            {
                if (server != "")
                {
                    Server lfServer = new Server(server);
                    lfServer.IsConnectionSecure = useSSL;
                    ReadOnlyCollection<RepositoryRegistration> reposInServer = lfServer.GetRepositories();
                    foreach (RepositoryRegistration repo in reposInServer)
                    {
                        if (string.Compare(repo.Name, repository, true) == 0)
                        {
                            targetRepository = repo;
                            break;
                        }
                    }

                    if (targetRepository == null)
                    {
                        // When the server lists no repository by that name, a registration is
                        // built from the two names directly, and the login decides whether it
                        // exists.
                        lfServer.Refresh();
                        targetRepository = new RepositoryRegistration(server, repository);
                    }

                }
                else
                {
                    lfDatabaseCollection = Server.GetAllRepositories();
                    foreach (RepositoryRegistration repo in lfDatabaseCollection)
                    {
                        if (string.Compare(repo.Name, repository, true) == 0)
                        {
                            targetRepository = repo;
                            break;
                        }
                    }
                }
            }

            // Only reached when server is empty and no known registration matches, because a named
            // server always yields a registration above.
            if (targetRepository == null)
            {
                MessageBoxUtil.ShowErrorMessage(ResMan.GetString("DbNotFound"));
                return null;
            }
            serverSerial = targetRepository.GetServer().Serial;

            LicenseChecker checker = LicenseChecker.GetInstance();
            // This runs outside the try below, so anything it throws reaches the caller instead of
            // a message box.
            checker.CheckConnectionFeature(serverSerial);
            
            session = new Session();
            try
            {
                session.ApplicationName = "$APP_ID_PLACEHOLDER$" + ResourcesNotTranslated.ImportAgentConfigUtil;
                session.IsSecure = useSSL;
                // Windows authentication logs in with the current identity and ignores user and
                // pwd.
                if (useWin)
                {
                    session.LogIn(targetRepository);
                }
                else
                {
                    SessionLogin(session, targetRepository, user, pwd);
                }
            }
            catch (Exception e)
            {
                if (session != null)
                {
                    if (session.IsConnected)
                    {
                        session.LogOut();
                    }
                    session = null;
                }
                MessageBoxUtil.ShowErrorMessage(e.Message);
            }

            _session = session;
            return session;
        }

        /// <summary>
        /// A name written as DOMAIN\name is logged on as that Windows account, and the session is
        /// opened under its identity. parts[0] is the domain and parts[1] the account; any further
        /// backslash-separated parts are ignored. Any other name, including null or empty, goes to
        /// a named repository login with the password.
        /// </summary>
        private void SessionLogin(Session session, RepositoryRegistration repo, string userName, string pwd)
        {
            if (!string.IsNullOrEmpty(userName) &&
                (userName.Contains("\\")))
            {
                string[] parts = userName.Split('\\');
                WindowsImpersonationContext impersonationContext = null;
                IntPtr token = IntPtr.Zero;
                try
                {
                    if (Impersonate(parts[1], parts[0], pwd, ref impersonationContext, ref token))
                    {
                        session.LogIn(repo);
                    }
                    else
                    {
                        // Raised when the Windows logon fails, before any repository call is made.
                        throw new AccessDeniedException(9010);
                    }
                }
                finally
                {
                    // Runs whether login succeeded or threw: it reverts the thread to its own
                    // identity and closes the logon token.
                    if (impersonationContext != null)
                    {
                        impersonationContext.Undo();
                    }
                    Methods.CloseHandle(token);
                }
            }
            else
            {
                session.LogIn(userName, pwd, repo);
            }
        }

        /// <summary>
        /// Calls LogonUser to fill tokenPtr and starts impersonating only on success. The token and
        /// the context go back through ref parameters, so the caller can close the one and undo the
        /// other.
        /// </summary>
        private bool Impersonate(string user, string domain, string password, ref WindowsImpersonationContext impersonationContext, ref IntPtr tokenPtr)
        {
            bool result = Methods.LogonUser(user, domain, password, ref tokenPtr);
            WindowsIdentity identity;
            if (result)
            {
                identity = new WindowsIdentity(tokenPtr);
                impersonationContext = WindowsIdentity.Impersonate(tokenPtr);
            }
            else
            {
                impersonationContext = null;
            }
            return result;
        }

        /// <summary>
        /// Picks the host from the account id divided by one billion. 1234567890 / 1000000000 is 1,
        /// which selects the second host. Any quotient other than 1 or 2 falls to the same host as
        /// 0. A non-numeric id makes Convert.ToInt64 throw.
        /// </summary>
        public string GetDefaultCloudHost(string accountId)
        {
            long nAccountId = Convert.ToInt64(accountId);
            switch (nAccountId / 1000000000)
            {
                case 0:
                    return "obnevio.com";
                case 1:
                    return "obnevio.ca";
                case 2:
                    return "eu.obnevio.com";
                default:
                    return "obnevio.com";
            }
        }

        /// <summary>
        /// Opens a cloud session, then runs the same licence check as GetSession, but errors are
        /// not shown here. A failed check logs the session out, clears it and rethrows. Login
        /// failures propagate unchanged, and the field cache is not reset.
        /// </summary>
        public Session GetCloudSession(string domain, string accountId, string userName, string password)
        {
            LFCloudDatabase database = new LFCloudDatabase("$APP_ID_PLACEHOLDER$" + ResourcesNotTranslated.ImportAgentConfigUtil, domain);
            _session = database.GetCloudSession(accountId, userName, password);
            string serverSerial = _session.Repository.GetServer().Serial;
            try
            {
                LicenseChecker checker = LicenseChecker.GetInstance();
                checker.CheckConnectionFeature(serverSerial);
            }
            catch (Exception e)
            {
                if (_session.IsConnected)
                {
                    _session.LogOut();
                }
                _session = null;
                throw e;
            }
            return _session;
        }

        /// <summary>
        /// Passing false forces a fresh read; true reuses the cache when it has been built since
        /// the last reset. Dictionary.Add throws when a field name matches an earlier one ignoring
        /// case.
        /// </summary>
        public List<LFFieldModel> GetAllFields(bool useCache)
        {
            if (!useCache || _allFields == null)
            {
                _allFields = new List<LFFieldModel>();
                _allFieldsDic = new Dictionary<string, LFFieldModel>(StringComparer.InvariantCultureIgnoreCase);
                using (FieldInfoReader fieldReader = Field.EnumAll(_session))
                {
                    foreach (FieldInfo fieldInfo in fieldReader)
                    {
                        LFFieldModel field = ConstructField(fieldInfo);
                        _allFields.Add(field);
                        _allFieldsDic.Add(fieldInfo.Name, field);
                    }
                    fieldReader.Close();
                }
            }
            return _allFields;
        }

        /// <summary>
        /// Always reloads. Index 0 is a "no template assigned" entry with an empty name and no
        /// fields, so any list built from this offers a choice without a template.
        /// </summary>
        public List<LFTemplateModel> GetAllTemplates()
        {
            _allTemplates = new List<LFTemplateModel>();
            _allTemplates.Add(new LFTemplateModel(LocalResources.DialogResources.Str_NoTemplateAssigned, "", new List<LFFieldModel>(), new Dictionary<string, int>()));
            using (TemplateInfoReader templateReader = Template.EnumAll(false, _session))
            {
                foreach (TemplateInfo templateInfo in templateReader)
                {
                    _allTemplates.Add(ConstructTemplate(templateInfo, _session));
                }
                templateReader.Close();
            }
            return _allTemplates;
        }

        public List<LFVolumeModel> GetAllVolumes()
        {
            _allVolumes = new List<LFVolumeModel>();
            // The RemoveUninitializedTape option filters those volumes out while reading.
            using (VolumeInfoReader volumeReader = Volume.EnumAll(VolumeReaderOptions.RemoveUninitializedTape, _session))
            {
                foreach (VolumeInfo volumeInfo in volumeReader)
                {
                    _allVolumes.Add(ConstructVolume(volumeInfo));
                }
                volumeReader.Close();
            }
            return _allVolumes;
        }

        /// <summary>
        /// Lists only the tags the session's user is authorized for. docLfTags may be null; it
        /// marks which tags are already chosen and supplies their comments.
        /// </summary>
        public List<LFTagModel> GetAllTags(IDictionary<string, string> docLfTags)
        {
            _allTags = new List<LFTagModel>();
            using (TagInfoReader tagReader = _session.EnumAuthorizedTags())
            {
                foreach (TagInfo tagInfo in tagReader)
                {
                    _allTags.Add(ConstructTag(tagInfo, docLfTags));
                }
                tagReader.Close();
            }
            return _allTags;
        }

        /// <summary>
        /// Each template field is a new model copied from the cached field, so marking it required
        /// for this template leaves the shared cache untouched. Fields missing from the cache are
        /// skipped, but their group id is still recorded. A group id of 0 means no group, and such
        /// fields stay out of the group map.
        /// </summary>
        private LFTemplateModel ConstructTemplate(TemplateInfo templateInfo, Session session)
        {
            List<LFFieldModel> newFields = new List<LFFieldModel>();
            List<LFFieldModel> allfieldModel = GetAllFields(true);
            Dictionary<string, int> newGroupFields = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            foreach (FieldInfo field in templateInfo.Fields)
            {
                //So that it returns all Fields that template has.
                int fieldIndex = allfieldModel.FindIndex(r => string.Compare(r.Name, field.Name, true) == 0);
                if (fieldIndex != -1)
                {
                    LFFieldModel config = allfieldModel[fieldIndex];
                    LFFieldModel newField = new LFFieldModel(config.Name, config.DefaultValue, config.Type, config.IsMulti, config.IsRequired, config.Format, config.FormatPattern, config.Currency, config.RawField);
                    
                    // The template can only add a requirement, never remove the field's own one.
                    if (templateInfo.IsFieldRequiredForTemplate(field.Name))
                        newField.IsRequired = true;

                    newFields.Add(newField);
                }

                int groupId = templateInfo.GetFieldGroupId(field.Name);
                if (groupId != 0)
                {
                    newGroupFields.Add(field.Name, groupId);
                }
            }
            return new LFTemplateModel(templateInfo.Name, templateInfo.Name, newFields, newGroupFields);
        }

        /// <summary>
        /// Keeps the raw FieldInfo in the model so its choice list can be read later through
        /// GetFieldValueList.
        /// </summary>
        private LFFieldModel ConstructField(FieldInfo fieldInfo)
        {
           
            // Defaults of date fields become a short date and date-time defaults become a
            // UTC timestamp; text that does not parse is kept as it is.
            var value = RAUtil.ValueToString(fieldInfo.DefaultValue);
            //we have to do special treatment for date and time
            if (fieldInfo.FieldType == FieldType.Date)
            {
                DateTime dt;
                if (DateTime.TryParse(value, out dt))
                    value = dt.ToShortDateString();
            }
            else if(fieldInfo.FieldType == FieldType.DateTime)
            {
                DateTime dt;
                if (DateTime.TryParse(value, out dt))
                    value = dt.ToUniversalTime().ToString();
            }

            return new LFFieldModel(fieldInfo.Name, value, (int)fieldInfo.FieldType, fieldInfo.IsMultiValue, fieldInfo.IsRequired, fieldInfo);
        }

        /// <summary>
        /// Only selectable-string fields have a choice list; every other type returns null, which
        /// callers must check.
        /// </summary>
        public List<string> GetFieldValueList(LFFieldModel field)
        {
            if (field.Type != LFUIUtils.UIFieldType.SelectableString)
                return null;
            return field.RawField.GetItemList();
        }

        /// <summary>
        /// The volume name is passed for both constructor arguments.
        /// </summary>
        private LFVolumeModel ConstructVolume(VolumeInfo volumeInfo)
        {
            return new LFVolumeModel(volumeInfo.Name, volumeInfo.Name);
        }

        private LFTagModel ConstructTag(TagInfo tagInfo, IDictionary<string, string> docLfTags)
        {
            // Secure tags become tag type 1 and the rest type 0. A tag is chosen only when
            // docLfTags contains its name, and then its comment is copied in.
            LFTagType tagType = (LFTagType)(tagInfo.IsSecure ? 1 : 0);
            LFTagModel newTag = new LFTagModel(tagInfo.Name, tagInfo.Description, tagType);
            bool isChosen = docLfTags != null && docLfTags.ContainsKey(tagInfo.Name);
            newTag.IsChosen = isChosen;
            if (isChosen)
                newTag.Comments = docLfTags[tagInfo.Name];

            return newTag;
        }

        /// <summary>
        /// Rebuilds UI mapping models from saved metadata, taking type, required and multi-value
        /// flags from the repository's current definitions rather than from what was saved.
        /// Mappings whose field no longer exists are dropped, and null or empty input gives an
        /// empty list. The cache is loaded first because the lookup reads _allFieldsDic.
        /// </summary>
        public List<LFFieldValueMappingModel> ConstructFieldsMappingModel(List<MetadataMappingModel> metadataInfo)
        {
            List<LFFieldValueMappingModel> configFields = new List<LFFieldValueMappingModel>();
            GetAllFields(true);

            if (metadataInfo != null && metadataInfo.Count > 0)
            {
                foreach (var mappingField in metadataInfo)
                {
                    if (_allFieldsDic.ContainsKey(mappingField.FieldName))
                    {
                        LFFieldModel field = _allFieldsDic[mappingField.FieldName];

                        LFFieldValueMappingModel field1 = new LFFieldValueMappingModel();

                        field1.FieldName = field.Name;
                        field1.Type = field.Type;

                        field1.IsRequired = field.IsRequired;
                        field1.IsMultiValue = field.IsMulti;
                        field1.InitFieldTokens();
                        if (field1.IsMultiValue)
                        {
                            ObservableCollection<LFFieldValueModel> values = new ObservableCollection<LFFieldValueModel>();
                            if (mappingField.FieldValue != null)
                            {
                                foreach (string str in mappingField.FieldValue)
                                {
                                    string formattedval = FormatFieldValueForUI(str, field.Type);
                                    values.Add(new LFFieldValueModel() { Value = formattedval });
                                }
                                // A single empty saved value counts as no value, so the field
                                // starts with an empty list instead of one blank row.
                                if (values.Count == 1 && string.IsNullOrEmpty(values[0].Value))
                                    values.Clear();
                            }

                            field1.FieldValue = values;
                        }
                        else
                        {
                            // Only the first saved value is used; with none, FieldValue keeps the
                            // new model's initial value.
                            if (mappingField.FieldValue != null && mappingField.FieldValue.Count > 0)
                            {
                                var formattedVal = FormatFieldValueForUI(mappingField.FieldValue[0], field.Type);
                                field1.FieldValue = formattedVal;
                            }
                        }

                        if (field1.Type == LFUIUtils.UIFieldType.SelectableString)
                        {
                            // Each model gets its own copy of the choices, so editing it does not
                            // touch the cached list.
                            field1.FieldValueList = new ObservableCollection<string>(field.FieldValueList);
                        }

                        configFields.Add(field1);
                    }

                }
            }
            return configFields;
        }

        /// <summary>
        /// Reparses and reformats in the current thread's culture: "G" for date-time, "d" for date
        /// and "T" for time. Under en-US, a time field holding "14:30:00" becomes "2:30:00 PM".
        /// Text that does not parse, and every other field type, comes back unchanged.
        /// </summary>
        private string FormatFieldValueForUI(string input, int type)
        {
            if (type == LFUIUtils.UIFieldType.DateTime)
            {
                DateTime value;
                if (DateTime.TryParse(input, out value))
                {
                    return value.ToString("G", System.Threading.Thread.CurrentThread.CurrentCulture);
                }

                return input;
            }
            else if (type == LFUIUtils.UIFieldType.Date)
            {
                DateTime value;
                if (DateTime.TryParse(input, out value))
                {
                    return value.ToString("d", System.Threading.Thread.CurrentThread.CurrentCulture);
                }

                return input;
            }
            else if (type == LFUIUtils.UIFieldType.Time)
            {
                DateTime value;
                if (DateTime.TryParse(input, out value))
                {
                    return value.ToString("T", System.Threading.Thread.CurrentThread.CurrentCulture);
                }

                return input;
            }

            return input;
        }

        /// <summary>
        /// Refreshes existing mapping models against the current field definitions, reusing each
        /// model's value; unknown fields are dropped. FieldValue holds a collection for multi-value
        /// fields and a string otherwise, so a changed multi-value flag needs conversion. This
        /// reads _allFieldsDic directly, so GetAllFields must already have run on the current
        /// connection.
        /// </summary>
        public List<LFFieldValueMappingModel> UpdateField(List<LFFieldValueMappingModel> orignalfm)
        {
            List<LFFieldValueMappingModel> configFields = new List<LFFieldValueMappingModel>();
            if (orignalfm.Count > 0)
            {
                foreach (var mappingField in orignalfm)
                {
                    if (_allFieldsDic.ContainsKey(mappingField.FieldName))
                    {
                        LFFieldModel field = _allFieldsDic[mappingField.FieldName];

                        LFFieldValueMappingModel field1 = new LFFieldValueMappingModel();

                        field1.FieldName = field.Name;
                        field1.Type = field.Type;

                        field1.IsRequired = field.IsRequired;
                        field1.IsMultiValue = field.IsMulti;
                        field1.InitFieldTokens();
                        if (field1.IsMultiValue)
                        {
                            // An existing collection is carried over as the same instance, a
                            // non-empty string becomes a one-item collection, and anything else
                            // becomes an empty collection.
                            ObservableCollection<LFFieldValueModel> values = mappingField.FieldValue as ObservableCollection<LFFieldValueModel>;

                            if (values == null)
                            {
                                values = new ObservableCollection<LFFieldValueModel>();
                                string value = mappingField.FieldValue as string;
                                if (!string.IsNullOrEmpty(value))
                                {
                                    values.Add(new LFFieldValueModel() { Value = value });
                                }
                            }



                            field1.FieldValue = values;
                        }
                        else
                        {
                            // A collection collapses to its first value, so "A" and "B" become
                            // "A". An empty collection becomes an empty string, and a plain string
                            // or null passes through.
                            var prevValue = mappingField.FieldValue as ObservableCollection<LFFieldValueModel>;
                            if (prevValue != null && prevValue.Count > 0)
                            {
                                field1.FieldValue = prevValue[0].Value;
                            }

                            else if (prevValue != null && prevValue.Count == 0)
                            {
                                field1.FieldValue = string.Empty;
                            }
                            else
                            {
                                field1.FieldValue = mappingField.FieldValue;
                            }

                        }

                        if (field1.Type == LFUIUtils.UIFieldType.SelectableString)
                        {
                            field1.FieldValueList = new ObservableCollection<string>(field.FieldValueList);
                        }

                        configFields.Add(field1);
                    }

                }
            }

            return configFields;
        }

        /// <summary>
        /// Marks every existing mapping as selected and flags whether it belongs to the template
        /// and to one of its groups. It then appends a mapping for each template field not yet
        /// listed, seeded with that field's default value. The list passed in is changed in place
        /// and returned. With no template, every mapping is marked outside any template and nothing
        /// is added.
        /// </summary>
        public List<LFFieldValueMappingModel> ConstructField(List<LFFieldValueMappingModel> fm, LFTemplateModel template)
        {
            var templateFields = template == null ? new Dictionary<string, LFFieldModel>() : template.Fields.ToDictionary(r => r.Name, StringComparer.OrdinalIgnoreCase);
            List<string> prevFields = new List<string>();
            foreach (var field in fm)
            {
                prevFields.Add(field.FieldName);
                field.IsSelected = true;
                field.IsInGroup = false;
                if (templateFields.ContainsKey(field.FieldName))
                {
                    field.IsTemplateField = true;
                    if (template.GroupFieldsDic != null && template.GroupFieldsDic.ContainsKey(field.FieldName))
                    {
                        field.IsInGroup = true;
                    }
                }
                else
                {
                    field.IsTemplateField = false;
                }
            }

            if (template == null)
                return fm;


            foreach (LFFieldModel field in template.Fields)
            {

                if (!prevFields.Contains(field.Name))
                {
                    LFFieldValueMappingModel field1 = new LFFieldValueMappingModel();
                    LFFieldModel config = field;
                    field1.IsSelected = true;

                    field1.IsInGroup = false;
                    field1.IsTemplateField = true;
                    if (template.GroupFieldsDic != null && template.GroupFieldsDic.ContainsKey(field.Name))
                    {
                        field1.IsInGroup = true;
                    }
                    field1.FieldName = config.Name;
                    field1.Type = config.Type;
                    field1.IsRequired = config.IsRequired;

                    field1.IsMultiValue = config.IsMulti;
                    field1.IsTemplateField = true;
                    field1.InitFieldTokens();
                    if (field1.IsMultiValue)
                    {
                        ObservableCollection<LFFieldValueModel> values = new ObservableCollection<LFFieldValueModel>();
                        // An empty default gives an empty list rather than one blank value.
                        if (!string.IsNullOrEmpty(config.DefaultValue))
                        {
                            values.Add(new LFFieldValueModel() { Value = config.DefaultValue });
                        }

                        field1.FieldValue = values;
                    }
                    else
                    {
                        field1.FieldValue = config.DefaultValue;
                    }
                    if (field1.Type == LFUIUtils.UIFieldType.SelectableString)
                    {
                        field1.FieldValueList = new ObservableCollection<string>(config.FieldValueList);

                    }
                    field1.IsSelected = true;

                    fm.Add(field1);
                }

            }
            return fm;
        }

        /// <summary>
        /// Reads the current user's "[Settings]" attributes and returns the import template name
        /// stored there, or "" when none is set.
        /// </summary>
        public string GetDefaultTemplate(Session session)
        {
            string template = "";
            IDictionary<string, string> attributes = Trustee.GetAttributes(session.UserIdentity, "[Settings]", session);
            // TryGetValue sets template to null on a miss, so "" is restored to keep the result
            // non-null.
            if (!attributes.TryGetValue("[Settings]ImportTemplateName", out template))
            {
                template = "";
            }
            return template;
        }


    }
}
