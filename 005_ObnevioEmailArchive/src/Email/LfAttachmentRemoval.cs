using System;
using System.IO;
using System.Collections.Generic;
using System.Text;

namespace Obnevio.EmailArchive.Email
{
    /// <summary>
    /// Rewrites a MIME message to the output while dropping the bodies of parts that count as
    /// attachments and are not marked inline. Lines are buffered as they are read and written once
    /// each child part begins.
    /// </summary>
    public class LfAttachmentRemoval : LfMailReader
    {
        #region Members

        /// <summary>
        /// Used in 'WriteLines' method.
        /// </summary>
        private StreamWriter _streamWriter;

        /// <summary>
        /// Records all the headers which are not
        /// related to 'attachment'.
        /// </summary>
        private List<string> _lines;

        #endregion

        #region Constructors and Finalizers

        public LfAttachmentRemoval() { }

        #endregion

        #region Methods

        public LfMailParserErrorObjs Remove(string sEmlPath, Stream output)
        {
            using (Stream stream = File.Open(sEmlPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                return Remove(stream, output);
            }
        }

        public LfMailParserErrorObjs Remove(Stream input, Stream output)
        {
            LfMailParserErrorObjs errorObjs;
            // Latin-1 output, so each char that the stream reader made of a byte is written back as
            // that byte, with a 16 KB buffer; leaveOpen is true, so disposing the writer flushes it
            // but leaves the caller's stream open.
            _streamWriter = new StreamWriter(output, Encoding.GetEncoding(28591), 16 * 1024, true);
            try
            {
                _lines = new List<string>();
                LfMailMessage emlAttachmentMessage;
                errorObjs = Read(input, out emlAttachmentMessage);

                if (errorObjs == LfMailParserErrorObjs.None)
                {
                    // When the top-level entity is itself a non-inline attachment, its content
                    // headers are removed and everything after the blank line ending the header is
                    // dropped.
                    if (IsAttachement(emlAttachmentMessage))
                    {
                        if (emlAttachmentMessage.ContentDisposition == null
                            || emlAttachmentMessage.ContentDisposition.Inline == false)
                        {
                            ClearAttachmentLines();
                        }
                    }
                }

                // Flushes the remaining buffered lines; end is true, so no CRLF follows the final
                // line.
                WriteLines(string.Empty, true);
            }
            finally
            {
                _streamWriter?.Dispose();
            }

            // Only reached when no exception escaped, so after a failure the field keeps the
            // disposed writer.
            _streamWriter = null;
            return errorObjs;
        }

        public LfMailParserErrorObjs Remove(byte[] input, Stream output)
        {
            using (Stream stream = new MemoryStream(input))
            {
                return Remove(stream, output);
            }
        }

        /// <summary>
        /// Every line the base reader consumes is buffered here, which allows a completed
        /// attachment part to be discarded in full.
        /// </summary>
        protected override void AfterReadLines(string response)
        {
            base.AfterReadLines(response);
            _lines.Add(response);
        }

        protected override void StartChildEntity(string boundaryStart)
        {
            base.StartChildEntity(boundaryStart);
            // Writes what was buffered before this child, except a trailing copy of this boundary,
            // which is kept so it opens the child's own buffer.
            WriteLines(boundaryStart);
        }

        protected override void EndChildEntity(LfMailMessage child, LfMailMessage message, string parentBoundaryStart, bool parentBoundaryEnd)
        {
            base.EndChildEntity(child, message, parentBoundaryStart, parentBoundaryEnd);

            if (IsAttachement(child))
            {
                if (child.ContentDisposition == null
                    || child.ContentDisposition.Inline == false)
                {
                    // Drops the whole buffered attachment part. The boundary that ended it (closing or
                    // next opening) is put back, because it was read into the discarded buffer.
                    _lines.Clear();
                    if (parentBoundaryEnd)
                    {
                        _lines.Add(parentBoundaryStart + "--");
                    }
                    else
                    {
                        _lines.Add(parentBoundaryStart);
                    }
                }
            }
        }

        /// <summary>
        /// Writes the recorded lines to the output stream.
        /// </summary>
        private void WriteLines(string? boundaryStart, bool end = false)
        {
            //detect the last one
            bool needAdd = false;
            for (int i = 0; i < _lines.Count; i++)
            {
                string line = _lines[i];
                // Holds back a final line equal to the boundary so it is not written twice; it is
                // re-added after the buffer is cleared.
                if (i == _lines.Count - 1 && !string.IsNullOrEmpty(boundaryStart) && line == boundaryStart)
                {
                    needAdd = true;
                    continue;
                }
                _streamWriter.Write(line);

                // On the final write the last line gets no CRLF, so the output does not gain a
                // line ending the input lacked.
                if (i < _lines.Count - 1 || !end)
                {
                    _streamWriter.Write(CRLF);
                }
            }

            _lines.Clear();
            _streamWriter.Flush();

            if (needAdd)
            {
                _lines.Add(boundaryStart!);
            }
        }

        /// <summary>
        /// Remove headers which are related to attachment.
        /// </summary>
        private void ClearAttachmentLines()
        {
            List<string> rets = new List<string>();
            bool addCurLine = true;
            for (int i = 0; i < _lines.Count; i++)
            {
                string line = _lines[i];
                //met the end if mime header
                if (string.IsNullOrEmpty(line))
                {
                    rets.Add(line);
                    // CRLF is added as its own entry after the blank line, so the header ends with
                    // an empty line and WriteLines supplies the CRLF between them.
                    rets.Add(CRLF);
                    //this line will be added in the WriteLines method
                    break;
                }

                // A folded continuation line follows whatever was decided for the header line
                // above it.
                if (line[0] == ' ' || line[0] == '\t')
                {
                    if (addCurLine)
                    {
                        rets.Add(line);
                    }
                    continue;
                }
                //first , get headerFieldName and headerFieldValue
                int pos = line.IndexOf(':');
                if (pos == -1)
                {
                    rets.Add(line);
                    continue;
                }

                string nm = line.Substring(0, pos).ToLowerInvariant();

                //remove headers if nm is 'Content-Disposition','Content-Type','Content-Transfer-Encoding'
                if (nm == "content-disposition"
                    || nm == "content-transfer-encoding"
                    || nm == "content-type")
                {
                    // The following continuation lines are also dropped until the next header that
                    // is kept.
                    addCurLine = false;
                }
                else
                {
                    rets.Add(line);
                    addCurLine = true;
                }
            }

            _lines = rets;
        }

        #endregion
    }
}
