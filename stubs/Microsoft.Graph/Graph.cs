// Stands in for Microsoft Graph's v4 request-builder client (Microsoft.Graph 4.x): GraphServiceClient,
// the user/mail folder/message request builders, requests and collection pages that the Email
// Archive calls, sent over HttpClient as Graph REST JSON. The environment variable OBNEVIO_OFFICE365_URL,
// when set, points the base URL at an Office 365 stand-in (its /v1.0).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace Microsoft.Graph.Extensions
{
    /// <summary>
    /// Namespace of the v4 extension methods; none are called.
    /// </summary>
    internal static class GraphExtensions
    {
    }
}

namespace Microsoft.Graph
{
    /// <summary>
    /// Adds credentials to each request before it is sent.
    /// </summary>
    public interface IAuthenticationProvider
    {
        Task AuthenticateRequestAsync(HttpRequestMessage request);
    }

    public delegate Task AuthenticateRequestAsyncDelegate(HttpRequestMessage request);

    /// <summary>
    /// Authentication through a caller's delegate.
    /// </summary>
    public class DelegateAuthenticationProvider : IAuthenticationProvider
    {
        private readonly AuthenticateRequestAsyncDelegate _authenticate;

        public DelegateAuthenticationProvider(AuthenticateRequestAsyncDelegate authenticate)
        {
            _authenticate = authenticate;
        }

        public Task AuthenticateRequestAsync(HttpRequestMessage request)
        {
            return _authenticate(request);
        }
    }

    /// <summary>
    /// Sends requests, authenticated by the client's provider.
    /// </summary>
    public interface IHttpProvider
    {
        TimeSpan OverallTimeout { get; set; }

        Task<HttpResponseMessage> SendAsync(HttpRequestMessage request);
    }

    internal class HttpProvider : IHttpProvider
    {
        private readonly System.Net.Http.HttpClient _client = new System.Net.Http.HttpClient();
        private readonly IAuthenticationProvider _authentication;

        public HttpProvider(IAuthenticationProvider authentication)
        {
            _authentication = authentication;
        }

        public TimeSpan OverallTimeout
        {
            get { return _client.Timeout; }
            set { _client.Timeout = value; }
        }

        public async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request)
        {
            await _authentication.AuthenticateRequestAsync(request);
            // The request goes out once on a plain HttpClient, with no retry on throttling and no
            // redirect handling, unlike the SDK's default handler pipeline.
            return await _client.SendAsync(request);
        }
    }

    /// <summary>
    /// A Graph error answer.
    /// </summary>
    public class ServiceException : Exception
    {
        public ServiceException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// Entry point: the request builders start at BaseUrl.
    /// </summary>
    public class GraphServiceClient
    {
        public GraphServiceClient(IAuthenticationProvider authenticationProvider)
        {
            HttpProvider = new HttpProvider(authenticationProvider);
        }

        public string BaseUrl { get; set; } = (Environment.GetEnvironmentVariable("OBNEVIO_OFFICE365_URL")?.TrimEnd('/') ?? "https://graph.microsoft.com") + "/v1.0";

        public IHttpProvider HttpProvider { get; }

        public UsersCollectionRequestBuilder Users => new UsersCollectionRequestBuilder(BaseUrl + "/users", this);
    }

    public class Entity
    {
        public string Id { get; set; }
    }

    public class MailFolder : Entity
    {
        public string DisplayName { get; set; }
        public string ParentFolderId { get; set; }
        public int? ChildFolderCount { get; set; }
        public int? TotalItemCount { get; set; }
        public int? UnreadItemCount { get; set; }
    }

    public class Message : Entity
    {
        public bool? IsRead { get; set; }
        public string Subject { get; set; }
        public DateTimeOffset? ReceivedDateTime { get; set; }
        public string ParentFolderId { get; set; }
    }

    /// <summary>
    /// A request URL with its query options and the JSON exchange.
    /// </summary>
    public abstract class BaseRequest
    {
        internal static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings
        {
            ContractResolver = new CamelCasePropertyNamesContractResolver(),
            NullValueHandling = NullValueHandling.Ignore
        };

        protected BaseRequest(string requestUrl, GraphServiceClient client)
        {
            RequestUrl = requestUrl;
            Client = client;
        }

        public string RequestUrl { get; }

        public GraphServiceClient Client { get; }

        internal Dictionary<string, string> QueryOptions { get; } = new Dictionary<string, string>();

        public HttpRequestMessage GetHttpRequestMessage()
        {
            string query = String.Join("&", QueryOptions.Select(o => o.Key + "=" + Uri.EscapeDataString(o.Value)));
            return new HttpRequestMessage(HttpMethod.Get, query.Length == 0 ? RequestUrl : RequestUrl + "?" + query);
        }

        internal async Task<JToken> SendAsync(HttpMethod method, object body)
        {
            HttpRequestMessage request = GetHttpRequestMessage();
            request.Method = method;
            if (body != null)
            {
                request.Content = new StringContent(JsonConvert.SerializeObject(body, JsonSettings), Encoding.UTF8, "application/json");
            }
            HttpResponseMessage response = await Client.HttpProvider.SendAsync(request);
            string text = await response.Content.ReadAsStringAsync();
            if (!response.IsSuccessStatusCode)
            {
                // A failed status gives a ServiceException that carries only a message built from
                // the status code, reason and body, unlike the SDK, whose exception also exposes
                // the status code and the parsed error.
                throw new ServiceException($"{(int)response.StatusCode} {response.ReasonPhrase}: {text}");
            }
            return String.IsNullOrEmpty(text) ? null : JToken.Parse(text);
        }

        internal async Task<T> SendAsync<T>(HttpMethod method, object body)
        {
            JToken token = await SendAsync(method, body);
            return token == null ? default(T) : token.ToObject<T>(JsonSerializer.Create(JsonSettings));
        }
    }

    /// <summary>
    /// One page of a collection and the request for the next one (@odata.nextLink).
    /// </summary>
    public class CollectionPage<T, TPage> : List<T> where TPage : CollectionPage<T, TPage>, new()
    {
        public CollectionRequest<T, TPage> NextPageRequest { get; internal set; }
    }

    public interface IUserMailFoldersCollectionPage : IList<MailFolder>
    {
        CollectionRequest<MailFolder, MailFolderPage> NextPageRequest { get; }
    }

    public interface IMailFolderChildFoldersCollectionPage : IList<MailFolder>
    {
        CollectionRequest<MailFolder, MailFolderPage> NextPageRequest { get; }
    }

    public interface IMailFolderMessagesCollectionPage : IList<Message>
    {
        CollectionRequest<Message, MessagePage> NextPageRequest { get; }
    }

    public class MailFolderPage : CollectionPage<MailFolder, MailFolderPage>, IUserMailFoldersCollectionPage, IMailFolderChildFoldersCollectionPage
    {
    }

    public class MessagePage : CollectionPage<Message, MessagePage>, IMailFolderMessagesCollectionPage
    {
    }

    /// <summary>
    /// A collection request: query options, GET of a page, POST of a new item.
    /// </summary>
    public class CollectionRequest<T, TPage> : BaseRequest where TPage : CollectionPage<T, TPage>, new()
    {
        public CollectionRequest(string requestUrl, GraphServiceClient client) : base(requestUrl, client)
        {
        }

        public CollectionRequest<T, TPage> Filter(string value)
        {
            QueryOptions["$filter"] = value;
            return this;
        }

        public CollectionRequest<T, TPage> Select(string value)
        {
            QueryOptions["$select"] = value;
            return this;
        }

        public CollectionRequest<T, TPage> Top(int value)
        {
            QueryOptions["$top"] = value.ToString();
            return this;
        }

        public async Task<TPage> GetAsync()
        {
            JToken token = await SendAsync(HttpMethod.Get, null);
            TPage page = new TPage();
            page.AddRange(token["value"].ToObject<List<T>>(JsonSerializer.Create(JsonSettings)));
            string next = (string)token["@odata.nextLink"];
            if (next != null)
            {
                page.NextPageRequest = new CollectionRequest<T, TPage>(next, Client);
            }
            return page;
        }

        public Task<T> AddAsync(T item)
        {
            return SendAsync<T>(HttpMethod.Post, item);
        }
    }

    public interface IMailFolderMessagesCollectionRequest
    {
        IMailFolderMessagesCollectionRequest Filter(string value);
        IMailFolderMessagesCollectionRequest Select(string value);
        IMailFolderMessagesCollectionRequest Top(int value);
        Task<IMailFolderMessagesCollectionPage> GetAsync();
    }

    internal class MailFolderMessagesCollectionRequest : CollectionRequest<Message, MessagePage>, IMailFolderMessagesCollectionRequest
    {
        public MailFolderMessagesCollectionRequest(string requestUrl, GraphServiceClient client) : base(requestUrl, client)
        {
        }

        IMailFolderMessagesCollectionRequest IMailFolderMessagesCollectionRequest.Filter(string value) => (MailFolderMessagesCollectionRequest)Filter(value);
        IMailFolderMessagesCollectionRequest IMailFolderMessagesCollectionRequest.Select(string value) => (MailFolderMessagesCollectionRequest)Select(value);
        IMailFolderMessagesCollectionRequest IMailFolderMessagesCollectionRequest.Top(int value) => (MailFolderMessagesCollectionRequest)Top(value);
        async Task<IMailFolderMessagesCollectionPage> IMailFolderMessagesCollectionRequest.GetAsync() => await GetAsync();
    }

    /// <summary>
    /// A request for one item: GET, PATCH, DELETE, or POST of an action.
    /// </summary>
    public class EntityRequest<T> : BaseRequest
    {
        public EntityRequest(string requestUrl, GraphServiceClient client) : base(requestUrl, client)
        {
        }

        public Task<T> GetAsync() => SendAsync<T>(HttpMethod.Get, null);

        public Task<T> UpdateAsync(T item) => SendAsync<T>(new HttpMethod("PATCH"), item);

        public Task DeleteAsync() => SendAsync(HttpMethod.Delete, null);

        internal object Body { get; set; }

        public Task<T> PostAsync() => SendAsync<T>(HttpMethod.Post, Body);
    }

    /// <summary>
    /// A resource's URL below the client's base URL; Request() and the child builders extend it.
    /// </summary>
    public abstract class BaseRequestBuilder
    {
        protected readonly string _url;
        protected readonly GraphServiceClient _client;

        protected BaseRequestBuilder(string url, GraphServiceClient client)
        {
            _url = url;
            _client = client;
        }
    }

    public class UsersCollectionRequestBuilder : BaseRequestBuilder
    {
        public UsersCollectionRequestBuilder(string url, GraphServiceClient client) : base(url, client)
        {
        }

        public UserRequestBuilder this[string id] => new UserRequestBuilder(_url + "/" + Uri.EscapeDataString(id), _client);
    }

    public class UserRequestBuilder : BaseRequestBuilder
    {
        public UserRequestBuilder(string url, GraphServiceClient client) : base(url, client)
        {
        }

        public MailFoldersCollectionRequestBuilder MailFolders => new MailFoldersCollectionRequestBuilder(_url + "/mailFolders", _client);

        public MessagesCollectionRequestBuilder Messages => new MessagesCollectionRequestBuilder(_url + "/messages", _client);
    }

    public class MailFoldersCollectionRequestBuilder : BaseRequestBuilder
    {
        public MailFoldersCollectionRequestBuilder(string url, GraphServiceClient client) : base(url, client)
        {
        }

        public MailFolderRequestBuilder this[string id] => new MailFolderRequestBuilder(_url + "/" + Uri.EscapeDataString(id), _client);

        public CollectionRequest<MailFolder, MailFolderPage> Request() => new CollectionRequest<MailFolder, MailFolderPage>(_url, _client);
    }

    public class MailFolderRequestBuilder : BaseRequestBuilder
    {
        public MailFolderRequestBuilder(string url, GraphServiceClient client) : base(url, client)
        {
        }

        public MailFoldersCollectionRequestBuilder ChildFolders => new MailFoldersCollectionRequestBuilder(_url + "/childFolders", _client);

        public MessagesCollectionRequestBuilder Messages => new MessagesCollectionRequestBuilder(_url + "/messages", _client);

        public EntityRequest<MailFolder> Request() => new EntityRequest<MailFolder>(_url, _client);
    }

    public class MessagesCollectionRequestBuilder : BaseRequestBuilder
    {
        public MessagesCollectionRequestBuilder(string url, GraphServiceClient client) : base(url, client)
        {
        }

        public MessageRequestBuilder this[string id] => new MessageRequestBuilder(_url + "/" + Uri.EscapeDataString(id), _client);

        public IMailFolderMessagesCollectionRequest Request() => new MailFolderMessagesCollectionRequest(_url, _client);
    }

    public class MessageRequestBuilder : BaseRequestBuilder
    {
        public MessageRequestBuilder(string url, GraphServiceClient client) : base(url, client)
        {
        }

        public EntityRequest<Message> Request() => new EntityRequest<Message>(_url, _client);

        public MessageMoveRequestBuilder Move(string destinationId) => new MessageMoveRequestBuilder(_url + "/move", _client, destinationId);
    }

    public class MessageMoveRequestBuilder : BaseRequestBuilder
    {
        private readonly string _destinationId;

        public MessageMoveRequestBuilder(string url, GraphServiceClient client, string destinationId) : base(url, client)
        {
            _destinationId = destinationId;
        }

        public EntityRequest<Message> Request() => new EntityRequest<Message>(_url, _client) { Body = new { destinationId = _destinationId } };
    }
}
