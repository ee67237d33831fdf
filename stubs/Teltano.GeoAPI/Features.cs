// Stand-in for the Teltano.GeoAPI feature model: attributes, features (point, line, polygon,
// multipolygon, each holding Teltano.FieldData points; polygon holes as rings) and the geometry
// type enum.
using System.Collections.Generic;
using System.Linq;
using Teltano.FieldData;

namespace Teltano.GeoAPI
{
    public enum GeometryType
    {
        Unknown = 0,
        Point = 1,
        Line = 2,
        Polygon = 3,
        MultiPolygon = 4,
        Points = 5,
        Lines = 6,
        PolyPoint = 7,
        Field = 8,
        POINT = Point,
        LINE = Line,
        POLYGON = Polygon,
        MULTIPOLYGON = MultiPolygon,
        ARC = Line
    }

    public class Attribute
    {
        public string Name { get; }
        public object Value { get; }

        public Attribute(string name, object value) { Name = name; Value = value; }
    }

    public class Feature
    {
        public List<Attribute> Attributes { get; set; } = new List<Attribute>();

        public Attribute GetAttribute(string name)
        {
            return Attributes?.FirstOrDefault(a => a.Name == name);
        }
    }

    public class Point : Feature
    {
        public Teltano.FieldData.Point point { get; set; }
    }

    public class Line : Feature
    {
        public List<Teltano.FieldData.Point> Points { get; set; } = new List<Teltano.FieldData.Point>();
    }

    public class Polygon : Feature
    {
        public List<Teltano.FieldData.Point> OuterRing { get; set; } = new List<Teltano.FieldData.Point>();
        public List<Ring> InnerRings { get; set; } = new List<Ring>();
    }

    public class Ring
    {
        public List<Teltano.FieldData.Point> Points { get; set; } = new List<Teltano.FieldData.Point>();
    }

    public class MultiPolygon : Feature
    {
        public List<Polygon> Polygons { get; set; } = new List<Polygon>();
    }
}
