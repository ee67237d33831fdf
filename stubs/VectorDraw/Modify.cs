// Plain stand-in for the CAD component VectorDraw (VectorDraw.Professional.vdObjects.vdCommandAction):
// the editing commands move, copy, offset, trim, extend, break, write block and the point style dialog.
// A null argument is asked through ActionUtility (command line, clicks, or the test's Answers queue).
// Lines and polylines (bulge arcs included) are cut and offset here; intersections come from
// NetTopologySuite on the figures' outlines. Offset also takes circles and arcs.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using NetTopologySuite.Geometries;
using VectorDraw.Actions;
using VectorDraw.Geometry;
using VectorDraw.Professional.Constants;
using VectorDraw.Professional.vdCollections;
using VectorDraw.Professional.vdFigures;
using VectorDraw.Professional.vdPrimaries;
using NtsGeometry = NetTopologySuite.Geometries.Geometry;

namespace VectorDraw.Professional.vdObjects
{
    public partial class vdCommandAction
    {
        const double Eps = 1e-7;
        static readonly string[] PointModes = { "Plus", "Dot", "Cross", "Circle", "Square", "None" };

        vdEntities Home(vdFigure f) { return (f.Owner as vdLayout)?.Entities ?? doc.ActiveLayOut.Entities; }

        public bool CmdMove(vdSelection selection, object fromPoint, object toPoint) { return Displace("CmdMove", selection, fromPoint, toPoint, false); }

        public bool CmdCopy(vdSelection selection, object fromPoint, object toPoint) { return Displace("CmdCopy", selection, fromPoint, toPoint, true); }

        // Moves the figures in place, or adds moved copies with new handles.
        bool Displace(string name, vdSelection selection, object fromPoint, object toPoint, bool copy)
        {
            return Run(name, () =>
            {
                List<vdFigure> live = (selection ?? Input.getUserSelection()).Where(f => !f.Deleted).ToList();
                gPoint a = gPoint.Parse(fromPoint), b = gPoint.Parse(toPoint);
                if (live.Count == 0 || a == null && Input.getUserPoint(out a) != StatusCode.Success) return false;
                if (b == null && (b = Input.getUserRefPointLine(a)) == null) return false;
                Matrix m = Matrix.Place(b, 1, 1, 0, a);
                foreach (vdFigure f in live)
                {
                    vdFigure g = copy ? f.Copy() : f;
                    g.Transform(m);
                    if (copy) Home(f).AddItem(g);
                }
                return true;
            });
        }

        // Distance, then the figure, then a point on the side the copy goes to.
        public bool CmdOffset(object distance, vdFigure entity, object side)
        {
            return Run("CmdOffset", () =>
            {
                object given = distance ?? Input.getUserString();
                double d = given is IConvertible n && !(given is string) ? n.ToDouble(CultureInfo.InvariantCulture)
                    : double.TryParse(given?.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out double v) ? v : double.NaN;
                if (!(d > 0) || entity == null && Input.getUserEntity(out entity, out _) != StatusCode.Success) return false;
                gPoint s = gPoint.Parse(side);
                if (s == null && Input.getUserPoint(out s) != StatusCode.Success) return false;
                Track t = Track.Of(entity);
                List<vdFigure> options = new List<vdFigure>();
                foreach (double k in new[] { d, -d })
                {
                    vdFigure c = entity.Copy();
                    if (t != null) Reshape(c, t.Offset(k), t.Closed);
                    else if (c is vdCircle o && o.Radius + k > 0) o.Radius += k;
                    else if (c is vdArc r && r.Radius + k > 0) r.Radius += k;
                    else continue;
                    options.Add(c);
                }
                vdFigure best = options.OrderBy(c => c.Distance(s)).FirstOrDefault();
                if (best != null) Home(entity).AddItem(best);
                return best != null;
            });
        }

        // The edges (asked when null), then each line or polyline picked (until Enter or cancel) loses
        // the piece under the pick between its nearest cuts with the edges. Given figures lose the
        // piece at their first point.
        public bool CmdTrim(vdSelection cuttingEdges, vdSelection entities) { return EachPick("CmdTrim", cuttingEdges, entities, TrimAt); }

        // As trim, but the picked end of each line or polyline (straight end segment) is lengthened to the nearest edge.
        public bool CmdExtend(vdSelection boundaryEdges, vdSelection entities) { return EachPick("CmdExtend", boundaryEdges, entities, ExtendAt); }

        bool EachPick(string name, vdSelection edges, vdSelection entities, Func<List<vdFigure>, vdFigure, gPoint, bool> job)
        {
            return Run(name, () =>
            {
                List<vdFigure> e = (edges ?? Input.getUserSelection()).Where(f => !f.Deleted).ToList();
                bool done = false;
                if (e.Count == 0) return false;
                if (entities != null) foreach (vdFigure f in entities.ToList()) done |= job(e, f, f.PickPoint());
                else while (Input.getUserEntity(out vdFigure f, out gPoint p) == StatusCode.Success) { done |= job(e, f, p); doc.Redraw(true); }
                return done;
            });
        }

        bool TrimAt(List<vdFigure> edges, vdFigure f, gPoint pick)
        {
            Track t = Track.Of(f);
            if (t == null || f.Deleted) return false;
            NtsGeometry shape = f.Shape();
            List<double> cuts = new List<double>();
            foreach (double c in edges.Where(e => e != f).SelectMany(e => shape.Intersection(e.Shape()).Coordinates).Select(k => t.ParamOf(new gPoint(k.X, k.Y))).OrderBy(c => c))
                if ((t.Closed || c > Eps && c < t.Count - Eps) && (cuts.Count == 0 || c - cuts.Last() > Eps)) cuts.Add(c);
            if (t.Closed && cuts.Count > 1 && cuts.Last() > t.Count - Eps) cuts.RemoveAt(cuts.Count - 1);
            double tp = t.ParamOf(pick);
            List<List<Vertex>> rest = new List<List<Vertex>>();
            if (t.Closed)
            {
                if (cuts.Count < 2) return false;
                double lo = cuts.Any(c => c < tp) ? cuts.Where(c => c < tp).Max() : cuts.Max() - t.Count, hi = cuts.Any(c => c > tp) ? cuts.Where(c => c > tp).Min() : cuts.Min() + t.Count;
                rest.Add(t.Piece(hi, lo + t.Count));
            }
            else
            {
                if (cuts.Count == 0) return false;
                double lo = cuts.Where(c => c < tp).DefaultIfEmpty(0).Max(), hi = cuts.Where(c => c > tp).DefaultIfEmpty(t.Count).Min();
                if (lo > Eps) rest.Add(t.Piece(0, lo));
                if (hi < t.Count - Eps) rest.Add(t.Piece(hi, t.Count));
            }
            return Keep(f, rest);
        }

        bool ExtendAt(List<vdFigure> edges, vdFigure f, gPoint pick)
        {
            Track t = Track.Of(f);
            if (t == null || t.Closed || f.Deleted) return false;
            int n = t.V.Count;
            bool atEnd = t.ParamOf(pick) > t.Count / 2.0;
            Vertex end = atEnd ? t.V[n - 1] : t.V[0], next = atEnd ? t.V[n - 2] : t.V[1];
            double l = end.Distance2D(next);
            if ((atEnd ? next : end).Bulge != 0 || l == 0) return false;
            List<vdFigure> others = edges.Where(e => e != f).ToList();
            Box box = new Box(others.SelectMany(e => e.Outline()).Concat(new[] { end }));
            double reach = box.Width + box.Height + 1;
            LineString ray = new GeometryFactory().CreateLineString(new[] { new Coordinate(end.x, end.y), new Coordinate(end.x + (end.x - next.x) / l * reach, end.y + (end.y - next.y) / l * reach) });
            gPoint hit = others.SelectMany(e => ray.Intersection(e.Shape()).Coordinates).Select(k => new gPoint(k.X, k.Y)).Where(p => p.Distance2D(end) > Eps).OrderBy(p => p.Distance2D(end)).FirstOrDefault();
            if (hit == null) return false;
            end.x = hit.x;
            end.y = hit.y;
            Reshape(f, t.V, false);
            return true;
        }

        // The figure, its pick being the first point, then the second point; the part between them goes.
        public bool CmdBreak(vdFigure entity, object firstPoint, object secondPoint)
        {
            return Run("CmdBreak", () =>
            {
                gPoint a = gPoint.Parse(firstPoint), b = gPoint.Parse(secondPoint);
                if (entity == null) { if (Input.getUserEntity(out entity, out gPoint pick) != StatusCode.Success) return false; a = a ?? pick; }
                Track t = Track.Of(entity);
                if (t == null || entity.Deleted || a == null && Input.getUserPoint(out a) != StatusCode.Success) return false;
                if (b == null && (b = Input.getUserRefPointLine(a)) == null) return false;
                double t1 = t.ParamOf(a), t2 = t.ParamOf(b);
                List<List<Vertex>> rest = new List<List<Vertex>>();
                if (t.Closed) rest.Add(t.Piece(t2, t1 + (t1 <= t2 ? t.Count : 0)));
                else
                {
                    if (t1 > t2) { double x = t1; t1 = t2; t2 = x; }
                    if (t1 > Eps) rest.Add(t.Piece(0, t1));
                    if (t2 < t.Count - Eps) rest.Add(t.Piece(t2, t.Count));
                }
                return Keep(entity, rest);
            });
        }

        // The figure takes the first piece; each further piece is a copy with a new handle.
        bool Keep(vdFigure f, List<List<Vertex>> pieces)
        {
            if (pieces.Count == 0) return false;
            foreach (List<Vertex> p in pieces.Skip(1)) { vdFigure c = f.Copy(); Reshape(c, p, false); Home(f).AddItem(c); }
            Reshape(f, pieces[0], false);
            return true;
        }

        static void Reshape(vdFigure f, List<Vertex> v, bool closed)
        {
            if (f is vdLine l) { l.StartPoint = v[0].AsgPoint(); l.EndPoint = v[v.Count - 1].AsgPoint(); }
            if (!(f is vdPolyline p)) return;
            Vertexes list = new Vertexes();
            foreach (Vertex x in v) list.Add(x);
            p.VertexList = list;
            p.Flag = closed ? VdConstPlineFlag.PlFlagCLOSE : VdConstPlineFlag.PlFlagOPEN;
        }

        // A drawing file (this stand-in's format) with copies of the figures, for Blocks.AddFromFile.
        public bool CmdWriteBlock(string fileName, vdSelection selection)
        {
            List<vdFigure> live = (selection ?? Input.getUserSelection()).Where(f => !f.Deleted).ToList();
            return !string.IsNullOrEmpty(fileName) && live.Count > 0 && doc.WriteCopy(fileName, live);
        }

        // How points are drawn: a mark and its size in pixels.
        public bool CmdPointStyleDialog()
        {
            using (Form form = new Form { Text = "Point style", Width = 260, Height = 140, StartPosition = FormStartPosition.CenterParent, FormBorderStyle = FormBorderStyle.FixedDialog })
            {
                ComboBox mode = new ComboBox { Dock = DockStyle.Top, DropDownStyle = ComboBoxStyle.DropDownList };
                mode.Items.AddRange(PointModes);
                mode.SelectedIndex = Math.Max(0, Math.Min(PointModes.Length - 1, doc.PointMode));
                NumericUpDown size = new NumericUpDown { Dock = DockStyle.Top, Minimum = 1, Maximum = 100, DecimalPlaces = 1, Value = (decimal)Math.Max(1, Math.Min(100, doc.PointSize)) };
                Button ok = new Button { Text = "OK", Dock = DockStyle.Bottom, DialogResult = DialogResult.OK };
                form.Controls.Add(size);
                form.Controls.Add(new Label { Text = "Size in pixels", Dock = DockStyle.Top, TextAlign = System.Drawing.ContentAlignment.BottomLeft });
                form.Controls.Add(mode);
                form.Controls.Add(ok);
                form.AcceptButton = ok;
                if (form.ShowDialog(doc.BaseControl?.FindForm()) != DialogResult.OK) return false;
                doc.PointMode = mode.SelectedIndex;
                doc.PointSize = (double)size.Value;
                doc.Redraw(true);
                return true;
            }
        }

        // A line or polyline as vertices with bulges; a parameter runs along it as segment index plus fraction.
        class Track
        {
            internal readonly List<Vertex> V;
            internal readonly bool Closed;
            Track(IEnumerable<Vertex> v, bool closed) { V = v.ToList(); Closed = closed; }
            internal int Count => Closed ? V.Count : V.Count - 1;

            internal static Track Of(vdFigure f)
            {
                if (f is vdLine l) return new Track(new[] { new Vertex(l.StartPoint.x, l.StartPoint.y, l.StartPoint.z, 0), new Vertex(l.EndPoint.x, l.EndPoint.y, l.EndPoint.z, 0) }, false);
                return f is vdPolyline p && p.VertexList.Count > 1 ? new Track(p.VertexList.Select(v => new Vertex(v)), p.Flag == VdConstPlineFlag.PlFlagCLOSE) : null;
            }

            gPoint End(int i) { return V[(i + 1) % V.Count]; }

            // Centre and signed sweep of a bulge segment.
            gPoint Centre(int i, out double sweep)
            {
                Vertex a = V[i];
                gPoint b = End(i);
                double l = a.Distance2D(b), h = l * (1 - a.Bulge * a.Bulge) / (4 * a.Bulge);
                sweep = 4 * Math.Atan(a.Bulge);
                return new gPoint((a.x + b.x) / 2 - h * (b.y - a.y) / l, (a.y + b.y) / 2 + h * (b.x - a.x) / l);
            }

            internal gPoint At(double t)
            {
                if (Closed) t = ((t % Count) + Count) % Count;
                int i = Math.Min((int)t, Count - 1);
                double f = t - i;
                Vertex a = V[i];
                gPoint b = End(i);
                if (a.Bulge == 0 || a.Distance2D(b) == 0) return new gPoint(a.x + f * (b.x - a.x), a.y + f * (b.y - a.y), a.z);
                gPoint c = Centre(i, out double sweep);
                return c.Polar(c.AngleTo(a) + f * sweep, c.Distance2D(a));
            }

            double Fraction(int i, gPoint p)
            {
                Vertex a = V[i];
                gPoint b = End(i);
                double dx = b.x - a.x, dy = b.y - a.y, l = dx * dx + dy * dy;
                if (l == 0) return 0;
                if (a.Bulge == 0) return Math.Max(0, Math.Min(1, ((p.x - a.x) * dx + (p.y - a.y) * dy) / l));
                gPoint c = Centre(i, out double sweep);
                double r = ((c.AngleTo(p) - c.AngleTo(a)) * Math.Sign(sweep) % (2 * Math.PI) + 2 * Math.PI) % (2 * Math.PI), s = Math.Abs(sweep);
                return r <= s ? r / s : r - s < 2 * Math.PI - r ? 1 : 0;
            }

            internal double ParamOf(gPoint p)
            {
                double best = double.MaxValue, t = 0;
                for (int i = 0; i < Count; i++)
                {
                    double f = Fraction(i, p), d = At(i + f).Distance2D(p);
                    if (d < best) { best = d; t = i + f; }
                }
                return t;
            }

            // The stretch from t0 to t1 (t1 > t0, past Count on a closed track), bulges cut to match.
            internal List<Vertex> Piece(double t0, double t1)
            {
                List<Vertex> r = new List<Vertex>();
                for (int k = (int)Math.Floor(t0); k < t1; k++)
                {
                    double s = Math.Max(t0, k), e = Math.Min(t1, k + 1), bulge = V[k % Count].Bulge;
                    if (e - s < Eps) continue;
                    gPoint q = At(s);
                    r.Add(new Vertex(q.x, q.y, q.z, Math.Tan(Math.Atan(bulge) * (e - s))));
                }
                gPoint last = At(t1);
                r.Add(new Vertex(last.x, last.y, last.z, 0));
                return r;
            }

            // Each vertex moves by d to the left (right when negative) along the mitre of its segments' normals; bulges stay.
            internal List<Vertex> Offset(double d)
            {
                List<Vertex> r = new List<Vertex>();
                for (int i = 0; i < V.Count; i++)
                {
                    gPoint nIn = i > 0 || Closed ? Normal((i - 1 + V.Count) % V.Count, true) : null, nOut = i < Count ? Normal(i, false) : null;
                    gPoint m = nIn ?? nOut;
                    if (nIn != null && nOut != null)
                    {
                        double k = 1 + nIn.x * nOut.x + nIn.y * nOut.y;
                        if (k > 1e-9) m = new gPoint((nIn.x + nOut.x) / k, (nIn.y + nOut.y) / k);
                    }
                    r.Add(new Vertex(V[i].x + d * m.x, V[i].y + d * m.y, V[i].z, V[i].Bulge));
                }
                return r;
            }

            // The left normal of segment i at its end (or start).
            gPoint Normal(int i, bool atEnd)
            {
                gPoint a = V[i], b = End(i);
                double angle = a.AngleTo(b) + (atEnd ? 2 : -2) * Math.Atan(V[i].Bulge);
                return new gPoint(-Math.Sin(angle), Math.Cos(angle));
            }
        }
    }
}
