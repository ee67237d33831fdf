/*
 * Converts geometries between the cloud model, whose coordinates are nested lists of doubles keyed
 * by a Type string, and the internal point, line, polygon and multipolygon types. Imported shapes
 * go through ToShape, which classifies each geometry. They then go through ToFeatureset, which
 * converts them with ToTcgGeometry and ToTcgPoint, checks the coordinate system on the first
 * usable point, adds attributes and reprojects from EPSG 4326. Merge gathers polygons into one
 * multipolygon. The ToTrimbleAgGeometry overloads go the other way: lines and polygons keep only X
 * and Y, and polygon rings are closed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Teltano.FieldData;
using Teltano.GeoAPI;
using Teltano.TRIMBLE.AgAPI.Models;
using Geometry = Teltano.TRIMBLE.AgAPI.Models.Geometry;
using Point = Teltano.TRIMBLE.AgAPI.Models.Point;
using LineString = Teltano.TRIMBLE.AgAPI.Models.LineString;
using Polygon = Teltano.TRIMBLE.AgAPI.Models.Polygon;
using MultiPolygon = Teltano.TRIMBLE.AgAPI.Models.MultiPolygon;

namespace AGInterfaces.Models
{
    /// <summary>
    /// Converts between the farm-management service's GeoJSON-style geometry model and the internal
    /// point, line and polygon types.
    /// </summary>
    /// <summary>
    /// One shape of a cloud import (TAS, TAP): a geometry in EPSG 4326 and what its feature says.
    /// </summary>
    internal class CloudShape
    {
        /// <summary>
        /// Coordinates in EPSG 4326; ToFeatureset reprojects them from there.
        /// </summary>
        internal Geometry Geometry;
        /// <summary>
        /// Kind is the short code set by ToShape and used for the AGKID. Operation is the friendly
        /// name written to the OPERATION attribute.
        /// </summary>
        internal string Name, Kind, Operation;
        /// <summary>
        /// Written as a DATE attribute in local time, and only when it has a value.
        /// </summary>
        internal DateTime? Date;
        /// <summary>
        /// Extra attributes; ToFeatureset stores each under the friendly name of its key. A null
        /// dictionary adds nothing.
        /// </summary>
        internal IDictionary<string, object> Values;
    }

    public static class TRIMBLEAgExtension
    {
        /// <summary>
        /// Dispatches on the Type string and casts to the matching class, so a Type that disagrees
        /// with the runtime class throws InvalidCastException. The result is typed Object, and
        /// callers cast it.
        /// </summary>
        internal static Object ToTcgGeometry(this Geometry geometry)
        {
            switch (geometry.Type)
            {
                case "Point":
                    Point p = (Point)geometry;
                    return new Teltano.GeoAPI.Point { point = ToTcgPoint(p.Coordinates) };
                case "LineString":
                    LineString r = (LineString)geometry;
                    return new Teltano.GeoAPI.Line { Points = ToTcgPoint(r.Coordinates) };
                case "Polygon":
                    Polygon pl = (Polygon)geometry;
                    List<Teltano.FieldData.Point> g = new List<Teltano.FieldData.Point>();
                    List<Ring> rg = new List<Ring>();
                    // GeoJSON order: ring 0 is the outer boundary and every later ring is a hole.
                    // A polygon with no rings keeps an empty outer list.
                    for (Int32 i = 0; i < pl.Coordinates.Count; i++)
                    {
                        if (i == 0)
                            g = ToTcgPoint(pl.Coordinates[0]);
                        else
                        {
                            Ring r1 = new Ring { Points = ToTcgPoint(pl.Coordinates[i]) };
                            rg.Add(r1);
                        }
                    }
                    return new Teltano.GeoAPI.Polygon { OuterRing = g, InnerRings = rg };
                case "MultiPolygon":
                    MultiPolygon mpl = (MultiPolygon)geometry;
                    List<Teltano.GeoAPI.Polygon> multiPolygonGeo = new List<Teltano.GeoAPI.Polygon>();
                    // Each polygon is split into outer and inner rings exactly as in the Polygon
                    // case.
                    foreach (List<List<List<Double>>> polygon in mpl.Coordinates)
                    {
                        List<Teltano.FieldData.Point> polygonOuter = new List<Teltano.FieldData.Point>();
                        List<Ring> polygonInners = new List<Ring>();
                        for (Int32 i = 0; i < polygon.Count; i++)
                        {
                            if (i == 0)
                                polygonOuter = ToTcgPoint(polygon[0]);
                            else
                            {
                                Ring ring = new Ring { Points = ToTcgPoint(polygon[i]) };
                                polygonInners.Add(ring);
                            }
                        }
                        Teltano.GeoAPI.Polygon polygonGeo = new Teltano.GeoAPI.Polygon{ OuterRing = polygonOuter, InnerRings = polygonInners};
                        multiPolygonGeo.Add(polygonGeo);
                    }
                    return new Teltano.GeoAPI.MultiPolygon { Polygons = multiPolygonGeo };
            }
            // Any other Type string gives null, which ToFeatureset treats as a shape to skip.
            return null;
        }

        /// <summary>
        /// A cloud shape by its geometry: polygons are obstacles (BIN), points flags (FLG), lines
        /// adaptive curves (ADA) or, for guidance, AB lines (LAB, two points) and curves (CAB).
        /// </summary>
        internal static CloudShape ToShape(this Geometry geometry, string name, DateTime? date, bool guidance = false)
        {
            // Defaults cover polygons, multipolygons, null geometry and unknown types; only points
            // and lines are reclassified below.
            var shape = new CloudShape { Geometry = geometry, Name = name, Date = date, Kind = "BIN", Operation = TRIMBLE.NomeAmigavel("obstacle") };
            if (geometry?.Type == "Point")
                (shape.Kind, shape.Operation) = ("FLG", TRIMBLE.NomeAmigavel("flag"));
            else if (geometry?.Type == "LineString" && !guidance)
                (shape.Kind, shape.Operation) = ("ADA", TRIMBLE.NomeAmigavel("adaptive"));
            else if (geometry?.Type == "LineString")
                (shape.Kind, shape.Operation) = ((LineString)geometry).Coordinates.Count == 2 ? ("LAB", TRIMBLE.NomeAmigavel("abline")) : ("CAB", TRIMBLE.NomeAmigavel("curve"));
            return shape;
        }

        /// <summary>
        /// The polygons of several polygon and multipolygon geometries as one multipolygon.
        /// </summary>
        internal static MultiPolygon Merge(this IEnumerable<Geometry> geometries)
        {
            // One entry per polygon, each a list of rings.
            var coordinates = new List<List<List<List<Double>>>>();
            foreach (Geometry g in geometries)
            {
                // A Polygon contributes one entry and a MultiPolygon contributes each of its
                // polygons, so one polygon plus a two-polygon multipolygon gives three. Other
                // types are dropped. The ring lists are added by reference, not copied.
                if (g is Polygon p)
                    coordinates.Add(p.Coordinates);
                else if (g is MultiPolygon mp)
                    coordinates.AddRange(mp.Coordinates);
            }
            // An empty input gives a multipolygon with no coordinates.
            return new MultiPolygon { Type = "MultiPolygon", Coordinates = coordinates };
        }

        /// <summary>
        /// One featureset of cloud shapes (EPSG 4326) in epsgOut, typed by its first feature, whose
        /// first point passes IMPORT.CS_CHECK as every reader's does (fs.EPSG is the system chosen).
        /// Attributes: CLIENT, FARM, FIELD, AGKID (shapes with a kind), NAME, OPERATION, DATE and
        /// the shape's values under their friendly names. False when no feature results.
        /// </summary>
        internal static (bool, Featureset) ToFeatureset(this List<CloudShape> shapes, int epsgOut, string client, string farm, string field)
        {
            // Type and EPSG are only placeholders until the first feature that is kept overwrites
            // them.
            Featureset fs = new Featureset(GeometryType.Unknown) { EPSG = epsgOut };
            foreach (CloudShape shape in shapes)
            {
                // A null geometry, an unknown type, or a result that is not a Feature all become
                // null here and are skipped.
                Feature f = shape.Geometry?.ToTcgGeometry() as Feature;
                // Takes the first position of whichever geometry this is. A line or ring with no
                // points yields null, so that shape is dropped before it can fix the featureset's
                // system or type.
                Teltano.FieldData.Point first = (f as Teltano.GeoAPI.Point)?.point ?? (f as Line)?.Points.FirstOrDefault()
                    ?? (f as Teltano.GeoAPI.Polygon)?.OuterRing.FirstOrDefault() ?? (f as Teltano.GeoAPI.MultiPolygon)?.Polygons.FirstOrDefault()?.OuterRing.FirstOrDefault();
                if (first == null)
                    continue;
                // The coordinate check runs once, on the first feature kept, and its EPSG applies
                // to the whole set. If it fails, the method returns at once with the still empty
                // set.
                if (fs.Features.Count == 0)
                {
                    (bool ok, int epsg) = IMPORT.CS_CHECK(first.Y, first.X, epsgOut);
                    if (!ok)
                        return (false, fs);
                    fs.EPSG = epsg;
                    // The type comes from the class name of the first feature, such as Point or
                    // Polygon. Enum.Parse throws if GeometryType has no member of that name. Later
                    // shapes of other types are still added under this type.
                    fs.GeometryType = (GeometryType)Enum.Parse(typeof(GeometryType), f.GetType().Name);
                }
                // Only adaptive curves get a real group number; every other kind uses "00". The
                // lookup runs against an empty field list.
                string group = shape.Kind != "ADA" ? "00" : new List<Teltano.FieldData.Field>().ExtractAdaptiveGroupNumber(client, farm, field, shape.Name).Item2;
                // With a null Kind, no AGKID is built and null is passed instead.
                f.Attributes = TRIMBLE.AddDefaultAtts(client, farm, field, shape.Kind == null ? null : Teltano.Utils.Database.CreateAGKID(client, farm, field, group, shape.Kind, shape.Name));
                f.Attributes.Add(new Teltano.GeoAPI.Attribute("NAME", shape.Name));
                f.Attributes.Add(new Teltano.GeoAPI.Attribute("OPERATION", shape.Operation));
                if (shape.Date.HasValue)
                    f.Attributes.Add(new Teltano.GeoAPI.Attribute("DATE", shape.Date.Value.ToLocalTime()));
                foreach (var v in shape.Values ?? new Dictionary<string, object>())
                    f.Attributes.Add(new Teltano.GeoAPI.Attribute(TRIMBLE.NomeAmigavel(v.Key), v.Value));
                fs.AddFeature(f);
            }
            // Input is always EPSG 4326. EPSG and geometry type are then set explicitly on the
            // result so it reports the checked system and the first feature's type.
            Featureset result = fs.Reproject(4326, fs.EPSG);
            result.EPSG = fs.EPSG;
            result.GeometryType = fs.GeometryType;
            // False also when every shape was skipped.
            return (result.Features.Count > 0, result);
        }

        /// <summary>
        /// Two values give an XY point and three give XYZ. Null, or any other count such as 1 or 4,
        /// falls back to a default-constructed point and the values are not used.
        /// </summary>
        internal static Teltano.FieldData.Point ToTcgPoint(this List<Double> POINT)
        {
            Teltano.FieldData.Point p = new Teltano.FieldData.Point();
            if (POINT?.Count == 2)
                p = new Teltano.FieldData.Point(POINT[0], POINT[1]);
            else if (POINT?.Count == 3)
                p = new Teltano.FieldData.Point(POINT[0], POINT[1], POINT[2]);
            return p;
        }

        /// <summary>
        /// Maps each position through the single-point overload, keeping order; a null list throws
        /// in the foreach.
        /// </summary>
        internal static List<Teltano.FieldData.Point> ToTcgPoint(this List<List<Double>> POINTS)
        {
            List<Teltano.FieldData.Point> list = new List<Teltano.FieldData.Point>();
            foreach (List<Double> coord in POINTS)
            {
                list.Add(coord.ToTcgPoint());
            }

            return list;
        }

        /// <summary>
        /// The third coordinate is written only when Z has a value, so 2D points stay two-element.
        /// </summary>
        internal static Teltano.TRIMBLE.AgAPI.Models.Point ToTrimbleAgGeometry(this Teltano.FieldData.Point coord)
        {
            Teltano.TRIMBLE.AgAPI.Models.Point p = null;
            if (!coord.Z.HasValue)
            {
                p = new Teltano.TRIMBLE.AgAPI.Models.Point
                {
                    Type = "Point",
                    Coordinates = new List<Double> { coord.X, coord.Y }
                };
            }
            else
            {
                p = new Teltano.TRIMBLE.AgAPI.Models.Point
                {
                    Type = "Point",
                    Coordinates = new List<Double> { coord.X, coord.Y, coord.Z.Value }
                };
            }
            return p;
        }

        /// <summary>
        /// Z is dropped and only X and Y are written. Calling this name with just a point list
        /// picks this overload, because C# prefers a candidate that needs no default argument. To
        /// get a polygon, pass the inner-ring argument, even as null.
        /// </summary>
        internal static LineString ToTrimbleAgGeometry(this List<Teltano.FieldData.Point> coords)
        {
            List<List<Double>> POINT = new List<List<Double>>();
            foreach (Teltano.FieldData.Point coord in coords)
            {
                POINT.Add(new List<Double> { coord.X, coord.Y });
            }

            LineString ls = new LineString
            {
                Type = "LineString",
                Coordinates = POINT
            };
            return ls;
        }

        /// <summary>
        /// An empty outer list throws at index 0. Rings keep X and Y only.
        /// </summary>
        internal static Polygon ToTrimbleAgGeometry(this List<Teltano.FieldData.Point> coordsOuter, List<List<Teltano.FieldData.Point>> coordsInner = null)
        {
            List<List<Double>> POINTouter = new List<List<Double>>();
            foreach (Teltano.FieldData.Point coord in coordsOuter)
            {
                POINTouter.Add(new List<Double> { coord.X, coord.Y });
            }
            // Closes the ring as GeoJSON requires. [(0,0),(1,0),(1,1)] gets (0,0) appended and
            // ends with four positions, while an already closed ring is left as is.
            if (coordsOuter[0].X != coordsOuter.Last().X || coordsOuter[0].Y != coordsOuter.Last().Y)
            {
                POINTouter.Add(new List<Double> { coordsOuter[0].X, coordsOuter[0].Y });
            }
            List<List<List<Double>>> POINTinner = new List<List<List<Double>>>();
            if (coordsInner != null)
            {
                foreach (List<Teltano.FieldData.Point> inner in coordsInner)
                {
                    List<List<Double>> innerPOINT = new List<List<double>>();
                    foreach (Teltano.FieldData.Point coord in inner)
                    {
                        innerPOINT.Add(new List<double> { coord.X, coord.Y });
                    }
                    // Each hole is closed the same way as the outer ring, and an empty hole throws
                    // at index 0.
                    if (inner[0].X != inner.Last().X || inner[0].Y != inner.Last().Y)
                    {
                        innerPOINT.Add(new List<Double> { inner[0].X, inner[0].Y });
                    }
                    if (innerPOINT.Count > 0)
                        POINTinner.Add(innerPOINT);
                }
            }

            List<List<List<Double>>> POINT = new List<List<List<Double>>>();
            // Outer ring first, then holes, the order ToTcgGeometry reads back.
            POINT.Add(POINTouter);
            POINT.AddRange(POINTinner);

            Polygon pl = new Polygon
            {
                Type = "Polygon",
                Coordinates = POINT
            };
            return pl;
        }

    }
}
