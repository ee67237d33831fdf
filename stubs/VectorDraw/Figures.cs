// Plain stand-in for the CAD component VectorDraw (namespaces VectorDraw.Professional.vdPrimaries and
// .vdFigures): layers, layouts, blocks and the figures with the properties the editor reads and writes.
// Geometry (outlines, lengths, areas, bulge arcs, segments, intersections) is computed; a figure is
// painted as its outline or its points only.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using NetTopologySuite.Geometries;
using VectorDraw.Generics;
using VectorDraw.Geometry;
using VectorDraw.Professional.Constants;
using VectorDraw.Professional.vdCollections;
using VectorDraw.Professional.vdFigures;
using VectorDraw.Professional.vdObjects;
using VectorDraw.Render;
using NtsGeometry = NetTopologySuite.Geometries.Geometry;

namespace VectorDraw.Professional.vdPrimaries
{
    /// <summary>
    /// Every figure reduces to a point list from Outline(), rebuilt on each call, and its bounding
    /// box, grip points, pick point, distance test, NetTopologySuite shape and default painting are
    /// all derived from that list, with Lines deciding whether the points are joined. Setters that
    /// matter call Modified, which reports the change to the owning document, and a figure gets a
    /// handle from its document the first time one is assigned. Copy makes a reflective deep copy
    /// through Dup and then gives the copy a fresh handle. A polyline turns bulged vertices into
    /// arcs through vdArc.FromBulge, and an insert places its block's figures with the Placement
    /// matrix while its attributes keep their own coordinates.
    /// </summary>
    public class vdPrimary : vdBaseObject
    {
        internal vdDocument doc;
        vdHandle handle = new vdHandle(0);
        bool deleted;
        vdXProperties xproperties = new vdXProperties();
        public vdHandle Handle => handle;
        public vdXProperties XProperties => xproperties;
        public bool Deleted { get => deleted; set { if (deleted == value) return; deleted = value; Modified("Deleted"); } }
        public void SetUnRegisterDocument(vdDocument document)
        {
            doc = document;
            if (handle.Value == 0 && doc != null) { handle = doc.NewHandle(); Id = (int)handle.Value; }
        }
        /// <summary>
        /// This only asks for a redraw, unlike the library's Update, which recomputes a figure's
        /// cached geometry after its properties change; no cache is needed here because Outline()
        /// is rebuilt on every call.
        /// </summary>
        public void Update() { doc?.Redraw(false); }
        internal virtual void Modified(string property) { doc?.ObjectModified(this, property); }
        internal virtual void Adopt(vdDocument document) { doc = document; }
        internal void Renew(vdDocument document) { handle = new vdHandle(0); Id = 0; SetUnRegisterDocument(document); }
    }

    public class vdFigure : vdPrimary
    {
        vdLayer layer;
        vdColor penColor = new vdColor();
        bool showGrips;
        public vdLayer Layer { get => layer; set { layer = value; Modified("Layer"); } }
        public vdColor PenColor { get => penColor; set => penColor = value ?? new vdColor(); }
        public double PenWidth { get; set; }
        public bool HighLight { get; set; }
        public bool ShowGrips { get => showGrips; set { if (showGrips == value) return; showGrips = value; Modified("ShowGrips"); } }
        public int FadeEffect { get; set; }
        public object Owner { get; internal set; }
        public Box BoundingBox => new Box(Outline());
        public virtual gPoints GetGripPoints() { return Outline(); }
        public virtual void Draw(vdRender render) { render.Paint(Outline(), DrawColor, Lines, HighLight ? 3 : 1); }
        public void Invalidate() { doc?.Redraw(true); }
        public void setDocumentDefaults() { if (doc == null) return; layer = doc.ActiveLayer; penColor = new vdColor(); }
        internal virtual gPoints Outline() { return new gPoints(); }
        internal virtual bool Lines => false;
        internal virtual void Transform(Matrix m) { }
        internal Color DrawColor => penColor.ByLayer && layer != null ? layer.PenColor.SystemColor : penColor.SystemColor;
        internal gPoint PickPoint() { gPoints g = GetGripPoints(); return g.Count > 0 ? new gPoint(g[0]) : BoundingBox.MidPoint; }
        internal void Init(vdDocument document) { SetUnRegisterDocument(document); setDocumentDefaults(); }
        internal void Like(vdFigure f) { layer = f.layer; penColor = (vdColor)Dup(f.penColor); }

        internal double Distance(gPoint p)
        {
            gPoints o = Outline();
            if (o.Count == 0) return double.MaxValue;
            if (!Lines || o.Count == 1) return o.Min(q => q.Distance2D(p));
            return Enumerable.Range(1, o.Count - 1).Min(i => gPoint.SegDist(p, o[i - 1], o[i]));
        }

        internal NtsGeometry Shape()
        {
            GeometryFactory f = new GeometryFactory();
            Coordinate[] c = Outline().Select(p => new Coordinate(p.x, p.y)).ToArray();
            if (c.Length == 1) return f.CreatePoint(c[0]);
            return Lines && c.Length > 1 ? (NtsGeometry)f.CreateLineString(c) : f.CreateMultiPointFromCoords(c);
        }

        internal vdFigure Copy()
        {
            vdFigure c = (vdFigure)Dup(this);
            c.Owner = null;
            c.Renew(doc);
            return c;
        }

        // Deep copy of a figure's own parts; layers, layouts, blocks, image definitions and the document stay shared.
        internal static object Dup(object o)
        {
            Type t = o?.GetType();
            if (o == null || t.IsValueType || o is string || o is Delegate || o is Type || o is vdDocument || o is vdImageDef || (o is vdPrimary && !(o is vdFigure))) return o;
            if (o is Array a)
            {
                Array c = (Array)a.Clone();
                if (!t.GetElementType().IsValueType) for (int i = 0; i < c.Length; i++) c.SetValue(Dup(a.GetValue(i)), i);
                return c;
            }
            object copy = FormatterServices.GetUninitializedObject(t);
            for (Type b = t; b != null; b = b.BaseType)
                foreach (FieldInfo f in b.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    f.SetValue(copy, Dup(f.GetValue(o)));
            return copy;
        }
    }

    public class vdLayer : vdPrimary, INamed
    {
        public vdLayer(vdDocument document, string name) { SetUnRegisterDocument(document); Name = name; }
        public string Name { get; set; }
        public override string ToString() { return Name; }
        public vdColor PenColor { get; set; } = new vdColor { ByLayer = false };
        public VdConstLineWeight LineWeight { get; set; }
        public bool Frozen { get; set; }
        public bool Lock { get; set; }
        public bool On { get; set; } = true;
        public bool VisibleOnForms { get; set; } = true;
        public vdEntities GetReferenceObjects() { return Collect(doc?.AllLayouts()); }
        public vdEntities GetReferenceObjects(vdLayout layout) { return Collect(new[] { layout }); }
        vdEntities Collect(IEnumerable<vdLayout> layouts)
        {
            vdEntities e = new vdEntities();
            foreach (vdLayout l in layouts ?? new vdLayout[0]) e.AddItems(l.Entities.Where(f => f.Layer == this && !f.Deleted));
            return e;
        }
    }

    public class vdLayout : vdPrimary, INamed
    {
        vdEntities entities;
        public vdLayout() { entities = new vdEntities(this); }
        public string Name { get; set; }
        public vdEntities Entities => entities;
        public vdDocument Document => doc;
        public vdRender ActiveRender => doc?.MakeRender(null);
        public VectorDraw.Actions.BaseAction OverAllActiveAction => doc?.ActionUtility.Current;
        public void Refresh() { doc?.Redraw(true); }
        internal override void Adopt(vdDocument document) { base.Adopt(document); entities.Adopt(document); }
    }

    public class vdBlock : vdPrimary, INamed
    {
        vdEntities entities;
        internal gPoint Origin = new gPoint();
        public vdBlock(vdDocument document, string name) { entities = new vdEntities(this); SetUnRegisterDocument(document); Name = name; }
        public string Name { get; set; }
        public vdEntities Entities => entities;
        public vdBaseObject[] GetReferenceObjects() { return doc.AllFigures().OfType<vdInsert>().Where(i => i.Block == this && !i.Deleted).ToArray(); }
        internal override void Adopt(vdDocument document) { base.Adopt(document); entities.Adopt(document); }
    }

    public class vdLineType : INamed
    {
        public string Name { get; set; }
    }

    public class vdTextstyle
    {
        public string FontFile { get; set; } = "Arial";
    }

    public class vdActiveX { }

    public class vdRenderUtility { }
}

namespace VectorDraw.Professional.vdFigures
{
    using VectorDraw.Professional.vdPrimaries;

    public interface IvdAsPolyline
    {
        vdPolyline AsPolyline();
    }

    public enum Draw3DFlagEnum { }

    public class dataType { }

    public class vdHatchPattern : INamed
    {
        public string Name { get; set; }
    }

    public class vdCurve : vdFigure, IvdAsPolyline
    {
        public vdHatchProperties HatchProperties { get; set; }
        public gPoint getStartPoint() { gPoints o = Outline(); return o.Count > 0 ? new gPoint(o[0]) : null; }
        public gPoint getEndPoint() { gPoints o = Outline(); return o.Count > 0 ? new gPoint(o[o.Count - 1]) : null; }
        public virtual double Area() { return Outline().Area(); }
        public virtual double Length() { return Outline().Length(); }
        public virtual vdPolyline AsPolyline() { vdPolyline p = new vdPolyline(doc, Outline()); p.Like(this); return p; }
        internal override bool Lines => true;
    }

    public class vdLine : vdCurve
    {
        gPoint start = new gPoint(), end = new gPoint();
        public vdLine(vdDocument document) { Init(document); }
        internal vdLine(vdDocument document, gPoint s, gPoint e) : this(document) { start = s; end = e; }
        internal gPoint StartPoint { get => start; set => start = value; }
        internal gPoint EndPoint { get => end; set => end = value; }
        internal override gPoints Outline() { return new gPoints { start, end }; }
        internal override void Transform(Matrix m) { start = m.Transform(start); end = m.Transform(end); }
    }

    public class vdCircle : vdCurve
    {
        public vdCircle(vdDocument document) { Init(document); }
        public vdCircle(vdDocument document, gPoint center, double radius) : this(document) { Center = center; Radius = radius; }
        internal gPoint Center { get; set; } = new gPoint();
        public double Radius { get; set; }
        public override double Area() { return Math.PI * Radius * Radius; }
        public override double Length() { return 2 * Math.PI * Radius; }
        internal override gPoints Outline() { return new gPoints(Enumerable.Range(0, 65).Select(i => Center.Polar(i * Math.PI / 32, Radius)).ToArray()); }
        internal override void Transform(Matrix m) { Center = m.Transform(Center); Radius *= m.Scale; }
    }

    public class vdArc : vdCurve
    {
        internal vdArc(vdDocument document, gPoint center, double radius, double start, double end) { Init(document); Center = center; Radius = radius; StartAngle = start; EndAngle = end; }
        public gPoint Center { get; set; }
        public double Radius { get; set; }
        public double StartAngle { get; set; }
        public double EndAngle { get; set; }
        internal double Sweep { get { double s = (EndAngle - StartAngle) % (2 * Math.PI); return s <= 0 ? s + 2 * Math.PI : s; } }
        internal override gPoints Outline() { return new gPoints(Enumerable.Range(0, 33).Select(i => Center.Polar(StartAngle + Sweep * i / 32, Radius)).ToArray()); }
        internal override void Transform(Matrix m) { Center = m.Transform(Center); Radius *= m.Scale; StartAngle += m.Rotation; EndAngle += m.Rotation; }

        // The arc of a polyline segment from a to b with the given bulge (positive: counter-clockwise).
        internal static vdArc FromBulge(vdDocument document, gPoint a, gPoint b, double bulge)
        {
            double l = a.Distance2D(b), h = l * (1 - bulge * bulge) / (4 * bulge), r = l * (1 + bulge * bulge) / (4 * Math.Abs(bulge));
            gPoint c = new gPoint((a.x + b.x) / 2 - h * (b.y - a.y) / l, (a.y + b.y) / 2 + h * (b.x - a.x) / l);
            return bulge > 0 ? new vdArc(document, c, r, c.AngleTo(a), c.AngleTo(b)) : new vdArc(document, c, r, c.AngleTo(b), c.AngleTo(a));
        }
    }

    public class vdPolyline : vdCurve
    {
        Vertexes vertices = new Vertexes();
        public vdPolyline() { }
        public vdPolyline(vdDocument document) { Init(document); }
        public vdPolyline(vdDocument document, Vertexes list) : this(document) { vertices = list ?? new Vertexes(); }
        public vdPolyline(vdDocument document, gPoints points) : this(document) { foreach (gPoint p in points) vertices.Add(p); }
        public Vertexes VertexList { get => vertices; set => vertices = value ?? new Vertexes(); }
        public VdConstPlineFlag Flag { get; set; }
        public VdConstSplineFlag SPlineFlag { get; set; }
        public VdConstLineWeight LineWeight { get; set; }
        bool Closed => Flag == VdConstPlineFlag.PlFlagCLOSE;
        public void AppendVertex(Vertex v) { vertices.Add(v); }
        public override gPoints GetGripPoints() { return new gPoints(vertices.Select(v => v.AsgPoint()).ToArray()); }
        /// <summary>
        /// The segments and tolerance arguments are ignored and arcs always get the fixed 32-step
        /// sampling, whereas the library's method uses them to set how finely curves are sampled.
        /// </summary>
        public gPoints GetSamplePoints(int segments, double tolerance) { return Sample(false); }
        internal override gPoints Outline() { return Sample(Closed); }
        internal override void Transform(Matrix m) { foreach (Vertex v in vertices) { gPoint p = m.Transform(v); v.x = p.x; v.y = p.y; } }
        public vdCurve GetFigureAtSegmentIndex(int index) { return Segment(index); }
        public vdCurve GetSegmentAtPoint(gPoint p) { return Segments().OrderBy(s => s.Distance(p)).FirstOrDefault(); }
        public gPoint getClosestPointTo(gPoint p) { gPoints o = Outline(); return o.Count < 2 ? o.FirstOrDefault() : Enumerable.Range(1, o.Count - 1).Select(i => gPoint.SegClosest(p, o[i - 1], o[i])).OrderBy(q => q.Distance2D(p)).First(); }

        // Segment index plus the fraction along that segment's chord.
        public double getParamAtPoint(gPoint p)
        {
            int n = Segments().Count();
            if (n == 0) return 0;
            int i = Enumerable.Range(0, n).OrderBy(k => gPoint.SegDist(p, vertices[k], vertices[(k + 1) % vertices.Count])).First();
            gPoint a = vertices[i], b = vertices[(i + 1) % vertices.Count];
            double l = a.Distance2D(b);
            return i + (l == 0 ? 0 : gPoint.SegClosest(p, a, b).Distance2D(a) / l);
        }

        /// <summary>
        /// The mode argument is ignored, so only the actual overlap of the two shapes is returned,
        /// whereas the library uses mode to choose whether either figure is extended.
        /// </summary>
        public bool IntersectWith(vdFigure figure, VdConstInters mode, gPoints points)
        {
            Coordinate[] c = Shape().Intersection(figure.Shape()).Coordinates;
            foreach (Coordinate k in c) points.Add(new gPoint(k.X, k.Y));
            return c.Length > 0;
        }

        // Replaces the vertices between start and end by one arc from start through the given point to end.
        public void CreateBulge(gPoint start, gPoint end, gPoint through)
        {
            int i = vertices.ArrayItems.FindIndex(v => v.Distance2D(start) < 1e-9), j = vertices.ArrayItems.FindIndex(v => v.Distance2D(end) < 1e-9);
            if (i < 0 || j <= i) return;
            double u = Math.Atan2(start.y - through.y, start.x - through.x) - Math.Atan2(end.y - through.y, end.x - through.x);
            double alpha = Math.Abs(Math.Atan2(Math.Sin(u), Math.Cos(u)));
            double cross = (end.x - start.x) * (through.y - start.y) - (end.y - start.y) * (through.x - start.x);
            for (int k = j - 1; k > i; k--) vertices.RemoveAt(k);
            vertices[i].Bulge = Math.Tan((Math.PI - alpha) / 2) * (cross < 0 ? 1 : -1);
        }

        IEnumerable<vdCurve> Segments() { return Enumerable.Range(0, vertices.Count).Select(Segment).Where(s => s != null); }

        vdCurve Segment(int i)
        {
            int n = vertices.Count;
            if (i < 0 || n < 2 || i >= (Closed ? n : n - 1)) return null;
            Vertex a = vertices[i];
            gPoint b = vertices[(i + 1) % n].AsgPoint();
            vdCurve c = a.Bulge == 0 ? (vdCurve)new vdLine(doc, a.AsgPoint(), b) : vdArc.FromBulge(doc, a, b, a.Bulge);
            c.Like(this);
            return c;
        }

        gPoints Sample(bool closing)
        {
            gPoints o = new gPoints();
            int n = vertices.Count;
            for (int i = 0; i < n; i++)
            {
                o.Add(vertices[i].AsgPoint());
                if (i == n - 1 && !closing) break;
                if (vertices[i].Bulge != 0 && n > 1)
                {
                    List<gPoint> arc = vdArc.FromBulge(doc, vertices[i], vertices[(i + 1) % n], vertices[i].Bulge).Outline().ArrayItems;
                    if (vertices[i].Bulge < 0) arc.Reverse();
                    for (int k = 1; k < arc.Count - 1; k++) o.Add(arc[k]);
                }
            }
            if (closing && n > 1) o.Add(vertices[0].AsgPoint());
            return o;
        }
    }

    public class vdPoint : vdFigure
    {
        public vdPoint() { }
        public vdPoint(vdDocument document) { Init(document); }
        public gPoint InsertionPoint { get; set; } = new gPoint();
        internal override gPoints Outline() { return new gPoints { InsertionPoint }; }
        internal override void Transform(Matrix m) { InsertionPoint = m.Transform(InsertionPoint); }
        public override void Draw(vdRender render) { render.Mark(InsertionPoint, DrawColor, doc?.PointMode ?? 0, doc?.PointSize ?? 4, HighLight ? 3 : 1); }
    }

    public class vdText : vdFigure
    {
        public gPoint InsertionPoint { get; set; } = new gPoint();
        public string TextString { get; set; } = "";
        public double Height { get; set; } = 1;
        public double Rotation { get; set; }
        public bool Bold { get; set; }
        public VdConstHorJust HorJustify { get; set; }
        public VdConstVerJust VerJustify { get; set; }
        public bool BackGroundMask { get; set; }
        public vdColor BackGroundMaskColor { get; set; } = new vdColor();
        public int BackGroundMaskOffset { get; set; }
        /// <summary>
        /// A text reduces to its insertion point, so it is neither drawn as glyphs nor sized by its
        /// string, unlike the library's text, whose extents depend on string, height and style.
        /// </summary>
        internal override gPoints Outline() { return new gPoints { InsertionPoint }; }
        internal override void Transform(Matrix m) { InsertionPoint = m.Transform(InsertionPoint); Height *= m.Scale; Rotation += m.Rotation; }
    }

    public class vdMText : vdText
    {
        public vdMText(vdDocument document, string text, gPoint insertion, double height) { Init(document); TextString = text; InsertionPoint = insertion; Height = height; }
    }

    public class vdAttrib : vdText
    {
        public string TagString { get; set; }
        public string ValueString { get => TextString; set => TextString = value; }
        public bool InVisibleMode { get; set; }
    }

    public class vdInsert : vdFigure
    {
        double sx = 1, sy = 1;
        vdAttribs attributes = new vdAttribs();
        /// <summary>
        /// The scaleZ argument is dropped here, while the library's insert keeps a Z scale of its
        /// own.
        /// </summary>
        public vdInsert(vdDocument document, vdBlock block, gPoint insertion, double rotation, double scaleX, double scaleY, double scaleZ)
        {
            Init(document); Block = block; InsertionPoint = insertion; Rotation = rotation; sx = scaleX; sy = scaleY;
        }
        public vdBlock Block { get; set; }
        public gPoint InsertionPoint { get; set; } = new gPoint();
        public double Rotation { get; set; }
        public Vector ExtrusionVector { get; set; } = new Vector(new gPoint(), new gPoint(0, 0, 1));
        public vdAttribs Attributes => attributes;
        public int AlignToViewSize { get; set; }
        public string ToolTip { get; set; }
        public bool SetAttribValue(string tag, string value)
        {
            vdAttrib a = attributes.FirstOrDefault(t => string.Equals(t.TagString, tag, StringComparison.OrdinalIgnoreCase));
            if (a != null) a.ValueString = value;
            return a != null;
        }
        public void CreateDefaultAttributes()
        {
            attributes.RemoveAll();
            foreach (vdAttrib d in Block?.Entities.OfType<vdAttrib>() ?? new vdAttrib[0]) { vdAttrib a = (vdAttrib)d.Copy(); a.Transform(Placement); attributes.Add(a); }
        }
        public void VisibleOnScreen() { doc?.Redraw(true); }
        internal Matrix Placement => Matrix.Place(InsertionPoint, sx, sy, Rotation, Block?.Origin);
        IEnumerable<vdFigure> Parts() { return (Block?.Entities.Where(f => !(f is vdAttrib) && !f.Deleted) ?? new vdFigure[0]).Concat(attributes.Where(a => !a.InVisibleMode)); }
        internal override gPoints Outline()
        {
            Matrix m = Placement;
            return new gPoints(Parts().SelectMany(f => f is vdAttrib ? f.Outline() : f.Outline().GetTransformCopy(m)).ToArray());
        }
        public override void Draw(vdRender render)
        {
            Matrix m = Placement;
            foreach (vdFigure f in Parts()) render.Paint(f is vdAttrib ? f.Outline() : f.Outline().GetTransformCopy(m), PenColor.ByLayer ? f.DrawColor : DrawColor, f.Lines, HighLight ? 3 : 1);
        }
        internal IEnumerable<vdFigure> Explode()
        {
            Matrix m = Placement;
            foreach (vdFigure f in Parts()) { vdFigure c = f.Copy(); if (!(f is vdAttrib)) c.Transform(m); yield return c; }
        }
        internal override void Transform(Matrix m) { InsertionPoint = m.Transform(InsertionPoint); Rotation += m.Rotation; sx *= m.Scale; sy *= m.Scale; foreach (vdAttrib a in attributes) a.Transform(m); }
        internal override void Adopt(vdDocument document) { base.Adopt(document); foreach (vdAttrib a in attributes) a.Adopt(document); }
    }

    public class vdImage : vdFigure
    {
        double scale = 1;
        public vdImage(vdDocument document, vdImageDef definition, gPoint insertion, double scale, double rotation)
        {
            Init(document); ImageDefinition = definition; InsertionPoint = insertion; this.scale = scale; Rotation = rotation;
        }
        internal vdImageDef ImageDefinition { get; set; }
        internal gPoint InsertionPoint { get; set; }
        internal double Rotation { get; set; }
        public VdConstImg Display { get; set; }
        public Draw3DFlagEnum Draw3DFlag { get; set; }
        public bool KeepAspect { get; set; } = true;
        [field: NonSerialized] public event OnAfterModifyObjectExEventHandler OnAfterModifyObjectEx;
        public delegate void OnAfterModifyObjectExEventHandler(object sender, string propertyname);
        internal override bool Lines => true;
        internal override gPoints Outline()
        {
            Size s = ImageDefinition?.PixelSize ?? new Size(1, 1);
            Matrix m = Matrix.Place(InsertionPoint, scale, scale, Rotation, null);
            return new gPoints(new[] { new gPoint(), new gPoint(s.Width, 0), new gPoint(s.Width, s.Height), new gPoint(0, s.Height), new gPoint() }.Select(m.Transform).ToArray());
        }
        internal override void Transform(Matrix m) { InsertionPoint = m.Transform(InsertionPoint); scale *= m.Scale; Rotation += m.Rotation; }
        internal override void Modified(string property) { base.Modified(property); OnAfterModifyObjectEx?.Invoke(this, property); }
    }

    public class vdViewport : vdFigure
    {
        vdHandle clip;
        public vdViewport(vdDocument document) { Init(document); }
        public bool ShowUCSAxis { get; set; }
        public double ViewportScale { get; set; } = 1;
        public void SetClipHandle(vdHandle handle) { clip = handle; }
        internal override bool Lines => true;
        internal override gPoints Outline() { return (clip == null ? null : doc?.FindFromHandle(clip, typeof(vdFigure)) as vdFigure)?.Outline() ?? new gPoints(); }
        // The scale that fits the model's extents into the clip outline.
        public void ZoomExtents()
        {
            Box c = new Box(Outline()), e = new Box(doc.Model.Entities.Where(f => !f.Deleted).SelectMany(f => f.Outline()));
            // Only ViewportScale is set and the view centre stays as it was, whereas the library's
            // zoom also recentres the viewport on the extents.
            if (c.Width > 0 && e.Width > 0 && e.Height > 0) ViewportScale = Math.Min(c.Width / e.Width, c.Height / e.Height);
        }
    }

    /// <summary>
    /// This class has no members here, so a leader has no outline and draws nothing, unlike the
    /// library's leader, which is a drawn line with an arrowhead.
    /// </summary>
    public class vdLeader : vdFigure { }
}
