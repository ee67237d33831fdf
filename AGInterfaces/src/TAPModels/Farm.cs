/*
 * Farm record: the id comes from farmId, then the creation time, and the fields nested as a list.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace AGInterfaces.TAPModels
{
    public class Farm
    {
        [JsonProperty("farmId")]
        public string Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("createdAt")]
        public DateTime CreatedAt { get; set; }

        [JsonProperty("fields")]
        public List<Field> Fields { get; set; }
    }
}
