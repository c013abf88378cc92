/*
 * Maps a JSON token-endpoint reply onto typed properties through Newtonsoft name mappings.
 * OidcSession deserializes a successful permission-ticket reply into it and reads only
 * AccessToken.
 */
using Newtonsoft.Json;

namespace PeldeVan.Auth
{
    /// <summary>
    /// OIDC Authorization Response
    /// </summary>
    public class AuthorizeResponse
    {
        [JsonProperty(PropertyName = "access_token")]
        public string AccessToken { get; set; }
        /// <summary>
        /// Lifetime values are kept as the plain numbers sent; nothing here turns them into dates.
        /// </summary>
        [JsonProperty(PropertyName = "expires_in")]
        public long ExpiresIn { get; set; }
        [JsonProperty(PropertyName = "refresh_expires_in")]
        public long RefreshExpiresIn { get; set; }
        [JsonProperty(PropertyName = "refresh_token")]
        public string RefreshToken { get; set; }
        [JsonProperty(PropertyName = "token_type")]
        public string TokenType { get; set; }
        [JsonProperty(PropertyName = "not_before_policy")]
        public long NotBeforePolicy { get; set; }
        [JsonProperty(PropertyName = "session_state")]
        public string SessionState { get; set; }
        [JsonProperty(PropertyName = "scope")]
        public string Scope { get; set; }
    }
}
