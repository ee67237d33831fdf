// Plain stand-in for the CAD component VectorDraw (namespaces VectorDraw.Geometry, .Geometry.GPS, .Generics):
// points, vectors, vertex lists, boxes, matrices and the array type of every collection.
// The arithmetic, distances, angles and hulls are computed here (hulls through NetTopologySuite).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using NetTopologySuite.Algorithm.Hull;
using NetTopologySuite.Geometries;
using VectorDraw.Generics;
using NtsGeometry = NetTopologySuite.Geometries.Geometry;

namespace VectorDraw.Generics
{
    /// <summary>
    /// Every collection type here derives from vdArray&lt;T&gt;, a List&lt;T&gt; wrapper whose
    /// enumerator walks a copy of the list, so items can be added or removed while looping over it.
    /// Points, vertices and boxes measure distances, angles and areas in the XY plane, Matrix maps
    /// points in 2D only, and gPoints hands its concave hull to NetTopologySuite.
    /// </summary>
    internal interface INamed
    {
        string Name { get; }
    }

    public class vdArray<T> : IEnumerable<T>
    {
        protected List<T> items = new List<T>();
        public int Count => items.Count;
        public T this[int index] { get => items[index]; set => items[index] = value; }
        public List<T> ArrayItems => items;
        public T Last => items.Count == 0 ? default(T) : items[items.Count - 1];
        public virtual void Add(T item) { items.Add(item); }
        public void AddItem(T item) { Add(item); }
        public bool RemoveItem(T item) { return items.Remove(item); }
        public void RemoveAt(int index) { items.RemoveAt(index); }
        public void InsertAt(int index, T item) { items.Insert(index, item); }
        public void RemoveAll() { items.Clear(); }
        public T FindName(string name) { return items.FirstOrDefault(i => i is INamed n && string.Equals(n.Name, name, StringComparison.OrdinalIgnoreCase)); }
        public IEnumerator<T> GetEnumerator() { return items.ToList().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class ByteArray : vdArray<byte>
    {
        public ByteArray(byte[] bytes) { items.AddRange(bytes); }
    }
}

namespace VectorDraw.Geometry
{
    public class gPoint
    {
        public double x, y, z;
        public gPoint() { }
        public gPoint(gPoint p) : this(p.x, p.y, p.z) { }
        public gPoint(double x, double y) : this(x, y, 0) { }
        public gPoint(double x, double y, double z) { this.x = x; this.y = y; this.z = z; }
        public double this[int i] { get => i == 0 ? x : i == 1 ? y : z; set { if (i == 0) x = value; else if (i == 1) y = value; else z = value; } }
        public gPoint Point2d => new gPoint(x, y);
        public double Distance2D(gPoint p) { return Math.Sqrt((x - p.x) * (x - p.x) + (y - p.y) * (y - p.y)); }
        public static double Distance2D(gPoint a, gPoint b) { return a.Distance2D(b); }
        public override string ToString() { return string.Format(CultureInfo.InvariantCulture, "{0},{1},{2}", x, y, z); }
        internal static gPoint Parse(object o)
        {
            if (o is gPoint p) return p;
            string[] s = (o as string)?.Split(',');
            if (s == null || s.Length < 2) return null;
            double[] v = new double[3];
            for (int i = 0; i < s.Length && i < 3; i++)
                if (!double.TryParse(s[i].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out v[i])) return null;
            return new gPoint(v[0], v[1], v[2]);
        }
        internal gPoint Polar(double angle, double dist) { return new gPoint(x + dist * Math.Cos(angle), y + dist * Math.Sin(angle), z); }
        internal double AngleTo(gPoint p) { return Math.Atan2(p.y - y, p.x - x); }
        internal static double SegDist(gPoint p, gPoint a, gPoint b) { return p.Distance2D(SegClosest(p, a, b)); }
        internal static gPoint SegClosest(gPoint p, gPoint a, gPoint b)
        {
            double dx = b.x - a.x, dy = b.y - a.y, l = dx * dx + dy * dy;
            double t = l == 0 ? 0 : Math.Max(0, Math.Min(1, ((p.x - a.x) * dx + (p.y - a.y) * dy) / l));
            return new gPoint(a.x + t * dx, a.y + t * dy, a.z + t * (b.z - a.z));
        }
    }

    public class Vector : gPoint
    {
        public Vector() { }
        public Vector(gPoint from, gPoint to) : base(to.x - from.x, to.y - from.y, to.z - from.z) { }
        public double Angle2DDirection() { double a = Math.Atan2(y, x); return a < 0 ? a + 2 * Math.PI : a; }
    }

    public class Vertex : gPoint
    {
        public double Bulge;
        public Vertex(gPoint p) : base(p) { if (p is Vertex v) Bulge = v.Bulge; }
        public Vertex(double x, double y, double z, double bulge) : base(x, y, z) { Bulge = bulge; }
        public gPoint AsgPoint() { return new gPoint(x, y, z); }
    }

    public class Vertexes : vdArray<Vertex>
    {
        public void Add(double x, double y, double z, double bulge) { items.Add(new Vertex(x, y, z, bulge)); }
        public void Add(gPoint p) { items.Add(new Vertex(p)); }
    }

    public class gPoints : vdArray<gPoint>
    {
        public gPoints() { }
        public gPoints(gPoint[] points) { items.AddRange(points); }
        public void Add(double x, double y, double z) { Add(new gPoint(x, y, z)); }
        public void AddRange(gPoints points) { items.AddRange(points); }
        public gPoint FindClosest(gPoint p, bool is2D) { return items.OrderBy(q => is2D ? q.Distance2D(p) : Dist3(q, p)).FirstOrDefault(); }
        public int FindItem(gPoint p, double equality) { return items.FindIndex(q => q.Distance2D(p) <= equality && Math.Abs(q.z - p.z) <= equality); }
        public gPoints GetTransformCopy(Matrix m) { return new gPoints(items.Select(m.Transform).ToArray()); }
        public vdArray<gPoints> GetOutlineBoundaryaShape(double maxEdge)
        {
            GeometryFactory f = new GeometryFactory();
            NtsGeometry hull = ConcaveHull.ConcaveHullByLength(f.CreateMultiPointFromCoords(items.Select(p => new Coordinate(p.x, p.y)).ToArray()), maxEdge);
            vdArray<gPoints> result = new vdArray<gPoints>();
            for (int i = 0; i < hull.NumGeometries; i++)
            {
                NtsGeometry g = hull.GetGeometryN(i);
                Coordinate[] c = g is Polygon pg ? pg.ExteriorRing.Coordinates : g.Coordinates;
                result.Add(new gPoints(c.Select(k => new gPoint(k.X, k.Y)).ToArray()));
            }
            return result;
        }
        static double Dist3(gPoint a, gPoint b) { return Math.Sqrt(Math.Pow(a.x - b.x, 2) + Math.Pow(a.y - b.y, 2) + Math.Pow(a.z - b.z, 2)); }
        internal double Length() { double l = 0; for (int i = 1; i < items.Count; i++) l += items[i - 1].Distance2D(items[i]); return l; }
        internal double Area()
        {
            double a = 0;
            for (int i = 0; i < items.Count; i++) { gPoint p = items[i], q = items[(i + 1) % items.Count]; a += p.x * q.y - q.x * p.y; }
            return Math.Abs(a) / 2;
        }
    }

    public class Box
    {
        double x0 = double.MaxValue, y0 = double.MaxValue, x1 = double.MinValue, y1 = double.MinValue;
        internal Box(IEnumerable<gPoint> points) { foreach (gPoint p in points) { x0 = Math.Min(x0, p.x); y0 = Math.Min(y0, p.y); x1 = Math.Max(x1, p.x); y1 = Math.Max(y1, p.y); } }
        internal bool IsEmpty => x0 > x1;
        public double Xmin => x0;
        public double Ymin => y0;
        public double Xmax => x1;
        public double Ymax => y1;
        public double Bottom => y0;
        public double Width => IsEmpty ? 0 : x1 - x0;
        public double Height => IsEmpty ? 0 : y1 - y0;
        public gPoint MidPoint => new gPoint((x0 + x1) / 2, (y0 + y1) / 2);
        public gPoint UpperLeft => new gPoint(x0, y1);
        public gPoint LowerRight => new gPoint(x1, y0);
    }

    // 2D affine matrix: x' = a*x + b*y + c, y' = d*x + e*y + f, z unchanged.
    public class Matrix
    {
        internal double a = 1, b, c, d, e = 1, f;
        public Matrix() { }
        public Matrix(Matrix m) { a = m.a; b = m.b; c = m.c; d = m.d; e = m.e; f = m.f; }
        internal Matrix(double a, double b, double c, double d, double e, double f) { this.a = a; this.b = b; this.c = c; this.d = d; this.e = e; this.f = f; }
        /// <summary>
        /// z passes through unchanged, unlike the library's Matrix, a full 4×4 transform that also
        /// maps z.
        /// </summary>
        public gPoint Transform(gPoint p) { return new gPoint(a * p.x + b * p.y + c, d * p.x + e * p.y + f, p.z); }
        internal static Matrix Place(gPoint at, double sx, double sy, double rot, gPoint basePoint)
        {
            double cs = Math.Cos(rot), sn = Math.Sin(rot);
            Matrix m = new Matrix(cs * sx, -sn * sy, 0, sn * sx, cs * sy, 0);
            gPoint o = m.Transform(basePoint ?? new gPoint());
            m.c = at.x - o.x; m.f = at.y - o.y;
            return m;
        }
        internal Matrix Inverse()
        {
            double det = a * e - b * d;
            return new Matrix(e / det, -b / det, (b * f - e * c) / det, -d / det, a / det, (d * c - a * f) / det);
        }
        internal double Scale => Math.Sqrt(Math.Abs(a * e - b * d));
        internal double Rotation => Math.Atan2(d, a);
    }

    public class Globals
    {
        public static double RadiansToDegrees(double radians) { return radians * 180.0 / Math.PI; }
    }

    /// <summary>
    /// Only one flag is declared here, whereas the library's OsnapMode has the full set of snap
    /// modes such as end, middle and centre.
    /// </summary>
    [Flags]
    public enum OsnapMode { LimitPoint = 8192 }
}

namespace VectorDraw.Geometry.GPS
{
    public class GPS_POSITION
    {
        internal double Latitude, Longitude;
        public override string ToString() { return string.Format(CultureInfo.InvariantCulture, "{0:0.00000000}, {1:0.00000000}", Latitude, Longitude); }
    }

    // Stand-in GPS receiver: no device is read; it only carries the last position handed to it.
    public class Receiver
    {
        public GPS_POSITION Position { get; internal set; } = new GPS_POSITION();
    }
}
