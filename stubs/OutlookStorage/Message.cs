// Stand-in for the Outlook .msg reader (OutlookStorage): a message is read by NuGet MsgReader, whose
// Storage.Message members (Sender, Recipients, Subject, SentOn, ReceivedOn, Importance, ...) it offers.
using System.IO;

namespace OutlookStorage
{
    /// <summary>
    /// An Outlook message read from a .msg stream.
    /// </summary>
    public class Message : MsgReader.Outlook.Storage.Message
    {
        public Message(Stream storageStream) : base(storageStream)
        {
        }
    }
}
