/*
 * Wayline record: waylineId and waylinetype map to Id and GuidanceType, next to the name and
 * creation time.
 */
using Newtonsoft.Json;
using System;

namespace AGInterfaces.TAPModels
{
    public class GuidanceLine
    {
        [JsonProperty("waylineId")]
        public string Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("createdAt")]
        public DateTime CreatedAt { get; set; }

        [JsonProperty("waylinetype")]
        public string GuidanceType { get; set; }
    }
}
