/*
 * Exercises the shared email-archive library through its public calls. A raw message is written to
 * a temporary file as UTF-8 without a byte order mark, then parsed by LfMailParser and checked
 * field by field. The same kind of text goes as bytes to LfAttachmentRemoval. A secret goes
 * through MessageSealerWrapper and back, and profile XML is read by FileSerializeUtil into an
 * ImportProfile. The parser and profile tests delete their temporary file right after the read, so
 * later assertions work on objects already in memory. The tests share no state and need no order.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Obnevio.EmailArchive.ConfigUtility.Utils;
using Obnevio.EmailArchive.Email;
using Obnevio.EmailArchive.Models;
using Obnevio.EmailArchive.Utils.ZalteNia;
using Xunit;

namespace EmailArchive.Shared.Tests
{
    /// <summary>
    /// One test per job of the shared library: parse a mail, remove its attachments, seal a secret,
    /// read a profile.
    /// </summary>
    public class SharedTests
    {
        /// <summary>
        /// Checks one message with nested multipart parts: encoded-word headers in both Q and B
        /// form, a quoted-printable body inside multipart/alternative, a base64 attachment, and an
        /// 8bit attachment whose name uses the RFC 2231 charset''value form.
        /// </summary>
        [Fact]
        public void ParsesMultipartEml()
        {
            // Lines are joined with CRLF, the line ending MIME text uses; the final empty string
            // leaves a CRLF after the closing --XYZ-- boundary.
            string eml = string.Join("\r\n",
                "From: =?UTF-8?Q?J=C3=BCrgen_Sender?= <sender@example.com>",
                "To: Rita Receiver <rita@example.com>, bob@example.com",
                "Subject: =?UTF-8?B?R3LDvMOfZSBhdXMgS8O2bG4=?=",
                "Date: Tue, 02 Jan 2024 10:30:00 +0000",
                "Message-ID: <m1@example.com>",
                "MIME-Version: 1.0",
                "Content-Type: multipart/mixed; boundary=\"XYZ\"",
                "",
                "--XYZ",
                "Content-Type: multipart/alternative; boundary=\"ALT\"",
                "",
                "--ALT",
                "Content-Type: text/plain; charset=utf-8",
                "Content-Transfer-Encoding: quoted-printable",
                "",
                "Caf=C3=A9 at n=",
                "oon.",
                "--ALT--",
                "--XYZ",
                "Content-Type: application/octet-stream; name=\"report.bin\"",
                "Content-Transfer-Encoding: base64",
                "Content-Disposition: attachment; filename=\"report.bin\"",
                "",
                Convert.ToBase64String(Encoding.ASCII.GetBytes("attached data")),
                "--XYZ",
                "Content-Type: application/octet-stream",
                "Content-Transfer-Encoding: 8bit",
                "Content-Disposition: attachment; filename*=iso-8859-1''caf%E9.txt",
                "",
                "Grüße",
                "--XYZ--",
                "");
            // The parser reads from a path, so the message goes to a temporary file first.
            string path = Path.GetTempFileName();
            // UTF8Encoding(false) writes no byte order mark, so the file starts at the From header
            // and the raw Grüße line of the 8bit part lands as UTF-8 bytes.
            File.WriteAllText(path, eml, new UTF8Encoding(false));

            Assert.True(new LfMailParser().Parse(path, out LfMailMessage message));
            // The file is deleted before any assertion, which shows Parse has already read
            // everything the later checks use.
            File.Delete(path);

            // Both encoded words must be decoded with their UTF-8 charset: the Q form in From and
            // the B form in Subject.
            Assert.Equal("Grüße aus Köln", message.Subject);
            Assert.Equal("sender@example.com", message.From.Single().MailBoxList.Single().EmailAddress);
            Assert.Equal("Jürgen Sender", message.From.Single().MailBoxList.Single().DisplayName);
            // Mailboxes from every To entry are flattened in header order, so a display-named
            // mailbox and a bare address both count.
            Assert.Equal(new[] { "rita@example.com", "bob@example.com" }, message.To.SelectMany(a => a.MailBoxList).Select(m => m.EmailAddress));
            // DeliveryDate is compared after ToUniversalTime, so the check holds whatever kind it
            // carries; with the +0000 offset, 10:30 is also 10:30 in UTC.
            Assert.Equal(new DateTime(2024, 1, 2, 10, 30, 0, DateTimeKind.Utc), message.DeliveryDate.ToUniversalTime());
            // Only the two application/octet-stream parts count as attachments; the text/plain
            // part inside multipart/alternative does not.
            Assert.Equal(2, message.Attachments.Count);
            LfAttachment attachment = message.Attachments[0];
            Assert.Equal("report.bin", attachment.Name);
            // The base64 part comes back as its decoded bytes.
            Assert.Equal("attached data", Encoding.ASCII.GetString(attachment.Content));
            // An 8bit part keeps its bytes, and its file name is read in the charset it names.
            Assert.Equal("café.txt", message.Attachments[1].Name);
            // StartsWith accepts any line ending left in the content before the next boundary.
            Assert.StartsWith("Grüße", Encoding.UTF8.GetString(message.Attachments[1].Content));
            // The text part inside multipart/alternative is the single alternate view.
            LfAlternateView body = message.AlternateViews.Single();
            Assert.Equal("text/plain", body.ContentType.MediaType);
            // Quoted-printable decoding turns =C3=A9 into the two UTF-8 bytes of é and drops the
            // soft break after "n=", giving "noon."; TrimEnd removes any line ending kept before
            // --ALT--.
            Assert.Equal("Café at noon.", Encoding.UTF8.GetString(body.Content).TrimEnd());
        }

        /// <summary>
        /// Puts an attachment ahead of the body and splits its RFC 2231 file name over filename*0*
        /// and filename*1*, with the bytes of one UTF-8 character straddling the two segments.
        /// </summary>
        [Fact]
        public void AttachmentBeforeBodyKeepsItsSplitNameAndIsRemovedWhole()
        {
            string eml = "From: a@example.com\r\nTo: b@example.com\r\nSubject: s\r\nContent-Type: multipart/mixed; boundary=\"XYZ\"\r\n\r\n--XYZ\r\n" +
                "Content-Type: application/octet-stream\r\nContent-Disposition: attachment; filename*0*=utf-8''%E8%8D; filename*1*=%AF.bin\r\n" +
                "Content-Transfer-Encoding: base64\r\n\r\n" + Convert.ToBase64String(Encoding.ASCII.GetBytes("attached data")) +
                "\r\n--XYZ\r\nContent-Type: text/plain; charset=utf-8\r\nContent-Transfer-Encoding: 8bit\r\n\r\nbody text Grüße\r\n--XYZ--\r\n";
            string path = Path.GetTempFileName();
            File.WriteAllText(path, eml, new UTF8Encoding(false));
            Assert.True(new LfMailParser().Parse(path, out LfMailMessage message));
            File.Delete(path);
            // A single character plus .bin only comes out if the segments' bytes are joined before
            // they are decoded.
            Assert.Equal("\u836F.bin", message.Attachments.Single().Name);

            MemoryStream output = new MemoryStream();
            // Removal works on the raw bytes of the same text and writes the result to the stream,
            // apart from the parse above.
            new LfAttachmentRemoval().Remove(Encoding.UTF8.GetBytes(eml), output);
            // The 8bit body keeps its bytes.
            string removed = Encoding.UTF8.GetString(output.ToArray());
            // With no "filename" left, the whole attachment part has been dropped, headers
            // included, and not only its content.
            Assert.DoesNotContain("filename", removed);
            // The body part after the removed one must survive byte for byte, from its boundary
            // through the closing --XYZ--.
            Assert.Contains("--XYZ\r\nContent-Type: text/plain; charset=utf-8\r\nContent-Transfer-Encoding: 8bit\r\n\r\nbody text Grüße\r\n--XYZ--", removed);
        }

        /// <summary>
        /// Round-trips a non-ASCII secret through MessageSealerWrapper and checks that damaged
        /// input is refused.
        /// </summary>
        [Fact]
        public void SealsAndUnsealsSecret()
        {
            MessageSealerWrapper wrapper = new MessageSealerWrapper();
            string sealedOnce = wrapper.EncryptText("pa$$wörd");
            string sealedTwice = wrapper.EncryptText("pa$$wörd");

            // Two seals of the same text differ, so each call adds something that varies to its
            // output; both must still open.
            Assert.NotEqual(sealedOnce, sealedTwice);
            Assert.Equal("pa$$wörd", wrapper.DecryptText(sealedOnce));
            // A fresh wrapper opens the second seal, so the key is not tied to one instance.
            Assert.Equal("pa$$wörd", new MessageSealerWrapper().DecryptText(sealedTwice));

            // Flipping the low bit of byte 30 needs a sealed value of at least 31 bytes.
            // Decryption must then fail with a CryptographicException, and SafeDecryptText must
            // turn that failure into an empty string.
            byte[] tampered = Convert.FromBase64String(sealedOnce);
            tampered[30] ^= 1;
            Assert.ThrowsAny<CryptographicException>(() => wrapper.DecryptText(Convert.ToBase64String(tampered)));
            Assert.Equal(string.Empty, wrapper.SafeDecryptText(Convert.ToBase64String(tampered)));
        }

        /// <summary>
        /// Reads a full profile document and checks that each section lands in its ImportProfile
        /// property, with numeric codes mapped to enum values.
        /// </summary>
        [Fact]
        public void ReadsProfileXml()
        {
            // The Unknown element matches no property and must not stop the read; there is no
            // ImportSettings element at all.
            string xml =
                "<?xml version=\"1.0\" encoding=\"utf-8\"?>" +
                "<Profile SchemaVersion=\"1.0\" UID=\"u1\" ID=\"Invoices\" Address=\"invoices@example.com\" Disabled=\"true\">" +
                "<RuleDef IsConjunction=\"false\"><Rule Key=\"Subject\" Operator=\"Contain\"><Value>Invoice</Value></Rule></RuleDef>" +
                "<EmailServerSettings Protocol=\"1\" />" +
                "<ImapServerSettings Server=\"imap.example.com\" Port=\"993\" User=\"archiver\" ImapAuthType=\"BasicAuth\" SharedMailbox=\"shared\" />" +
                "<RepositorySettings Server=\"lf01\" Repository=\"Archive\" Username=\"admin\" Password=\"c2VhbGVk\" />" +
                "<DocSettings DocName=\"%(Subject)\" DocFolder=\"\\Mail\" CollisionHandling=\"1\" />" +
                "<AttachmentSettings AttachmentHandling=\"2\" AttachmentExtensionList=\"pdf\" />" +
                "<Fields><LFField Name=\"Sender\"><Value>a</Value><Value>b</Value></LFField></Fields>" +
                "<Tags><LFTag Name=\"Mail\" Comment=\"imported\" /></Tags>" +
                "<Unknown Setting=\"ignored\" />" +
                "</Profile>";
            string path = Path.GetTempFileName();
            File.WriteAllText(path, xml);

            // Deserialize returns object, hence the cast.
            ImportProfile profile = (ImportProfile)FileSerializeUtil.Deserialize(path, typeof(ImportProfile));
            File.Delete(path);

            Assert.Equal("1.0", profile.SchemaVersion);
            Assert.Equal("invoices@example.com", profile.Address);
            Assert.True(profile.Disabled);
            Assert.False(profile.RuleDef.IsConjunction);
            Assert.Equal("Invoice", profile.RuleDef.Rules.Single().Value.Single());
            // As these asserts expect, Protocol 1 maps to EmailProtocol.IMAP, CollisionHandling 1
            // to AddNewVersion and AttachmentHandling 2 to LeaveInAndFileACopy.
            Assert.Equal(EmailProtocol.IMAP, profile.EmailServerSettings.Protocol);
            Assert.Equal(993, profile.ImapServerSettings.Port);
            // User and shared mailbox are joined with a backslash: archiver and shared give
            // archiver\shared.
            Assert.Equal("archiver\\shared", profile.ImapServerSettings.UserQualifiedBySharedMailbox());
            // RawPassword keeps the attribute text as written.
            Assert.Equal("c2VhbGVk", profile.RepositorySettings.RawPassword);
            Assert.Equal(CollisionHandlingDef.AddNewVersion, profile.DocumentSettings.CollisionHandler);
            Assert.Equal(AttachmentHandling.LeaveInAndFileACopy, profile.AttachmentSettings.AttachmentHandle);
            // Repeated Value elements under one LFField become its Values list, in order.
            Assert.Equal(new[] { "a", "b" }, profile.FieldSettings.Single().Values);
            Assert.Equal("imported", profile.TagsSettings.Single().Comment);
            // KeepPDFFile is true although the XML has no ImportSettings element, so true is what
            // a profile gets without one.
            Assert.True(profile.ImportSettings.KeepPDFFile);
        }
    }
}
