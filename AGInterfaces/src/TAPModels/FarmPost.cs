/*
 * JSON body with a name and the owning clientId.
 */
using Newtonsoft.Json;

namespace AGInterfaces.TAPModels
{
    internal class FarmPost
    {
        [JsonProperty("name")]
        public string name { get; set; }

        [JsonProperty("clientId")]
        public string clientId { get; set; }
    }
}
