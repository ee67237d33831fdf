// Stand-in for the Teltano.FieldData field model: a field with its boundaries, headlands, guidance
// lines and flags, plane geometry helpers, and the export of a field to featuresets.
using System;
using System.Collections.Generic;
using System.Linq;
using Teltano.GeoAPI;

namespace Teltano.FieldData
{
    public class Boundary
    {
        public enum BoundaryType { External = 0, OuterBoundary = External, Internal = 1 }

        public List<Point> Points { get; set; } = new List<Point>();
        public double Area { get; set; }
        public string Name { get; set; }
        public BoundaryType Type { get; set; }
        public bool Passable { get; set; }
        public double? Rate { get; set; }
    }

    public class Headland
    {
        public List<Point> Points { get; set; } = new List<Point>();
        public string Name { get; set; }
        public Boundary.BoundaryType Type { get; set; }
        public double? Rate { get; set; }
    }

    public class ABLine
    {
        public Point A { get; set; }
        public Point B { get; set; }
        public double Length { get; set; }
        public string Name { get; set; }
        public double Heading { get; set; }
    }

    public class ABCurve
    {
        public List<Point> Points { get; set; } = new List<Point>();
        public double Length { get; set; }
        public string Name { get; set; }
        public double Heading { get; set; }
    }

    public class AdaptiveCurve
    {
        public List<Point> Points { get; set; } = new List<Point>();
        public double Length { get; set; }
        public string Name { get; set; }
        public string Group { get; set; }
    }

    public class Flag
    {
        public Point Point { get; set; }
        public string Name { get; set; }
    }

    public static class PointExtension
    {
        // Plane area of the ring (shoelace), in the square units of the coordinates.
        public static double Area(List<Point> pts)
        {
            double s = 0;
            for (int i = 0; pts != null && i < pts.Count; i++)
            {
                var a = pts[i];
                var b = pts[(i + 1) % pts.Count];
                s += a.X * b.Y - b.X * a.Y;
            }
            return Math.Abs(s) / 2;
        }

        // Direction of a->b in degrees clockwise from north (+Y), 0 to 360.
        public static double Heading(Point a, Point b)
        {
            if (a == null || b == null) return 0;
            double h = Math.Atan2(b.X - a.X, b.Y - a.Y) * 180 / Math.PI;
            return h < 0 ? h + 360 : h;
        }

        public static double Length(List<Point> pts)
        {
            double s = 0;
            for (int i = 1; pts != null && i < pts.Count; i++) s += pts[i - 1].Distance(pts[i]);
            return s;
        }
    }

    public static class SpatialValueExtensions
    {
        // Consecutive values of the same product at the same position become one; meter values
        // of the later ones are added when their key is not there yet.
        public static SpatialValue[] MergeIdenticalPoints(this SpatialValue[] a)
        {
            var res = new List<SpatialValue>();
            foreach (var v in a ?? new SpatialValue[0])
            {
                var last = res.LastOrDefault();
                if (last != null && last.latitude == v.latitude && last.longitude == v.longitude && last.productId == v.productId)
                {
                    if (last.atts == null) last.atts = new List<MeterValue>();
                    foreach (var m in v.atts ?? new List<MeterValue>())
                        if (!last.atts.Any(x => x.key == m.key)) last.atts.Add(m);
                    if (!last.elevation.HasValue) last.elevation = v.elevation;
                }
                else
                    res.Add(v);
            }
            return res.ToArray();
        }
    }

    public static class AdaptiveCurveExtension
    {
        // Group of the adaptive curve called name in the given field: from the field's curves when
        // it is there, else the number the name ends with; two digits, "00" when neither is found.
        public static (bool, string) ExtractAdaptiveGroupNumber(this List<Field> fields, string client, string farm, string field, string name)
        {
            var curve = fields?.Where(f => f.ClientName == client && f.FarmName == farm && f.FieldName == field)
                .SelectMany(f => f.Adaptives ?? new List<AdaptiveCurve>()).FirstOrDefault(c => c.Name == name);
            string digits = curve?.Group;
            if (string.IsNullOrEmpty(digits))
                digits = new string((name ?? "").Reverse().TakeWhile(char.IsDigit).Reverse().ToArray());
            if (int.TryParse(digits, out int n) && n >= 0)
                return (true, (n % 100).ToString("00"));
            return (false, "00");
        }
    }

    public class Field
    {
        public string ClientName { get; set; }
        public string FarmName { get; set; }
        public string FieldName { get; set; }
        public List<ABCurve> ABCurves { get; set; } = new List<ABCurve>();
        public List<ABLine> ABLines { get; set; } = new List<ABLine>();
        public List<AdaptiveCurve> Adaptives { get; set; } = new List<AdaptiveCurve>();
        public List<Boundary> Boundaries { get; set; } = new List<Boundary>();
        public List<Headland> Headlands { get; set; } = new List<Headland>();
        public List<Flag> Flags { get; set; } = new List<Flag>();

        // (external boundaries, internal boundaries, outer headlands, inner headlands, adaptive
        // curves one set per group, AB curves, AB lines, flags) in EPSG_OUT; null where empty.
        // Attributes CLIENT, FARM, FIELD, NAME always, the others when includeAttributes.
        // topcon is accepted for the Topcon layout, which needs nothing different here.
        public (Featureset, Featureset, Featureset, Featureset, List<Featureset>, Featureset, Featureset, Featureset) ToFeatureset(int EPSG_IN, int EPSG_OUT, bool includeAttributes = true, bool topcon = false)
        {
            Point P(Point p) => CS_Convertion.Reproject(p, EPSG_IN, EPSG_OUT);
            List<Point> L(List<Point> l) => (l ?? new List<Point>()).Where(p => p != null).Select(P).ToList();
            List<GeoAPI.Attribute> Atts(string name, params (string, object)[] more)
            {
                var l = new List<GeoAPI.Attribute> { new GeoAPI.Attribute("CLIENT", ClientName), new GeoAPI.Attribute("FARM", FarmName), new GeoAPI.Attribute("FIELD", FieldName), new GeoAPI.Attribute("NAME", name) };
                if (includeAttributes) l.AddRange(more.Select(m => new GeoAPI.Attribute(m.Item1, m.Item2)));
                return l;
            }
            Featureset Set(GeometryType t, IEnumerable<GeoAPI.Feature> feats)
            {
                var fs = new Featureset(t) { EPSG = EPSG_OUT };
                fs.Features.AddRange(feats);
                return fs.Features.Count > 0 ? fs : null;
            }
            GeoAPI.Polygon Poly(List<Point> pts, List<GeoAPI.Attribute> atts) => new GeoAPI.Polygon { OuterRing = L(pts), Attributes = atts };

            var bex = Set(GeometryType.Polygon, Boundaries.Where(b => b.Type == Boundary.BoundaryType.External)
                .Select(b => Poly(b.Points, Atts(b.Name, ("TYPE", "BEX"), ("AREA", b.Area), ("RATE", b.Rate)))));
            var bin = Set(GeometryType.Polygon, Boundaries.Where(b => b.Type == Boundary.BoundaryType.Internal)
                .Select(b => Poly(b.Points, Atts(b.Name, ("TYPE", "BIN"), ("AREA", b.Area), ("RATE", b.Rate), ("PASSABLE", b.Passable)))));
            var hex = Set(GeometryType.Polygon, Headlands.Where(h => h.Type == Boundary.BoundaryType.External)
                .Select(h => Poly(h.Points, Atts(h.Name, ("TYPE", "HBE"), ("RATE", h.Rate)))));
            var hin = Set(GeometryType.Polygon, Headlands.Where(h => h.Type == Boundary.BoundaryType.Internal)
                .Select(h => Poly(h.Points, Atts(h.Name, ("TYPE", "HBI"), ("RATE", h.Rate)))));
            var meds = Adaptives.GroupBy(a => a.Group ?? "").OrderBy(g => g.Key)
                .Select(g => Set(GeometryType.Line, g.Select(a => new GeoAPI.Line { Points = L(a.Points), Attributes = Atts(a.Name, ("TYPE", "ADA"), ("LENGTH", a.Length), ("GROUP", a.Group)) })))
                .Where(s => s != null).ToList();
            var cab = Set(GeometryType.Line, ABCurves.Select(c => new GeoAPI.Line { Points = L(c.Points), Attributes = Atts(c.Name, ("TYPE", "CAB"), ("LENGTH", c.Length), ("HEADING", c.Heading)) }));
            var lab = Set(GeometryType.Line, ABLines.Select(l => new GeoAPI.Line { Points = L(new List<Point> { l.A, l.B }), Attributes = Atts(l.Name, ("TYPE", "LAB"), ("LENGTH", l.Length), ("HEADING", l.Heading)) }));
            var flg = Set(GeometryType.Point, Flags.Where(f => f.Point != null).Select(f => new GeoAPI.Point { point = P(f.Point), Attributes = Atts(f.Name, ("TYPE", "FLG")) }));
            return (bex, bin, hex, hin, meds.Count > 0 ? meds : null, cab, lab, flg);
        }

        // As above, but with subtractInternals the first set holds multipolygons: each external
        // boundary less the internal ones, RATE = its own rate or the given one. With addInternals
        // the internal boundaries are added as multipolygons of RATE 0; splitParts writes each
        // part of a multipolygon as its own feature.
        public (Featureset, Featureset, Featureset, Featureset, List<Featureset>, Featureset, Featureset, Featureset) ToFeatureset(bool subtractInternals, bool addInternals, bool splitParts, double? rate, bool topcon, int EPSG_IN, int EPSG_OUT, bool includeAttributes = true)
        {
            var r = ToFeatureset(EPSG_IN, EPSG_OUT, includeAttributes, topcon);
            if (!subtractInternals) return r;
            var inner = r.Item2?.Features.Select(f => f.ToGeometry()).ToList() ?? new List<NetTopologySuite.Geometries.Geometry>();
            var holes = inner.Count > 0 ? NetTopologySuite.Operation.Union.UnaryUnionOp.Union(inner) : null;
            var multi = new Featureset(GeometryType.MultiPolygon) { EPSG = EPSG_OUT };
            void Add(NetTopologySuite.Geometries.Geometry g, List<GeoAPI.Attribute> atts, object rt)
            {
                atts = atts.Where(a => a.Name != "RATE").Append(new GeoAPI.Attribute("RATE", rt)).ToList();
                var polys = Enumerable.Range(0, g.NumGeometries).Select(i => g.GetGeometryN(i)).OfType<NetTopologySuite.Geometries.Polygon>().Where(p => !p.IsEmpty).Select(Nts.FromPolygon).ToList();
                if (splitParts)
                    multi.Features.AddRange(polys.Select(p => new GeoAPI.MultiPolygon { Polygons = new List<GeoAPI.Polygon> { p }, Attributes = atts.ToList() }));
                else if (polys.Count > 0)
                    multi.Features.Add(new GeoAPI.MultiPolygon { Polygons = polys, Attributes = atts });
            }
            foreach (var f in r.Item1?.Features ?? new List<GeoAPI.Feature>())
            {
                var g = f.ToGeometry().Buffer(0);
                if (holes != null) g = g.Difference(holes.Buffer(0));
                Add(g, f.Attributes, f.GetAttribute("RATE")?.Value ?? rate);
            }
            if (addInternals && holes != null) Add(holes.Buffer(0), r.Item2.Features[0].Attributes, 0d);
            return (multi.Features.Count > 0 ? multi : null, r.Item2, r.Item3, r.Item4, r.Item5, r.Item6, r.Item7, r.Item8);
        }
    }
}
