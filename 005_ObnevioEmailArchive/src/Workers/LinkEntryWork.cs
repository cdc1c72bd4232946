/*
 * Creates a link between two repository entries, using the link type whose source and target
 * labels match the names in the parameters, ignoring case. The type list is scanned in enumeration
 * order and the first match wins. With no match, an ObnevioRepositoryException with code 9094 is
 * thrown before any link is made. A null comment is stored as an empty string, and the source
 * entry's session is used throughout.
 */
using System;

namespace Obnevio.EmailArchive.Workers
{
    using Obnevio.RepositoryAccess;

    public class LinkEntryWork
    {
        private const int EntryLinkTypeNotFoundError = 9094;

        public void Link(EntryInfo source, EntryInfo target, ILinkEntryParameters parameters)
        {
            EntryInfo sourceEntry = source;
            EntryInfo targetEntry = target;
            int entryLinkTypeId = GetEntryLinkTypeId(source.Session, parameters);
            string comment = parameters.Comment;
            if (comment == null)
            {
                comment = "";
            }

            EntryLink.Create(sourceEntry, targetEntry, entryLinkTypeId, comment, source.Session);
        }

        private int GetEntryLinkTypeId(Session session, ILinkEntryParameters parameters)
        {
            foreach (EntryLinkTypeInfo entryLinkTypeInfo in EntryLinkType.EnumAll(session))
            {
                if (String.Compare(entryLinkTypeInfo.SourceLabel, parameters.SourceLinkName, true) == 0 &&
                    String.Compare(entryLinkTypeInfo.TargetLabel, parameters.TargetLinkName, true) == 0)
                {
                    return entryLinkTypeInfo.Id;
                }
            }
            throw new ObnevioRepositoryException(EntryLinkTypeNotFoundError);
        }
    }
}
