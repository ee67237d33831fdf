/*
 * Record read from JSON: the id arrives as customerId, and the farms come nested as a list.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace AGInterfaces.TAPModels
{
    public class Client
    {
        [JsonProperty("customerId")]
        public string Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("createdAt")]
        public DateTime CreatedAt { get; set; }

        [JsonProperty("farms")]
        public List<Farm> Farms { get; set; }
    }
}
