/*
 * JSON body with name, farmId and a numeric area; an area left unset is sent as 0.
 */
using Newtonsoft.Json;

namespace AGInterfaces.TAPModels
{
    internal class FieldPost
    {
        [JsonProperty("name")]
        public string name { get; set; }

        [JsonProperty("farmId")]
        public string farmId { get; set; }

        [JsonProperty("area")]
        public double area { get; set; }
    }
}
