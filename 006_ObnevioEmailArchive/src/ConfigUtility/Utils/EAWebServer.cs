/*
 * Wraps the OAuth connection REST endpoints of the embedded web server running on this machine.
 * The constructor reads the port from ConfigProvider and builds one HttpClient aimed at the
 * loopback address, and every method then sends JSON to a path under api/OAuthConnection relative
 * to it. Create and update throw with the response body as the message when the server reports
 * failure. The retrieve methods return null on 404, on an id that is not a GUID or on an empty
 * body. Dispose releases the shared client, so it must come after all other calls.
 */
using Obnevio.EmailArchive.ConfigUtility.Dialogs;
using Obnevio.EmailArchive.Models;
using System;
using System.Net;
using System.Text;
using System.Net.Http;
using System.Threading.Tasks;
using System.Text.Json;

namespace Obnevio.EmailArchive.ConfigUtility.Utils
{
    public class EAWebServer : IDisposable
    {
        HttpClient httpClient;
        public EAWebServer()
        {
            var config = ConfigProvider.GetConfiguration();
            int port = config?.WebServer?.Port ?? 6953;
            EmbeddedServerBaseUrl = $"http://{IPAddress.Loopback}:{port}/";
            // The base address ends with "/", so relative paths such as "api/OAuthConnection" are
            // appended to it instead of replacing its last segment.
            httpClient = new HttpClient { BaseAddress = new Uri(EmbeddedServerBaseUrl) };
        }

        public string EmbeddedServerBaseUrl { get; }

        public async Task<string> CreateOAuthConnection(OAuthConnection connection)
        {
            var jsonConnection= 
                new StringContent(JsonSerializer.Serialize(connection),
                Encoding.UTF8,
                "application/json");
            var response = await httpClient.PostAsync("api/OAuthConnection", jsonConnection);
            // The body is read before the status check so that on failure it becomes the exception
            // text; on success it is returned as the new id exactly as sent, with no JSON parsing.
            var connectionId = await response.Content.ReadAsStringAsync();
            if (!response.IsSuccessStatusCode)
            {
                throw new Exception(connectionId);
            }

            return connectionId;
        }

        public async Task<OAuthConnection> UpdateOAuthConnection(OAuthConnection connection)
        {
            // An Id that does not parse as a GUID sends no request and yields null; a parsed one
            // is written back into the URL in standard GUID form.
            if (Guid.TryParse(connection.Id, out var connectionId))
            {
                var jsonConnection = new StringContent(JsonSerializer.Serialize(connection),
                    Encoding.UTF8,
                    "application/json");
                var response = await httpClient
                    .PutAsync($"api/OAuthConnection/{connectionId}", jsonConnection);
                // 404 yields null, any other non-success status throws with the body, and success
                // with an empty body also yields null.
                if (response.StatusCode != HttpStatusCode.NotFound)
                {
                    var json = await response.Content.ReadAsStringAsync();
                    if (!response.IsSuccessStatusCode)
                    {
                        throw new Exception(json);
                    }
                    if (!string.IsNullOrEmpty(json))
                    {
                        return JsonSerializer.Deserialize<OAuthConnection>(json);
                    }
                }
            }
            return null;
        }


        public async Task<OAuthConnection> RetrieveOAuthConnection(string connectionId)
        {
            if (Guid.TryParse(connectionId, out var connectionGuid))
            {
                var response = await httpClient.GetAsync($"api/OAuthConnection/{connectionGuid}");
                if(response.StatusCode != HttpStatusCode.NotFound)
                {
                    var json = await response.Content.ReadAsStringAsync();
                    if (!response.IsSuccessStatusCode)
                    {
                        throw new Exception(json);                        
                    }
                    if (!string.IsNullOrEmpty(json))
                    {
                        return JsonSerializer.Deserialize<OAuthConnection>(json);
                    }
                }
            }
            return null;
        }

        public async Task<OAuthConnection> RetrieveOAuthConnectionByUID(string profileId)
        {
            if (Guid.TryParse(profileId, out var guid))
            {
                // Looks the connection up by profile id in the query string and follows the same
                // null and exception rules as RetrieveOAuthConnection.
                var response = await httpClient.GetAsync($"api/OAuthConnection?profileId={guid}");
                if (response.StatusCode != HttpStatusCode.NotFound)
                {
                    var json = await response.Content.ReadAsStringAsync();
                    if (!response.IsSuccessStatusCode)
                    {
                        throw new Exception(json);
                    }
                    if (!string.IsNullOrEmpty(json))
                    {
                        return JsonSerializer.Deserialize<OAuthConnection>(json);
                    }
                }
            }
            return null;
        }

        public async Task<bool> DeleteOAuthConnection(string connectionId)
        {
            if (Guid.TryParse(connectionId, out var guid))
            {
                var response = await httpClient.DeleteAsync($"api/OAuthConnection/{guid}");
                // The result is false only when the server answers with a non-success status.
                if (!response.IsSuccessStatusCode)
                {
                    return false;
                }
            }
            return true;
        }

        public void Dispose()
        {
            httpClient?.Dispose();
            // Setting the field to null makes a second Dispose call do nothing.
            httpClient = null;
        }
    }
}
