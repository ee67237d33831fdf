// Stand-in for AGE (AgEngine): the automatic choice of the UTM coordinate system for a position
// and the test whether an object lies in an allowed area, computed with NetTopologySuite.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using NetTopologySuite.Geometries;
using NetTopologySuite.Geometries.Utilities;

namespace AGE
{
    public static class COORDINATES
    {
        // EPSG code of the coordinate system last chosen by AGE_CSYS_AUTO.
        public static string AE_EPSG_CODE = "4326";
    }

    public static class AGENGINE
    {
        // The allowed areas the user has selected; none until some are selected.
        public static List<List<Teltano.FieldData.Point>> AGE_ALLOWED_LIMITS_SELECTED = new List<List<Teltano.FieldData.Point>>();

        private static readonly GeometryFactory _factory = new GeometryFactory();

        // UTM zone of the position: SIRGAS 2000 (31965-31985) in South America where such a zone
        // exists, WGS 84 (326xx north, 327xx south) elsewhere. res: 0 = WGS 84, 1 = SIRGAS 2000,
        // -1 = no valid position (nothing chosen, not allowed).
        public static (bool, int) AGE_CSYS_AUTO(double lat, double lon)
        {
            if (double.IsNaN(lat) || double.IsNaN(lon) || Math.Abs(lat) > 84 || Math.Abs(lon) > 180 || (lat == 0 && lon == 0))
                return (false, -1);
            int zone = Math.Min(60, (int)Math.Floor((lon + 180) / 6) + 1);
            bool southAmerica = lat >= -60 && lat <= 13 && lon >= -82 && lon <= -26;
            if (southAmerica && lat >= 0 && zone >= 11 && zone <= 22)
            {
                COORDINATES.AE_EPSG_CODE = (31954 + zone).ToString();
                return (true, 1);
            }
            if (southAmerica && lat < 0 && zone >= 17 && zone <= 25)
            {
                COORDINATES.AE_EPSG_CODE = (31960 + zone).ToString();
                return (true, 1);
            }
            COORDINATES.AE_EPSG_CODE = ((lat >= 0 ? 32600 : 32700) + zone).ToString();
            return (true, 0);
        }

        // True when at least `ratio` of the object lies in the area (both in one coordinate system),
        // the area first scaled by `scale` about its centre. With is_area_external the object is a
        // closed area and its surface is measured; otherwise its length, or for one point its position.
        public static bool AGE_CHECK(List<Coordinate> area, List<Coordinate> obj, double scale, double ratio, bool is_area_external = false, bool verbose = false)
        {
            bool res = false;
            if (area != null && area.Count >= 3 && obj != null && obj.Count > 0)
            {
                Geometry a = _factory.CreatePolygon(Closed(area));
                if (scale != 1.0)
                {
                    var c = a.Centroid.Coordinate;
                    a = AffineTransformation.ScaleInstance(scale, scale, c.X, c.Y).Transform(a);
                }
                a = a.Buffer(0);
                if (obj.Count == 1)
                    res = a.Covers(_factory.CreatePoint(obj[0]));
                else if (is_area_external && obj.Count >= 3)
                {
                    var o = _factory.CreatePolygon(Closed(obj)).Buffer(0);
                    res = o.Area > 0 ? o.Intersection(a).Area / o.Area >= ratio : a.Covers(o);
                }
                else
                {
                    var o = _factory.CreateLineString(obj.ToArray());
                    res = o.Length > 0 ? o.Intersection(a).Length / o.Length >= ratio : a.Covers(o.StartPoint);
                }
            }
            if (verbose) Debug.WriteLine("AGE_CHECK: " + (obj?.Count ?? 0) + " points, ratio " + ratio + " -> " + res);
            return res;
        }

        private static Coordinate[] Closed(List<Coordinate> c)
        {
            var l = c.ToList();
            if (!l[0].Equals2D(l[l.Count - 1])) l.Add(l[0]);
            while (l.Count < 4) l.Add(l[0]);
            return l.ToArray();
        }
    }
}
