/*
 * Rebuilds one mail message from its ordered fragments by splicing their raw bytes. The first
 * fragment contributes its outer headers except content-*, subject, message-id, encrypted and
 * mime-version. Those five kinds are taken instead from the embedded message's header block,
 * followed by the first fragment's body. Every later fragment contributes its body alone, with its
 * headers discarded. Lines are recognized only at CRLF, and the result counts as a success only if
 * the rebuilt message parses.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Obnevio.EmailArchive.Workers
{
    using Obnevio.EmailArchive.Email;
    public class ReassmeblyPartialMail
    {
        /// <summary>
        /// A null or empty list returns false. Fragments are joined in list order with a CRLF
        /// between them, and the result carries the first fragment's AccountIds. Example: a first
        /// fragment ending in "Body1" and a second whose body is "Body2" give "Body1", CRLF,
        /// "Body2".
        /// </summary>
        public bool TryReassembly(List<LfMailMessageWrapper> partialMessages, out LfMailMessageWrapper output)
        {
            if (partialMessages == null || partialMessages.Count == 0)
            {
                output = null;
                return false;
            }

            using (MemoryStream ms2 = new MemoryStream())
            {
                for (int i = 0; i < partialMessages.Count; i++)
                {
                    LfMailMessageWrapper pm = partialMessages[i];
                    if (i != 0)
                    {
                        // Separate the fragments with a CRLF.
                        ms2.WriteByte((byte)'\r');
                        ms2.WriteByte((byte)'\n');
                    }

                    // merging
                    if (i == 0)
                    {
                        using (MemoryStream ms = new MemoryStream(pm.RawData))
                        {
                            this.ProcessFirstPartialMsg(ms, ms2);
                        }
                    }
                    else
                    {
                        using (MemoryStream ms = new MemoryStream(pm.RawData))
                        {
                            this.ProcessLaterPartialMsg(ms, ms2);
                        }
                    }
                }

                ms2.Seek(0, SeekOrigin.Begin);

                LfMailMessageWrapper reassemblyMessage = LfMailMessageWrapper.CreateNew(ms2.ToArray(), partialMessages[0].AccountIds);
                if (reassemblyMessage.TryParse())
                {
                    output = reassemblyMessage;
                    return true;
                }
                else
                {
                    output = null;
                    return false;
                }
            }
        }

        /// <summary>
        /// Returns true for headers kept from the outer block and false for the five kinds taken
        /// from the embedded block. The name before the first colon is trimmed and lower-cased, so
        /// "Content-Type" and " Subject" are both recognized, and a line with no colon counts as
        /// kept.
        /// </summary>
        private bool IsValidHeaderInFirstMail(string response)
        {
            int colonPos = response.IndexOf(':');
            if (colonPos == -1)
            {
                return true;
            }
            string headerName = response.Substring(0, colonPos);
            headerName = headerName.Trim().ToLowerInvariant();

            if (headerName.StartsWith("content-") ||
                (headerName == "subject") ||
                (headerName == "message-id") ||
                (headerName == "encrypted") ||
                (headerName == "mime-version"))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Runs two passes over the fragment's header blocks, then copies the remaining body.
        /// Example: outer "From: a", "Content-Type: message/partial" and a blank line, then inner
        /// "Subject: Hi", "X-Foo: y" and a blank line, then "Body1", produce "From: a", "Subject:
        /// Hi", a blank line and "Body1".
        /// </summary>
        private void ProcessFirstPartialMsg(Stream fragment, Stream reassembly)
        {
            using (MemoryStream buff = new MemoryStream())
            {
                bool skip = false;
                // prev holds the previous byte so that a line ends only on CR followed by LF; a
                // bare LF keeps accumulating into the same buffered line.
                int prev = -1;
                string response;

                while (true)
                {
                    int i = fragment.ReadByte();
                    if (i < 0)
                    {
                        // end of fragment reached before the end of the header section
                        break;
                    }

                    // Copy to our buffer
                    buff.WriteByte((byte)i);

                    // end of line -- CRLF is in buff
                    if (i == '\n' && prev == '\r')
                    {
                        response = Encoding.ASCII.GetString(buff.ToArray());
                        // The blank line ending the outer block is consumed but not copied; the
                        // blank line after the inner block is written in its place.
                        if (response == "\r\n")
                        {
                            // EOF, exit.
                            break;
                        }

                        // A folded line follows the decision made for the header above it, through
                        // skip. skip starts false, so a folded line at the very top is copied.
                        if (response[0] == ' ' || response[0] == '\t')
                        {
                            // continuation header, pass what we have if the previous one exists
                            if (!skip)
                            {
                                buff.Seek(0, SeekOrigin.Begin);
                                buff.CopyTo(reassembly);
                            }
                        }
                        else if (IsValidHeaderInFirstMail(response))
                        {
                            // regular header, pass it to the reassembled message
                            skip = false;
                            buff.Seek(0, SeekOrigin.Begin);
                            buff.CopyTo(reassembly);
                        }
                        else
                        {
                            // skip content-* headers from the first message
                            skip = true;
                        }

                        buff.SetLength(0);
                    }

                    prev = i;
                }

                // Any partial line left when the fragment ended early is discarded here, and the
                // state resets for the embedded header block.
                buff.SetLength(0);
                skip = false;
                prev = -1;

                while (true)
                {
                    int i = fragment.ReadByte();
                    if (i < 0)
                    {
                        break;
                    }

                    buff.WriteByte((byte)i);

                    // end of line -- CRLF is in buff
                    if (i == '\n' && prev == '\r')
                    {
                        response = Encoding.ASCII.GetString(buff.ToArray());
                        // Writing CRLF here ends the combined header section, so the body copied
                        // afterwards follows a blank line.
                        if (response == "\r\n")
                        {
                            // EOF, exit.
                            reassembly.WriteByte((byte)'\r');
                            reassembly.WriteByte((byte)'\n');
                            break;
                        }

                        if (response[0] == ' ' || response[0] == '\t')
                        {
                            // continuation header, pass what we have if the previous one exists
                            if (!skip)
                            {
                                buff.Seek(0, SeekOrigin.Begin);
                                buff.CopyTo(reassembly);
                            }
                        }
                        else if (!IsValidHeaderInFirstMail(response))
                        {
                            // content-* and message headers of the embedded part, pass them to the reassembled message
                            skip = false;
                            buff.Seek(0, SeekOrigin.Begin);
                            buff.CopyTo(reassembly);
                        }
                        else
                        {
                            // skip other headers of the embedded part
                            skip = true;
                        }

                        buff.SetLength(0);
                    }

                    prev = i;
                }
            }

            // Copying resumes where the header passes stopped. When the fragment had no blank
            // line, the stream is already at its end and nothing is added.
            fragment.CopyTo(reassembly);
        }

        /// <summary>
        /// Discards everything up to and including the first empty CRLF line, then appends the rest
        /// as body; a fragment without such a line contributes nothing.
        /// </summary>
        private void ProcessLaterPartialMsg(Stream fragment, Stream reassembly)
        {
            int prev = -1;
            using (MemoryStream buff = new MemoryStream())
            {
                while (true)
                {
                    int i = fragment.ReadByte();
                    if (i < 0)
                    {
                        break;
                    }

                    buff.WriteByte((byte)i);

                    // end of line -- CRLF is in buff
                    if (i == '\n' && prev == '\r')
                    {
                        string response = Encoding.ASCII.GetString(buff.ToArray());
                        if (response == "\r\n")
                        {
                            // EOF, exit.
                            break;
                        }

                        buff.SetLength(0);
                    }

                    prev = i;
                }
            }

            // Here we have finished reading the header section (or we hit unexpected EoF);
            // remaining should be the body text.
            fragment.CopyTo(reassembly);
        }
    }
}
