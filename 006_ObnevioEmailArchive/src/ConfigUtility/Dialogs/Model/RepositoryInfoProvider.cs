using System;
using System.Collections.Generic;
using System.Linq;
using Obnevio.RepositoryAccess;

namespace Obnevio.EmailArchive.ConfigUtility.Dialogs.Model
{
    /// <summary>
    /// The repository session of the profile dialog and what its tabs read through it: templates,
    /// fields, tags and volumes. Holds no session until a log-in succeeded.
    /// </summary>
    public class RepositoryInfoProvider : IDisposable
    {
        public RepositoryInfoProvider(Session session)
        {
            Session = session;
        }

        /// <summary>
        /// Raised after another log-in replaced the session, so the tabs read the repository again.
        /// </summary>
        public event EventHandler SessionUpdated;

        public Session Session { get; private set; }

        public bool IsConnected
        {
            get { return Session != null && Session.IsConnected; }
        }

        /// <summary>
        /// Logs out of the current session and uses the new one.
        /// </summary>
        public void UpdateSession(Session session)
        {
            Dispose();
            Session = session;
            SessionUpdated?.Invoke(this, EventArgs.Empty);
        }

        public List<string> GetTemplateNames()
        {
            using (var reader = Template.EnumAll(false, Session))
            {
                return reader.Select(t => t.Name).OrderBy(n => n, StringComparer.CurrentCultureIgnoreCase).ToList();
            }
        }

        /// <summary>
        /// The template's fields, each marked required as the template requires it, and the group
        /// id of each field that is in a group.
        /// </summary>
        public LFTemplateModel GetTemplate(string name)
        {
            var template = Template.GetInfo(name, Session);
            var groups = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            var fields = new List<LFFieldModel>();
            foreach (var field in template.Fields)
            {
                fields.Add(ToModel(field, template.IsFieldRequiredForTemplate(field.Name)));
                var group = template.GetFieldGroupId(field.Name);
                if (group > 0)
                {
                    groups[field.Name] = group;
                }
            }
            return new LFTemplateModel(name, name, fields, groups);
        }

        public List<LFFieldModel> GetAllFields()
        {
            using (var reader = Field.EnumAll(Session))
            {
                return reader.Select(f => ToModel(f, f.IsRequired)).ToList();
            }
        }

        public List<TagInfo> GetAllTags()
        {
            using (var reader = Session.EnumAuthorizedTags())
            {
                return reader.ToList();
            }
        }

        public List<string> GetVolumeNames()
        {
            using (var reader = Volume.EnumAll(VolumeReaderOptions.RemoveUninitializedTape, Session))
            {
                return reader.Select(v => v.Name).ToList();
            }
        }

        private static LFFieldModel ToModel(FieldInfo field, bool isRequired)
        {
            return new LFFieldModel(field.Name, Utils.RAUtil.ValueToString(field.DefaultValue), (int)field.FieldType, field.IsMultiValue, isRequired, field);
        }

        public void Dispose()
        {
            if (IsConnected)
            {
                Session.LogOut();
            }
        }
    }
}
