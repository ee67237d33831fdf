/*
 * JSON body with a single name field.
 */
using Newtonsoft.Json;

namespace AGInterfaces.TAPModels
{
    internal class ClientPost
    {
        [JsonProperty("name")]
        public string name { get; set; }
    }
}
