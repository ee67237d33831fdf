// Internal helpers of this stand-in: copies of Teltano.GeoAPI features with mapped points, and
// conversion to and from NetTopologySuite geometries.
using System;
using System.Collections.Generic;
using System.Linq;
using NetTopologySuite.Features;
using NetTopologySuite.Geometries;
using TPoint = Teltano.FieldData.Point;

namespace Teltano.GeoAPI
{
    internal static class Nts
    {
        internal static readonly GeometryFactory Factory = new GeometryFactory();

        internal static Feature Map(this Feature f, Func<TPoint, TPoint> m)
        {
            List<TPoint> Pts(List<TPoint> l) => l?.Select(m).ToList();
            Polygon Pg(Polygon p) => new Polygon { OuterRing = Pts(p.OuterRing), InnerRings = p.InnerRings?.Select(r => new GeoAPI.Ring { Points = Pts(r.Points) }).ToList() };
            var atts = f.Attributes?.ToList();
            switch (f)
            {
                case Point p: return new Point { point = p.point == null ? null : m(p.point), Attributes = atts };
                case Line l: return new Line { Points = Pts(l.Points), Attributes = atts };
                case Polygon p: var c = Pg(p); c.Attributes = atts; return c;
                case MultiPolygon mp: return new MultiPolygon { Polygons = mp.Polygons?.Select(Pg).ToList(), Attributes = atts };
                default: return new Feature { Attributes = atts };
            }
        }

        internal static Coordinate Coord(TPoint p)
        {
            return p.Z.HasValue ? new CoordinateZ(p.X, p.Y, p.Z.Value) : new Coordinate(p.X, p.Y);
        }

        internal static TPoint Pt(Coordinate c)
        {
            return double.IsNaN(c.Z) ? new TPoint(c.X, c.Y) : new TPoint(c.X, c.Y, c.Z);
        }

        private static LinearRing Ring(List<TPoint> pts)
        {
            var c = pts.Select(Coord).ToList();
            if (c.Count > 0 && !c[0].Equals2D(c[c.Count - 1])) c.Add(c[0].Copy());
            while (c.Count > 0 && c.Count < 4) c.Add(c[0].Copy());
            return Factory.CreateLinearRing(c.ToArray());
        }

        internal static NetTopologySuite.Geometries.Polygon Poly(Polygon p)
        {
            return Factory.CreatePolygon(Ring(p.OuterRing), (p.InnerRings ?? new List<GeoAPI.Ring>()).Select(r => Ring(r.Points)).ToArray());
        }

        internal static Geometry ToGeometry(this Feature f)
        {
            switch (f)
            {
                case Point p: return Factory.CreatePoint(Coord(p.point));
                case Line l:
                    var c = l.Points.Select(Coord).ToList();
                    if (c.Count == 1) c.Add(c[0].Copy());
                    return Factory.CreateLineString(c.ToArray());
                case Polygon p: return Poly(p);
                case MultiPolygon mp: return Factory.CreateMultiPolygon(mp.Polygons.Select(Poly).ToArray());
                default: return Factory.CreateGeometryCollection();
            }
        }

        internal static Polygon FromPolygon(NetTopologySuite.Geometries.Polygon g)
        {
            return new Polygon
            {
                OuterRing = g.ExteriorRing.Coordinates.Select(Pt).ToList(),
                InnerRings = g.InteriorRings.Select(r => new GeoAPI.Ring { Points = r.Coordinates.Select(Pt).ToList() }).ToList()
            };
        }

        // One feature per geometry; the parts of a multi-line are joined into one line.
        internal static Feature FromGeometry(Geometry g)
        {
            switch (g)
            {
                case NetTopologySuite.Geometries.Point p: return new Point { point = Pt(p.Coordinate) };
                case LineString l: return new Line { Points = l.Coordinates.Select(Pt).ToList() };
                case MultiLineString ml: return new Line { Points = ml.Coordinates.Select(Pt).ToList() };
                case NetTopologySuite.Geometries.Polygon p: return FromPolygon(p);
                case NetTopologySuite.Geometries.MultiPolygon mp: return new MultiPolygon { Polygons = mp.Geometries.Cast<NetTopologySuite.Geometries.Polygon>().Select(FromPolygon).ToList() };
                case MultiPoint mpt: return new Point { point = Pt(mpt.Coordinate) };
                default: return new Feature();
            }
        }

        internal static IFeature ToNts(this Feature f)
        {
            var t = new AttributesTable();
            foreach (var a in f.Attributes ?? new List<Attribute>())
                if (!t.Exists(a.Name)) t.Add(a.Name, a.Value);
            return new NetTopologySuite.Features.Feature(f.ToGeometry(), t);
        }
    }
}
