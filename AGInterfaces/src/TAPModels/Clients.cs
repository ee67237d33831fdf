/*
 * Wraps the "result" array of a listing as Client items.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace AGInterfaces.TAPModels
{
    public class Clients
    {
        [JsonProperty("result")]
        public List<Client> Result { get; set; }
    }
}
