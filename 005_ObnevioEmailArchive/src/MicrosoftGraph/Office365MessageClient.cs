/*
 * Performs per-message Graph operations for a single mailbox user: downloading raw MIME content,
 * reading, updating, moving and deleting a message by id. As in the folder client, every request
 * gets a bearer token from the token provider when it is sent. The overall HTTP timeout is set to
 * one hour for every call on this client.
 */
using Microsoft.Graph;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace Obnevio.EmailArchive.MicrosoftGraph
{
    public class Office365MessageClient
    {
        private string _userId;
        private IAccessTokenProvider _tokenProvider;
        private GraphServiceClient _graphClient;

        public Office365MessageClient(string userId, IAccessTokenProvider tokenProvider)
        {
            _userId = userId;
            _tokenProvider = tokenProvider;
            _graphClient = new GraphServiceClient(new DelegateAuthenticationProvider(async (requestMessage) => {
                string accessToken = await _tokenProvider.GetAccessToken();
                requestMessage.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
            }));
            _graphClient.HttpProvider.OverallTimeout = new TimeSpan(1, 0, 0);
        }

        public async Task<string> GetMessageMimeContent(string messageId)
        {
            HttpRequestMessage hrm = _graphClient.Users[_userId].Messages[messageId].Request().GetHttpRequestMessage();
            // The SDK builds the message URL, the trailing slash is trimmed, and "/$value" is
            // appended so the path becomes .../messages/{id}/$value, which Graph answers with the
            // message's MIME source.
            hrm.RequestUri = new Uri(hrm.RequestUri.OriginalString.TrimEnd(new char[] { '/' }) + "/$value");
            HttpResponseMessage hresp = await _graphClient.HttpProvider.SendAsync(hrm);    
            // The whole MIME body is read into one string in memory.
            return await hresp.Content.ReadAsStringAsync();
        }

        public async Task DeleteMessage(String messageId)
        {
            await _graphClient.Users[_userId].Messages[messageId].Request().DeleteAsync();
        }

        public async Task UpdateMessage(Message message)
        {
            // Sends the given Message object as the update body, and message.Id selects the target
            // message.
            await _graphClient.Users[_userId].Messages[message.Id].Request().UpdateAsync(message);
        }

        public async Task<Message> GetMessage(String messageId)
        {
            return await _graphClient.Users[_userId].Messages[messageId].Request().GetAsync();
        }

        public async Task<Message> MoveMessage(String messageId, String destinationId)
        {
            // Returns the message as Graph reports it in the destination folder. Its Id may differ
            // from messageId.
            return await _graphClient.Users[_userId].Messages[messageId].Move(destinationId).Request().PostAsync();
        }

    }
}
