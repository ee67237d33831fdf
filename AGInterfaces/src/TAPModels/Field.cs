/*
 * Field record that nests its own children: tasks become FieldOperation items, waylines become
 * GuidanceLine items, and boundaries map directly. Lists absent from the JSON stay null.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace AGInterfaces.TAPModels
{
    public class Field
    {
        [JsonProperty("fieldId")]
        public string Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("createdAt")]
        public DateTime CreatedAt { get; set; }

        [JsonProperty("tasks")]
        public List<FieldOperation> Tasks { get; set; }

        [JsonProperty("boundaries")]
        public List<Boundary> Boundaries { get; set; }

        [JsonProperty("waylines")]
        public List<GuidanceLine> GuidanceLines { get; set; }
    }
}
