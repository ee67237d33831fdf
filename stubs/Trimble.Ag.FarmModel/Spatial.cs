// Stand-in for Trimble.Ag.FarmModel.Spatial and .Guidance: WGS84 points and the lists built from
// them (a line is a list of points, a polygon a list of rings, a multipolygon a list of polygons),
// and the guidance patterns of a field.
using System;
using System.Collections.Generic;
using Trimble.Ag.FarmModel.Spatial;

namespace Trimble.Ag.FarmModel.Spatial
{
    public class Point
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }

    public class Line : List<Point>
    {
    }

    public class Polygon : List<Line>
    {
    }

    public class MultiPolygon : List<Polygon>
    {
    }
}

namespace Trimble.Ag.FarmModel.Guidance
{
    public class GuidanceGroup
    {
        public List<Pattern> Patterns { get; set; } = new List<Pattern>();
    }

    public class Pattern
    {
        public string Name { get; set; }
        public DateTime? UpdatedUTC { get; set; }
    }

    public class ABLine : Pattern
    {
        public Point A { get; set; }
        public Point B { get; set; }
    }

    public class Curve : Pattern
    {
        public List<Point> Points { get; set; } = new List<Point>();
    }
}
