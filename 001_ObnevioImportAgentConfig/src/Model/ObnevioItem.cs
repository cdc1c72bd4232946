/*
 * Base for named, numbered items. A new item starts with Id -1 and the resource default name, and
 * ToString shows that default whenever Name is null or empty. Equals matches any ObnevioItem,
 * subclasses included, on Name and Id only. GetHashCode XORs the name's hash with Id so equal
 * items hash alike, and a null Name hashes as 0.
 */
using Obnevio.ImportAgent.Library;

namespace Obnevio.ImportAgent.Config.Model
{
    public class ObnevioItem
    {
        protected const int UnknownId = -1;

        protected static string DefaultName
        {
            get { return Resource.DefaultItemName; }
        }

        public string Name { get; set; }

        public int Id { get; set; }

        protected ObnevioItem()
        {
            Id = UnknownId;
            Name = DefaultName;
        }

        public override string ToString()
        {
            if (string.IsNullOrEmpty(Name))
            {
                return DefaultName;
            }

            return Name;
        }

        public override bool Equals(object obj)
        {
            var item = obj as ObnevioItem;
            return (item != null) && (Name == item.Name) && (Id == item.Id);
        }

        public override int GetHashCode()
        {
            return ((Name == null) ? 0 : Name.GetHashCode()) ^ Id;
        }
    }
}
