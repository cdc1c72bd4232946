/*
 * Buffers the DATA part of an SMTP transaction in memory. When it ends, the bytes and the
 * session's account ids are wrapped into a message and put on the given queue, which the service
 * wires to its raw queue. DataStart, DataLine and DataEnd each defer to a base SmtpDataResponder
 * first and return its response unless it is the expected one. They must run in that order,
 * because DataLine writes to the stream that DataStart creates.
 */
using Obnevio.EmailArchive.Email;
using Obnevio.EmailArchive.Logging;
using Obnevio.SMTPServer;
using System.IO;
using System.Threading;

namespace Obnevio.EmailArchive
{
    internal class SmtpDataImportResponder : IRespondToSmtpData
    {
        private IConcurrentQueue<LfMailMessageWrapper>? _mailProvider = null;

        protected readonly IConfiguredSmtpRestrictions Configuration;

        private MemoryStream? _stream = null;
        private IRespondToSmtpData _baseDataResponder;

        /// <summary>
        /// Static, so one count is shared by all instances in the process, and it is never reset.
        /// It is incremented at the top of every DataStart, including starts that are then
        /// rejected. With the demo limit of 500, the 501st DataStart onward gets DemoNotAllowed.
        /// </summary>
        private static long IncomingMailCount = 0;

        public SmtpDataImportResponder(IConfiguredSmtpRestrictions configuration, IConcurrentQueue<LfMailMessageWrapper> mailProvider)
        {
            this._baseDataResponder = new SmtpDataResponder(configuration);
            this.Configuration = configuration;
            this._mailProvider = mailProvider;
        }

        public virtual SmtpResponse DataStart(ISmtpSessionInfo sessionInfo)
        {
            Interlocked.Increment(ref IncomingMailCount);

            var preResult = this._baseDataResponder.DataStart(sessionInfo);
            if (preResult != SmtpResponses.DataStart)
            {
                return preResult;
            }

            // Rejects sessions whose recipients resolved to no account ids.
            if (sessionInfo.AccountIds == null || sessionInfo.AccountIds.Count == 0)
            {
                return SmtpResponses.AddressNotAllowed;
            }

            if (IncomingMailCount > Configuration.MaxNumberOfIncomingMails)
            {
                LfEALogWrapper.LicenseError("Fail to process the incoming emails, since the mails processed has exceeded the maximum number allowed in demo license");
                return SmtpResponses.DemoNotAllowed;
            }

            // Discards any buffer left over from a transaction that never reached DataEnd.
            if (this._stream != null)
            {
                this._stream.Dispose();
                this._stream = null;
            }
            this._stream = new MemoryStream();
            return SmtpResponses.DataStart;
        }

        public virtual SmtpResponse DataLine(ISmtpSessionInfo sessionInfo, byte[] lineBuf)
        {
            var preResult = this._baseDataResponder.DataLine(sessionInfo, lineBuf);
            if (preResult != SmtpResponses.None)
            {
                return preResult;
            }

            // The size check runs before the separator and the new line are added, and a
            // MaxMailMessageSize of 0 disables it. With a limit of 100, a buffer of 90 bytes still
            // accepts its next line, whatever its length.
            if (this._stream!.Length > 0)
            {
                // write new line after previous line, but not after the last line
                if (this.Configuration.MaxMailMessageSize > 0 && this._stream.Length > this.Configuration.MaxMailMessageSize)
                    return SmtpResponses.MailSizeTooLarge;

                this._stream.WriteByte(13);
                this._stream.WriteByte(10);
            }

            // store the data into string or file, and parse it for attachments and pass to mail processor
            this._stream.Seek(0, SeekOrigin.End);
            // Removes one leading dot, so "..abc" is stored as ".abc". A one-byte line "." is
            // written unchanged.
            if (lineBuf.Length > 1 && lineBuf[0] == 46 /* '.' */)
            {
                this._stream.Write(lineBuf, 1, lineBuf.Length - 1);
            }
            else
            {
                this._stream.Write(lineBuf, 0, lineBuf.Length);
            }

            return SmtpResponses.None;
        }

        public virtual SmtpResponse DataEnd(ISmtpSessionInfo sessionInfo)
        {
            var preResult = this._baseDataResponder.DataEnd(sessionInfo);
            if (preResult != SmtpResponses.OK)
            {
                return preResult;
            }

            if (this._stream != null)
            {
                this._stream.Seek(0L, SeekOrigin.Begin);
                // ToArray copies the whole buffer whatever the stream position is. The stream is
                // then disposed and cleared, so the next DataStart starts fresh. If DataStart
                // never created a stream, nothing is enqueued and OK is still returned.
                var mail = LfMailMessageWrapper.CreateNew(this._stream.ToArray(), sessionInfo.AccountIds);
                LfEALogWrapper.SmtpMailReceived(mail.UniqueId, sessionInfo.AccountIds!);
                _mailProvider!.Enqueue(mail);

                this._stream.Dispose();
                this._stream = null;

                // Increment performance counter
                if (EAPerformanceCounterProvider.Initialized)
                {
                    EAPerformanceCounterProvider.ReceivedEmailCountCounter.Increment();
                    EAPerformanceCounterProvider.ReceivedEmailRateCounter.Increment();
                }
            }

            return SmtpResponses.OK;
        }
    }
}
