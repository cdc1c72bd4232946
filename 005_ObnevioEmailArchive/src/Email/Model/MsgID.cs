/*
 * Holds the two halves of a message identifier and joins them with "@".
 */
namespace Obnevio.EmailArchive.Email.Model
{
    public class MsgId
    {
        public string IdLeft { get; set; }
        public string IdRight { get; set; }

        public override string ToString()
        {
            return string.Format("{0}@{1}", this.IdLeft, this.IdRight);
        }
    }
}
