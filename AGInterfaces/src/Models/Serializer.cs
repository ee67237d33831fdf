/*
 * Wraps Newtonsoft.Json, turning any object into a JSON string and back with default settings.
 */
using Newtonsoft.Json;

namespace AGInterfaces.Models
{
    public class Serializer
    {
        public string Serialize<T>(T @object) 
        {
            return JsonConvert.SerializeObject(@object);
        }

        public T Deserialize<T>(string @object)
        {
            return JsonConvert.DeserializeObject<T>(@object);
        }
    }
}
