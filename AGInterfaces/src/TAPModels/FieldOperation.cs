/*
 * Task record: the JSON taskId and type map to Id and OperationType, next to the name and creation
 * time.
 */
using Newtonsoft.Json;
using System;

namespace AGInterfaces.TAPModels
{
    public class FieldOperation
    {
        [JsonProperty("taskId")]
        public string Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("type")]
        public string OperationType { get; set; }

        [JsonProperty("createdAt")]
        public DateTime CreatedAt { get; set; }
    }
}
