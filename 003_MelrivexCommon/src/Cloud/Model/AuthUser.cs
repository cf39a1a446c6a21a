/*
 * Newtonsoft model mapping the JSON keys "username" and "name" to properties.
 */
using Newtonsoft.Json;

namespace Melrivex.Common.Cloud.Model
{
    public class AuthUser
    {
        [JsonProperty("username")]
        public string UserName { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }
    }
}
