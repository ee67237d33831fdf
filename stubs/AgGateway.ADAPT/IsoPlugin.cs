// Stand-in for the ADAPT ISOv4Plugin: reads an ISO 11783-10 TASKDATA folder (TASKDATA.XML and the XML files
// it names in XFR elements) into one ApplicationDataModel: customers, farms and partfields, each partfield's
// polygons (type 1 boundaries with their holes; water, building, road and obstacle polygons as interior
// rings; headlands) and its guidance groups and patterns. It does not read the binary logged data (TLG
// files), nor tasks, products or devices.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using AgGateway.ADAPT.ApplicationDataModel.ADM;
using AgGateway.ADAPT.ApplicationDataModel.FieldBoundaries;
using AgGateway.ADAPT.ApplicationDataModel.Guidance;
using AgGateway.ADAPT.ApplicationDataModel.Logistics;
using AgGateway.ADAPT.ApplicationDataModel.Shapes;
using DataModel = AgGateway.ADAPT.ApplicationDataModel.ADM.ApplicationDataModel;

namespace AgGateway.ADAPT.ISOv4Plugin
{
    internal class IsoPlugin : IPlugin
    {
        public void Initialize(string args = null) { }

        public bool IsDataCardSupported(string path, object props = null)
        {
            return FindTaskData(path) != null;
        }

        public IList<DataModel> Import(string path, object props = null)
        {
            List<DataModel> models = new List<DataModel>();
            string file = FindTaskData(path);
            if (file == null)
            {
                return models;
            }
            XElement root = XDocument.Load(file).Root;
            string[] files = Directory.GetFiles(Path.GetDirectoryName(file));
            List<XElement> roots = new List<XElement> { root };
            foreach (XElement xfr in root.Elements("XFR"))
            {
                string external = FindEntry(files, Attr(xfr, "A") + ".XML");
                if (external != null)
                {
                    roots.Add(XDocument.Load(external).Root);
                }
            }
            Func<string, IEnumerable<XElement>> all = name => roots.SelectMany(r => r.Elements(name));

            DataModel model = new DataModel();
            Catalog catalog = model.Catalog;
            Dictionary<string, int> growers = new Dictionary<string, int>();
            foreach (XElement ctr in all("CTR"))
            {
                Grower grower = new Grower { Name = Attr(ctr, "B") };
                growers[Attr(ctr, "A") ?? ""] = grower.Id.ReferenceId;
                catalog.Growers.Add(grower);
            }
            Dictionary<string, Farm> farms = new Dictionary<string, Farm>();
            foreach (XElement frm in all("FRM"))
            {
                Farm farm = new Farm { Description = Attr(frm, "B"), GrowerId = Lookup(growers, Attr(frm, "I")) };
                farms[Attr(frm, "A") ?? ""] = farm;
                catalog.Farms.Add(farm);
            }
            foreach (XElement pfd in all("PFD"))
            {
                farms.TryGetValue(Attr(pfd, "F") ?? "", out Farm farm);
                Field field = new Field { Description = Attr(pfd, "C"), FarmId = farm?.Id.ReferenceId, GrowerId = Lookup(growers, Attr(pfd, "E")) ?? farm?.GrowerId };
                if (farm != null && farm.GrowerId == null)
                {
                    farm.GrowerId = field.GrowerId;
                }
                catalog.Fields.Add(field);
                ReadBoundary(pfd, field, catalog);
                ReadGuidance(pfd, field, catalog);
            }
            models.Add(model);
            return models;
        }

        private static void ReadBoundary(XElement pfd, Field field, Catalog catalog)
        {
            FieldBoundary boundary = new FieldBoundary { FieldId = field.Id.ReferenceId };
            List<XElement> obstacles = new List<XElement>();
            foreach (XElement pln in pfd.Elements("PLN"))
            {
                int type = Int(pln, "A") ?? 0;
                if (type == 1)
                {
                    boundary.Description = boundary.Description ?? Attr(pln, "B");
                    boundary.SpatialData.Polygons.Add(ToPolygon(pln));
                }
                else if (type >= 3 && type <= 6)
                {
                    obstacles.Add(pln);
                }
                else if (type == 10)
                {
                    boundary.Headlands.Add(new DrivenHeadland { SpatialData = new MultiPolygon { Polygons = { ToPolygon(pln) } } });
                }
            }
            // Holes and obstacles (3 water, 4 building, 5 road, 6 obstacle) are the first polygon's interior rings,
            // described in that order by InteriorBoundaryAttributes; only roads can be driven over.
            if (obstacles.Count > 0 && boundary.SpatialData.Polygons.Count == 0)
            {
                boundary.SpatialData.Polygons.Add(new Polygon());
            }
            Polygon first = boundary.SpatialData.Polygons.FirstOrDefault();
            if (first != null)
            {
                first.InteriorRings.ForEach(ring => boundary.InteriorBoundaryAttributes.Add(new InteriorBoundaryAttribute()));
                foreach (XElement pln in obstacles)
                {
                    LinearRing ring = ToPolygon(pln).ExteriorRing;
                    if (ring != null)
                    {
                        first.InteriorRings.Add(ring);
                        boundary.InteriorBoundaryAttributes.Add(new InteriorBoundaryAttribute { Description = Attr(pln, "B"), IsPassable = Int(pln, "A") == 5 });
                    }
                }
            }
            if (boundary.SpatialData.Polygons.Count > 0 || boundary.Headlands.Count > 0)
            {
                catalog.FieldBoundaries.Add(boundary);
                field.ActiveBoundaryId = boundary.Id.ReferenceId;
            }
        }

        // LSG type 1 is the exterior ring, type 2 an interior ring.
        private static Polygon ToPolygon(XElement pln)
        {
            Polygon polygon = new Polygon();
            foreach (XElement lsg in pln.Elements("LSG"))
            {
                LinearRing ring = new LinearRing { Points = ToPoints(lsg.Elements("PNT")) };
                if (Int(lsg, "A") == 1)
                {
                    polygon.ExteriorRing = ring;
                }
                else if (Int(lsg, "A") == 2)
                {
                    polygon.InteriorRings.Add(ring);
                }
            }
            return polygon;
        }

        private static void ReadGuidance(XElement pfd, Field field, Catalog catalog)
        {
            foreach (XElement ggp in pfd.Elements("GGP"))
            {
                GuidanceGroup group = new GuidanceGroup();
                foreach (XElement gpn in ggp.Elements("GPN"))
                {
                    GuidancePattern pattern = ToPattern(gpn);
                    if (pattern != null)
                    {
                        pattern.Description = Attr(gpn, "B");
                        pattern.NumbersOfSwathsLeft = Int(gpn, "N");
                        catalog.GuidancePatterns.Add(pattern);
                        group.GuidancePatternIds.Add(pattern.Id.ReferenceId);
                    }
                }
                catalog.GuidanceGroups.Add(group);
                field.GuidanceGroupIds.Add(group.Id.ReferenceId);
            }
        }

        // GPN type (C): 1 AB line, 2 A+ (point A and heading G in degrees from north), 3 curve, 4 pivot.
        // Reference points are PNT types 6 (A), 7 (B) and 8 (centre); otherwise the line's ends are used.
        private static GuidancePattern ToPattern(XElement gpn)
        {
            XElement lsg = gpn.Element("LSG");
            List<Point> points = lsg == null ? new List<Point>() : ToPoints(lsg.Elements("PNT"));
            if (points.Count == 0)
            {
                return null;
            }
            Point a = Pick(lsg, 6) ?? points[0];
            switch (Int(gpn, "C"))
            {
                // In this stub an A+ pattern (type 2 with a heading) becomes an AbLine, because
                // the stub model has no A+ type, unlike ADAPT, which has an APlus pattern. B is
                // placed 100 m from A along the heading. Metres become degrees at 111320 m per
                // degree, and the longitude step is also divided by the cosine of the latitude. So
                // a heading of 90 at latitude 60 gives B.X = A.X + 100 / 55660 ≈ A.X + 0.0018 and
                // B.Y = A.Y.
                case 2 when Dbl(gpn, "G") != null:
                    double heading = Dbl(gpn, "G").Value * Math.PI / 180;
                    return new AbLine { A = a, B = new Point { X = a.X + 100 * Math.Sin(heading) / (111320 * Math.Cos(a.Y * Math.PI / 180)), Y = a.Y + 100 * Math.Cos(heading) / 111320, Z = a.Z } };
                case 1:
                case 2:
                    return new AbLine { A = a, B = Pick(lsg, 7) ?? points[points.Count - 1] };
                case 3:
                    return new AbCurve { Shape = gpn.Elements("LSG").Select(l => new LineString { Points = ToPoints(l.Elements("PNT")) }).ToList() };
                case 4:
                    return new PivotGuidancePattern { Center = Pick(lsg, 8) ?? points[0] };
            }
            return null;
        }

        private static Point Pick(XElement lsg, int type)
        {
            return ToPoints(lsg.Elements("PNT").Where(p => Int(p, "A") == type)).FirstOrDefault();
        }

        // PNT: C latitude, D longitude (degrees), E height in millimetres.
        private static List<Point> ToPoints(IEnumerable<XElement> pnts)
        {
            return pnts.Where(p => Dbl(p, "C") != null && Dbl(p, "D") != null)
                .Select(p => new Point { Y = Dbl(p, "C").Value, X = Dbl(p, "D").Value, Z = Dbl(p, "E") / 1000 }).ToList();
        }

        private static string FindTaskData(string path)
        {
            if (string.IsNullOrEmpty(path) || !Directory.Exists(path))
            {
                return null;
            }
            string sub = FindEntry(Directory.GetDirectories(path), "TASKDATA");
            return FindEntry(Directory.GetFiles(path), "TASKDATA.XML") ?? (sub == null ? null : FindEntry(Directory.GetFiles(sub), "TASKDATA.XML"));
        }

        private static string FindEntry(string[] entries, string name)
        {
            return entries.FirstOrDefault(e => string.Equals(Path.GetFileName(e), name, StringComparison.OrdinalIgnoreCase));
        }

        private static int? Lookup(Dictionary<string, int> ids, string key)
        {
            return key != null && ids.TryGetValue(key, out int id) ? id : (int?)null;
        }

        private static string Attr(XElement e, string name)
        {
            return (string)e.Attribute(name);
        }

        private static int? Int(XElement e, string name)
        {
            return int.TryParse(Attr(e, name), NumberStyles.Integer, CultureInfo.InvariantCulture, out int v) ? v : (int?)null;
        }

        private static double? Dbl(XElement e, string name)
        {
            return double.TryParse(Attr(e, name), NumberStyles.Float, CultureInfo.InvariantCulture, out double v) ? v : (double?)null;
        }
    }
}
