// Plain stand-in for the CAD component VectorDraw (namespaces VectorDraw.Professional.vdCollections and
// .vdCommandLine): the document's collections, selections with their window/fence/filter selecting
// (computed through NetTopologySuite) and the command line's event types.
using System;
using System.Collections.Generic;
using System.Linq;
using NetTopologySuite.Geometries;
using VectorDraw.Generics;
using VectorDraw.Geometry;
using VectorDraw.Professional.vdFigures;
using VectorDraw.Professional.vdObjects;
using VectorDraw.Professional.vdPrimaries;
using VectorDraw.Render;
using NtsGeometry = NetTopologySuite.Geometries.Geometry;

namespace VectorDraw.Professional.vdCollections
{
    public class vdEntities : vdArray<vdFigure>
    {
        internal vdPrimary owner;
        internal vdDocument doc;
        public vdEntities() { }
        internal vdEntities(vdPrimary owner) { this.owner = owner; }
        internal vdDocument Doc => doc ?? owner?.doc;
        public override void Add(vdFigure figure)
        {
            items.Add(figure);
            vdDocument d = owner?.doc;
            if (d == null || figure == null) return;
            figure.Owner = owner;
            if (figure.doc == null) figure.SetUnRegisterDocument(d);
            if (figure.Layer == null) figure.Layer = d.ActiveLayer;
            d.IsModified = true;
        }
        public void AddItems(IEnumerable<vdFigure> figures) { foreach (vdFigure f in figures) Add(f); }
        public Array GetNotDeletedItems() { return items.Where(f => !f.Deleted).ToArray(); }
        public vdFigure FindFromId(int id) { return items.FirstOrDefault(f => f.Id == id); }
        public void ChangeOrder(vdFigure figure, bool toBack)
        {
            if (!items.Remove(figure)) return;
            if (toBack) items.Insert(0, figure); else items.Add(figure);
            Doc?.Redraw(true);
        }
        internal void Adopt(vdDocument document) { foreach (vdFigure f in items) f.Adopt(document); }
    }

    public class vdSelection : vdEntities, INamed
    {
        public vdSelection() { }
        public vdSelection(string name) { Name = name; }
        public string Name { get; set; }
        public void SetUnRegisterDocument(vdDocument document) { doc = document; }
        public Box GetBoundingBox() { return new Box(items.SelectMany(f => f.Outline())); }
        public bool FindItem(vdFigure figure) { return items.Contains(figure); }
        public void AddRange(vdEntities figures) { AddRange(figures, AddItemCheck.Default); }
        public void AddRange(vdEntities figures, AddItemCheck check) { foreach (vdFigure f in figures) if (check != AddItemCheck.Default || !items.Contains(f)) items.Add(f); }
        public void ApplyFilter(vdFilterObject filter) { items.RemoveAll(f => !filter.Match(f)); }
        public void FilterSelect(vdFilterObject filter) { foreach (vdLayout l in Doc.AllLayouts()) foreach (vdFigure f in l.Entities) if (filter.Match(f) && !items.Contains(f)) items.Add(f); }
        public void ShowGrips() { ShowGrips(true); }
        public void ShowGrips(bool show) { foreach (vdFigure f in items) f.ShowGrips = show; Doc?.Redraw(true); }

        // Points are in view coordinates (World2ViewMatrix); they are taken back to the world first.
        public bool Select(RenderSelect.SelectingMode mode, gPoints points) { return SelectWorld(mode, points.GetTransformCopy(Doc.World2ViewMatrix.Inverse())); }

        // Modes beyond the named ones: (SelectingMode)3 keeps only figures wholly inside the polygon.
        internal bool SelectWorld(RenderSelect.SelectingMode mode, gPoints points)
        {
            vdDocument d = Doc;
            if (d == null || points.Count == 0) return false;
            GeometryFactory g = new GeometryFactory();
            List<Coordinate> c = points.Select(p => new Coordinate(p.x, p.y)).ToList();
            if (mode == RenderSelect.SelectingMode.CrossingWindowRectangle)
            {
                Box b = new Box(points);
                c = new List<Coordinate> { new Coordinate(b.Xmin, b.Ymin), new Coordinate(b.Xmax, b.Ymin), new Coordinate(b.Xmax, b.Ymax), new Coordinate(b.Xmin, b.Ymax) };
            }
            if (mode != RenderSelect.SelectingMode.Fence && !c[0].Equals2D(c[c.Count - 1])) c.Add(c[0]);
            NtsGeometry area = mode == RenderSelect.SelectingMode.Fence || c.Count < 4 ? (NtsGeometry)(c.Count > 1 ? g.CreateLineString(c.ToArray()) : (NtsGeometry)g.CreatePoint(c[0])) : g.CreatePolygon(c.ToArray());
            int before = items.Count;
            foreach (vdFigure f in d.ActiveLayOut.Entities)
                if (d.Selectable(f) && !items.Contains(f) && ((int)mode == 3 ? area.Contains(f.Shape()) : area.Intersects(f.Shape()))) items.Add(f);
            return items.Count > before;
        }

        public enum AddItemCheck { Default, NoCheck, Nochecking = NoCheck }
    }

    public class vdSelections : vdArray<vdSelection> { }

    public class vdLayers : vdArray<vdLayer>
    {
        public Array GetNotDeletedItems() { return items.Where(l => !l.Deleted).ToArray(); }
    }

    public class vdLayouts : vdArray<vdLayout> { }

    public class vdBlocks : vdArray<vdBlock>
    {
        internal vdDocument doc;
        public vdBlock Add(string name) { vdBlock b = new vdBlock(doc, name); Add(b); return b; }
        // Reads a drawing saved by this stand-in and keeps its model figures as a block named after the file.
        public vdBlock AddFromFile(string fileName, bool unused) { return doc.LoadBlock(fileName); }
    }

    public class vdAttribs : vdArray<vdAttrib> { }

    public class vdHatchPatterns : vdArray<vdHatchPattern> { }

    public class vdImages : vdArray<vdImageDef> { }

    public class vdLineTypes : vdArray<vdLineType>
    {
        public vdLineType DPIDash => FindName("DPIDash");
    }

    /// <summary>
    /// Only the Standard style exists here, and it cannot be enumerated, looked up by name or added
    /// to, unlike VectorDraw, where vdTextstyles is a collection of text styles.
    /// </summary>
    public class vdTextstyles
    {
        public vdTextstyle Standard { get; } = new vdTextstyle();
    }

    public class vdObjectArray : vdArray<object> { }

    /// <summary>
    /// Empty in this stub, with no items and no way to add any, unlike VectorDraw, where
    /// vdSectionClips is a collection of section clips.
    /// </summary>
    public class vdSectionClips { }

    /// <summary>
    /// Empty in this stub, with no items and no way to add any, unlike VectorDraw, where vdLights
    /// is a collection of lights.
    /// </summary>
    public class vdLights { }

    public class StringArray : vdArray<string>
    {
        public StringArray() { }
        public StringArray(string[] values) { items.AddRange(values); }
        public void AddRange(IEnumerable<string> values) { items.AddRange(values); }
    }

    public class vdXProperties : vdArray<vdXProperty>
    {
        public object this[string name] => FindName(name)?.PropValue;
        public void Add(string name, object value)
        {
            vdXProperty p = FindName(name);
            if (p == null) Add(p = new vdXProperty { Name = name });
            p.PropValue = value;
        }
    }
}

namespace VectorDraw.Professional.vdCommandLine
{
    public class UserTextEnterPressedEventArgs : EventArgs
    {
        internal UserTextEnterPressedEventArgs(string text) { UsertText = text; }
        public string UsertText { get; }
    }

    public delegate void UserTextEnterPressedEventHandler(object sender, UserTextEnterPressedEventArgs e);
}
