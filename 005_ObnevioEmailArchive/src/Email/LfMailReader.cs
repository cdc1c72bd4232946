/*
 * Reads an RFC 2045 message from a stream one line at a time and builds a tree of LfMailMessage
 * entities. Read starts ProcessMimeEntity on the root. Each entity reads and unfolds its header
 * lines and hands them to LfMailHeaderProcessor. It then either gathers its body until end of
 * stream or a parent boundary, or, on meeting its own boundary line, moves to
 * ProcessDelimitedBody, which parses each child part recursively. Return codes tell the caller
 * which boundary stopped a part, while non-fatal flags gather in _errors. The virtual hooks let
 * subclasses see every line read, the start and end of each child, and each leaf body.
 */
#region Namespaces

using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

#endregion

namespace Obnevio.EmailArchive.Email
{
    #region LfMailReader

    public class LfMailReader
    {
        #region Enum

        /// <summary>
        /// The outcome of parsing one entity. ProcessDelimitedBody treats any name that begins with
        /// "Error" as a failure, so a new error code must keep that prefix.
        /// </summary>
        private enum MimeEntityReturnCode
        {
            Undefined,
            BodyComplete,
            ParentBoundaryStartFound,
            ParentBoundaryEndFound,
            ErrorDuplicatedBoundary,
            ErrorIncompletMimeHeader,
            ErrorUnexpectLineStart,
            ErrorUnexpectedBoundary
        }

        #endregion Enum

        #region Members

        /// <summary>
        /// These characters start a folded header line, and they are trimmed from header names and
        /// values.
        /// </summary>
        private static char[] WhiteSpaceChars = new char[] { ' ', '\t' };

        /// <summary>
        /// Used to read the RFC-2045 data from stream.
        /// </summary>
        private LfEmailStreamReader _streamReader;

        /// <summary>
        /// The result of parsing an email object.
        /// </summary>
        private LfMailParserErrorObjs _errors;

        /// <summary>
        /// CRLF.
        /// </summary>
        protected string CRLF = "\r\n";

        /// <summary>
        /// One body buffer is shared by every entity. It is cleared when each body starts and in
        /// StartChildEntity, so a HandleBody override must use or copy the text before returning.
        /// </summary>
        private StringBuilder _mimeEntitySb = new StringBuilder(100000);

        #endregion

        #region Constructors and Hidden Methods

        /// <summary>
        /// Only subclasses can create a reader.
        /// </summary>
        protected LfMailReader()
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// Parse an email stream object.
        /// </summary>
        /// <param name="stream">Stream containing RFC-2045 data</param>
        /// <param name="message">Parsing result object.</param>
        public LfMailParserErrorObjs Read(Stream stream, out LfMailMessage message)
        {
            // Each Read replaces the stream reader and clears the flags, so an instance reads one
            // stream at a time.
            _streamReader = new LfEmailStreamReader(stream);
            _errors = default(LfMailParserErrorObjs);

            message = new LfMailMessage();
            // An empty parent boundary marks the root, which has no enclosing boundary to watch
            // for.
            var err = ProcessMimeEntity(message, string.Empty);

            if (err == MimeEntityReturnCode.BodyComplete || err == MimeEntityReturnCode.ParentBoundaryEndFound)
            {
                return _errors;
            }

            // Any other code means parsing stopped early, so Body and CriticalError are added to
            // the flags gathered so far.
            return _errors | LfMailParserErrorObjs.Body | LfMailParserErrorObjs.CriticalError;
        }

        /// <summary>
        /// Called with every line read, including lines drained after an error, before the parser
        /// acts on the line.
        /// </summary>
        protected virtual void AfterReadLines(string response)
        {
        }

        /// <summary>
        /// Receives the collected body of an entity that did not switch to its own boundary. It is
        /// not called when parsing moves to ProcessDelimitedBody or stops inside the header.
        /// </summary>
        protected virtual void HandleBody(LfMailMessage message, StringBuilder mimeEntity)
        {
        }

        /// <summary>
        /// Called before each child part. Overrides should call the base so that the shared buffer
        /// is cleared.
        /// </summary>
        protected virtual void StartChildEntity(string boundaryStart)
        {
            _mimeEntitySb.Length = 0;
        }

        /// <summary>
        /// Called after each child that ended without an error code. parentBoundaryEnd is true when
        /// the closing delimiter ended that child.
        /// </summary>
        protected virtual void EndChildEntity(LfMailMessage child, LfMailMessage message, string parentBoundaryStart, bool parentBoundaryEnd)
        {
        }

        /// <summary>
        /// Process an MIME entity.
        /// </summary>
        /// <param name="message">E-MailMessage.</param>
        /// <param name="parentBoundaryStart">Boundary start of the parent mime entity.</param>
        private MimeEntityReturnCode ProcessMimeEntity(LfMailMessage message, string parentBoundaryStart)
        {
            // Only nested entities look for the parent's boundary lines.
            bool parentMimeEntity = parentBoundaryStart.Length > 0;
            string parentBoundaryEnd = parentBoundaryStart + "--";
            string response;

            MimeEntityReturnCode returnCode;

            string lastHeaderField = null;

            Dictionary<string, List<string>> headers
                = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
            //parse mime header
            while (true)
            {
                // The stream ended before the blank line that closes the header. The loop below
                // reads anything left, so the hooks still see it.
                if (!ReadMultipleLine(out response))
                {
                    //reach the end of stream when reading mime header
                    while (ReadMultipleLine(out response))
                    {
                    }

                    return MimeEntityReturnCode.ErrorIncompletMimeHeader;
                }
                //met the end if mime header
                else if (response.Length < 1)
                {
                    //still have something
                    if (lastHeaderField != null)
                    {
                        // The last field is still pending, because each field is stored only when
                        // the next one starts.
                        StoreHeaderInfo(headers, lastHeaderField);
                    }

                    break;
                }

                //handling boundary discovery
                if (parentMimeEntity && ParentBoundaryFound(response, parentBoundaryStart, parentBoundaryEnd, out returnCode))
                {
                    //the logic move to the last line figures it out boundary start.
                    while (ReadMultipleLine(out response))
                    {
                    }

                    // A parent boundary appeared inside the header, so the rest of the stream is
                    // read through unparsed and parsing fails.
                    return MimeEntityReturnCode.ErrorUnexpectedBoundary;
                }


                // This continues a folded field and is joined with one space: "Subject: Hello"
                // followed by "  world" gives "Subject: Hello world". A field that already ends in
                // a space gets no extra one.
                if (response[0] == ' ' || response[0] == '\t')
                {
                    if (lastHeaderField == null)
                    {
                        while (ReadMultipleLine(out response))
                        {
                        }

                        // A continuation line with no field before it has nowhere to go.
                        return MimeEntityReturnCode.ErrorUnexpectLineStart;
                    }

                    //append with delimiter ' ', instead of directly on the original string
                    if (lastHeaderField[lastHeaderField.Length - 1] != ' ')
                    {
                        lastHeaderField = lastHeaderField + " " + response.TrimStart(WhiteSpaceChars);
                    }
                    else
                    {
                        lastHeaderField = lastHeaderField + response.TrimStart(WhiteSpaceChars);
                    }
                }
                else
                {
                    if (lastHeaderField == null)
                    {
                        lastHeaderField = response;
                    }
                    else
                    {
                        // A new field starts, so the pending one is complete.
                        StoreHeaderInfo(headers, lastHeaderField);
                        lastHeaderField = response;
                    }
                }
            }//reading mime header end

            //process handler

            //important!, it will change the MediaType if this message belongs 'multipart/digest'
            LfMailHeaderProcessor mailHeaderProcessor = new LfMailHeaderProcessor();
            // The processor's flags are only added to _errors; they do not stop parsing.
            LfMailParserErrorObjs err = mailHeaderProcessor.SetHeaderFields(message, headers);
            _errors |= err;

            _mimeEntitySb.Length = 0;
            string lastBodyContent = null;
            // Set once a line has been written, so CRLF goes between lines and never after the
            // last one.
            bool firstLine = false;

            string boundaryStart = null;
            bool haveBoundaryStart = false;
            if (message.ContentType.Boundary != null)
            {
                haveBoundaryStart = true;
                // Example: boundary "abc" gives the line "--abc" here, and "--abc--" is the
                // closing delimiter the children watch for.
                boundaryStart = "--" + message.ContentType.Boundary;
            }

            returnCode = MimeEntityReturnCode.BodyComplete;
            while (ReadMultipleLine(out response))
            {
                //message may have Multiple Boundaries Body with different Boundary
                if (haveBoundaryStart & (response.TrimEnd() == boundaryStart))
                {
                    // Trailing whitespace on the boundary line is ignored. Lines before it (the
                    // preamble) stay in the buffer and never reach HandleBody.
                    return ProcessDelimitedBody(message, boundaryStart!, parentBoundaryStart, parentBoundaryEnd);
                }

                // A parent boundary ends this body, and returnCode now says whether more sibling
                // parts follow.
                if (parentMimeEntity && ParentBoundaryFound(response, parentBoundaryStart, parentBoundaryEnd, out returnCode))
                {
                    // For both codes, the CRLF before a boundary belongs to the boundary. Body
                    // lines "text" and "" leave "text\r\n" in the buffer, which is trimmed to
                    // "text".
                    if (returnCode == MimeEntityReturnCode.ParentBoundaryStartFound)
                    {
                        //skip the last '\r\n'
                        if (_mimeEntitySb.Length > 0 && lastBodyContent != null && lastBodyContent.Length < 1)
                        {
                            _mimeEntitySb.Remove(_mimeEntitySb.Length - CRLF.Length, CRLF.Length);
                        }
                    }
                    else if (returnCode == MimeEntityReturnCode.ParentBoundaryEndFound)
                    {
                        //should skip the last '\r\n'
                        if (_mimeEntitySb.Length > 0 && lastBodyContent != null && lastBodyContent.Length < 1)
                        {
                            _mimeEntitySb.Remove(_mimeEntitySb.Length - CRLF.Length, CRLF.Length);
                        }
                    }

                    break;
                }

                if (firstLine)
                {
                    _mimeEntitySb.Append(CRLF);
                }
                else
                {
                    firstLine = true;
                }

                _mimeEntitySb.Append(response);
                lastBodyContent = response;
            }

            HandleBody(message, _mimeEntitySb);

            // BodyComplete when the root reaches end of stream. In a nested entity, each miss by
            // ParentBoundaryFound sets Undefined, so end of stream there returns Undefined.
            return returnCode;
        }

        private MimeEntityReturnCode ProcessDelimitedBody(LfMailMessage message, string boundaryStart, string parentBoundaryStart, string parentBoundaryEnd)
        {
            string response;
            // A child boundary equal to the parent's could not tell the two levels apart, so the
            // rest of the stream is drained and parsing fails.
            if (boundaryStart.Trim() == parentBoundaryStart.Trim())
            {
                while (ReadMultipleLine(out response))
                {
                }
                return MimeEntityReturnCode.ErrorDuplicatedBoundary;
            }

            MimeEntityReturnCode returnCode = MimeEntityReturnCode.Undefined;
            // Each pass parses one child that follows a boundary line, until a child ends on the
            // closing delimiter. With "--abc", parts that end on "--abc", "--abc" and then
            // "--abc--" give three children.
            do
            {
                //do with the event
                StartChildEntity(boundaryStart);

                LfMailMessage child = CreateChildEntity(message);
                returnCode = ProcessMimeEntity(child, boundaryStart);

                // An error ends the whole multipart at once, and its code is passed up unchanged.
                if (Enum.GetName(typeof(MimeEntityReturnCode), returnCode).StartsWith("error", StringComparison.OrdinalIgnoreCase))
                {
                    return returnCode;
                }
                else
                {
                    EndChildEntity(child, message, boundaryStart, returnCode == MimeEntityReturnCode.ParentBoundaryEndFound);
                }
            } while (returnCode != MimeEntityReturnCode.ParentBoundaryEndFound);

            // Lines after the closing delimiter (the epilogue) are skipped until the enclosing
            // boundary appears. Its code goes up so the enclosing loop knows whether more siblings
            // follow. At the root these lines are read to the end.
            bool parentMimeEntity = parentBoundaryStart.Length > 0;
            while (ReadMultipleLine(out response))
            {
                if (parentMimeEntity && ParentBoundaryFound(response, parentBoundaryStart, parentBoundaryEnd, out MimeEntityReturnCode boundaryReturnCode))
                {
                    return boundaryReturnCode;
                }
            }

            return MimeEntityReturnCode.BodyComplete;
        }

        /// <summary>
        /// The cheap "--" prefix test runs first; then the line is trimmed and compared exactly.
        /// With a parent of "--abc", "--abc  " is a start, "--abc--" is an end, and "--abcd" is
        /// neither.
        /// </summary>
        private bool ParentBoundaryFound(string response, string parentBoundaryStart, string parentBoundaryEnd, out MimeEntityReturnCode boundaryMimeReturnCode)
        {
            boundaryMimeReturnCode = MimeEntityReturnCode.Undefined;

            if (response == null || response.Length < 2
                || response[0] != '-' || response[1] != '-')
            {
                return false;
            }

            response = response.Trim();

            if (response == parentBoundaryStart)
            {
                boundaryMimeReturnCode = MimeEntityReturnCode.ParentBoundaryStartFound;
                return true;
            }
            else if (response == parentBoundaryEnd)
            {
                boundaryMimeReturnCode = MimeEntityReturnCode.ParentBoundaryEndFound;
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Store header information.
        /// </summary>
        /// <param name="headers">Header Dictionary</param>
        /// <param name="headerField">Read Header Line</param>
        private void StoreHeaderInfo(Dictionary<string, List<string>> headers, string headerField)
        {
            // Lines without a colon, or that start with one, are dropped, and so are fields with
            // an empty value. Names are lowercased and trimmed. A repeated name keeps every value
            // in order, so two "Received:" lines give one list of two values.
            string headerFieldName, headerFieldValue;
            //first , get headerFieldName and headerFieldValue
            int p = headerField.IndexOf(':');

            if (p >= 1)
            {
                // By RFC 822, trailing spaces before semi-colon should not exit,
                // therefore delete WhiteSpaceChars.
                headerFieldName = headerField.Substring(0, p).ToLowerInvariant().TrimEnd(WhiteSpaceChars);
                headerFieldValue = headerField.Substring(p + 1).Trim(WhiteSpaceChars);

                // If the value is empty or the field does not have a name, just return.
                if (headerFieldName == "" || headerFieldValue == "")
                {
                    return;
                }

                if (headers.ContainsKey(headerFieldName))
                {
                    headers[headerFieldName].Add(headerFieldValue);
                }
                else
                {
                    headers.Add(headerFieldName, new List<string>() { headerFieldValue });
                }
            }
        }

        /// <summary>
        /// Read multiple lines.
        /// </summary>
        /// <param name="response">Stream response string.</param>
        private bool ReadMultipleLine(out string response)
        {
            // Every line read goes through AfterReadLines before the caller sees it. False means
            // end of stream.
            response = null;

            if (_streamReader.ReadLine(out response))
            {
                AfterReadLines(response);
                return true;
            }

            return false;
        }

        /// <summary>
        /// True for the image, audio, video, application and message main types, and for any part
        /// whose disposition is not inline or names a file. So text/plain with an attachment
        /// disposition counts, while plain inline text does not.
        /// </summary>
        protected bool IsAttachement(LfMailMessage message)
        {
            return string.Equals(message.MediaMainType, "image", StringComparison.OrdinalIgnoreCase)
                    || string.Equals(message.MediaMainType, "audio", StringComparison.OrdinalIgnoreCase)
                    || string.Equals(message.MediaMainType, "video", StringComparison.OrdinalIgnoreCase)
                    || string.Equals(message.MediaMainType, "application", StringComparison.OrdinalIgnoreCase)
                    || string.Equals(message.MediaMainType, "message", StringComparison.OrdinalIgnoreCase)
                    || (message.ContentDisposition != null && (message.ContentDisposition.Inline == false || !string.IsNullOrEmpty(message.ContentDisposition.FileName)));
        }

        /// <summary>
        /// True for a text part with body content whose parent's media type is
        /// multipart/alternative, compared without regard to case.
        /// </summary>
        protected bool IsAlternativeView(LfMailMessage message)
        {
            return message.MediaMainType != null
                && message.MediaMainType.Equals("text", StringComparison.OrdinalIgnoreCase)
                && message.BodyContent != null
                && message.Parent.ContentType != null
                && message.Parent.ContentType.MediaType.Equals("multipart/alternative", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// A child starts with a link to its parent and the parent's transfer encoding.
        /// </summary>
        private LfMailMessage CreateChildEntity(LfMailMessage mail)
        {
            LfMailMessage child = new LfMailMessage();
            child.Parent = mail;
            child.ContentTransferEncoding = mail.ContentTransferEncoding;

            // If media type is multipart/digest, default type for child is message/rfc822.
            if (string.Equals(mail.ContentType.MediaType, "multipart/digest", StringComparison.OrdinalIgnoreCase))
            {
                child.ContentType.MediaType = "message/rfc822";
            }

            return child;
        }

        #endregion Methods
    }

    #endregion LfMailReader
}
