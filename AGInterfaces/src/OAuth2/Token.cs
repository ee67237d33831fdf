/*
 * Holds a token response read by Newtonsoft.Json, mapping the standard snake_case OAuth2 fields
 * onto properties.
 */
using Newtonsoft.Json;

namespace AGInterfaces.OAuth2
{
    public class Token
    {

        [JsonProperty( "access_token" )]
        public string AccessToken { get; set; }

        [JsonProperty( "refresh_token" )]
        public string RefreshToken { get; set; }

        [JsonProperty( "id_token" )]
        public string IdToken { get; set; }

        /// <summary>
        /// Per OAuth2, expires_in is a lifetime in seconds, not an absolute time.
        /// </summary>
        [JsonProperty( "expires_in" )]
        public int Expiration { get; set; }

        [JsonProperty( "token_type" )]
        public string TokenType { get; set; }

        [JsonProperty( "scope" )]
        public string Scope { get; set; }
    }
}
