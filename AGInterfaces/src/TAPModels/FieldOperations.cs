/*
 * Wraps the "result" array as FieldOperation items.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace AGInterfaces.TAPModels
{
    public class FieldOperations
    {
        [JsonProperty("result")]
        public List<FieldOperation> Result { get; set; }
    }
}
