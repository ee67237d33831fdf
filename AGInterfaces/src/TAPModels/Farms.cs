/*
 * Wraps the "result" array as Farm items.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace AGInterfaces.TAPModels
{
    public class Farms
    {
        [JsonProperty("result")]
        public List<Farm> Result { get; set; }
    }
}
