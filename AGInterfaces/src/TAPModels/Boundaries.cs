/*
 * JSON wrapper whose "boundaries" array is read into a list of Boundary items.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace AGInterfaces.TAPModels
{
    public class Boundaries
    {
        [JsonProperty("boundaries")]
        public List<Boundary> boundaryList { get; set; }
    }
}
