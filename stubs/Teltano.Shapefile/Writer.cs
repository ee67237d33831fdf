// Stand-in for Teltano.Shapefile.Writer: writes a Teltano.GeoAPI featureset as .shp/.shx/.dbf and
// a .prj (ESRI WKT of the EPSG code) through NetTopologySuite.IO.Esri.Shapefile.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using NetTopologySuite.Features;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO.Esri;
using NetTopologySuite.IO.Esri.Shapefiles.Writers;
using Teltano.GeoAPI;

namespace Teltano.Shapefile
{
    public static class Writer
    {
        // When true, the lines of a set are written as one multi-linestring record.
        public static bool MultiLS;

        // The features are reprojected from fs.EPSG to epsg (when both are known and differ).
        public static bool SaveAsSHP(Featureset fs, string file, int epsg)
        {
            return fs != null && Write(fs, file, epsg);
        }

        // Written in the set's own EPSG.
        public static bool SaveAsSHP_NTS(Featureset fs, string file)
        {
            return fs != null && Write(fs, file, fs.EPSG);
        }

        // False when there is nothing to write or the files can't be written.
        private static bool Write(Featureset fs, string file, int epsg)
        {
            try { return WriteFiles(fs, file, epsg); }
            catch (Exception) { return false; }
        }

        private static bool WriteFiles(Featureset fs, string file, int epsg)
        {
            if (fs.EPSG != 0 && epsg != 0 && fs.EPSG != epsg) fs = fs.Reproject(fs.EPSG, epsg);
            string wkt = null;
            try { wkt = CS_Convertion.EsriWkt(epsg); } catch (NotSupportedException) { }
            var feats = fs.Features.Where(f => f != null).Select(f => (f.ToGeometry(), f.Attributes ?? new List<Teltano.GeoAPI.Attribute>()))
                .Where(x => !x.Item1.IsEmpty).ToList();
            if (feats.Count == 0) return false;
            if (MultiLS && feats.All(x => x.Item1 is LineString))
                feats = new List<(Geometry, List<Teltano.GeoAPI.Attribute>)> { (Nts.Factory.CreateMultiLineString(feats.Select(x => (LineString)x.Item1).ToArray()), feats[0].Item2) };

            bool z = feats.Any(x => x.Item1.Coordinates.Any(c => !double.IsNaN(c.Z)));
            var g0 = feats[0].Item1;
            ShapeType type = g0 is NetTopologySuite.Geometries.Point ? (z ? ShapeType.PointZM : ShapeType.Point)
                : g0 is ILineal ? (z ? ShapeType.PolyLineZM : ShapeType.PolyLine) : (z ? ShapeType.PolygonZM : ShapeType.Polygon);

            // DBF columns: names cut to 10 characters and made unique; numeric, logical, date or text
            // by the values found.
            var names = feats.SelectMany(x => x.Item2.Select(a => a.Name)).Where(n => n != null).Distinct().ToList();
            var cols = new Dictionary<string, string>();
            foreach (var n in names)
            {
                string c = n.Length > 10 ? n.Substring(0, 10) : n;
                for (int i = 1; cols.ContainsValue(c); i++) c = c.Substring(0, Math.Min(c.Length, 10 - i.ToString().Length)) + i;
                cols[n] = c;
            }
            var options = new ShapefileWriterOptions(type) { Encoding = Encoding.UTF8 };
            var kinds = new Dictionary<string, Type>();
            foreach (var n in names)
            {
                var vals = feats.Select(x => x.Item2.FirstOrDefault(a => a.Name == n)?.Value).Where(v => v != null && !(v is DBNull)).ToList();
                Type t = vals.Count > 0 && vals.All(IsNumber) ? typeof(double) : vals.Count > 0 && vals.All(v => v is bool) ? typeof(bool)
                    : vals.Count > 0 && vals.All(v => v is DateTime) ? typeof(DateTime) : typeof(string);
                kinds[n] = t;
                if (t == typeof(double)) options.AddNumericDoubleField(cols[n]);
                else if (t == typeof(bool)) options.AddLogicalField(cols[n]);
                else if (t == typeof(DateTime)) options.AddDateField(cols[n]);
                else options.AddCharacterField(cols[n], Math.Max(1, Math.Min(254, vals.Select(v => Encoding.UTF8.GetByteCount(Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture))).DefaultIfEmpty(1).Max())));
            }
            if (names.Count == 0) options.AddNumericInt32Field("ID");

            string dir = Path.GetDirectoryName(Path.GetFullPath(file));
            if (!Directory.Exists(dir)) Directory.CreateDirectory(dir);
            using (var w = NetTopologySuite.IO.Esri.Shapefile.OpenWrite(file, options))
            {
                int id = 0;
                foreach (var (g, atts) in feats)
                {
                    var t = new AttributesTable();
                    if (names.Count == 0) t.Add("ID", ++id);
                    foreach (var n in names)
                    {
                        object v = atts.FirstOrDefault(a => a.Name == n)?.Value;
                        if (v is DBNull) v = null;
                        if (v != null && kinds[n] == typeof(double)) v = Convert.ToDouble(v, System.Globalization.CultureInfo.InvariantCulture);
                        if (v is double d && (double.IsNaN(d) || double.IsInfinity(d))) v = null;
                        else if (v != null && kinds[n] == typeof(string)) v = Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture);
                        t.Add(cols[n], v);
                    }
                    w.Write(new NetTopologySuite.Features.Feature(g, t));
                }
            }
            if (wkt != null) File.WriteAllText(Path.ChangeExtension(file, ".prj"), wkt, Encoding.ASCII);
            return true;
        }

        private static bool IsNumber(object v)
        {
            return v is double || v is float || v is int || v is long || v is short || v is decimal || v is byte || v is uint || v is ulong || v is ushort || v is sbyte;
        }
    }
}
