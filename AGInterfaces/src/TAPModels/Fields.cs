/*
 * Wraps the "result" array as Field items.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace AGInterfaces.TAPModels
{
    public class Fields
    {
        [JsonProperty("result")]
        public List<Field> Result { get; set; }
    }
}
