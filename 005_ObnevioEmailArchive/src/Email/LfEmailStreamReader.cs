/*
 * Splits a byte stream into lines, one per call, and reads the stream in chunks of up to 1 MB into
 * a buffer that is reused. ReadLine is a state machine that works on bytes. The state, the buffer
 * and the position within it all persist between calls, so a CR at the end of one chunk still
 * pairs with an LF at the start of the next. Each byte becomes one char with the same value, so no
 * text decoding happens here. This class never closes the stream.
 */
using System.IO;
using System.Text;

namespace Obnevio.EmailArchive.Email
{
    public class LfEmailStreamReader
    {
        private Stream _stream;
        /// <summary>
        /// Each reader allocates one buffer of this size and refills it in place; Stream.Read may
        /// fill less of it, and _byteLoad records how much.
        /// </summary>
        private const int BufferSize = 1024 * 1024;
        private StringBuilder _sb;
        private byte[] _tempContainer;
        /// <summary>
        /// Index of the next unread byte in _tempContainer; the chunk is used up when this equals
        /// _byteLoad.
        /// </summary>
        private int _readBytesInChunk;
        /// <summary>
        /// Number of valid bytes from the last Read; 0 or less marks the end of the stream.
        /// </summary>
        private int _byteLoad;

        private byte CR = 13;
        private byte LF = 10;

        /// <summary>
        /// Start means nothing has been read yet. CR and LF mean that byte was just consumed and
        /// its meaning depends on the next byte. End is final.
        /// </summary>
        private enum MailReaderState
        {
            Start,
            Normal,
            CR,
            LF,
            End
        }

        private MailReaderState _state;

        public LfEmailStreamReader(Stream stream)
        {
            _state = MailReaderState.Start;
            _stream = stream;
            _sb = new StringBuilder();
            _byteLoad = 0;
            _readBytesInChunk = 0;
            _tempContainer = new byte[BufferSize];
        }

        /// <summary>
        /// Returns true with the next line, without its terminator, and false once the stream is
        /// exhausted. CRLF and a bare LF both end a line; a bare LF that ends the stream stays on
        /// the last line, so a caller writing lines back keeps it. A final line with no terminator
        /// is still returned as true, and the next call then returns false. An empty stream returns
        /// false on the first call.
        /// </summary>
        public bool ReadLine(out string response)
        {
            response = null;
            var lineBuilder = new StringBuilder(80);
            if (_state == MailReaderState.Start)
            {
                // Only the first call does the initial fill; an empty stream goes straight to End.
                _byteLoad = _stream.Read(_tempContainer, 0, BufferSize);
                if (_byteLoad <= 0)
                {
                    _state = MailReaderState.End;
                    return false;
                }
                _state = MailReaderState.Normal;
            }

            while (true)
            {
                switch (_state)
                {
                    case MailReaderState.Normal:
                        {
                            // Refills when the chunk is used up. At end of stream the text
                            // gathered so far is returned, even if it is empty, so "ab\r\n" yields
                            // "ab", then "", then false.
                            if (_readBytesInChunk == _byteLoad)
                            {
                                _byteLoad = _stream.Read(_tempContainer, 0, BufferSize);

                                if (_byteLoad <= 0)
                                {
                                    response = lineBuilder.ToString();
                                    _state = MailReaderState.End;
                                    return true;
                                }

                                _readBytesInChunk = 0;
                            }

                            var b = _tempContainer[_readBytesInChunk];
                            // R
                            if (b == CR)
                            {
                                _state = MailReaderState.CR;
                            }
                            // N, a new line
                            else if (b == LF)
                            {
                                _state = MailReaderState.LF;
                            }
                            else
                            {
                                // The cast maps the byte to the char with the same code, 0 to 255.
                                lineBuilder.Append((char)b);
                            }

                            // The index also moves past CR and LF, so the CR and LF states begin
                            // at the byte after them.
                            _readBytesInChunk++;
                            break;
                        }
                    case MailReaderState.CR:
                        {
                            if (_readBytesInChunk == _byteLoad)
                            {
                                _byteLoad = _stream.Read(_tempContainer, 0, BufferSize);

                                if (_byteLoad <= 0)
                                {
                                    lineBuilder.Append((char)CR);
                                    response = lineBuilder.ToString();
                                    _state = MailReaderState.End;
                                    return true;
                                }

                                _readBytesInChunk = 0;
                            }

                            var b = _tempContainer[_readBytesInChunk];
                            // RN, a new line
                            if (b == LF)
                            {
                                response = lineBuilder.ToString();
                                _state = MailReaderState.Normal;
                                _readBytesInChunk++;
                                return true;
                            }
                            // RR
                            else if (b == CR)
                            {
                                // Of two CRs, the first becomes text and the second stays pending,
                                // so "a\r\r\n" yields "a\r".
                                lineBuilder.Append((char)CR);
                            }
                            else
                            {
                                // A CR that is not followed by LF is kept as text along with the
                                // byte after it, so "a\rb\n" yields "a\rb".
                                lineBuilder.Append((char)CR);
                                lineBuilder.Append((char)b);
                                _state = MailReaderState.Normal;
                            }

                            _readBytesInChunk++;
                            break;
                        }
                    case MailReaderState.LF:
                        {
                            // This state only looks ahead and consumes no byte; it refills only to
                            // find out whether the LF was the last byte of the stream.
                            if (_readBytesInChunk == _byteLoad)
                            {
                                _byteLoad = _stream.Read(_tempContainer, 0, BufferSize);

                                if (_byteLoad <= 0)
                                {
                                    lineBuilder.Append((char)LF);
                                    response = lineBuilder.ToString();
                                    _state = MailReaderState.End;
                                    return true;
                                }

                                _readBytesInChunk = 0;
                            }
                            response = lineBuilder.ToString();
                            _state = MailReaderState.Normal;
                            return true;

                        }
                    case MailReaderState.End:
                        {
                            // End is final: every later call returns false and leaves response
                            // null.
                            return false;
                        }
                }
            }
        }
    }
}
