// Plain stand-in for the CAD component VectorDraw (VectorDraw.Professional.vdObjects.vdCommandAction):
// the Cmd* commands, zoom/pan, undo/redo and the prompt. Interactive commands take their points and
// values through ActionUtility (command line, clicks, or the test's Answers queue); the geometry
// (joins, fillets, 3-point arcs, scaling, areas) is computed. The clipboard is kept in this process only.
using System;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using VectorDraw.Actions;
using VectorDraw.Geometry;
using VectorDraw.Professional.ActionUtilities;
using VectorDraw.Professional.Constants;
using VectorDraw.Professional.vdCollections;
using VectorDraw.Professional.vdFigures;
using VectorDraw.Professional.vdPrimaries;

namespace VectorDraw.Professional.vdObjects
{
    public partial class vdCommandAction
    {
        static List<vdFigure> clipboard = new List<vdFigure>();
        static gPoint clipboardBase = new gPoint();
        readonly vdDocument doc;
        internal vdCommandAction(vdDocument doc) { this.doc = doc; }
        ActionUtility Input => doc.ActionUtility;
        public int OpenLoops { get; internal set; }

        public void Prompt(object text) { doc.Prompt(text?.ToString()); }
        public void RegenAll() { doc.Redraw(true); }
        public void Undo(string what) { doc.Undo(what); }
        public void Redo() { doc.Redo(); }

        bool Run(string name, Func<bool> job)
        {
            BaseAction action = new BaseAction(name);
            if (!doc.StartAction(action)) return false;
            try { return job(); }
            catch (Exception e) when (e is ArgumentException || e is InvalidOperationException || e is NullReferenceException || e is IndexOutOfRangeException)
            {
                doc.ErrorAction(action);
                return false;
            }
            finally { doc.EndAction(action); doc.Redraw(true); }
        }

        void Add(vdFigure figure) { doc.ActiveLayOut.Entities.AddItem(figure); }

        // Points until Enter or cancel; "C" closes the outline. Null when no point was given.
        vdPolyline AskPolyline()
        {
            if (Input.getUserPoint(out gPoint first) != StatusCode.Success) return null;
            vdPolyline p = new vdPolyline(doc);
            p.VertexList.Add(first);
            while (true)
            {
                object o = Input.Ask("ActionGetRefPoint", p.VertexList.Last);
                if (o is string s && s.Trim().ToUpperInvariant() == "C") { p.Flag = VdConstPlineFlag.PlFlagCLOSE; break; }
                gPoint next = gPoint.Parse(o);
                if (next == null) break;
                p.VertexList.Add(next);
            }
            return p;
        }

        public vdPolyline getUserPolyline() { return AskPolyline(); }

        public bool CmdPolyLine(string parameters)
        {
            return Run("CmdPolyLine", () => { vdPolyline p = AskPolyline(); if (p == null || p.VertexList.Count < 2) return false; Add(p); return true; });
        }

        public void CmdLine(string parameters)
        {
            Run("CmdLine", () =>
            {
                if (Input.getUserPoint(out gPoint p) != StatusCode.Success) return false;
                for (gPoint q; (q = Input.getUserRefPointLine(p)) != null; p = q) Add(new vdLine(doc, p, q));
                return true;
            });
        }

        // Arc through three picked points.
        public void CmdArc(object center, object start, object end, object direction)
        {
            // The four arguments are ignored in this stub, and the three points are always asked
            // for, first the start, then a point on the arc, then the end.
            Run("CmdArc", () =>
            {
                if (Input.getUserPoint(out gPoint a) != StatusCode.Success) return false;
                gPoint b = Input.getUserRefPointLine(a), e = b == null ? null : Input.getUserRefPointLine(b);
                if (e == null) return false;
                double d = 2 * (a.x * (b.y - e.y) + b.x * (e.y - a.y) + e.x * (a.y - b.y));
                if (Math.Abs(d) < 1e-12) return false;
                double a2 = a.x * a.x + a.y * a.y, b2 = b.x * b.x + b.y * b.y, e2 = e.x * e.x + e.y * e.y;
                gPoint c = new gPoint((a2 * (b.y - e.y) + b2 * (e.y - a.y) + e2 * (a.y - b.y)) / d, (a2 * (e.x - b.x) + b2 * (a.x - e.x) + e2 * (b.x - a.x)) / d);
                bool ccw = (b.x - a.x) * (e.y - a.y) - (b.y - a.y) * (e.x - a.x) > 0;
                Add(ccw ? new vdArc(doc, c, c.Distance2D(a), c.AngleTo(a), c.AngleTo(e)) : new vdArc(doc, c, c.Distance2D(a), c.AngleTo(e), c.AngleTo(a)));
                return true;
            });
        }

        public bool CmdRect(object corner1, object corner2)
        {
            return Run("CmdRect", () =>
            {
                gPoint a = gPoint.Parse(corner1), b = gPoint.Parse(corner2);
                if (a == null && Input.getUserPoint(out a) != StatusCode.Success) return false;
                if (b == null && (b = gPoint.Parse(Input.Ask("ActionGetRect", a))) == null) return false;
                vdPolyline p = new vdPolyline(doc, new gPoints { a, new gPoint(b.x, a.y), b, new gPoint(a.x, b.y) }) { Flag = VdConstPlineFlag.PlFlagCLOSE };
                Add(p);
                return true;
            });
        }

        // The area and perimeter of the outline the user picks.
        public void CmdArea(string mode, string subMode, out double area, out double perimeter)
        {
            vdPolyline p = AskPolyline();
            if (p != null) p.Flag = VdConstPlineFlag.PlFlagCLOSE;
            area = p == null ? 0 : p.Area();
            perimeter = p == null ? 0 : p.Length();
            doc.Echo(string.Format(CultureInfo.InvariantCulture, "\r\nArea = {0:0.####}, Perimeter = {1:0.####}", area, perimeter));
        }

        public void Pan()
        {
            Run("ActionPan", () =>
            {
                if (Input.getUserPoint(out gPoint a) != StatusCode.Success) return false;
                gPoint b = Input.getUserRefPointLine(a);
                if (b == null) return false;
                gPoint c = doc.ViewCenter;
                doc.ViewCenter = new gPoint(c.x - (b.x - a.x), c.y - (b.y - a.y));
                return true;
            });
        }

        // "E" extents, "W" a picked window, "SEL" the box of the selection given first.
        public void Zoom(string how, object first, object second)
        {
            string h = (how ?? "").ToUpperInvariant();
            if (h == "E") doc.ZoomExtents();
            else if (h == "SEL" && first is vdSelection s && s.Count > 0) { Box b = s.GetBoundingBox(); doc.ZoomWindow(new gPoint(b.Xmin, b.Ymin), new gPoint(b.Xmax, b.Ymax)); }
            else if (h == "W")
                Run("ActionZoomWindow", () =>
                {
                    if (Input.getUserPoint(out gPoint a) != StatusCode.Success) return false;
                    gPoint b = gPoint.Parse(Input.Ask("ActionGetRect", a));
                    if (b != null) doc.ZoomWindow(a, b);
                    return b != null;
                });
        }

        // "ALL" takes every visible figure of the layout, "USERCP"/"USERWP"/"FP" a picked crossing
        // polygon, window polygon or fence, anything else the user's picks; the result is VDRAW_PREVIOUS_SELSET.
        public bool CmdSelect(string mode)
        {
            vdSelection previous = doc.Selections.FindName("VDRAW_PREVIOUS_SELSET");
            if (previous == null) { previous = new vdSelection("VDRAW_PREVIOUS_SELSET"); doc.Selections.Add(previous); }
            previous.SetUnRegisterDocument(doc);
            previous.RemoveAll();
            string m = (mode ?? "").ToUpperInvariant();
            if (m == "ALL") previous.AddItems(doc.ActiveLayOut.Entities.Where(doc.Selectable));
            else if (m == "USERCP" || m == "USERWP" || m == "FP")
            {
                vdPolyline p = AskPolyline();
                if (p == null) return false;
                previous.SelectWorld(m == "FP" ? Render.RenderSelect.SelectingMode.Fence : m == "USERCP" ? Render.RenderSelect.SelectingMode.CrossingWindowPolygon : (Render.RenderSelect.SelectingMode)3, p.GetGripPoints());
            }
            else
            {
                vdSelection s = Input.getUserSelection();
                if (s == null) return false;
                previous.AddRange(s);
            }
            return previous.Count > 0;
        }

        public bool CmdClipCopy(vdSelection selection) { return CmdClipCopy(selection, null); }

        public bool CmdClipCopy(vdSelection selection, object basePoint)
        {
            List<vdFigure> live = selection.Where(f => !f.Deleted).ToList();
            if (live.Count == 0) return false;
            clipboard = live.Select(f => f.Copy()).ToList();
            clipboardBase = gPoint.Parse(basePoint) ?? new Box(live.SelectMany(f => f.GetGripPoints())).MidPoint;
            return true;
        }

        // Pastes the clipboard as one block insert at the point (asked when null).
        public bool CmdClipPaste(gPoint at)
        {
            return Run("CmdClipPaste", () =>
            {
                if (clipboard.Count == 0 || at == null && Input.getUserPoint(out at) != StatusCode.Success) return false;
                vdBlock b = doc.Blocks.Add("*PASTE" + doc.NewHandle().ToStringValue());
                b.Origin = new gPoint(clipboardBase);
                foreach (vdFigure f in clipboard) b.Entities.Add(doc.Import(f));
                Add(new vdInsert(doc, b, at, 0, 1, 1, 1));
                return true;
            });
        }

        public bool CmdExplode(vdInsert insert)
        {
            if (insert == null || insert.Block == null) return false;
            vdEntities target = (insert.Owner as vdLayout)?.Entities ?? doc.ActiveLayOut.Entities;
            target.AddItems(insert.Explode().ToList());
            insert.Deleted = true;
            doc.Redraw(true);
            return true;
        }

        public bool CmdInsert(string blockName, gPoint at, int scaleX, int scaleY, int rotation)
        {
            vdBlock b = doc.Blocks.FindName(blockName);
            if (b == null || at == null && Input.getUserPoint(out at) != StatusCode.Success) return false;
            Add(new vdInsert(doc, b, at, rotation, scaleX, scaleY, 1));
            doc.Redraw(true);
            return true;
        }

        // Copies the live figures of the selection into the named block (created when missing) and deletes them.
        public bool CmdMakeBlock(string blockName, gPoint basePoint, vdSelection selection)
        {
            vdBlock b = doc.Blocks.FindName(blockName) ?? doc.Blocks.Add(blockName);
            b.Origin = new gPoint(basePoint ?? new gPoint());
            foreach (vdFigure f in selection.Where(f => !f.Deleted).ToList()) { b.Entities.Add(f.Copy()); f.Deleted = true; }
            return b.Entities.Count > 0;
        }

        public bool CmdScale(vdSelection selection, gPoint basePoint, object factor)
        {
            return Run("CmdScale", () =>
            {
                if (basePoint == null && Input.getUserPoint(out basePoint) != StatusCode.Success) return false;
                string text = factor?.ToString() ?? Input.getUserString();
                if (!double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double s) || s <= 0) return false;
                Matrix m = Matrix.Place(basePoint, s, s, 0, basePoint);
                foreach (vdFigure f in selection) f.Transform(m);
                return true;
            });
        }

        // An aligned dimension: the measured line and its length as text at the given point.
        public bool CmdDim(VdConstDimType type, gPoints points, gPoint textPoint, int unused)
        {
            // The type and the last argument are ignored, and the result is a two-point polyline
            // plus an MText of the length with two decimals. VectorDraw makes one dimension figure
            // instead. The text height is a twentieth of the length, and never below 0.001. A
            // 10-unit span gives "10.00" at height 0.5, placed at the midpoint of the two points
            // when no text point is given.
            if (points == null || points.Count < 2) return false;
            double d = points[0].Distance2D(points[1]);
            Add(new vdPolyline(doc, new gPoints { points[0], points[1] }));
            Add(new vdMText(doc, d.ToString("0.00", CultureInfo.InvariantCulture), textPoint ?? new Box(points).MidPoint, Math.Max(d / 20, 1e-3)));
            doc.Redraw(true);
            return true;
        }

        public void CmdChangeOrder(vdFigure figure, bool toBack) { ((figure.Owner as vdLayout)?.Entities ?? doc.ActiveLayOut.Entities).ChangeOrder(figure, toBack); }

        // Joins open polylines, lines and arcs that meet end to end into one polyline.
        public bool CmdJoin(vdSelection selection)
        {
            return Run("CmdJoin", () =>
            {
                List<vdCurve> parts = selection.OfType<vdCurve>().Where(p => !p.Deleted && !(p is vdCircle) && !(p is vdPolyline q && q.Flag == VdConstPlineFlag.PlFlagCLOSE)).ToList();
                if (parts.Count < 2) return false;
                vdCurve first = parts[0];
                List<gPoint> chain = first.Outline().ToList();
                parts.RemoveAt(0);
                bool joined = false, again = true;
                while (again)
                {
                    again = false;
                    foreach (vdCurve c in parts.ToList())
                    {
                        List<gPoint> p = c.Outline().ToList(), r = Enumerable.Reverse(p).ToList();
                        if (Near(chain.Last(), p[0])) chain.AddRange(p.Skip(1));
                        else if (Near(chain.Last(), r[0])) chain.AddRange(r.Skip(1));
                        else if (Near(chain[0], r[0])) chain.InsertRange(0, p.Take(p.Count - 1));
                        else if (Near(chain[0], p[0])) chain.InsertRange(0, r.Take(r.Count - 1));
                        else continue;
                        c.Deleted = true;
                        parts.Remove(c);
                        again = joined = true;
                    }
                }
                if (!joined) return false;
                bool closed = chain.Count > 3 && Near(chain[0], chain.Last());
                if (closed) chain.RemoveAt(chain.Count - 1);
                vdPolyline result = new vdPolyline(doc, new gPoints(chain.ToArray())) { Flag = closed ? VdConstPlineFlag.PlFlagCLOSE : VdConstPlineFlag.PlFlagOPEN };
                result.Like(first);
                first.Deleted = true;
                Add(result);
                return true;
            });
        }

        static bool Near(gPoint a, gPoint b) { return a.Distance2D(b) < 1e-6; }

        // Each argument is { vdLine, picked point }: an arc of the radius tangent to both lines on the
        // picked sides; the lines' ends are trimmed to the tangent points and the arc is added last.
        public bool CmdFilletRadius(object[] first, object[] second, double radius)
        {
            if (!(first?[0] is vdLine l1) || !(second?[0] is vdLine l2) || !(first[1] is gPoint k1) || !(second[1] is gPoint k2) || radius <= 0) return false;
            gPoint a = l1.StartPoint, b = l1.EndPoint, c = l2.StartPoint, d = l2.EndPoint;
            double den = (b.x - a.x) * (d.y - c.y) - (b.y - a.y) * (d.x - c.x);
            if (Math.Abs(den) < 1e-12) return false;
            double t = ((c.x - a.x) * (d.y - c.y) - (c.y - a.y) * (d.x - c.x)) / den;
            gPoint x = new gPoint(a.x + t * (b.x - a.x), a.y + t * (b.y - a.y));
            gPoint u = Toward(a, b, x, k1), v = Toward(c, d, x, k2);
            double half = Math.Acos(Math.Max(-1, Math.Min(1, u.x * v.x + u.y * v.y))) / 2;
            if (half < 1e-9 || Math.Abs(half - Math.PI / 2) < 1e-9) return false;
            double along = radius / Math.Tan(half), w = Math.Sqrt((u.x + v.x) * (u.x + v.x) + (u.y + v.y) * (u.y + v.y));
            gPoint t1 = new gPoint(x.x + u.x * along, x.y + u.y * along), t2 = new gPoint(x.x + v.x * along, x.y + v.y * along);
            gPoint o = new gPoint(x.x + (u.x + v.x) / w * radius / Math.Sin(half), x.y + (u.y + v.y) / w * radius / Math.Sin(half));
            Trim(l1, x, t1);
            Trim(l2, x, t2);
            bool ccw = (t1.x - o.x) * (t2.y - o.y) - (t1.y - o.y) * (t2.x - o.x) > 0;
            vdArc arc = ccw ? new vdArc(doc, o, radius, o.AngleTo(t1), o.AngleTo(t2)) : new vdArc(doc, o, radius, o.AngleTo(t2), o.AngleTo(t1));
            arc.Like(l1);
            Add(arc);
            doc.Redraw(true);
            return true;
        }

        static gPoint Toward(gPoint a, gPoint b, gPoint x, gPoint pick)
        {
            double l = a.Distance2D(b), ux = (b.x - a.x) / l, uy = (b.y - a.y) / l, s = (pick.x - x.x) * ux + (pick.y - x.y) * uy < 0 ? -1 : 1;
            return new gPoint(ux * s, uy * s);
        }

        static void Trim(vdLine line, gPoint corner, gPoint to) { if (line.StartPoint.Distance2D(corner) < line.EndPoint.Distance2D(corner)) line.StartPoint = to; else line.EndPoint = to; }

        // Prints the active layout's extents on one page.
        public void CmdPrintDialog(object printer, object options)
        {
            // The printer and options arguments are ignored in this stub, which always shows the
            // standard WinForms print dialog and prints on one page.
            using (PrintDocument page = new PrintDocument())
            using (PrintDialog dialog = new PrintDialog { Document = page, UseEXDialog = true })
            {
                page.PrintPage += (s, e) => doc.PaintExtents(e.Graphics, e.MarginBounds);
                if (dialog.ShowDialog() == DialogResult.OK) page.Print();
            }
        }
    }
}
