using System;
using System.Security.Principal;
using Obnevio.Imaging;
using Obnevio.RepositoryAccess;

namespace Obnevio.ImportAgent.Service
{
    /// <summary>
    /// The user's "[Settings]" attributes for documents (colour document quality, from the Email
    /// Archive's class) and for the page images the import writes: JPEG quality, whether JPEG files
    /// are kept as they are, and the formats black-and-white and colour pages are converted to.
    /// The user's own value wins over the Everyone group's; a missing value takes the default.
    /// </summary>
    public class UserAttributeSettings : Obnevio.EmailArchive.UserAttributeSettings
    {
        private const string EVERYONESID = "S-1-1-0";

        public int JPEGCompression { get; private set; }
        public bool PreserveJPEG { get; private set; }
        public LfiContainerFormat DefaultBWFormat { get; private set; }
        public LfiBitmapCodec DefaultBWCodec { get; private set; }
        public LfiContainerFormat DefaultColorFormat { get; private set; }
        public LfiBitmapCodec DefaultColorCodec { get; private set; }

        public UserAttributeSettings(Session session) : base(session)
        {
            TrusteeAttributeCollection user = Trustee.GetAttributes(session.UserIdentity, "[Settings]", session);
            TrusteeAttributeCollection everyone = Trustee.GetAttributes(new SecurityIdentifier(EVERYONESID), "[Settings]", session);
            Func<string, string> get = name => user.TryGetValue("[Settings]" + name, out string value) || everyone.TryGetValue("[Settings]" + name, out value) ? value : "";

            JPEGCompression = int.TryParse(get("JPEGCompression"), out int quality) ? quality : 75;
            PreserveJPEG = bool.TryParse(get("PreserveJPEG"), out bool preserve) && preserve;
            DefaultBWFormat = Enum.TryParse(get("DefaultBWFormat"), true, out LfiContainerFormat bwFormat) ? bwFormat : LfiContainerFormat.Tiff;
            DefaultBWCodec = Enum.TryParse(get("DefaultBWCodec"), true, out LfiBitmapCodec bwCodec) ? bwCodec : LfiBitmapCodec.CCITT4;
            DefaultColorFormat = Enum.TryParse(get("DefaultColorFormat"), true, out LfiContainerFormat colorFormat) ? colorFormat : LfiContainerFormat.Jpeg;
            DefaultColorCodec = Enum.TryParse(get("DefaultColorCodec"), true, out LfiBitmapCodec colorCodec) ? colorCodec : LfiBitmapCodec.JPEG_LOSSY;
        }
    }
}
