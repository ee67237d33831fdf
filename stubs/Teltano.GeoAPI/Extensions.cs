// Stand-in for Teltano.GeoAPI's extension classes: attribute lists of features, and featureset
// helpers (NetTopologySuite conversion, merging, triangulation, multipolygon fields, elevation).
using System.Collections.Generic;
using System.Linq;
using NetTopologySuite.Geometries;
using NetTopologySuite.Triangulate.Polygon;
using Teltano.FieldData;
using TPoint = Teltano.FieldData.Point;

namespace Teltano.GeoAPI
{
    public static class AttributeExtensions
    {
        public static List<string> GetAttributesNames(this List<Attribute> atts)
        {
            return atts?.Select(a => a.Name).ToList() ?? new List<string>();
        }

        public static List<string> GetAttributesNames(Feature f)
        {
            return f?.Attributes.GetAttributesNames() ?? new List<string>();
        }

        // Gives every feature the same attribute names in the same order (first seen first);
        // missing ones get a null value.
        public static void AddMissingFields(this List<Feature> features)
        {
            var names = features.SelectMany(f => f.Attributes.GetAttributesNames()).Distinct().ToList();
            foreach (var f in features)
            {
                var old = f.Attributes ?? new List<Attribute>();
                f.Attributes = names.Select(n => old.FirstOrDefault(a => a.Name == n) ?? new Attribute(n, null)).ToList();
            }
        }
    }

    public static class FeaturesetExtensions
    {
        public static List<Coordinate> ToCoordinateList_NTS(this List<TPoint> pts)
        {
            return (pts ?? new List<TPoint>()).Where(p => p != null).Select(Nts.Coord).ToList();
        }

        // Each [x, y, (z)] list as a coordinate.
        public static List<Coordinate> ToCoordinateList_NTS(this List<List<double>> pts)
        {
            return (pts ?? new List<List<double>>()).Where(p => p?.Count >= 2).Select(p => p.Count > 2 ? new CoordinateZ(p[0], p[1], p[2]) : new Coordinate(p[0], p[1])).ToList();
        }

        public static Feature To_Teltano_Feature(this NetTopologySuite.Features.Feature f)
        {
            var feat = Nts.FromGeometry(f.Geometry);
            if (f.Attributes != null)
                feat.Attributes = f.Attributes.GetNames().Select(n => new Attribute(n, f.Attributes[n])).ToList();
            return feat;
        }

        // One set per geometry type, holding the features of all the sets of that type.
        public static List<Featureset> Merge(this List<Featureset> l)
        {
            return l.Where(f => f != null).GroupBy(f => f.GeometryType).Select(g =>
            {
                var fs = new Featureset(g.Key) { EPSG = g.First().EPSG, CoordinateType = g.First().CoordinateType };
                fs.Features.AddRange(g.SelectMany(x => x.Features));
                return fs;
            }).ToList();
        }

        // Every polygon split into triangles (each with the polygon's attributes).
        public static Featureset TriangulateBoundary(this Featureset fs)
        {
            var res = new Featureset(GeometryType.Polygon) { EPSG = fs.EPSG, CoordinateType = fs.CoordinateType };
            foreach (var f in fs.Features)
            {
                var g = f.ToGeometry();
                if (!(g is NetTopologySuite.Geometries.Polygon) && !(g is NetTopologySuite.Geometries.MultiPolygon)) continue;
                var tris = ConstrainedDelaunayTriangulator.Triangulate(g.Buffer(0));
                for (int i = 0; i < tris.NumGeometries; i++)
                {
                    var t = Nts.FromPolygon((NetTopologySuite.Geometries.Polygon)tris.GetGeometryN(i));
                    t.Attributes = f.Attributes.ToList();
                    res.AddFeature(t);
                }
            }
            return res;
        }

        // A polygon set as a field: outer rings become external boundaries, inner rings internal
        // ones; client, farm and field names come from the first feature's attributes.
        public static Field CreateMultiPolygonField(this Featureset fs)
        {
            string A(string n) => fs.Features.FirstOrDefault()?.GetAttribute(n)?.Value?.ToString();
            var field = new Field { ClientName = A("CLIENT"), FarmName = A("FARM"), FieldName = A("FIELD") };
            var polys = fs.Features.SelectMany(f => f is MultiPolygon m ? m.Polygons.Select(p => (p, f)) : f is Polygon p1 ? new[] { (p1, f) } : new (Polygon, Feature)[0]);
            foreach (var (p, f) in polys)
            {
                double? rate = double.TryParse(f.GetAttribute("RATE")?.Value?.ToString(), out double r) ? r : (double?)null;
                string name = f.GetAttribute("NAME")?.Value?.ToString();
                field.Boundaries.Add(new Boundary { Points = p.OuterRing, Area = PointExtension.Area(p.OuterRing), Name = name, Type = Boundary.BoundaryType.External, Rate = rate });
                foreach (var ring in p.InnerRings ?? new List<Ring>())
                    field.Boundaries.Add(new Boundary { Points = ring.Points, Area = PointExtension.Area(ring.Points), Name = name, Type = Boundary.BoundaryType.Internal });
            }
            return field;
        }

        // Point sets with heights get an ELEVATION attribute (the Z, or 0) on every feature.
        public static void AddElevationAtt(this Featureset fs)
        {
            var pts = fs.Features.OfType<Point>().ToList();
            if (!pts.Any(p => p.point?.Z != null) || pts.Any(p => p.GetAttribute("ELEVATION") != null)) return;
            foreach (var p in pts) p.Attributes.Add(new Attribute("ELEVATION", p.point?.Z ?? 0d));
        }
    }
}
