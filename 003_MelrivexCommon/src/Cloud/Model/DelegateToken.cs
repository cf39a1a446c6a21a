/*
 * Newtonsoft model of a token reply, mapping "token_type", "expires_in" (an integer) and
 * "id_token".
 */
using Newtonsoft.Json;

namespace Melrivex.Common.Cloud.Model
{
    public class DelegateToken
    {
        [JsonProperty("token_type")]
        public string TokenType { get; set; }

        [JsonProperty("expires_in")]
        public int ExpiresIn { get; set; }

        [JsonProperty("id_token")]
        public string IdToken { get; set; }
    }
}
