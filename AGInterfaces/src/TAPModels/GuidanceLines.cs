/*
 * Wraps the "result" array as GuidanceLine items.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace AGInterfaces.TAPModels
{
    public class GuidanceLines
    {
        [JsonProperty("result")]
        public List<GuidanceLine> Result { get; set; }
    }
}
