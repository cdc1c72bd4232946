/*
 * Carries the state of one OAuth connection: endpoints, client credentials, PKCE values, tokens
 * with expiry, the last error, and a link to a profile. The JsonObject setting makes Json.NET omit
 * properties whose value is null when serializing. CopyTo moves everything except identity onto
 * another instance. The full constructor fills every property except LoginHint.
 */
namespace Obnevio.EmailArchive.Models
{
    using System;

    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;
    using Newtonsoft.Json.Serialization;

    [Serializable]
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class OAuthConnection
    {
        public string Id { get; set; }

        public string AuthorizationEndpoint { get; set; }

        public string TokenEndpoint { get; set; }

        public string ClientId { get; set; }

        public string RawClientSecret { get; set; }

        public string Scope { get; set; }

        public string State { get; set; }

        public string CodeVerifier { get; set; }

        public string AccessToken { get; set; }

        public string RefreshToken { get; set; }

        /// <summary>
        /// Nullable so that a connection without a token can have no expiry, rather than
        /// DateTime.MinValue. Because of the null-ignore setting, a null expiry is left out of the
        /// JSON.
        /// </summary>
        public DateTime? ExpirationTime { get; set; }

        public string Error { get; set; }

        public string ProfileId { get; set; }

        public DateTime LastModifiedTime { get; set; }

        public string LoginHint { get; set; }

        /// <summary>
        /// Copies every property except Id and ProfileId, so the target keeps its own identity and
        /// profile link. A null target is ignored without error. Reference values such as strings
        /// are assigned, not cloned.
        /// </summary>
        public void CopyTo(OAuthConnection other)
        {
            if (other != null)
            {
                other.AuthorizationEndpoint = this.AuthorizationEndpoint;
                other.TokenEndpoint = this.TokenEndpoint;
                other.ClientId = this.ClientId;
                other.RawClientSecret = this.RawClientSecret;
                other.Scope = this.Scope;
                other.State = this.State;
                other.CodeVerifier = this.CodeVerifier;
                other.AccessToken = this.AccessToken;
                other.RefreshToken = this.RefreshToken;
                other.ExpirationTime = this.ExpirationTime;
                other.Error = this.Error;
                other.LastModifiedTime = this.LastModifiedTime;
                other.LoginHint = this.LoginHint;
            }
        }

        /// <summary>
        /// Leaves every property at its default. A serializer can use this to create an empty
        /// instance and then set properties.
        /// </summary>
        public OAuthConnection()
        {
        }

        /// <summary>
        /// Sets every property except LoginHint, which stays null unless it is set afterwards.
        /// </summary>
        public OAuthConnection(string id, string authEndpoint, string tokenEndpoint, string clientId, string clientSecret, string scope, string state, string codeVerifier, string accessToken, string refreshToken, DateTime? expirationTime, string error, string profileId, DateTime lastModifiedTime)
        {
            this.Id = id;
            this.AuthorizationEndpoint = authEndpoint;
            this.TokenEndpoint = tokenEndpoint;
            this.ClientId = clientId;
            this.RawClientSecret = clientSecret;
            this.Scope = scope;
            this.State = state;
            this.CodeVerifier = codeVerifier;
            this.AccessToken = accessToken;
            this.RefreshToken = refreshToken;
            this.ExpirationTime = expirationTime;
            this.Error = error;
            this.ProfileId = profileId;
            this.LastModifiedTime = lastModifiedTime;
        }
    }
}
