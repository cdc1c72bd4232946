/*
 * Plain holder for a mail folder's name, id and next-UID text.
 */
namespace Obnevio.EmailArchive
{
    public class LFMailboxInfo
    {
        public string Name { get; set; }

        public string Id { get; set; }

        public string NextUID { get; set; }
    }
}
