// Stand-in for Teltano.GeoAPI.Featureset: a typed list of features with its EPSG code; reprojects
// through ProjNET (CS_Convertion), turns logged points into coverage strips or lines, and hands
// its features to NetTopologySuite.
using System;
using System.Collections.Generic;
using System.Linq;
using TPoint = Teltano.FieldData.Point;
using NtsFeature = NetTopologySuite.Features.Feature;

namespace Teltano.GeoAPI
{
    public class Featureset
    {
        public enum Coordinate_Type { Proj, XYM, XYZ }

        public List<Feature> Features { get; set; } = new List<Feature>();
        public int EPSG { get; set; }
        public GeometryType GeometryType { get; set; }
        public Coordinate_Type CoordinateType { get; set; }

        public Featureset(GeometryType t) { GeometryType = t; }

        public void AddFeature(Feature f) { Features.Add(f); }

        public dynamic GetFeature(int i) { return Features[i]; }

        // A new set of reprojected copies; EPSG, CoordinateType and GeometryType are left to the caller.
        public Featureset Reproject(int epsgIn, int epsgOut)
        {
            var fs = new Featureset(GeometryType.Unknown);
            foreach (var f in Features)
                fs.Features.Add(f.Map(p => CS_Convertion.Reproject(p, epsgIn, epsgOut)));
            return fs;
        }

        public List<NtsFeature> To_NTS_Featureset()
        {
            return Features.Select(f => (NtsFeature)f.ToNts()).ToList();
        }

        // Runs of consecutive points no farther apart than distLiga (metres), each as its own
        // list of point features; metric copies are used when the set is in EPSG 4326.
        private List<List<(Point feat, TPoint m)>> Runs(double distLiga, out int utm)
        {
            var pts = Features.OfType<Point>().Where(p => p.point != null).ToList();
            utm = EPSG == 4326 && pts.Count > 0 ? CS_Convertion.UtmEpsg(pts[0].point.Y, pts[0].point.X) : 0;
            var runs = new List<List<(Point, TPoint)>>();
            List<(Point, TPoint)> run = null;
            foreach (var p in pts)
            {
                var m = utm != 0 ? CS_Convertion.Reproject(p.point, 4326, utm) : p.point;
                if (run == null || run[run.Count - 1].Item2.Distance(m) > distLiga)
                    runs.Add(run = new List<(Point, TPoint)>());
                run.Add((p, m));
            }
            return runs;
        }

        // Each pair of neighbouring points in a run gives a rectangle of the given width centred on
        // the segment, carrying the attributes of its first point.
        public Featureset Points2Coverage(double width, double distLiga)
        {
            var fs = new Featureset(GeometryType.Polygon) { EPSG = EPSG, CoordinateType = Coordinate_Type.Proj };
            foreach (var run in Runs(distLiga, out int utm))
            {
                for (int i = 0; i + 1 < run.Count; i++)
                {
                    var a = run[i].m;
                    var b = run[i + 1].m;
                    double len = a.Distance(b);
                    if (len == 0) continue;
                    double nx = -(b.Y - a.Y) / len * width / 2, ny = (b.X - a.X) / len * width / 2;
                    var ring = new List<TPoint>
                    {
                        new TPoint(a.X + nx, a.Y + ny), new TPoint(b.X + nx, b.Y + ny),
                        new TPoint(b.X - nx, b.Y - ny), new TPoint(a.X - nx, a.Y - ny),
                        new TPoint(a.X + nx, a.Y + ny)
                    };
                    if (utm != 0) ring = ring.Select(p => CS_Convertion.Reproject(p, utm, 4326)).ToList();
                    fs.AddFeature(new Polygon { OuterRing = ring, Attributes = run[i].feat.Attributes.ToList() });
                }
            }
            return fs;
        }

        // Each run of two or more points becomes a line carrying the attributes of its first point.
        public Featureset Points2Line(double distLiga)
        {
            var fs = new Featureset(GeometryType.Line) { EPSG = EPSG, CoordinateType = CoordinateType };
            foreach (var run in Runs(distLiga, out _).Where(r => r.Count > 1))
                fs.AddFeature(new Line { Points = run.Select(r => r.feat.point).ToList(), Attributes = run[0].feat.Attributes.ToList() });
            return fs;
        }
    }
}
