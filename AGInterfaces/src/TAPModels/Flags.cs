/*
 * Reads the "boundaries" array into a list of Boundary items.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace AGInterfaces.TAPModels
{
    public class Flags
    {
        [JsonProperty("boundaries")]
        public List<Boundary> flagsList { get; set; }
    }
}
