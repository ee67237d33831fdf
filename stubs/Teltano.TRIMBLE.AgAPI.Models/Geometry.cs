// Stand-in for the GeoJSON-style geometry of the Trimble Ag Software REST API models.
// Reading JSON into a Geometry gives the subclass its "type" names (Point, LineString, Polygon,
// MultiPolygon); another type is kept as a plain Geometry with only its Type.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Teltano.TRIMBLE.AgAPI.Models
{
    [JsonConverter(typeof(GeometryConverter))]
    public class Geometry
    {
        public string Type { get; set; }
    }

    public class Point : Geometry
    {
        public List<double> Coordinates { get; set; }
    }

    public class LineString : Geometry
    {
        public List<List<double>> Coordinates { get; set; }
    }

    public class Polygon : Geometry
    {
        public List<List<List<double>>> Coordinates { get; set; }
    }

    public class MultiPolygon : Geometry
    {
        public List<List<List<List<double>>>> Coordinates { get; set; }
    }

    internal class GeometryConverter : JsonConverter
    {
        public override bool CanWrite => false;

        public override bool CanConvert(Type objectType)
        {
            return typeof(Geometry).IsAssignableFrom(objectType);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
            {
                return null;
            }
            JObject json = JObject.Load(reader);
            Geometry geometry;
            switch (json.GetValue("type", StringComparison.OrdinalIgnoreCase)?.ToString())
            {
                case "Point": geometry = new Point(); break;
                case "LineString": geometry = new LineString(); break;
                case "Polygon": geometry = new Polygon(); break;
                case "MultiPolygon": geometry = new MultiPolygon(); break;
                default: geometry = new Geometry(); break;
            }
            serializer.Populate(json.CreateReader(), geometry);
            return geometry;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }
}
