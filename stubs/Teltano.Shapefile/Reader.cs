// Stand-in for Teltano.Shapefile.Reader: reads a .shp/.dbf pair through
// NetTopologySuite.IO.Esri.Shapefile into one Teltano.GeoAPI featureset, reprojected by ProjNET.
using System;
using System.Collections.Generic;
using System.Linq;
using NetTopologySuite.Geometries;
using NetTopologySuite.Geometries.Utilities;
using NetTopologySuite.IO.Esri;
using NetTopologySuite.IO.Esri.Shapefiles.Readers;
using Teltano.GeoAPI;
using GFeature = Teltano.GeoAPI.Feature;
using Attribute = Teltano.GeoAPI.Attribute;
using GPolygon = Teltano.GeoAPI.Polygon;
using GMultiPolygon = Teltano.GeoAPI.MultiPolygon;

namespace Teltano.Shapefile
{
    public static class Reader
    {
        public static Featureset ReadSHP(string file, bool atts, bool cvtInnerRingsRate, int epsgIn, int epsgOut)
        {
            return Read(file, atts, cvtInnerRingsRate, epsgIn, epsgOut, true);
        }

        public static Featureset ReadSHPNoAutoFix(string file, bool atts, bool cvtInnerRingsRate, int epsgIn, int epsgOut)
        {
            return Read(file, atts, cvtInnerRingsRate, epsgIn, epsgOut, false);
        }

        public static Featureset ReadSHP(string file, int epsgIn, int epsgOut)
        {
            return Read(file, true, false, epsgIn, epsgOut, true);
        }

        // X (longitude) and Y (latitude) of the first vertex; empty when the file has none or is
        // not a shapefile.
        public static List<double> ReadSHPFirstCoordinate(string file)
        {
            try
            {
                return FirstCoordinate(file);
            }
            catch (Exception)
            {
                return new List<double>();
            }
        }

        private static List<double> FirstCoordinate(string file)
        {
            using (var r = NetTopologySuite.IO.Esri.Shapefile.OpenRead(file, new ShapefileReaderOptions { GeometryBuilderMode = GeometryBuilderMode.IgnoreInvalidShapes }))
            {
                while (r.Read(out bool deleted))
                {
                    var c = r.Geometry?.Coordinate;
                    if (!deleted && c != null) return new List<double> { c.X, c.Y };
                }
            }
            return new List<double>();
        }

        // A file that is not a shapefile gives null.
        private static Featureset Read(string file, bool atts, bool cvtInnerRingsRate, int epsgIn, int epsgOut, bool fix)
        {
            try
            {
                return ReadFile(file, atts, cvtInnerRingsRate, epsgIn, epsgOut, fix);
            }
            catch (Exception)
            {
                return null;
            }
        }

        // fix: invalid shapes are rebuilt (ring order, then GeometryFixer); otherwise they are
        // read as they are. cvtInnerRingsRate: each hole also becomes a polygon of its own,
        // with the parent's attributes and its RATE attributes set to 0.
        private static Featureset ReadFile(string file, bool atts, bool cvtInnerRingsRate, int epsgIn, int epsgOut, bool fix)
        {
            var shapeType = NetTopologySuite.IO.Esri.Shapefile.GetShapeType(file).ToString();
            var options = new ShapefileReaderOptions { GeometryBuilderMode = fix ? GeometryBuilderMode.FixInvalidShapes : GeometryBuilderMode.IgnoreInvalidShapes };
            var feats = new List<GFeature>();
            var asRead = fix ? NetTopologySuite.IO.Esri.Shapefile.ReadAllFeatures(file, new ShapefileReaderOptions { GeometryBuilderMode = GeometryBuilderMode.IgnoreInvalidShapes }).ToArray() : null;
            int n = 0;
            foreach (var nf in NetTopologySuite.IO.Esri.Shapefile.ReadAllFeatures(file, options))
            {
                var g = nf.Geometry;
                // Rings that give no polygon in ring order (a self-crossing ring) are fixed as read.
                if (fix && g != null && g.IsEmpty) g = asRead[n].Geometry;
                n++;
                if (g == null || g.IsEmpty) continue;
                if (fix && !g.IsValid) g = GeometryFixer.Fix(g);
                var list = new List<Attribute>();
                if (atts && nf.Attributes != null)
                    list = nf.Attributes.GetNames().Select(n => new Attribute(n, nf.Attributes[n])).ToList();
                var parts = Enumerable.Range(0, g.NumGeometries).Select(g.GetGeometryN).Where(x => !x.IsEmpty).Select(Nts.FromGeometry).ToList();
                var polys = parts.OfType<GPolygon>().ToList();
                if (g is NetTopologySuite.Geometries.MultiPolygon && polys.Count > 1)
                    feats.Add(new GMultiPolygon { Polygons = polys, Attributes = list });
                else
                    foreach (var f in parts) { f.Attributes = list.ToList(); feats.Add(f); }
                if (cvtInnerRingsRate)
                    foreach (var ring in polys.SelectMany(p => p.InnerRings))
                        feats.Add(new GPolygon
                        {
                            OuterRing = ring.Points.ToList(),
                            Attributes = list.Select(x => x.Name.IndexOf("RATE", StringComparison.OrdinalIgnoreCase) >= 0 ? new Attribute(x.Name, 0d) : x).ToList()
                        });
            }
            GeometryType type = GeometryType.Unknown;
            if (feats.Any(f => f is GMultiPolygon))
            {
                type = GeometryType.MultiPolygon;
                feats = feats.Select(f => f is GPolygon p ? new GMultiPolygon { Polygons = new List<GPolygon> { p }, Attributes = p.Attributes } : f).ToList();
            }
            else if (feats.Count > 0)
                type = feats[0] is Teltano.GeoAPI.Point ? GeometryType.Point : feats[0] is Line ? GeometryType.Line : GeometryType.Polygon;
            var fs = new Featureset(type) { Features = feats, EPSG = epsgIn };
            if (epsgIn != epsgOut) fs = fs.Reproject(epsgIn, epsgOut);
            fs.EPSG = epsgOut;
            fs.GeometryType = type;
            fs.CoordinateType = shapeType.Contains("Z") ? Featureset.Coordinate_Type.XYZ : shapeType.EndsWith("M") ? Featureset.Coordinate_Type.XYM : Featureset.Coordinate_Type.Proj;
            return fs;
        }
    }
}
