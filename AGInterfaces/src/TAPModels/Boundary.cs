/*
 * Maps a boundary's JSON id and name; the id arrives as boundaryId.
 */
using Newtonsoft.Json;

namespace AGInterfaces.TAPModels
{
    public class Boundary
    {
        [JsonProperty("boundaryId")]
        public string Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }
    }
}
