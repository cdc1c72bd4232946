// Stands in for Obnevio.SMTPServer (the maker's SMTP server library): a TcpListener that speaks
// enough SMTP (RFC 5321: EHLO/HELO, STARTTLS, MAIL FROM with SIZE, RCPT TO, DATA, RSET, NOOP,
// QUIT) to drive the responders the Email Archive plugs in.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using Obnevio.SMTPServer.MIME;

namespace Obnevio.SMTPServer
{
    /// <summary>
    /// Settings of the server: TLS, greeting and limits.
    /// </summary>
    public class SmtpServerConfiguration : IConfiguredSmtpRestrictions
    {
        public bool RequireTls { get; set; }

        public bool SupportStartTls { get; set; }

        public X509Certificate Certificate { get; set; }

        public bool CheckClientCertificate { get; set; }

        public bool ClientCertificateRequired { get; set; }

        public SslProtocols SslProtocols { get; set; }

        public string DefaultGreeting { get; set; }

        public long MaxNumberOfIncomingMails { get; set; }

        /// <summary>
        /// Largest message in bytes, announced with EHLO as SIZE; 0 for no limit.
        /// </summary>
        public long MaxMailMessageSize { get; set; }
    }

    /// <summary>
    /// Accepts connections on one endpoint and runs each session on the thread pool with the
    /// responders that ResponderFactoryCreator makes for it.
    /// </summary>
    public class SmtpServer : IDisposable
    {
        private TcpListener _listener;

        public SmtpServer(SmtpServerConfiguration configuration)
        {
            Configuration = configuration;
        }

        public SmtpServerConfiguration Configuration { get; }

        public ICreateSmtpResponderFactory ResponderFactoryCreator { get; set; }

        public void BindAndListenTo(IPAddress address, int port)
        {
            _listener = new TcpListener(address, port);
            _listener.Start();
            _ = AcceptAsync(_listener);
        }

        private async Task AcceptAsync(TcpListener listener)
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = await listener.AcceptTcpClientAsync().ConfigureAwait(false);
                }
                catch (Exception)
                {
                    // The listener was stopped.
                    return;
                }
                _ = Task.Run(() => new SmtpSession(Configuration, ResponderFactoryCreator.Create(), client).Run());
            }
        }

        public void Dispose()
        {
            _listener?.Stop();
            _listener = null;
        }
    }

    /// <summary>
    /// One connection: reads command lines, answers them, and hands DATA to the responders.
    /// </summary>
    internal class SmtpSession : ISmtpSessionInfo
    {
        private readonly SmtpServerConfiguration _config;
        private readonly ISmtpResponderFactory _responders;
        private readonly TcpClient _client;
        private Stream _stream;
        private Stream _input;
        private bool _secure;
        private bool _mailFrom;
        private int _recipients;

        public SmtpSession(SmtpServerConfiguration config, ISmtpResponderFactory responders, TcpClient client)
        {
            _config = config;
            _responders = responders;
            _client = client;
        }

        public List<string> AccountIds { get; } = new List<string>();

        public void Run()
        {
            using (_client)
            {
                try
                {
                    _stream = _client.GetStream();
                    _input = new BufferedStream(_stream);
                    Reply(220, $"{Dns.GetHostName()} {_config.DefaultGreeting ?? "ESMTP"}");
                    byte[] line;
                    while ((line = ReadLine()) != null && Handle(Encoding.ASCII.GetString(line)))
                    {
                    }
                }
                catch (IOException)
                {
                    // The client went away.
                }
                catch (AuthenticationException)
                {
                    // The TLS handshake failed.
                }
            }
        }

        /// <summary>
        /// Answers one command line; false after QUIT.
        /// </summary>
        private bool Handle(string line)
        {
            int space = line.IndexOf(' ');
            string verb = (space < 0 ? line : line.Substring(0, space)).ToUpperInvariant();
            string argument = space < 0 ? "" : line.Substring(space + 1).Trim();
            switch (verb)
            {
                case "HELO":
                    ResetTransaction();
                    Reply(250, Dns.GetHostName());
                    break;
                case "EHLO":
                    ResetTransaction();
                    var lines = new List<string> { Dns.GetHostName(), "8BITMIME" };
                    if (_config.MaxMailMessageSize > 0)
                    {
                        lines.Add("SIZE " + _config.MaxMailMessageSize);
                    }
                    if (_config.SupportStartTls && !_secure)
                    {
                        lines.Add("STARTTLS");
                    }
                    for (int i = 0; i < lines.Count; i++)
                    {
                        Write($"250{(i < lines.Count - 1 ? "-" : " ")}{lines[i]}");
                    }
                    break;
                case "STARTTLS":
                    if (!_config.SupportStartTls || _secure)
                    {
                        Reply(502, "TLS not available");
                        break;
                    }
                    Reply(220, "Ready to start TLS");
                    var ssl = new SslStream(_stream, false, (sender, certificate, chain, errors) =>
                        certificate == null ? !_config.ClientCertificateRequired : (!_config.CheckClientCertificate || errors == SslPolicyErrors.None));
                    ssl.AuthenticateAsServer(_config.Certificate, _config.ClientCertificateRequired, _config.SslProtocols, false);
                    _stream = ssl;
                    _input = new BufferedStream(ssl);
                    _secure = true;
                    ResetTransaction();
                    break;
                case "MAIL":
                    if (_config.RequireTls && !_secure)
                    {
                        Reply(530, "Must issue a STARTTLS command first");
                    }
                    else if (!argument.StartsWith("FROM:", StringComparison.OrdinalIgnoreCase))
                    {
                        Reply(501, "Syntax: MAIL FROM:<address>");
                    }
                    else
                    {
                        var from = MailAddressWithParameters.Parse(argument.Substring(5));
                        if (_config.MaxMailMessageSize > 0 && from.Parameters.TryGetValue("SIZE", out string size)
                            && long.TryParse(size, out long announced) && announced > _config.MaxMailMessageSize)
                        {
                            Send(SmtpResponses.MailSizeTooLarge);
                        }
                        else
                        {
                            ResetTransaction();
                            _mailFrom = true;
                            Send(SmtpResponses.OK);
                        }
                    }
                    break;
                case "RCPT":
                    if (!_mailFrom)
                    {
                        Reply(503, "Need MAIL command");
                    }
                    else if (!argument.StartsWith("TO:", StringComparison.OrdinalIgnoreCase))
                    {
                        Reply(501, "Syntax: RCPT TO:<address>");
                    }
                    else
                    {
                        SmtpResponse response = _responders.RecipientToResponder.VerifyRecipientTo(this, MailAddressWithParameters.Parse(argument.Substring(3)));
                        if (response.Code / 100 == 2)
                        {
                            _recipients++;
                        }
                        Send(response);
                    }
                    break;
                case "DATA":
                    if (_recipients == 0)
                    {
                        Reply(503, "Need RCPT command");
                    }
                    else
                    {
                        ReceiveData();
                    }
                    break;
                case "RSET":
                    ResetTransaction();
                    Send(SmtpResponses.OK);
                    break;
                case "NOOP":
                    Send(SmtpResponses.OK);
                    break;
                case "QUIT":
                    Reply(221, "Bye");
                    return false;
                default:
                    Reply(502, "Command not implemented");
                    break;
            }
            return true;
        }

        /// <summary>
        /// Passes each line up to the lone "." to the data responder; after the first refused line
        /// the rest is read and dropped, and that refusal is the reply.
        /// </summary>
        private void ReceiveData()
        {
            IRespondToSmtpData data = _responders.DataResponder;
            SmtpResponse response = data.DataStart(this);
            Send(response);
            if (response.Code != 354)
            {
                return;
            }

            SmtpResponse refusal = null;
            byte[] line;
            while ((line = ReadLine()) != null && !(line.Length == 1 && line[0] == '.'))
            {
                if (refusal == null)
                {
                    response = data.DataLine(this, line);
                    if (response != SmtpResponses.None)
                    {
                        refusal = response;
                    }
                }
            }
            if (line != null)
            {
                Send(refusal ?? data.DataEnd(this));
                ResetTransaction();
            }
        }

        private void ResetTransaction()
        {
            _mailFrom = false;
            _recipients = 0;
            AccountIds.Clear();
        }

        /// <summary>
        /// One line without its CRLF, or null at the end of the stream.
        /// </summary>
        private byte[] ReadLine()
        {
            var line = new MemoryStream();
            int b;
            while ((b = _input.ReadByte()) != '\n')
            {
                if (b < 0)
                {
                    return null;
                }
                line.WriteByte((byte)b);
            }
            if (line.Length > 0 && line.GetBuffer()[line.Length - 1] == '\r')
            {
                line.SetLength(line.Length - 1);
            }
            return line.ToArray();
        }

        private void Reply(int code, string text)
        {
            Send(new SmtpResponse(code, text));
        }

        private void Send(SmtpResponse response)
        {
            Write(response.ToString());
        }

        private void Write(string line)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(line + "\r\n");
            _stream.Write(bytes, 0, bytes.Length);
            _stream.Flush();
        }
    }
}
