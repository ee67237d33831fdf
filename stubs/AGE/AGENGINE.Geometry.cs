// Stand-in for AGE (AgEngine), its plane geometry: buffers, offsets, centroids, areas, simplify,
// densify, smoothing, splitting, trimming, unions, grids, contours, labels... computed from the
// caller's coordinates (drawing units, metres) with NetTopologySuite. Angles are in degrees where
// callers give limits and in radians where they rotate texts.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using NetTopologySuite.Algorithm;
using NetTopologySuite.Algorithm.Hull;
using NetTopologySuite.Densify;
using NetTopologySuite.Geometries;
using NetTopologySuite.Geometries.Utilities;
using NetTopologySuite.LinearReferencing;
using NetTopologySuite.Operation.Buffer;
using NetTopologySuite.Operation.Distance;
using NetTopologySuite.Operation.Linemerge;
using NetTopologySuite.Operation.Polygonize;
using NetTopologySuite.Operation.Union;
using NetTopologySuite.Simplify;
using NetTopologySuite.Triangulate;
using C = NetTopologySuite.Geometries.Coordinate;
using LC = System.Collections.Generic.List<NetTopologySuite.Geometries.Coordinate>;
using LLC = System.Collections.Generic.List<System.Collections.Generic.List<NetTopologySuite.Geometries.Coordinate>>;

namespace AGE
{
    public static partial class AGENGINE
    {
        // ---- helpers ----
        private static LineString Ls(IList<C> c) => _factory.CreateLineString(c == null ? new C[0] : c.Count == 1 ? new[] { c[0], c[0] } : c.ToArray());
        private static Point Pt(C c) => _factory.CreatePoint(new C(c.X, c.Y));
        private static Geometry Pg(LC c) => c == null || c.Count < 3 ? _factory.CreatePolygon() : GeometryFixer.Fix(_factory.CreatePolygon(Closed(c)));
        private static bool IsRing(LC c) => c.Count >= 4 && c[0].Equals2D(c[c.Count - 1]);
        private static Geometry Geo(LC c) => c.Count == 1 ? Pt(c[0]) : IsRing(c) ? Pg(c) : (Geometry)Ls(c);
        private static Geometry Union(IEnumerable<Geometry> g)
        {
            var l = g.Where(x => x != null && !x.IsEmpty).ToList();
            return l.Count == 0 ? _factory.CreatePolygon() : UnaryUnionOp.Union(l);
        }
        private static Geometry Area(IEnumerable<LC> rings) => Union((rings ?? new LLC()).Select(Pg));
        private static IEnumerable<Geometry> Parts(Geometry g)
        {
            for (int i = 0; i < g.NumGeometries; i++)
            {
                var p = g.GetGeometryN(i);
                if (p is GeometryCollection) foreach (var q in Parts(p)) yield return q;
                else if (!p.IsEmpty) yield return p;
            }
        }
        private static LLC Lines(Geometry g) => Parts(g).OfType<LineString>().Select(p => p.Coordinates.ToList()).Where(l => l.Count > 1).ToList();
        private static LLC Rings(Geometry g) => Parts(g).OfType<Polygon>().SelectMany(p => new[] { p.Shell }.Concat(p.Holes)).Select(r => r.Coordinates.ToList()).ToList();
        private static LLC Shells(Geometry g) => Parts(g).OfType<Polygon>().Select(p => p.Shell.Coordinates.ToList()).ToList();
        private static LC Big(Geometry g) => Parts(g).OfType<Polygon>().OrderByDescending(p => p.Area).Select(p => p.Shell.Coordinates.ToList()).FirstOrDefault() ?? new LC();
        private static LC Longest(Geometry g) => Lines(g).OrderByDescending(l => Ls(l).Length).FirstOrDefault() ?? new LC();
        private static double Ang(C a, C b) => Math.Atan2(b.Y - a.Y, b.X - a.X);
        private static double Turn(C a, C b, C c) => 180 - included_angle(a, b, c);
        private static C Lerp(C a, C b, double t) => new C(a.X + (b.X - a.X) * t, a.Y + (b.Y - a.Y) * t);
        // b moved away from a by d (towards a when d < 0).
        private static C Move(C a, C b, double d)
        {
            double l = a.Distance(b);
            return l == 0 ? b.Copy() : new C(b.X + (b.X - a.X) / l * d, b.Y + (b.Y - a.Y) / l * d);
        }
        private static LC Extend(LC c, double d0, double d1)
        {
            var r = c.ToList();
            if (r.Count < 2) return r;
            if (d0 > 0) r.Insert(0, Move(c[1], c[0], d0));
            if (d1 > 0) r.Add(Move(c[c.Count - 2], c[c.Count - 1], d1));
            return r;
        }
        private static double Size(Geometry g) => g.EnvelopeInternal.Width + g.EnvelopeInternal.Height + 1;
        // The part of g left of the directed line through p at angle ang (radians).
        private static Geometry Left(Geometry g, C p, double ang)
        {
            double r = Size(g) + p.Distance(g.EnvelopeInternal.Centre), ux = Math.Cos(ang) * r, uy = Math.Sin(ang) * r;
            var box = _factory.CreatePolygon(new[] { new C(p.X - ux, p.Y - uy), new C(p.X + ux, p.Y + uy), new C(p.X + ux - uy, p.Y + uy + ux), new C(p.X - ux - uy, p.Y - uy + ux), new C(p.X - ux, p.Y - uy) });
            return g.Intersection(box);
        }
        // Pieces of the line between the given distances along it.
        private static LLC CutAt(LC c, IEnumerable<double> at)
        {
            var ls = Ls(c);
            var li = new LengthIndexedLine(ls);
            var k = new[] { 0.0 }.Concat(at.Where(a => a > 1e-9 && a < ls.Length - 1e-9).OrderBy(a => a)).Concat(new[] { ls.Length }).Distinct().ToList();
            return Enumerable.Range(0, k.Count - 1).Select(i => li.ExtractLine(k[i], k[i + 1]).Coordinates.ToList()).Where(l => l.Count > 1).ToList();
        }
        private static LLC SplitAt(LC c, Func<int, bool> cut)
        {
            var res = new LLC();
            var cur = new LC();
            for (int i = 0; i < c.Count; i++)
            {
                cur.Add(c[i]);
                if (i > 0 && i < c.Count - 1 && cut(i)) { res.Add(cur); cur = new LC { c[i] }; }
            }
            if (cur.Count > 1) res.Add(cur);
            return res;
        }
        private static double Num(string s) => double.Parse(s.Trim().Replace(',', '.'), CultureInfo.InvariantCulture);

        // ---- measures, tests, conversions ----
        public static double angpts(C a, C b) => Ang(a, b);
        public static double included_angle(C a, C b, C c) => AngleUtility.AngleBetween(a, b, c) * 180 / Math.PI;
        public static C PolarPoints(C p, double ang, double d) => new C(p.X + d * Math.Cos(ang), p.Y + d * Math.Sin(ang));
        public static LineString AGE_LINESTRING(LC c) => Ls(c);
        public static MultiPolygon AGE_MPOLYGON(LLC rings) => _factory.CreateMultiPolygon(rings.SelectMany(r => Parts(Pg(r))).OfType<Polygon>().ToArray());
        public static MultiPolygon AE_MPOLYGONS(LLC rings) => _factory.CreateMultiPolygon(Parts(Area(rings)).OfType<Polygon>().ToArray());
        public static double AE_LENGTH_FEATURES(LLC lines) => lines.Sum(l => Ls(l).Length);
        public static bool AGE_IS_LINE_SHORT(LC c, double d) => Ls(c).Length < d;
        public static bool AGE_COVERED_CONTAINS(LC ring, LC line) => ring.Count >= 3 && line.Count > 0 && Pg(ring).Covers(line.Count == 1 ? (Geometry)Pt(line[0]) : Ls(line));
        public static bool AGE_TOUCHES(LC poly, LC obj, string mode) => poly.Count >= 3 && obj.Count > 0 && (mode == "PONTO" ? Pg(poly).Covers(Pt(obj[0])) : Pg(poly).Intersects(Ls(obj)));
        public static List<bool> AGE_INDEX_EMPTY_COVERED(LC points, LLC areas) => areas.Select(a => !points.Any(p => Pg(a).Covers(Pt(p)))).ToList();

        // Running totals: element i is the area of rings 0..i, the last one the total.
        public static List<double> AGE_SUM_AREAS(LLC rings)
        {
            double s = 0;
            return rings.Select(r => s += Pg(r).Area).ToList();
        }

        // [description, net area in hectares]: the summed areas minus the subtracted ones.
        public static List<string> AGE_NET_AREA(string desc, LLC add, LLC sub)
        {
            return new List<string> { desc, (Area(add).Difference(Area(sub)).Area / 10000).ToString("0.00") };
        }

        public static C AGE_CENTROID(LC c)
        {
            if (c == null || c.Count == 0) return new C(0, 0);
            var p = Geo(c).Centroid;
            return p.IsEmpty ? c[0].Copy() : p.Coordinate;
        }

        public static C AGE_CLOSEST_POINT(LC line, C p) => DistanceOp.NearestPoints(Ls(line), Pt(p))[0];

        // Corners (min, (max,min), max, (min,max), min) of the bounding box.
        public static LC AGE_GET_BBOX(LC c)
        {
            var e = Ls(c).EnvelopeInternal;
            return new LC { new C(e.MinX, e.MinY), new C(e.MaxX, e.MinY), new C(e.MaxX, e.MaxY), new C(e.MinX, e.MaxY), new C(e.MinX, e.MinY) };
        }

        public static (int index, LC CoveredDots) AGE_SELECT_COVERED(LLC polys, C p)
        {
            int i = polys.FindIndex(r => r.Count >= 3 && Pg(r).Covers(Pt(p)));
            return (i, i < 0 ? new LC() : polys[i]);
        }

        public static (C labelAreaCoord, double area) AGE_LABEL_AREA(LC ring)
        {
            var g = Pg(ring);
            return g.IsEmpty ? (AGE_CENTROID(ring), 0) : (g.InteriorPoint.Coordinate, g.Area);
        }

        // Text point at mid-length (moved one text height towards the reference point, if any),
        // the readable angle of the line there (radians) and its length.
        public static (C PontoTexto, double AngRot, double ComprLine) AGE_LABEL_LENGTH(LC line, C reference, double height)
        {
            var ls = Ls(line);
            var li = new LengthIndexedLine(ls);
            double len = ls.Length, h = Math.Min(len / 4, 0.01);
            C mid = li.ExtractPoint(len / 2), a = li.ExtractPoint(len / 2 - h), b = li.ExtractPoint(len / 2 + h);
            double ang = Ang(a, b);
            if (Math.Cos(ang) < -1e-9) ang += Math.PI;
            if (ang > Math.PI) ang -= 2 * Math.PI;
            if (reference != null && reference.Distance(mid) > 0) mid = Move(reference, mid, -Math.Min(height, reference.Distance(mid)));
            return (mid, ang, len);
        }

        // (nearest point of the line, point at distance d from it on the side of p).
        public static (C, C) AGE_OFFSET_SIDE(LC line, C p, double d)
        {
            var ls = Ls(line);
            C near = DistanceOp.NearestPoints(ls, Pt(p))[0];
            if (near.Distance(p) > 0) return (near, Lerp(near, p, d / near.Distance(p)));
            double a = Ang(line[0], line[line.Count - 1]) + Math.PI / 2;
            return (near, PolarPoints(near, a, d));
        }

        // The line offset towards p by the whole number of spacings that fit between them (less one
        // crop spacing with indent); true when p lies right of the line.
        public static (LC, bool) AGE_COVER(LC line, C p, double spc, double spcCrop, bool indent)
        {
            var ls = Ls(line);
            bool right = new LocationIndexedLine(ls).Project(p).GetSegment(ls).OrientationIndex(p) < 0;
            double dist = DistanceOp.NearestPoints(ls, Pt(p))[0].Distance(p);
            double d = (spc > 0 ? Math.Truncate(dist / spc) * spc : 0) - (indent ? spcCrop : 0);
            return (d <= 0 ? new LC() : Longest(OffsetCurve.GetCurve(ls, right ? -d : d)), right);
        }

        // ---- line editing ----
        public static LC AGE_EXTEND_CURVE(LC c, double d, C p) => c.Count < 2 ? c.ToList() : p.Distance(c[0]) < p.Distance(c[c.Count - 1]) ? Extend(c, d, 0) : Extend(c, 0, d);
        public static LC AE_ESTENDE_CURVA(LC c, int d, bool start, bool end) => Extend(c, start ? d : 0, end ? d : 0);
        public static LC AGE_SIMPLIFY_CURVE(LC c, double tol) => c.Count < 3 ? c.ToList() : DouglasPeuckerSimplifier.Simplify(Ls(c), tol).Coordinates.ToList();
        public static LC AGE_MINIMIZE_VERTICES(LC c) => AGE_SIMPLIFY_CURVE(c, 0.001);
        public static LC AGE_DENSIFY_CURVE(LC c, double d) => d > 0 && c.Count > 1 ? Densifier.Densify(Ls(c), d).Coordinates.ToList() : c.ToList();
        public static LC AGE_ADJUST_SPACING(LC c, double spc, bool keepVertices) => keepVertices || c.Count < 2 || spc <= 0 ? AGE_DENSIFY_CURVE(c, spc) : AGE_SUBDIVIDE_LINE(c, spc);
        private static LC AGE_SUBDIVIDE_LINE(LC c, double spc)
        {
            var ls = Ls(c);
            var li = new LengthIndexedLine(ls);
            int n = Math.Max(1, (int)Math.Round(ls.Length / spc));
            return Enumerable.Range(0, n + 1).Select(i => li.ExtractPoint(ls.Length * i / n)).ToList();
        }

        // Points from a to b no more than d apart.
        public static LC AGE_SUBDIVIDE(C a, C b, double d)
        {
            int n = d > 0 ? Math.Max(1, (int)Math.Ceiling(a.Distance(b) / d)) : 1;
            return Enumerable.Range(0, n + 1).Select(i => Lerp(a, b, (double)i / n)).ToList();
        }

        // Drops vertices closer than min to the previous one (keeping the ends), then adds vertices
        // so that none are more than max apart.
        public static LC AGE_CONTROL_SPACES(LC c, double min, double max)
        {
            var r = new LC();
            foreach (var p in c) if (r.Count == 0 || r[r.Count - 1].Distance(p) >= min) r.Add(p);
            if (c.Count > 1 && !r[r.Count - 1].Equals2D(c[c.Count - 1])) { if (r.Count > 1) r[r.Count - 1] = c[c.Count - 1]; else r.Add(c[c.Count - 1]); }
            return AGE_DENSIFY_CURVE(r, max);
        }

        // Removes the vertex of least triangle area until n remain (never fewer than 2).
        public static LC AGE_SIMPLIFY_TONUM(LC c, int n)
        {
            var r = c.ToList();
            while (r.Count > Math.Max(2, n))
            {
                int k = Enumerable.Range(1, r.Count - 2).OrderBy(i => Math.Abs(Triangle.Area(r[i - 1], r[i], r[i + 1]))).First();
                r.RemoveAt(k);
            }
            return r;
        }

        // Each corner replaced by a quadratic Bezier from `factor` of the way along its two sides
        // (factor > 1 read as percent); samples every `spacing` with controlSpacing, else 8.
        public static LC AGE_BEZIER_CURVE(LC c, double factor, bool controlSpacing, double spacing)
        {
            if (c.Count < 3) return c.ToList();
            double f = Math.Max(0, Math.Min(0.5, factor > 1 ? factor / 100 : factor));
            var r = new LC { c[0] };
            for (int i = 1; i < c.Count - 1; i++)
            {
                C p0 = Lerp(c[i], c[i - 1], f), p2 = Lerp(c[i], c[i + 1], f);
                int n = controlSpacing && spacing > 0 ? Math.Max(2, (int)Math.Ceiling((p0.Distance(c[i]) + c[i].Distance(p2)) / spacing)) : 8;
                for (int k = 0; k <= n; k++)
                {
                    double t = (double)k / n;
                    r.Add(Lerp(Lerp(p0, c[i], t), Lerp(c[i], p2, t), t));
                }
            }
            r.Add(c[c.Count - 1]);
            return r;
        }

        // Corner cutting (3 passes), inside the partial regions only when any are given; then the
        // vertex spacing is kept between minSpace and maxSpace.
        public static LLC AGE_SMOOTH_CURVE(LC c, double samples, double minSpace, double maxSpace, double includedAng, double turningRadius, LLC partial, int mode)
        {
            var area = partial != null && partial.Count > 0 ? Area(partial) : null;
            var r = c.ToList();
            for (int it = 0; it < 3 && r.Count > 2; it++)
            {
                var n = new LC { r[0] };
                for (int i = 1; i < r.Count - 1; i++)
                {
                    if (area == null || area.Covers(Pt(r[i]))) { n.Add(Lerp(r[i], r[i - 1], 0.25)); n.Add(Lerp(r[i], r[i + 1], 0.25)); }
                    else n.Add(r[i]);
                }
                n.Add(r[r.Count - 1]);
                r = n;
            }
            return new LLC { AGE_CONTROL_SPACES(r, minSpace, maxSpace) };
        }

        // Check of a pilot curve: segments shorter than min, longer than max, vertices turning more
        // than ang degrees, and [x, y, radius] where three vertices turn tighter than radius.
        public static (LLC Sulcos, LLC sulcosCruzamento, LC terraPivo, List<List<double>> SulcosDano) AGE_EVAL_CURVE(LC c, double min, double max, double ang, double radius)
        {
            var shortS = new LLC();
            var longS = new LLC();
            var pivots = new LC();
            var tight = new List<List<double>>();
            for (int i = 1; i < c.Count; i++)
            {
                double d = c[i - 1].Distance(c[i]);
                if (d < min) shortS.Add(new LC { c[i - 1], c[i] });
                if (d > max) longS.Add(new LC { c[i - 1], c[i] });
                if (i + 1 >= c.Count) continue;
                if (Turn(c[i - 1], c[i], c[i + 1]) > ang) pivots.Add(c[i]);
                double a2 = Math.Abs(Triangle.Area(c[i - 1], c[i], c[i + 1])) * 4;
                double rc = a2 > 0 ? c[i - 1].Distance(c[i]) * c[i].Distance(c[i + 1]) * c[i - 1].Distance(c[i + 1]) / a2 : double.MaxValue;
                if (rc < radius) tight.Add(new List<double> { c[i].X, c[i].Y, rc });
            }
            return (shortS, longS, pivots, tight);
        }

        public static LLC AGE_BREAK_BYANGLE(LC c, double ang) => SplitAt(c, i => Turn(c[i - 1], c[i], c[i + 1]) >= ang);
        public static LLC AGE_BREAK_BYVERTICES(LC c, int n)
        {
            int s = Math.Max(1, n - 1);
            return Enumerable.Range(0, Math.Max(1, (c.Count - 2) / s + 1)).Select(i => c.Skip(i * s).Take(s + 1).ToList()).Where(l => l.Count > 1).ToList();
        }

        // Pieces of length d ("S"/"Y"/"T"/"1" in round: equal pieces as near to d as fits).
        public static LLC AGE_BREAK_BYDIST(LC c, double d, string round)
        {
            double len = Ls(c).Length;
            if (d <= 0 || len <= d) return new LLC { c.ToList() };
            bool even = !string.IsNullOrEmpty(round) && "SYT1".IndexOf(char.ToUpperInvariant(round[0])) >= 0;
            double step = even ? len / Math.Max(1, Math.Round(len / d)) : d;
            return CutAt(c, Enumerable.Range(1, (int)(len / step) + 1).Select(i => i * step));
        }

        public static LLC AGE_SPLIT_LS_BYPOINTS(LC c, C[] points)
        {
            var li = new LengthIndexedLine(Ls(c));
            return CutAt(c, points.Select(p => li.Project(p)));
        }

        // The part before (end 0) or after (end 1) the point nearest p.
        public static LC AGE_REMOVE_SEGMENT(LC c, C p, int end)
        {
            var ls = Ls(c);
            var li = new LengthIndexedLine(ls);
            double at = li.Project(p);
            return (end == 0 ? li.ExtractLine(0, at) : li.ExtractLine(at, ls.Length)).Coordinates.ToList();
        }

        // Pieces broken where the line turns at least minAng degrees, shorter than minLen dropped,
        // each extended by ext at its broken ends.
        public static LLC AGE_EXTEND_HEADLANDS(LC c, double minAng, double minLen, double ext)
        {
            var p = AGE_BREAK_BYANGLE(c, minAng);
            if (p.Count < 2) return new LLC { c.ToList() };
            return p.Select((l, i) => Extend(l, i > 0 ? ext : 0, i < p.Count - 1 ? ext : 0)).Where(l => Ls(l).Length >= minLen).ToList();
        }

        public static LLC AGE_EXTEND_HEADLANDS_AT_POINTS(LC c, LC points, double ext)
        {
            var p = AGE_SPLIT_LS_BYPOINTS(c, points.ToArray());
            return p.Select((l, i) => Extend(l, i > 0 ? ext : 0, i < p.Count - 1 ? ext : 0)).ToList();
        }

        public static LC AGE_ARC2SEGS(AGE_GEOMETRY arc, double step, double tol)
        {
            double a0 = arc.ANGINI, a1 = arc.ANGFIN, r = arc.RAIO;
            if (arc.CCW) while (a1 <= a0) a1 += 2 * Math.PI;
            else while (a1 >= a0) a1 -= 2 * Math.PI;
            double st = step > 0 ? step : Math.PI / 180;
            if (tol > 0 && r > tol) st = Math.Min(st, 2 * Math.Acos(1 - tol / r));
            int n = Math.Min(100000, Math.Max(1, (int)Math.Ceiling(Math.Abs(a1 - a0) / st)));
            return Enumerable.Range(0, n + 1).Select(i => PolarPoints(arc.CENTRO, a0 + (a1 - a0) * i / n, r)).ToList();
        }

        public static LC AGE_CIRCLE(C centre, double r, double stepDegrees)
        {
            if (r <= 0) return new LC();
            int n = Math.Max(8, (int)Math.Ceiling(360 / Math.Max(0.1, stepDegrees)));
            return Enumerable.Range(0, n + 1).Select(i => PolarPoints(centre, 2 * Math.PI * (i % n) / n, r)).ToList();
        }

        // Ends of the two rows nearest each other: [end of a, end of b].
        public static LC AGE_GET_SHORTEST_SEGMENT(LC boundary, LC a, LC b)
        {
            if (a.Count == 0 || b.Count == 0) return new LC();
            return (from p in new[] { a[0], a[a.Count - 1] } from q in new[] { b[0], b[b.Count - 1] } orderby p.Distance(q) select new LC { p, q }).First();
        }

        // The row lengthened at both ends to the boundary and cut there.
        public static LC AGE_STRETCH_CUT(LC row, LC boundary)
        {
            var area = Pg(boundary);
            if (area.IsEmpty || row.Count < 2) return row.ToList();
            double d = Size(area) + Ls(row).EnvelopeInternal.Centre.Distance(area.EnvelopeInternal.Centre);
            var r = Longest(Ls(Extend(row, d, d)).Intersection(area));
            return r.Count > 1 ? r : row.ToList();
        }

        public static LC AGE_CUT_BYBUFFER(LC line, LC sector, double d) => Longest(Ls(line).Intersection(Pg(sector).Buffer(-d)));
        public static LC AGE_AFASTA(LC ring, double d) => Big(Pg(ring).Buffer(-d));
        public static LLC AGE_AFASTA_BDY(LC ring, double d) => Shells(Pg(ring).Buffer(-d));
        public static LC AGE_COLOR_TRACK(LC line, double width) => Big(Ls(line).Buffer(width / 2, EndCapStyle.Flat));
        public static LLC AGE_CUT_LINE(LC line, LLC rings) => Lines(Ls(line).Intersection(Area(rings)));
        public static LLC AGE_TRIM(LLC polys, LLC lines, bool inside)
        {
            var a = Area(polys);
            return lines.SelectMany(l => Lines(inside ? Ls(l).Intersection(a) : Ls(l).Difference(a))).ToList();
        }

        // Merges lines that share end points.
        public static LLC AGK_JOIN_LINES_2D(LLC lines)
        {
            var m = new LineMerger();
            m.Add(lines.Where(l => l.Count > 1).Select(l => (Geometry)Ls(l)));
            return m.GetMergedLineStrings().Select(g => g.Coordinates.ToList()).ToList();
        }

        // Nearest-neighbour chain from the westernmost point.
        public static LLC AGK_ORDER_POINTS(LC points)
        {
            var left = points.ToList();
            var r = new LC();
            var cur = left.OrderBy(p => p.X).FirstOrDefault();
            while (left.Count > 0)
            {
                var c0 = cur;
                cur = left.OrderBy(p => p.Distance(c0)).First();
                left.Remove(cur);
                r.Add(cur);
            }
            return new LLC { r };
        }

        // Breaks where neighbours are more than maxDis apart or the path turns more than minAng.
        public static LLC AGK_SPLIT_SEQUENCE(LC points, double maxDis, double minAng)
        {
            var parts = new LLC { new LC() };
            foreach (var p in points)
            {
                var cur = parts[parts.Count - 1];
                if (cur.Count > 0 && cur[cur.Count - 1].Distance(p) > maxDis) parts.Add(new LC());
                parts[parts.Count - 1].Add(p);
            }
            return parts.SelectMany(l => SplitAt(l, i => Turn(l[i - 1], l[i], l[i + 1]) > minAng)).ToList();
        }

        // The line's ends lengthened to the boundary, stopping width/2 short; empty if unchanged.
        public static LC AGK_EXTEND_TOCOVER(LC boundary, LC line, double width)
        {
            var area = Pg(boundary);
            if (area.IsEmpty || line.Count < 2) return new LC();
            double far = Size(area) + Ls(line).EnvelopeInternal.Centre.Distance(area.EnvelopeInternal.Centre);
            C Hit(C a, C b)
            {
                var h = Ls(new LC { b, Move(a, b, far) }).Intersection(area.Boundary).Coordinates.Where(p => p.Distance(b) > width / 2 + 1e-6).OrderBy(p => p.Distance(b)).FirstOrDefault();
                return h == null ? null : Move(b, h, -width / 2);
            }
            C s = Hit(line[1], line[0]), e = Hit(line[line.Count - 2], line[line.Count - 1]);
            if (s == null && e == null) return new LC();
            var r = line.ToList();
            if (s != null) r.Insert(0, s);
            if (e != null) r.Add(e);
            return r;
        }

        // Joins line ends closer than eDis whose directions differ at most eAng degrees (with cross,
        // also ends closer than cDis meeting at about a right angle); with endPoints any two ends,
        // else only the end of one line to the start of another.
        public static LLC AGK_JOIN_GAPS(LLC lines, bool endPoints, bool cross, double eDis, double eAng, double cDis)
        {
            var ls = lines.Where(l => l.Count > 1).Select(l => l.ToList()).ToList();
            while (true)
            {
                (int i, int j, LC a, LC b, double gap) best = (-1, -1, null, null, double.MaxValue);
                for (int i = 0; i < ls.Count; i++)
                    for (int j = 0; j < ls.Count; j++)
                    {
                        if (i == j) continue;
                        foreach (var (a, b) in endPoints ? new[] { (ls[i], ls[j]), (Rev(ls[i]), ls[j]), (ls[i], Rev(ls[j])) } : new[] { (ls[i], ls[j]) })
                        {
                            C p = a[a.Count - 1], q = b[0];
                            double gap = p.Distance(q);
                            double dirDiff = Math.Abs(((Ang(a[a.Count - 2], p) - Ang(q, b[1])) * 180 / Math.PI % 360 + 540) % 360 - 180);
                            bool ok = gap <= eDis && dirDiff <= eAng || cross && gap <= cDis && Math.Abs(dirDiff - 90) <= eAng;
                            if (ok && gap < best.gap) best = (i, j, a, b, gap);
                        }
                    }
                if (best.i < 0) return ls;
                ls[best.i] = best.a.Concat(best.b).ToList();
                ls.RemoveAt(best.j);
            }
        }
        private static LC Rev(LC l) { var r = l.ToList(); r.Reverse(); return r; }

        // Removes the loops of a self-crossing line; successful when there were any.
        public static (bool successful, LC sList) AGE_SELF_INTERSECTS(CoordinateList coords)
        {
            var c = coords.ToList();
            bool any = false;
            for (int guard = 0; guard < coords.Count; guard++)
            {
                bool closed = c.Count > 3 && c[0].Equals2D(c[c.Count - 1]);
                C x = null;
                int i = 0, j = 0;
                for (i = 0; i + 1 < c.Count && x == null; i++)
                    for (j = i + 2; j + 1 < c.Count && x == null; j++)
                        if (!(closed && i == 0 && j == c.Count - 2)) x = new LineSegment(c[i], c[i + 1]).Intersection(new LineSegment(c[j], c[j + 1]));
                if (x == null) break;
                i--; j--;
                c = c.Take(i + 1).Concat(new[] { x }).Concat(c.Skip(j + 1)).ToList();
                any = true;
            }
            return (any, c);
        }

        // ---- areas ----
        public static LLC AGE_BUFFER(LLC geoms, double d, bool union)
        {
            var b = geoms.Where(g => g.Count > 0).Select(g => Geo(g).Buffer(d)).ToList();
            return union ? Rings(Union(b)) : b.SelectMany(Rings).ToList();
        }

        public static LLC AGE_BOUNDARY(LC points, double maxEdge, bool holes)
        {
            if (points.Count < 3) return new LLC();
            return Rings(ConcaveHull.ConcaveHullByLength(_factory.CreateMultiPointFromCoords(points.ToArray()), maxEdge, holes));
        }

        public static LLC AGE_REMOVE_ROADS(LLC fields, double maxWidth) => Rings(Area(fields).Buffer(maxWidth / 2).Buffer(-maxWidth / 2));
        public static LLC AGK_OUTIN_BUFFER(LC ring, int f) => Parts(Pg(ring)).SelectMany(p => Shells(p.Buffer(f).Buffer(-f))).ToList();

        // Fields joined across gaps of up to lg; no second list.
        public static (LLC, LLC) AGE_UNION(List<MultiPolygon> polys, double lg) => (Rings(Union(polys.Select(p => p.Buffer(lg / 2))).Buffer(-lg / 2)), new LLC());

        // (field pieces left when strips of width w along the axes are cut out, the axes' parts in the fields)
        public static (LLC PASS_B, LLC PASS_L) AGE_ROAD(List<MultiPolygon> polys, List<LineString> axes, double w)
        {
            var area = Union(polys);
            var ax = Union(axes);
            return (Rings(area.Difference(ax.Buffer(Math.Max(w / 2, 1e-6), EndCapStyle.Flat))), Lines(ax.Intersection(area)));
        }

        // The faces formed by the outlines and the lines inside them, with their areas.
        public static (LLC NMs, List<double> AreaMs) AGE_ENCLOSED_AREAS(LLC polys, LLC lines)
        {
            var area = Area(polys);
            var pz = new Polygonizer();
            pz.Add(Union(polys.Select(p => (Geometry)Ls(Closed(p))).Concat(lines.Select(l => (Geometry)Ls(l)))));
            var faces = pz.GetPolygons().Where(f => area.Covers(f.InteriorPoint)).ToList();
            return (faces.Select(f => ((Polygon)f).Shell.Coordinates.ToList()).ToList(), faces.Select(f => f.Area).ToList());
        }

        // Parts of the polygon left and right of a line parallel to the direction line through p;
        // part1 is the side of the direction line, subArea its area in hectares.
        public static (LC part1, LC part2, double subArea) AGK_SUBAREA(LC boundary, LC direction, C p)
        {
            // A closed direction is the piece left by the last cut: the piece is divided, parallel
            // to that cut, which is its edge farthest inside the boundary.
            bool piece = IsRing(direction);
            var poly = Pg(piece ? direction : boundary);
            int e = piece ? Enumerable.Range(0, direction.Count - 1).OrderByDescending(i => Ls(boundary).Distance(Pt(Lerp(direction[i], direction[i + 1], 0.5)))).First() : 0;
            C d0 = direction[e], d1 = direction[piece ? e + 1 : direction.Count - 1], m = Lerp(d0, d1, 0.5);
            double ang = Ang(d0, d1);
            var left = Left(poly, p, ang);
            var right = poly.Difference(left);
            bool dirLeft = Math.Cos(ang) * (m.Y - p.Y) - Math.Sin(ang) * (m.X - p.X) > 0;
            var part1 = dirLeft ? left : right;
            return (Big(part1), Big(dirLeft ? right : left), part1.Area / 10000);
        }

        // (start of the direction line, angle across it towards the field, distance to the field).
        public static (C, double, double) AGK_EXTEND_DIRECTION(LC direction, LC boundary, C p)
        {
            C d0 = direction[0];
            double a = Ang(d0, direction[direction.Count - 1]) + Math.PI / 2;
            var poly = Pg(boundary);
            var ctr = poly.IsEmpty ? d0 : poly.Centroid.Coordinate;
            if (Math.Cos(a) * (ctr.X - d0.X) + Math.Sin(a) * (ctr.Y - d0.Y) < 0) a += Math.PI;
            double start = boundary.Count == 0 ? 0 : boundary.Min(q => Math.Cos(a) * (q.X - d0.X) + Math.Sin(a) * (q.Y - d0.Y));
            return (d0, a, start);
        }

        // The field split by a line parallel to a-b so that the left part has `area`; with a road,
        // a strip of roadWidth next to it is left out of the other part.
        public static LLC AGE_SUBDIVIDE_FIELD(LC ring, C a, C b, double area, bool road, double roadWidth)
        {
            var poly = Pg(ring);
            double ang = Ang(a, b), nx = -Math.Sin(ang), ny = Math.Cos(ang);
            if (area <= 0 || area >= poly.Area) return new LLC { ring.ToList() };
            double lo = ring.Min(q => (q.X - a.X) * nx + (q.Y - a.Y) * ny), hi = ring.Max(q => (q.X - a.X) * nx + (q.Y - a.Y) * ny);
            C At(double t) => new C(a.X + nx * t, a.Y + ny * t);
            for (int k = 0; k < 60; k++)
            {
                double t = (lo + hi) / 2;
                if (Left(poly, At(t), ang).Area > area) lo = t; else hi = t;
            }
            var p1 = Left(poly, At(lo), ang);
            var p2 = poly.Difference(Left(poly, At(lo - (road ? roadWidth : 0)), ang));
            return Rings(p1).Concat(Rings(p2)).ToList();
        }

        // Square cells of side d over the polygon: clipped to it with cut, else those whose centre is in it.
        public static LLC AGE_POLYGON_GRID(LC poly, double d, bool cut)
        {
            var area = Pg(poly);
            var res = new LLC();
            if (area.IsEmpty || d <= 0) return res;
            var e = area.EnvelopeInternal;
            for (double x = Math.Floor(e.MinX / d) * d; x < e.MaxX && res.Count < 100000; x += d)
                for (double y = Math.Floor(e.MinY / d) * d; y < e.MaxY; y += d)
                {
                    var cell = _factory.CreatePolygon(new[] { new C(x, y), new C(x + d, y), new C(x + d, y + d), new C(x, y + d), new C(x, y) });
                    if (cut) res.AddRange(Shells(cell.Intersection(area)));
                    else if (area.Covers(cell.Centroid)) res.Add(cell.Coordinates.ToList());
                }
            return res;
        }

        // Straight cover lines spaced esp across the area, parallel to edge number sel (0: to the
        // side giving the fewest lines), each as its two end points.
        public static LLC AGE_OPTIMIZE_COVER(LC limits, int sel, double esp)
        {
            var area = Pg(limits);
            var res = new LLC();
            if (area.IsEmpty || esp <= 0) return res;
            int k = limits.Count > 1 ? (sel - 1) % (limits.Count - 1) : 0;
            var ss = new MinimumDiameter(area).SupportingSegment.Coordinates;
            var s = sel > 0 && limits.Count > 1 ? new LineSegment(limits[k], limits[k + 1]) : new LineSegment(ss[0], ss[1]);
            double ang = s.Angle, ux = Math.Cos(ang), uy = Math.Sin(ang), r = Size(area);
            C o = s.P0;
            var proj = area.Coordinates.Select(q => -(q.X - o.X) * uy + (q.Y - o.Y) * ux).ToList();
            for (double t = proj.Min() + esp / 2; t < proj.Max() && res.Count < 100000; t += esp)
            {
                C m = new C(o.X - uy * t, o.Y + ux * t);
                res.AddRange(Lines(Ls(new LC { new C(m.X - ux * r, m.Y - uy * r), new C(m.X + ux * r, m.Y + uy * r) }).Intersection(area)).Select(l => new LC { l[0], l[l.Count - 1] }));
            }
            return res;
        }

        // Grid lines every dx/dy in the box p1-p2 with their coordinate texts (decimals, min width).
        public static (LLC VAs, LLC HAs, List<List<string>> VTs, List<List<string>> HTs) AGE_GRID_COORDS(C p1, C p2, double dx, double dy, int decimals, int width)
        {
            double x0 = Math.Min(p1.X, p2.X), x1 = Math.Max(p1.X, p2.X), y0 = Math.Min(p1.Y, p2.Y), y1 = Math.Max(p1.Y, p2.Y);
            var r = (new LLC(), new LLC(), new List<List<string>>(), new List<List<string>>());
            string T(double v) => v.ToString("F" + Math.Max(0, decimals)).PadLeft(width);
            for (double x = Math.Ceiling(x0 / dx) * dx; dx > 0 && x <= x1 && r.Item1.Count < 10000; x += dx) { r.Item1.Add(new LC { new C(x, y0), new C(x, y1) }); r.Item3.Add(new List<string> { T(x) }); }
            for (double y = Math.Ceiling(y0 / dy) * dy; dy > 0 && y <= y1 && r.Item2.Count < 10000; y += dy) { r.Item2.Add(new LC { new C(x0, y), new C(x1, y) }); r.Item4.Add(new List<string> { T(y) }); }
            return r;
        }

        // Survey description: from ORIGEM, one edge per row with azimuth (row[1], degrees from north,
        // decimal or D°M'S") and distance (row[2]); edge numbers and mid points for the labels.
        public static (LC vertices, List<int> vertexesNumEdges, LC middleDistances) AGE_MEMORIAL_COORDS(List<List<string>> rows, List<double> origin)
        {
            var v = new LC { new C(origin?.Count > 1 ? origin[0] : 0, origin?.Count > 1 ? origin[1] : 0) };
            var mids = new LC { v[0] };
            foreach (var row in rows.Where(r => r.Count >= 3))
            {
                var n = Regex.Matches(row[1], @"\d+(?:[.,]\d+)?").Cast<Match>().Select(m => Num(m.Value)).ToList();
                if (n.Count == 0 || !double.TryParse(row[2].Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out double dist)) continue;
                double az = (n[0] + (n.Count > 1 ? n[1] / 60 : 0) + (n.Count > 2 ? n[2] / 3600 : 0)) * Math.PI / 180;
                C last = v[v.Count - 1], p = new C(last.X + dist * Math.Sin(az), last.Y + dist * Math.Cos(az));
                v.Add(p);
                mids.Add(Lerp(last, p, 0.5));
            }
            return (v, Enumerable.Range(1, v.Count).ToList(), mids);
        }

        // Contour lines every dv from a triangulation of the points (triangles with a side longer
        // than maxSide, if > 0, left out).
        public static List<CNIVEL> AGE_CREATE_CONTOURS(List<CoordinateZ> pts, double dv, double maxSide)
        {
            var res = new List<CNIVEL>();
            if (pts == null || pts.Count < 3 || dv <= 0) return res;
            var z = pts.GroupBy(p => (p.X, p.Y)).ToDictionary(g => g.Key, g => g.First().Z);
            var b = new DelaunayTriangulationBuilder();
            b.SetSites(pts.Select(p => new C(p.X, p.Y)).ToList());
            double lo = Math.Ceiling(pts.Min(p => p.Z) / dv) * dv;
            var segs = new Dictionary<int, List<Geometry>>();
            foreach (var t in Parts(b.GetTriangles(_factory)))
            {
                var v = t.Coordinates.Take(3).Select(c => new CoordinateZ(c.X, c.Y, z.TryGetValue((c.X, c.Y), out double h) ? h : 0)).ToArray();
                if (maxSide > 0 && Enumerable.Range(0, 3).Any(i => v[i].Distance(v[(i + 1) % 3]) > maxSide)) continue;
                for (int k = Math.Max(0, (int)Math.Ceiling((v.Min(c => c.Z) - lo) / dv)); lo + k * dv <= v.Max(c => c.Z) && k < 100000; k++)
                {
                    double L = lo + k * dv;
                    var cut = new LC();
                    for (int i = 0; i < 3; i++)
                    {
                        CoordinateZ p = v[i], q = v[(i + 1) % 3];
                        if (p.Z < L) (p, q) = (q, p);
                        if (q.Z < L && p.Z >= L) cut.Add(Lerp(p, q, (L - p.Z) / (q.Z - p.Z)));
                    }
                    // A level through the triangle's top vertex only touches it.
                    if (cut.Count != 2 || cut[0].Equals2D(cut[1])) continue;
                    if (!segs.ContainsKey(k)) segs[k] = new List<Geometry>();
                    segs[k].Add(Ls(cut));
                }
            }
            foreach (var kv in segs)
            {
                var m = new LineMerger();
                m.Add(kv.Value);
                res.AddRange(m.GetMergedLineStrings().Select(l => new CNIVEL { COTA = lo + kv.Key * dv, COORDS = l.Coordinates.ToList() }));
            }
            return res;
        }

        // ---- comparisons between lines ----
        // (parts of the lines within lim of the originals, parts beyond, their total lengths)
        public static (LLC, LLC, double, double) AGE_ADHERE(LLC dest, LLC orig, double lim)
        {
            var zone = Union(orig.Select(o => Ls(o).Buffer(lim)));
            var good = dest.SelectMany(d => Lines(Ls(d).Intersection(zone))).ToList();
            var bad = dest.SelectMany(d => Lines(Ls(d).Difference(zone))).ToList();
            return (good, bad, AE_LENGTH_FEATURES(good), AE_LENGTH_FEATURES(bad));
        }

        // Pairs of lines whose vertices lie on average within lim of each other.
        public static List<LLC> AGE_PROCESSA(LLC lines, double lim)
        {
            var res = new List<LLC>();
            var used = new HashSet<int>();
            double Mean(LC a, LC b) { var lb = Ls(b); return a.Average(p => lb.Distance(Pt(p))); }
            for (int i = 0; i < lines.Count; i++)
            {
                if (used.Contains(i) || lines[i].Count < 2) continue;
                var j = Enumerable.Range(0, lines.Count).Where(k => k != i && !used.Contains(k) && lines[k].Count > 1)
                    .Select(k => (k, d: Mean(lines[i], lines[k]))).Where(x => x.d <= lim).OrderBy(x => x.d).Select(x => (int?)x.k).FirstOrDefault();
                if (j == null) continue;
                used.Add(i);
                used.Add(j.Value);
                res.Add(new LLC { lines[i], lines[j.Value] });
            }
            return res;
        }

        // Mid points between line a (densified) and its nearest points on b, where within tol.
        public static LC AGE_MIDLIN(LC a, LC b, double tol)
        {
            var lb = Ls(b);
            return AGE_DENSIFY_CURVE(a, Math.Max(tol / 2, 0.1)).Select(p => (p, q: DistanceOp.NearestPoints(lb, Pt(p))[0])).Where(x => x.p.Distance(x.q) <= tol).Select(x => Lerp(x.p, x.q, 0.5)).ToList();
        }

        // (overlaps between the areas, each pair apart with multi, total area, overlapped area)
        public static (LLC, double, double) AGE_OVERLAP_APP(LLC polys, bool multi)
        {
            var g = polys.Select(Pg).ToList();
            var ov = new List<Geometry>();
            for (int i = 0; i < g.Count; i++)
                for (int j = i + 1; j < g.Count; j++)
                    if (g[i].Intersects(g[j])) ov.Add(g[i].Intersection(g[j]));
            var u = Union(ov);
            return (multi ? ov.SelectMany(Rings).ToList() : Rings(u), Union(g).Area, u.Area);
        }

        // Lines whose distance (at mid-length) to the nearest other line is within min..max, the
        // others, and length x distance sums: all, nearer than min, farther than max.
        public static (LLC dentro, LLC fora, double areaTotal, double areaNaoPar, double areaLongePar) AGE_PARALLELISM(LLC lines, double min, double max)
        {
            var r = (new LLC(), new LLC(), 0.0, 0.0, 0.0);
            var ls = lines.Select(Ls).ToList();
            for (int i = 0; i < ls.Count; i++)
            {
                var mid = Pt(new LengthIndexedLine(ls[i]).ExtractPoint(ls[i].Length / 2));
                double d = ls.Where((l, k) => k != i).Select(l => l.Distance(mid)).DefaultIfEmpty(0).Min(), a = d * ls[i].Length;
                (d >= min && d <= max ? r.Item1 : r.Item2).Add(lines[i]);
                r.Item3 += a;
                if (d < min) r.Item4 += a;
                if (d > max) r.Item5 += a;
            }
            return r;
        }

        private static Geometry Others(List<Geometry> zones, int i) => Union(zones.Where((z, k) => k != i));
        public static LLC AGE_TOO_CLOSE(LLC lines, double d)
        {
            var z = lines.Select(l => Ls(l).Buffer(d)).ToList();
            return lines.SelectMany((l, i) => Lines(Ls(l).Intersection(Others(z, i)))).ToList();
        }
        public static List<LLC> AGE_CUT_TOO_CLOSE(LLC lines, double d)
        {
            var z = lines.Select(l => Ls(l).Buffer(d)).ToList();
            return lines.Select((l, i) => Lines(Ls(l).Difference(Others(z, i)))).ToList();
        }

        // One group per target (layers): the target with its parts within d of the cutters removed
        // (cut where it crosses them when d is 0).
        public static List<LLC> AGE_PAIR_CUT(LLC cutters, LLC targets, List<string> layers, double d)
        {
            var c = Union(cutters.Select(l => d > 0 ? Ls(l).Buffer(d) : Ls(l)));
            return layers.Select((s, i) => i < targets.Count ? Lines(Ls(targets[i]).Difference(c)) : new LLC()).ToList();
        }

        // ---- guidance lines in fields ----
        // Outlines of the field parts not yet covered that the new guide line crosses (and, with
        // adjacent, that touch the reference line).
        public static LLC AGE_COVERED(LLC fields, LC guide, LLC occupied, LC adjacent)
        {
            var free = Area(fields).Difference(Area(occupied));
            return Parts(free).Where(p => (guide == null || guide.Count < 2 || p.Intersects(Ls(guide))) && (adjacent == null || p.Distance(Ls(adjacent)) < 0.01)).SelectMany(Shells).ToList();
        }

        // n crop lines beside each guide, spc apart, inside the fields (when any).
        public static LLC AGE_CROP_LINES(LLC guides, LLC fields, int n, double spc, bool round)
        {
            var area = fields.Count > 0 ? Area(fields) : null;
            var res = new LLC();
            foreach (var g in guides.Where(x => x.Count > 1))
                for (int k = 1; k <= n; k++)
                {
                    var off = OffsetCurve.GetCurve(Ls(g), k * spc, 8, round ? JoinStyle.Round : JoinStyle.Mitre, 5);
                    res.AddRange(Lines(area == null ? off : off.Intersection(area)));
                }
            return res;
        }

        // Guide and crop lines with the parts within afa of the obstacles removed.
        public static (LLC guias, LLC contornos) AGE_OBSTACLES(LLC obstacles, LLC guides, LLC crops, double afa, double raio, bool inter, bool volta, C reference)
        {
            var zone = Union(obstacles.Where(o => o.Count > 0).Select(o => Geo(o).Buffer(Math.Max(afa, 0))));
            return (guides.SelectMany(g => Lines(Ls(g).Difference(zone))).ToList(), crops.SelectMany(g => Lines(Ls(g).Difference(zone))).ToList());
        }

        // (lines with vertices every step, the gaps of the boundary not covered by strips of width
        // along them, the gap area)
        public static (LLC listLinesOld, LLC listBlob, double TOTAGIA) AGE_ANIMATION(LLC lines, LC boundary, double step, double width, bool gaps, bool animate)
        {
            var strips = Union(lines.Where(l => l.Count > 1).Select(l => Ls(l).Buffer(width / 2, EndCapStyle.Flat)));
            var free = boundary != null && boundary.Count >= 3 ? Pg(boundary).Difference(strips) : _factory.CreatePolygon();
            return (lines.Select(l => AGE_DENSIFY_CURVE(l, step)).ToList(), gaps ? Shells(free) : new LLC(), free.Area);
        }
    }
}
