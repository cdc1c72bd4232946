/*
 * Exposes create, read, update and delete of OAuth connections over HTTP, plus the two steps of an
 * authorization flow. All storage and token work is done by OAuthConnectionUtils. A client creates
 * a connection and asks for its authorization address; the provider's redirect then comes back to
 * OAuthConnectionCallback, which finds the connection by its state value. Each handler turns any
 * exception into status 500 with the exception message as plain text, and a null lookup result
 * into 404 with no body.
 */
namespace Obnevio.EmailArchive.EmbeddedServer.Controllers
{
    using System;
    using System.Threading.Tasks;
    using EmbedIO;
    using EmbedIO.Routing;
    using EmbedIO.WebApi;
    using Obnevio.EmailArchive.Models;
    using Obnevio.EmailArchive.Utils;

    public class ApiController : WebApiController
    {
        /// <summary>
        /// Binds the JSON request body to a connection and replies with the new connection id as
        /// plain text, not JSON.
        /// </summary>
        [Route(HttpVerbs.Post, "/OAuthConnection")]
        public async Task CreateOAuthConnection([JsonData] OAuthConnection connection)
        {
            try
            {
                string newConnId = OAuthConnectionUtils.CreateNewConnection(connection);
                using (var writer = HttpContext.OpenResponseText())
                {
                    await writer.WriteAsync(newConnId);
                }
            }
            catch (Exception ex)
            {
                Response.StatusCode = 500;
                using (var writer = HttpContext.OpenResponseText())
                {
                    await writer.WriteAsync(ex.Message);
                }
            }
        }

        /// <summary>
        /// Replies with the connection serialized by SendDataAsync, or 404 when the id is unknown.
        /// </summary>
        [Route(HttpVerbs.Get, "/OAuthConnection/{connectionId}")]
        public async Task GetOAuthConnection(string connectionId)
        {
            try
            {
                var connection = OAuthConnectionUtils.GetOAuthConnection(connectionId);
                if (connection != null) await HttpContext.SendDataAsync(connection);
                else
                {
                    this.Response.StatusCode = 404;
                }
            }
            catch (Exception ex)
            {
                this.Response.StatusCode = 500;
                using (var writer = HttpContext.OpenResponseText())
                {
                    await writer.WriteAsync(ex.Message);
                }
            }
        }

        /// <summary>
        /// The id in the path picks the record. The reply is the updated connection, or 404 when
        /// the helper finds nothing to update.
        /// </summary>
        [Route(HttpVerbs.Put, "/OAuthConnection/{connectionId}")]
        public async Task UpdateOAuthConnection(string connectionId, [JsonData] OAuthConnection connection)
        {
            try
            {
                var conn = OAuthConnectionUtils.UpdateConnection(connectionId, connection);
                if (conn != null) await HttpContext.SendDataAsync(conn);
                else
                {
                    this.Response.StatusCode = 404;
                }
            }
            catch (Exception ex)
            {
                this.Response.StatusCode = 500;
                using (var writer = HttpContext.OpenResponseText())
                {
                    await writer.WriteAsync(ex.Message);
                }
            }
        }

        /// <summary>
        /// Replies 204 whenever the helper returns without throwing, so deleting an unknown id also
        /// gives 204 unless the helper throws.
        /// </summary>
        [Route(HttpVerbs.Delete, "/OAuthConnection/{connectionId}")]
        public async Task DeleteOAuthConnection(string connectionId)
        {
            try
            {
                OAuthConnectionUtils.DeleteOAuthConnection(connectionId);
                this.Response.StatusCode = 204;
            }
            catch (Exception ex)
            {
                this.Response.StatusCode = 500;
                using (var writer = HttpContext.OpenResponseText())
                {
                    await writer.WriteAsync(ex.Message);
                }
            }
        }

        /// <summary>
        /// Looks up by the profileId query value, which is not marked required. Replies 404 when no
        /// connection matches.
        /// </summary>
        [Route(HttpVerbs.Get, "/OAuthConnection")]
        public async Task GetOAuthConnectionByProfileId([QueryField("profileId")] string? profileId)
        {
            try
            {
                var connection = OAuthConnectionUtils.GetOAuthConnectionByProfileId(profileId);
                if (connection != null) await HttpContext.SendDataAsync(connection);
                else
                {
                    this.Response.StatusCode = 404;
                }
            }
            catch (Exception ex)
            {
                this.Response.StatusCode = 500;
                using (var writer = HttpContext.OpenResponseText())
                {
                    await writer.WriteAsync(ex.Message);
                }
            }
        }

        [Route(HttpVerbs.Get, "/OAuthConnection/{connectionId}/url")]
        public async Task GetOAuthConnectionAuthorizationUrl(string connectionId)
        {
            try
            {
                var conn = OAuthConnectionUtils.GetOAuthConnection(connectionId);
                if (conn != null)
                {
                    // The redirect address is built from the embedded server's base URL exactly as
                    // in OAuthConnectionCallback. The two strings must stay the same, because
                    // OAuth 2.0 compares the redirect URI across both steps.
                    string oAuthCode = OAuthConnectionUtils.GetOAuthCodeUrl(conn!, EmailArchiveImpl.EmbeddedServer.BaseUrl + "/page/callback/");
                    using (var writer = HttpContext.OpenResponseText())
                    {
                        await writer.WriteAsync(oAuthCode);
                    }
                }
                else
                {
                    this.Response.StatusCode = 404;
                }
            }
            catch (Exception ex)
            {
                this.Response.StatusCode = 500;
                using (var writer = HttpContext.OpenResponseText())
                {
                    await writer.WriteAsync(ex.Message);
                }
            }
        }

        /// <summary>
        /// The state query value is marked required and selects the connection that started the
        /// flow.
        /// </summary>
        [Route(HttpVerbs.Get, "/OAuthConnectionCallback")]
        public async Task OAuthConnectionCallback([QueryField("state", true)] string state)
        {
            try
            {
                var conn = OAuthConnectionUtils.GetOAuthConnectionByState(state);
                if (conn != null)
                {
                    // RawUrl carries the path and the full query string, so the helper gets every
                    // value the provider added to the redirect.
                    await OAuthConnectionUtils.UpdateOAuthConnection(conn, EmailArchiveImpl.EmbeddedServer.BaseUrl + "/page/callback/", HttpContext.Request.RawUrl);
                    await HttpContext.SendDataAsync(conn);
                }
                else
                {
                    this.Response.StatusCode = 404;
                }
            }
            catch (Exception ex)
            {
                this.Response.StatusCode = 500;
                using (var writer = HttpContext.OpenResponseText())
                {
                    await writer.WriteAsync(ex.Message);
                }
            }
        }
    }
}
