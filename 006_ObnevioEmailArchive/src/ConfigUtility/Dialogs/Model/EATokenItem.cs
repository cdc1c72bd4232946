/*
 * One selectable token entry. It is built either from an EATokenType, which fills its label and
 * its %(name) value through EAToken, or from free text that becomes the value. No constructor sets
 * Children, so it stays null until assigned.
 */
using System.Collections.Generic;

namespace Obnevio.EmailArchive.ConfigUtility.Dialogs.Model
{
    public class EATokenItem
    {
        public EATokenType TokenType{get;private set;}

        public string DisplayName { get; private set; }

        public string ValueName { get; private set; }

        public List<EATokenItem> Children {get;set;}

        public bool IsCheckbox { get; private set; }

        public EATokenItem(EATokenType type)
        {
            TokenType = type;
            DisplayName = EAToken.GetTokenDisplayName(type);
            switch (type)
            {
                case EATokenType.PercentSign:
                    ValueName = "%%";
                    break;
                case EATokenType.DollarSign:
                    ValueName = "$$";
                    break;
                default:
                    ValueName = string.Format("%({0})", EAToken.GetTokenString(type)); 
                    break;
            }
        }

        public EATokenItem(string displayName)
            :this(displayName,displayName)
        {
        }

        public EATokenItem(string displayName, string valueName)
        {
            this.DisplayName = displayName;
            // A null or empty valueName is stored as it is, and anything else is wrapped, so
            // "Subject" passed to the one-argument constructor gives ValueName %(Subject).
            // TokenType keeps its default here.
            this.ValueName =  string.IsNullOrEmpty(valueName) ? valueName: string.Format("%({0})", valueName);
        }

    }
}
