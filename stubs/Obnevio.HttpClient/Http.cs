// Stand-in for Obnevio.HttpClient (the maker's HTTP client): connection, request and response over System.Net.HttpWebRequest.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;

namespace Obnevio.HttpClient
{
    /// <summary>
    /// The server a request goes to.
    /// </summary>
    public sealed class HttpConnection : IDisposable
    {
        public string Server { get; set; }
        public int Port { get; set; } = -1;
        public bool IsSecure { get; set; }
        public string UserAgent { get; set; }

        /// <summary>
        /// A request for a path (with its query) on this server.
        /// </summary>
        public HttpRequest CreateRequest(Uri pathAndQuery)
        {
            UriBuilder uri = new UriBuilder(IsSecure ? "https" : "http", Server, Port);
            return new HttpRequest(this, new Uri(uri.Uri, pathAndQuery));
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// One request; its headers are set before SendRequest.
    /// </summary>
    public sealed class HttpRequest : IDisposable
    {
        private readonly HttpConnection _connection;
        private readonly Uri _uri;

        internal HttpRequest(HttpConnection connection, Uri uri)
        {
            _connection = connection;
            _uri = uri;
        }

        public string Method { get; set; } = "GET";
        public string Accept { get; set; }
        public Dictionary<string, object> Headers { get; } = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Sends the request; an error status is returned as a response, not thrown.
        /// </summary>
        public HttpResponse SendRequest()
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(_uri);
            request.Method = Method;
            request.Accept = Accept;
            request.UserAgent = _connection.UserAgent;
            foreach (KeyValuePair<string, object> header in Headers)
            {
                request.Headers[header.Key] = Convert.ToString(header.Value);
            }
            if (Method == "POST" || Method == "PUT")
            {
                request.ContentLength = 0;
            }
            try
            {
                return new HttpResponse((HttpWebResponse)request.GetResponse());
            }
            catch (WebException e) when (e.Response is HttpWebResponse)
            {
                return new HttpResponse((HttpWebResponse)e.Response);
            }
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// The status, headers and body of a response.
    /// </summary>
    public sealed class HttpResponse : IDisposable
    {
        private readonly HttpWebResponse _response;

        internal HttpResponse(HttpWebResponse response)
        {
            _response = response;
            foreach (string key in response.Headers.AllKeys)
            {
                Headers[key] = response.Headers[key];
            }
        }

        public HttpStatusCode StatusCode
        {
            get { return _response.StatusCode; }
        }

        public IDictionary<string, string> Headers { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public Stream GetResponseStream()
        {
            return _response.GetResponseStream();
        }

        public void Dispose()
        {
            _response.Dispose();
        }
    }
}
