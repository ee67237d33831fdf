// Stand-in for AGE (AgEngine), the engine's shared state and files: the automatic UTM choice, the
// allowed-area test and selection, layer names and colours (options file), the classification file
// (JSON of the caller's CLASSIFICATION_DATA), project (.AGD/.AGX), CSV and KML files, coordinate
// conversion and the value prompt. Geometry is in AGENGINE.Geometry.cs, the plain stand-ins for
// the agronomy engines in AGENGINE.Engines.cs, the dialogs' records in AGENGINE.Dialogs.cs.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using NetTopologySuite.Geometries;
using NetTopologySuite.Geometries.Utilities;
using Newtonsoft.Json;
using Teltano.GeoAPI;
using TPoint = Teltano.FieldData.Point;

namespace AGE
{
    // The coordinate system in use (static, shared with 001). COORDINATES is also AGE's coordinate
    // system dialog: its Form base, ctor and dialog part are in Dialogs.cs (partial); only these two
    // static members are declared here.
    public partial class COORDINATES
    {
        public static string AE_EPSG_CODE = "4326";
        public static string AE_EPSG_DESCRIPTION = "WGS 84";
    }

    public enum Metering_Type { Meters }

    public static partial class AGENGINE
    {
        public class AGE_GEOMETRY
        {
            public Coordinate CENTRO { get; set; }
            public double RAIO { get; set; }
            public double ANGINI { get; set; }
            public double ANGFIN { get; set; }
            public bool CCW { get; set; }
        }

        public class CAR_POLYGONS
        {
            public string NAME { get; set; }
            public List<List<List<double>>> LCOORDS { get; set; } = new List<List<List<double>>>();
        }

        public class CNIVEL
        {
            public double COTA { get; set; }
            public List<Coordinate> COORDS { get; set; } = new List<Coordinate>();
        }

        public class DAP_INFO
        {
            public string DATA { get; set; }
            public List<TPoint> COORDS { get; set; } = new List<TPoint>();
        }

        // Registered allowed areas (in the drawing's coordinate system) and those selected for use.
        public static List<List<TPoint>> AGE_ALLOWED_LIMITS = new List<List<TPoint>>();
        public static List<List<TPoint>> AGE_ALLOWED_LIMITS_SELECTED = new List<List<TPoint>>();
        public static List<Coordinate> AGE_OPTIMIZE_LIMITS = new List<Coordinate>();
        public static List<string> LTABELA_STATS = new List<string>();

        // The classification: a CLASSIFICATION_DATA of the calling program (AGE cannot name that
        // type); the caller creates it, AGE reads it from and writes it to AGE_CLA_FILENAME as JSON.
        public static dynamic _CLA_DATA;
        public static string AGE_CLA_FILENAME = "";

        // Layer names and colours; AGE_READ_OPTIONS overrides them from the options file.
        public static string LAY_GUIDELINES = "GUIDELINES", LAY_CROPLINES = "CROPLINES", LAY_COVERED = "COVERED", LAY_OPTIMIZED_GUIDELINES = "OPTIMIZED_GUIDELINES", LAY_FIELDS = "FIELDS",
            LAY_TERRACES = "TERRACES", LAY_CONTOURS = "CONTOURS", LAY_FIELD_POINTS = "FIELD_POINTS", LAY_FIELD_LINES = "FIELD_LINES", LAY_FIELD_POLYGONS = "FIELD_POLYGONS", LAY_TEMP = "TEMP", LAY_AUTHORIZED = "AUTHORIZED";
        public static Color RGB_GUIDELINES = Color.Yellow, RGB_CROPLINES = Color.Lime, RGB_COVERED = Color.Gray, RGB_OPTIMIZED_GUIDELINES = Color.Orange, RGB_FIELDS = Color.White,
            RGB_TERRACES = Color.Cyan, RGB_CONTOURS = Color.SaddleBrown, RGB_FIELD_POINTS = Color.Magenta, RGB_FIELD_LINES = Color.DodgerBlue, RGB_FIELD_POLYGONS = Color.Green;
        private const string OPTIONS_FILE = @"C:\Teltano\AGENGINE\CONFIG\AGE_OPTIONS.txt";

        private static readonly GeometryFactory _factory = new GeometryFactory();
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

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

        private static List<Coordinate> Nts(List<TPoint> p) => p.Select(q => new Coordinate(q.X, q.Y)).ToList();

        // Selects the allowed limits matched by a drawn candidate: at least `ratio` of the limit
        // lies in the candidate (scaled by `scale`) and, with `mutual`, the other way round as
        // well. `clear` drops the earlier selection first. True when anything is selected.
        public static bool AGE_FILTER_CANDIDATES(List<List<TPoint>> candidates, int scale, double ratio, bool clear, bool mutual)
        {
            if (clear || AGE_ALLOWED_LIMITS_SELECTED == null) AGE_ALLOWED_LIMITS_SELECTED = new List<List<TPoint>>();
            foreach (var lim in AGE_ALLOWED_LIMITS.Where(l => l?.Count >= 3))
            {
                bool hit = candidates.Where(c => c?.Count >= 3).Any(c => AGE_CHECK(Nts(c), Nts(lim), scale, ratio, true)
                    && (!mutual || AGE_CHECK(Nts(lim), Nts(c), scale, ratio, true)));
                if (hit && !AGE_ALLOWED_LIMITS_SELECTED.Contains(lim)) AGE_ALLOWED_LIMITS_SELECTED.Add(lim);
            }
            return AGE_ALLOWED_LIMITS_SELECTED.Count > 0;
        }

        // The allowed limits holding the point.
        public static List<List<Coordinate>> AGE_GET_FIELD(double x, double y)
        {
            var p = _factory.CreatePoint(new Coordinate(x, y));
            return AGE_ALLOWED_LIMITS.Where(l => l?.Count >= 3 && Pg(Nts(l)).Covers(p)).Select(Nts).ToList();
        }

        // Options file: one "NAME=value" a line for the LAY_ (layer name) and RGB_ ("R,G,B") fields.
        public static void AGE_READ_OPTIONS()
        {
            if (!File.Exists(OPTIONS_FILE)) return;
            foreach (var line in File.ReadAllLines(OPTIONS_FILE))
            {
                int eq = line.IndexOf('=');
                var f = eq > 0 ? typeof(AGENGINE).GetField(line.Substring(0, eq).Trim()) : null;
                string v = eq > 0 ? line.Substring(eq + 1).Trim() : "";
                if (f?.FieldType == typeof(string) && f.Name.StartsWith("LAY_") && v != "") f.SetValue(null, v);
                var c = v.Split(',').Select(s => int.TryParse(s, out int n) ? n : -1).ToList();
                if (f?.FieldType == typeof(Color) && c.Count == 3 && c.All(n => n >= 0 && n <= 255)) f.SetValue(null, Color.FromArgb(c[0], c[1], c[2]));
            }
        }

        public static void AGE_READ_CLASSIFICATION()
        {
            if (_CLA_DATA == null || string.IsNullOrEmpty(AGE_CLA_FILENAME) || !File.Exists(AGE_CLA_FILENAME)) return;
            JsonConvert.PopulateObject(File.ReadAllText(AGE_CLA_FILENAME), (object)_CLA_DATA, new JsonSerializerSettings { ObjectCreationHandling = ObjectCreationHandling.Replace });
        }

        public static void AGE_WRITE_CLASSIFICATION()
        {
            if (_CLA_DATA == null || string.IsNullOrEmpty(AGE_CLA_FILENAME)) return;
            File.WriteAllText(AGE_CLA_FILENAME, JsonConvert.SerializeObject((object)_CLA_DATA, Formatting.Indented));
        }

        // Adds the object to _CLA_DATA.APObjects, or updates the one with its Code: client/farm/
        // field with cft, the type with type, the group with group; coordinates and rate always.
        public static void AGE_ADD_CLASSIFICATION(dynamic obj, bool cft, bool type, bool group, string typeName)
        {
            if (_CLA_DATA == null || obj == null) return;
            foreach (dynamic o in _CLA_DATA.APObjects)
            {
                if (o.Code != obj.Code) continue;
                if (cft) { o.Client = obj.Client; o.Farm = obj.Farm; o.Field = obj.Field; }
                if (type) o.Type = typeName;
                if (group) { o.Group = obj.Group; o.GroupNr = obj.GroupNr; }
                o.Coords = obj.Coords;
                o.Rate = obj.Rate;
                return;
            }
            if (!string.IsNullOrEmpty(typeName)) obj.Type = typeName;
            _CLA_DATA.APObjects.Add(obj);
        }

        public static void AGE_SAVE_CSV(List<List<string>> rows, string file)
        {
            File.WriteAllLines(file, rows.Select(r => string.Join(";", r.Select(v => v != null && (v.Contains(";") || v.Contains("\"")) ? "\"" + v.Replace("\"", "\"\"") + "\"" : v))));
        }

        // Project files (.AGD/.AGX): the DAP_INFO list as JSON.
        public static void AGE_WRITE_PROJECT(string file, List<DAP_INFO> objects)
        {
            File.WriteAllText(file, JsonConvert.SerializeObject(objects, Formatting.Indented));
        }

        public static List<DAP_INFO> AE_EXTRACT_AGX(string file)
        {
            return File.Exists(file) ? JsonConvert.DeserializeObject<List<DAP_INFO>>(File.ReadAllText(file)) ?? new List<DAP_INFO>() : new List<DAP_INFO>();
        }

        // KML: every <coordinates> list (lon,lat) with the name of its folder (else placemark).
        private static List<(string name, List<Coordinate> c)> Kml(string file, int epsg)
        {
            var res = new List<(string, List<Coordinate>)>();
            foreach (var e in XDocument.Load(file).Descendants().Where(d => d.Name.LocalName == "coordinates"))
            {
                var owner = e.Ancestors().FirstOrDefault(a => a.Name.LocalName == "Folder") ?? e.Ancestors().FirstOrDefault(a => a.Name.LocalName == "Placemark");
                string name = owner?.Elements().FirstOrDefault(n => n.Name.LocalName == "name")?.Value.Trim() ?? "KML";
                var pts = e.Value.Split(new[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries).Select(t => t.Split(','))
                    .Where(t => t.Length >= 2).Select(t => CS_Convertion.Reproject(new TPoint(double.Parse(t[0], Inv), double.Parse(t[1], Inv)), 4326, epsg))
                    .Select(p => new Coordinate(p.X, p.Y)).ToList();
                if (pts.Count > 0) res.Add((name, pts));
            }
            return res;
        }

        public static List<List<Coordinate>> AE_READ_KML(string file, int epsg)
        {
            return File.Exists(file) ? Kml(file, epsg).Select(k => k.c).ToList() : new List<List<Coordinate>>();
        }

        // CAR (rural registry) KML: one polygon per coordinate list, named by its folder, in the
        // drawing's coordinate system (vertices x, y, z = 0); layers = the distinct names.
        public static (List<CAR_POLYGONS> polyCAR, List<string> layers) AE_READ_CAR(string file)
        {
            var car = Kml(file, int.Parse(COORDINATES.AE_EPSG_CODE)).Select(k => new CAR_POLYGONS
            {
                NAME = k.name,
                LCOORDS = new List<List<List<double>>> { k.c.Select(c => new List<double> { c.X, c.Y, 0 }).ToList() }
            }).ToList();
            return (car, car.Select(c => c.NAME).Distinct().ToList());
        }

        public static List<Coordinate> AE_CVT_COORDS(List<Coordinate> coords, int epsgIn, int epsgOut)
        {
            return coords.Select(c => CS_Convertion.Reproject(new TPoint(c.X, c.Y), epsgIn, epsgOut)).Select(p => new Coordinate(p.X, p.Y)).ToList();
        }

        // Longitude (X) and latitude (Y) of the points.
        public static List<Coordinate> AGE_GET_LL(List<Coordinate> coords, int epsg) => AE_CVT_COORDS(coords, epsg, 4326);

        public static string AGE_DECIMAL_DMS(double v)
        {
            double a = Math.Abs(v);
            int d = (int)a, m = (int)((a - d) * 60);
            double s = (a - d - m / 60.0) * 3600;
            return (v < 0 ? "-" : "") + d + "°" + m.ToString("00") + "'" + s.ToString("00.00") + "\"";
        }

        public static string AE_REMOVE_SPECIAL_CHARS(string s, List<string> chars)
        {
            foreach (var c in chars ?? new List<string>()) if (!string.IsNullOrEmpty(c)) s = s?.Replace(c, "");
            return s;
        }

        public static string AGE_PROMPT(string kind, string title, string message, Metering_Type unit, double min, double max, double value, bool back)
        {
            return AGE_PROMPT(kind, title, message, 2, min, max, value, back);
        }

        // Asks for a value: kind "N" a number from min to max with `decimals` decimals (max <= min:
        // no bounds), "S" a text. "" when cancelled; "VOLTAR" from the Back button (back = true).
        public static string AGE_PROMPT(string kind, string title, string message, int decimals, double min, double max, double value, bool back)
        {
            bool num = kind == "N";
            using (var f = new Form { Text = title, Size = new Size(380, 160), StartPosition = FormStartPosition.CenterParent, FormBorderStyle = FormBorderStyle.FixedDialog, MinimizeBox = false, MaximizeBox = false })
            {
                var box = new TextBox { Dock = DockStyle.Top, Text = num ? Math.Round(value, Math.Max(0, Math.Min(15, decimals))).ToString() : "" };
                var bar = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, AutoSize = true };
                string res = "";
                void Add(string text, Func<bool> act) { var b = new Button { Text = text, AutoSize = true }; b.Click += (s, e) => { if (act()) f.Close(); }; bar.Controls.Add(b); }
                Add("Cancel", () => true);
                if (back) Add("Back", () => { res = "VOLTAR"; return true; });
                Add("OK", () =>
                {
                    if (!num) { res = box.Text; return true; }
                    if (!double.TryParse(box.Text, out double v) || (max > min && (v < min || v > max)))
                    {
                        MessageBox.Show(f, "Enter a number" + (max > min ? " from " + min + " to " + max : "") + ".", title);
                        return false;
                    }
                    res = Math.Round(v, Math.Max(0, Math.Min(15, decimals))).ToString();
                    return true;
                });
                f.AcceptButton = (IButtonControl)bar.Controls[bar.Controls.Count - 1];
                f.Controls.Add(box);
                f.Controls.Add(new Label { Dock = DockStyle.Top, Text = (message ?? "").Trim(), Height = 40 });
                f.Controls.Add(bar);
                f.ShowDialog();
                return res;
            }
        }
    }
}
