/*
 * Base for items with a settable name and numeric id. A new item starts with id -1 and a localized
 * default name, and ToString falls back to that default whenever Name is null or empty.
 */
using Obnevio.EmailArchive.ConfigUtility.LocalResources;

namespace Obnevio.EmailArchive.ConfigUtility.Dialogs.Model
{
    /// <summary>
    /// base class to wrap the obnevio object
    /// </summary>
    public class ObnevioItem
    {
        public string Name { get; set; }
        public int Id { get; set; }

        protected const int UnknownId = -1;

        protected static string DefaultName
        {
            get { return Resources.DialogFolderBrowser_DefaultItemName; }
        }

        protected ObnevioItem()
        {
            Id = UnknownId;
            Name = DefaultName;
        }

        public override string ToString()
        {
            if (string.IsNullOrEmpty(Name))
                return DefaultName;
            return Name;
        }

        /// <summary>
        /// Any ObnevioItem subclass can match: only Name, compared case-sensitively, and Id are
        /// checked, not the runtime type.
        /// </summary>
        public override bool Equals(object obj)
        {
            var item = obj as ObnevioItem;
            if (item != null && Name == item.Name && Id == item.Id)
            {
                return true;
            }
            return false;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
