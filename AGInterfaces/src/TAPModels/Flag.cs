/*
 * Maps an id read from boundaryId, and a name.
 */
using Newtonsoft.Json;

namespace AGInterfaces.TAPModels
{
    public class Flag
    {
        [JsonProperty("boundaryId")]
        public string Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }
    }
}
