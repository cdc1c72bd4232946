/*
 * Manages stored OAuth connection records in DatabaseStore, from creation through
 * authorization-code redemption, token refresh and removal. GetOAuthCodeUrl builds the authorize
 * URL and saves the generated state and code verifier. A later lookup by state can find that
 * record, and UpdateOAuthConnection redeems the code using those saved values. Secrets and tokens
 * are kept encrypted through Sealer and decrypted only to build requests. RefreshCache and
 * CleanupCache share one semaphore, so they never run at the same time.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Obnevio.EmailArchive.Models;
using Obnevio.EmailArchive.OAuth.Models;
using Obnevio.EmailArchive.OAuth.Services;
using Obnevio.EmailArchive.Store;
using Obnevio.EmailArchive.Logging;
using Obnevio.EmailArchive.Utils.ZalteNia;

namespace Obnevio.EmailArchive.Utils
{
    internal class OAuthConnectionUtils
    {
        private static readonly MessageSealerWrapper Sealer = new();
        private static readonly SemaphoreSlim semaphore = new(1);

        public static string CreateNewConnection(OAuthConnection request)
        {
            // A new GUID overwrites any Id the caller set, and the generated Id is returned.
            request.Id = Guid.NewGuid().ToString();
            request.LastModifiedTime = DateTime.UtcNow;
            DatabaseStore.Instance.CreateOAuthConnection(request);
            return request.Id;
        }

        public static string GetOAuthCodeUrl(OAuthConnection connection, string redirectURI)
        {
            var reqData = new AuthCodeRequestData
            {
                AuthorizeEndpoint = connection.AuthorizationEndpoint,
                TokenEndpoint = connection.TokenEndpoint,
                ClientId = connection.ClientId,
                ClientSecret = Sealer.SafeDecryptText(connection.RawClientSecret),
                Scope = connection.Scope,
                RedirectURI = redirectURI,
                User = connection.LoginHint,
            };
            // GenerateOAuthUrl fills State and CodeVerifier on reqData; they are saved here
            // because the later code redemption reads them back from the record.
            var authUrl = OAuthTokenGrantUtils.GenerateOAuthUrl(reqData);
            connection.State = reqData.State;
            connection.CodeVerifier = reqData.CodeVerifier;
            connection.LastModifiedTime = DateTime.UtcNow;
            DatabaseStore.Instance.UpdateOAuthConnection(connection);

            return authUrl;
        }

        public static OAuthConnection GetOAuthConnection(string id)
        {
            var connection = DatabaseStore.Instance.GetOAuthConnection(id);
            // Refreshes only when a refresh token exists and the UTC expiry has passed; Wait
            // blocks the calling thread.
            if (!string.IsNullOrEmpty(connection?.RefreshToken) && connection.ExpirationTime < DateTime.UtcNow)
            {
                try
                {
                    RunRefreshTokenFlow(connection).Wait();
                    DatabaseStore.Instance.UpdateOAuthConnection(connection);
                }
                catch {}
            }

            return connection;
        }

        public static OAuthConnection UpdateConnection(string id, OAuthConnection request)
        {
            // The lookup may refresh and save the existing record, and the request then replaces
            // it in full, keeping only the stored Id.
            var connection = GetOAuthConnection(id);
            if (connection != null)
            {
                request.Id = connection.Id;
                request.LastModifiedTime = DateTime.UtcNow;
                DatabaseStore.Instance.UpdateOAuthConnection(request);
                return request;
            }

            return null;
        }

        public static void DeleteOAuthConnection(string id)
        {
            DatabaseStore.Instance.DeleteOAuthConnection(id);
        }

        public static OAuthConnection GetOAuthConnectionByState(string state)
        {
            return DatabaseStore.Instance.GetOAuthConnectionByState(state);
        }

        public static OAuthConnection GetOAuthConnectionByProfileId(string profileId)
        {
            var connection = DatabaseStore.Instance.GetOAuthConnectionByProfileId(profileId);
            if (!string.IsNullOrEmpty(connection?.RefreshToken) && connection.ExpirationTime < DateTime.UtcNow)
            {
                try
                {
                    RunRefreshTokenFlow(connection).Wait();
                    DatabaseStore.Instance.UpdateOAuthConnection(connection);
                }
                catch { }
            }

            return connection;
        }

        public static async Task UpdateOAuthConnection(OAuthConnection connection, string redirectURI, string callbackUrl)
        {
            try
            {
                // Errors are not thrown to the caller; they are written to connection.Error, and
                // the record is saved in every case.
                await AuthCodeFlowRedeemToken(connection, redirectURI, callbackUrl);
            }
            catch (OAuthException ex)
            {
                // OAuth errors are stored as the message followed by the error code in square
                // brackets.
                var error = $"{ex.Message}[{ex.ErrorCode}]";
                connection.Error = error;
            }
            catch (Exception ex)
            {
                connection.Error = ex.Message;
            }

            connection.LastModifiedTime = DateTime.UtcNow;
            DatabaseStore.Instance.UpdateOAuthConnection(connection);
        }

        public static async Task RefreshCache(List<string> profileIds)
        {
            // The semaphore is released inside a finally block, so an exception from the store
            // here does not block later refresh and cleanup.
            await semaphore.WaitAsync();
            try
            {
            var db = DatabaseStore.Instance;
            var connections = db.GetOAuthConnections();
            foreach (var conn in connections)
            {
                // A connection is refreshed once for each matching entry in profileIds, whether or
                // not its token has expired; a failure is logged and the loop goes on.
                foreach (var profileId in profileIds)
                {
                    if (conn.ProfileId == profileId)
                    {
                        try
                        {
                            await RunRefreshTokenFlow(conn);
                            DatabaseStore.Instance.UpdateOAuthConnection(conn);
                        }
                        catch (Exception exception)
                        {
                            LfEALogWrapper.ImapRefreshAccessTokenError(profileId, exception);
                        }
                    }
                }
            }
            }
            finally
            {
                semaphore.Release();
            }
        }

        /// <summary>
        /// Example: with timestamp 12:00, LastModifiedTime 11:00 and a 30-minute lifetime, 60 &gt;
        /// 30 marks an unbound record stale. Stored times come from DateTime.UtcNow, so timestamp
        /// should be UTC.
        /// </summary>
        public static async Task CleanupCache(List<string> profileIds, DateTime timestamp, int cacheLifetimeInMinutes)
        {
            await semaphore.WaitAsync();
            try
            {
            var db = DatabaseStore.Instance;
            var connections = db.GetOAuthConnections();
            var staleConnections = new List<string>();
            foreach (var conn in connections)
            {
                // A connection bound to a profile is kept only while that profile is in
                // profileIds, whatever its age.
                if (!string.IsNullOrEmpty(conn.ProfileId))
                {
                    var profileExists = false;
                    foreach (var profileId in profileIds)
                    {
                        if (conn.ProfileId == profileId)
                        {
                            profileExists = true;
                            break;
                        }
                    }

                    if (!profileExists)
                    {
                        staleConnections.Add(conn.Id);
                    }
                }
                else if ((timestamp - conn.LastModifiedTime).TotalMinutes > cacheLifetimeInMinutes)
                {
                    staleConnections.Add(conn.Id);
                }
            }

            // Deletion starts only after the full scan, so the store is not changed while its
            // connections are being listed.
            foreach (var id in staleConnections)
            {
                db.DeleteOAuthConnection(id);
            }
            }
            finally
            {
                semaphore.Release();
            }
        }

        private static async Task RunRefreshTokenFlow(OAuthConnection connection)
        {
            var refreshTokenReq = new RefreshTokenRequestData
            {
                TokenEndpoint = connection.TokenEndpoint,
                ClientId = connection.ClientId,
                ClientSecret = Sealer.DecryptText(connection.RawClientSecret),
                RefreshToken = Sealer.DecryptText(connection.RefreshToken),
            };

            var result = await OAuthTokenGrantUtils.GetOAuthToken(refreshTokenReq);
            connection.AccessToken = Sealer.SafeEncryptText(result.AccessToken);
            // The stored refresh token is kept when the response has none.
            connection.RefreshToken = string.IsNullOrEmpty(result.RefreshToken) ? connection.RefreshToken : Sealer.SafeEncryptText(result.RefreshToken);
            // ExpiresIn is in seconds; for example, 3600 gives an expiry one hour from now.
            connection.ExpirationTime = DateTime.UtcNow.AddSeconds(result.ExpiresIn);
            connection.LastModifiedTime = DateTime.UtcNow;
        }

        private static async Task AuthCodeFlowRedeemToken(OAuthConnection connection, string redirectURI, string callbackURI)
        {
            var authCodeReq = new AuthCodeRequestData
            {
                TokenEndpoint = connection.TokenEndpoint,
                ClientId = connection.ClientId,
                ClientSecret = Sealer.SafeDecryptText(connection.RawClientSecret),
                RedirectURI = redirectURI,
                CallbackURI = callbackURI,
                State = connection.State,
                CodeVerifier = connection.CodeVerifier,
            };

            // LastModifiedTime is not set here; UpdateOAuthConnection sets it after this returns
            // or fails.
            var result = await OAuthTokenGrantUtils.GetOAuthToken(authCodeReq);
            connection.AccessToken = Sealer.SafeEncryptText(result.AccessToken);
            connection.RefreshToken = Sealer.SafeEncryptText(result.RefreshToken);
            connection.ExpirationTime = DateTime.UtcNow.AddSeconds(result.ExpiresIn);
        }
    }
}
