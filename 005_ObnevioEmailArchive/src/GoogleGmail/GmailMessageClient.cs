using Obnevio.EmailArchive.Models;
using Obnevio.EmailArchive.Utils.ZalteNia;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Gmail.v1;
using Google.Apis.Gmail.v1.Data;
using Google.Apis.Services;
using System;
using System.Threading.Tasks;

namespace Obnevio.EmailArchive.GoogleGmail
{
    /// <summary>
    /// Class for retrieving emails from Gmail.
    /// </summary>
    public class GmailMessageClient
    {
        /// <summary>
        /// Each instance holds one GmailService built from a single access token, so instances are
        /// created per operation rather than kept.
        /// </summary>
        private string _userId;
        private OAuthConnection _connection;

        private GmailService _gmailService;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="connection"></param>
        public GmailMessageClient(string userId, OAuthConnection connection)
        {
            _userId = userId;

            var messageSealerWrapper = new MessageSealerWrapper();

            // The token returned from the connection is sealed and has to be decrypted before
            // Google can use it as a bearer credential.
            _gmailService = new GmailService(new BaseClientService.Initializer
            {
                HttpClientInitializer = GoogleCredential.FromAccessToken(messageSealerWrapper.DecryptText(GetAccessToken(connection))),
                ApplicationName = "Email Archive"
            });

            // gmail sdk sets the timeout to 100 seconds which is not long enough to retrieve
            // some larger emails
            _gmailService.HttpClient.Timeout = TimeSpan.FromHours(1);
        }

        /// <summary>
        /// Returns the raw MIME content of the specified email.
        /// </summary>
        /// <param name="messageId"></param>
        /// <returns></returns>
        public async Task<string> GetMessageMimeContent(string messageId)
        {
            var request = _gmailService.Users.Messages.Get(_userId, messageId);
            // Raw format returns the whole message as base64url encoded MIME, which callers decode
            // into bytes.
            request.Format = UsersResource.MessagesResource.GetRequest.FormatEnum.Raw;

            var result = await request.ExecuteAsync();

            return result.Raw;
        }

        /// <summary>
        /// Deletes the specified email.
        /// </summary>
        /// <param name="messageId"></param>
        /// <returns></returns>
        public async Task DeleteMessage(string messageId)
        {
            var request = _gmailService.Users.Messages.Delete(_userId, messageId);

            await request.ExecuteAsync();
        }

        /// <summary>
        /// Marks the specified email as read.
        /// </summary>
        /// <param name="messageId"></param>
        /// <returns></returns>
        public async Task MarkMessageAsRead(string messageId)
        {
            // Gmail has no read flag; a message counts as read once the UNREAD label is gone.
            var request = _gmailService.Users.Messages.Modify(new ModifyMessageRequest
            {
                RemoveLabelIds = new string[] { "UNREAD" }
            }, _userId, messageId);

            await request.ExecuteAsync();
        }

        /// <summary>
        /// Returns the specified email message.
        /// </summary>
        /// <param name="messageId"></param>
        /// <returns></returns>
        public async Task<Google.Apis.Gmail.v1.Data.Message> GetMessage(string messageId)
        {
            var request = _gmailService.Users.Messages.Get(_userId, messageId);

            return await request.ExecuteAsync();
        }

        /// <summary>
        /// Moves the message with the specified <paramref name="messageId"/> from the specified <paramref name="sourceId"/>
        /// to the specified <paramref name="destinationId"/>
        /// </summary>
        /// <param name="messageId"></param>
        /// <param name="sourceId"></param>
        /// <param name="destinationId"></param>
        /// <returns></returns>
        public async Task<Google.Apis.Gmail.v1.Data.Message> MoveMessage(string messageId, string sourceId, string destinationId)
        {
            // Gmail folders are labels, so a move adds the destination label and removes the
            // source label in one request. The message keeps its id.
            var request = _gmailService.Users.Messages.Modify(new ModifyMessageRequest
            {
                AddLabelIds = new string[] { destinationId },
                RemoveLabelIds = new string[] { sourceId }
            }, _userId, messageId);

            return await request.ExecuteAsync();
        }

        /// <summary>
        /// Returns the Google API access token associated with the links account configured in <paramref name="connection"/>.
        /// </summary>
        /// <param name="connection"></param>
        /// <returns></returns>
        private string GetAccessToken(OAuthConnection connection)
        {
            // This always throws, so the constructor above fails before any Gmail request is sent.
            throw new Exception("OAuth 2.0 configuration is required to be authorized in the configuration utility.");
        }
    }
}
