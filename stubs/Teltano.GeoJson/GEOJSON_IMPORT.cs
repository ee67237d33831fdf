// Stand-in for Teltano.GeoJson.GEOJSON_IMPORT: GeoJSON text (a FeatureCollection, a Feature or a
// bare geometry, in EPSG 4326) read by NetTopologySuite.IO.GeoJSON into Teltano.GeoAPI featuresets.
// The licence key handed in is ignored: it unlocks nothing here.
using System.Collections.Generic;
using System.Linq;
using NetTopologySuite.Features;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO;
using Newtonsoft.Json.Linq;
using Teltano.GeoAPI;
using GeometryType = Teltano.GeoAPI.GeometryType;

namespace Teltano.GeoJson
{
    public class GEOJSON_IMPORT
    {
        public enum OutputFormat { Featureset }

        // Only featuresets are made; the key and the layer name change nothing here.
        public GEOJSON_IMPORT(string secret, object arg, OutputFormat format, string layerName)
        {
        }

        // One featureset per geometry type found (points, lines, polygons, multipolygons), in the
        // order first met; multi-points and multi-lines give one feature per part.
        public dynamic GeoJson_Converter(string json)
        {
            var reader = new GeoJsonReader();
            var feats = new List<IFeature>();
            string type = (string)JObject.Parse(json)["type"];
            if (type == "FeatureCollection") feats.AddRange(reader.Read<FeatureCollection>(json));
            else if (type == "Feature") feats.Add(reader.Read<NetTopologySuite.Features.Feature>(json));
            else feats.Add(new NetTopologySuite.Features.Feature(reader.Read<Geometry>(json), new AttributesTable()));

            var sets = new List<Featureset>();
            foreach (var nf in feats.Where(f => f?.Geometry != null && !f.Geometry.IsEmpty))
            {
                var g = nf.Geometry;
                var parts = g is NetTopologySuite.Geometries.MultiPolygon || g is NetTopologySuite.Geometries.Polygon ? new[] { g }
                    : Enumerable.Range(0, g.NumGeometries).Select(g.GetGeometryN).ToArray();
                foreach (var part in parts.Where(p => !p.IsEmpty))
                {
                    var f = new NetTopologySuite.Features.Feature(part, nf.Attributes ?? new AttributesTable()).To_Teltano_Feature();
                    // Whole numbers come as Int64; the callers read numbers as double.
                    f.Attributes = f.Attributes.Select(a => a.Value is long n ? new Teltano.GeoAPI.Attribute(a.Name, (double)n) : a).ToList();
                    var gt = f is Teltano.GeoAPI.Point ? GeometryType.Point : f is Line ? GeometryType.Line
                        : f is Teltano.GeoAPI.Polygon ? GeometryType.Polygon : f is Teltano.GeoAPI.MultiPolygon ? GeometryType.MultiPolygon : GeometryType.Unknown;
                    if (gt == GeometryType.Unknown) continue;
                    var fs = sets.FirstOrDefault(s => s.GeometryType == gt);
                    if (fs == null) sets.Add(fs = new Featureset(gt) { EPSG = 4326, CoordinateType = Featureset.Coordinate_Type.Proj });
                    if (part.Coordinates.Any(c => !double.IsNaN(c.Z))) fs.CoordinateType = Featureset.Coordinate_Type.XYZ;
                    fs.AddFeature(f);
                }
            }
            return sets;
        }
    }
}
