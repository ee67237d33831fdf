// Plain stand-in for the CAD component VectorDraw (namespace VectorDraw.Professional.vdObjects): the
// document with its layers, layouts, blocks, images, user tables, selections, view, undo history,
// point style and events. Open/Save write the drawing as JSON (Newtonsoft.Json; only this library's
// types are read back); undo keeps JSON snapshots taken at Undo("begin")/Undo("end"). No DWG file is read or written.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Windows.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using VectorDraw.Generics;
using VectorDraw.Geometry;
using VectorDraw.Geometry.GPS;
using VectorDraw.Professional.ActionUtilities;
using VectorDraw.Professional.Constants;
using VectorDraw.Professional.Control;
using VectorDraw.Professional.vdCollections;
using VectorDraw.Professional.vdFigures;
using VectorDraw.Professional.vdPrimaries;
using VectorDraw.Render;
using VectorDraw.WinMessages;
using BaseAction = VectorDraw.Actions.BaseAction;

namespace VectorDraw.Professional.vdObjects
{
    /// <summary>
    /// Keeps all drawing data (layers, model, layouts, blocks, images, user tables, active layer
    /// and layout, next handle, point style) in one Content object, so Open, Undo and Redo replace
    /// that object whole, and Adopt then re-links every layer, layout and block to the document,
    /// because document links are never serialized. The view is only a centre point and a world
    /// height, turned into a vdRender on each paint, and picking and snapping use a tolerance of
    /// six pixels at that scale. Every restore empties all selections, including the per-layout
    /// grip selection named after the layout's hex handle. Undo groups compare JSON snapshots, so a
    /// begin/end pair that changes nothing leaves no undo step.
    /// </summary>
    public class vdObject
    {
        public int Id { get; internal set; }
    }

    public class vdBaseObject : vdObject { }

    public class vdColor
    {
        int argb = Color.Black.ToArgb();
        public vdColor() { }
        public vdColor(ColorType type) { ByLayer = false; }
        public Color SystemColor { get => Color.FromArgb(argb); set { argb = value.ToArgb(); ByLayer = false; } }
        public bool ByLayer { get; set; } = true;
        public int AlphaBlending { get; set; } = 255;
        public enum ColorType { }
    }

    public class vdHandle
    {
        internal ulong Value;
        internal vdHandle(ulong value) { Value = value; }
        public vdHandle(string hex) { ulong.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out Value); }
        public string ToStringValue() { return Value.ToString("X"); }
        public override string ToString() { return Value.ToString(CultureInfo.InvariantCulture); }
    }

    public class vdHatchProperties
    {
        public vdHatchProperties() { }
        public vdHatchProperties(VdConstFill mode) { FillMode = mode; }
        public VdConstFill FillMode { get; set; }
        public vdHatchPattern HatchPattern { get; set; }
        public vdColor FillColor { get; set; } = new vdColor();
        public vdColor FillBkColor { get; set; } = new vdColor();
    }

    public class vdImageDef : INamed
    {
        byte[] bytes;
        [NonSerialized] Image bitmap;
        public vdImageDef(vdDocument document) { }
        public vdImageDef(vdDocument document, string name) { Name = name; }
        public string Name { get; set; }
        public vdImageData Image => new vdImageData(this);
        public void InternalSetBytes(ByteArray data) { bytes = data.ToArray(); bitmap = null; }
        internal Size PixelSize => Bitmap?.Size ?? new Size(1, 1);
        internal Image Bitmap
        {
            get
            {
                try { if (bitmap == null && bytes != null) bitmap = System.Drawing.Image.FromStream(new MemoryStream(bytes)); }
                catch (ArgumentException) { bytes = null; }
                return bitmap;
            }
            set
            {
                bitmap = value;
                using (MemoryStream m = new MemoryStream()) { value?.Save(m, ImageFormat.Png); bytes = value == null ? null : m.ToArray(); }
            }
        }
    }

    public class vdImageData
    {
        readonly vdImageDef definition;
        internal vdImageData(vdImageDef definition) { this.definition = definition; }
        public Image Image { get => definition.Bitmap; set => definition.Bitmap = value; }
    }

    public class vdUndoHistory
    {
        readonly vdDocument doc;
        internal vdUndoHistory(vdDocument doc) { this.doc = doc; }
        public bool CanUndo => doc.undo.Count > 0;
        public bool CanRedo => doc.redo.Count > 0;
    }

    // Nested tables: reading a missing key creates an empty table under it.
    public class vdUserTables
    {
        Dictionary<string, object> table = new Dictionary<string, object>();
        public dynamic this[string key]
        {
            get { if (!table.TryGetValue(key, out object v)) table[key] = v = new vdUserTables(); return v; }
            set => table[key] = value;
        }
    }

    public class vdViewCube
    {
        public ViewCubeDisplayFlags Display { get; set; }
        public int Opacity { get; set; } = 100;

        [Flags]
        public enum ViewCubeDisplayFlags { NedTriad = 1, HomeButton = 2, MapMarkers = 4, MinimapClick = 8, NavigationWheel = 16 }
    }

    public class vdXProperty : INamed
    {
        public string Name { get; set; }
        public object PropValue { get; set; }
    }

    // Empty lists match everything; Deleted 0 keeps live figures, 1 deleted ones, any other value both.
    public class vdFilterObject
    {
        public StringArray Types { get; } = new StringArray();
        public StringArray Layers { get; } = new StringArray();
        public StringArray LayOuts { get; } = new StringArray();
        public int Deleted { get; set; }
        internal bool Match(vdFigure f)
        {
            return (Deleted != 0 && Deleted != 1 || f.Deleted == (Deleted == 1)) && In(Types, f.GetType().Name) && In(Layers, f.Layer?.Name) && In(LayOuts, (f.Owner as vdLayout)?.Name);
        }
        static bool In(StringArray list, string value) { return list.Count == 0 || list.Any(s => string.Equals(s, value, StringComparison.OrdinalIgnoreCase)); }
    }

    public class vdFileProperties
    {
        public DWGImportFlags ImportDWGFlags { get; set; }
        public vdGpsMap Gps_Map { get; internal set; }

        [Flags]
        public enum DWGImportFlags { RemoveRootLayout = 1 }
    }

    // Drawing metres east/north of a latitude/longitude origin (equirectangular).
    public class vdGpsMap
    {
        const double Metres = 111320;
        internal double Latitude, Longitude;
        double East => Metres * Math.Cos(Latitude * Math.PI / 180);
        public GPS_POSITION GPS_AtPoint(gPoint p) { return new GPS_POSITION { Latitude = Latitude + p.y / Metres, Longitude = Longitude + p.x / East }; }
        public gPoint PointAt_GPS(GPS_POSITION g) { return new gPoint((g.Longitude - Longitude) * East, (g.Latitude - Latitude) * Metres); }
        // Distance and bearing (degrees) from the first position to the second.
        public gPoint GetPolar(GPS_POSITION from, GPS_POSITION to) { gPoint a = PointAt_GPS(from), b = PointAt_GPS(to); return new gPoint(a.Distance2D(b), Globals.RadiansToDegrees(a.AngleTo(b))); }
    }

    public class vdToolTipProps
    {
        internal Point Offset = new Point(10, 10);
        public void SetOffsetXY(int x, int y) { Offset = new Point(x, y); }
        public Color BkColor { get; set; } = Color.LightYellow;
        public Color FrameColor { get; set; } = Color.Black;
        public Color TextColor { get; set; } = Color.Black;
        public Font FontStyle { get; set; } = new Font("Arial", 9);
        public StringAlignment ToolTipAligment { get; set; } = StringAlignment.Center;
    }

    public class vdDocument
    {
        internal class Content
        {
            internal vdLayers Layers = new vdLayers();
            internal vdLayout Model = new vdLayout { Name = "Model" };
            internal vdLayouts LayOuts = new vdLayouts();
            internal vdBlocks Blocks = new vdBlocks();
            internal vdImages Images = new vdImages();
            internal vdUserTables UserTables = new vdUserTables();
            internal vdLayer ActiveLayer;
            internal vdLayout ActiveLayOut;
            internal ulong NextHandle = 1;
            internal int PointMode;
            internal double PointSize;
        }

        Content c;
        internal readonly List<string> undo = new List<string>(), redo = new List<string>();
        string undoStart;
        gPoint center = new gPoint();
        double viewSize = 100;
        string toolTip = "";
        vdFigure transient;
        bool painting;
        internal readonly VectorDrawBaseControl BaseControl;
        internal global::vdCommandLine.vdCommandLine CommandLine;

        internal vdDocument(VectorDrawBaseControl control)
        {
            BaseControl = control;
            ActionUtility = new ActionUtility(this);
            CommandAction = new vdCommandAction(this);
            UndoHistory = new vdUndoHistory(this);
            c = new Content();
            vdLayer zero = new vdLayer(this, "0");
            zero.PenColor.SystemColor = Color.White;
            c.Layers.Add(zero);
            c.ActiveLayer = zero;
            Adopt();
            c.ActiveLayOut = c.Model;
            HatchPatterns.Add(new vdHatchPattern { Name = "SOLID" });
            LineTypes.Add(new vdLineType { Name = "CONTINUOUS" });
            LineTypes.Add(new vdLineType { Name = "DPIDash" });
            ActiveLineType = LineTypes[0];
        }

        public vdLayers Layers => c.Layers;
        public vdLayout Model => c.Model;
        public vdLayouts LayOuts => c.LayOuts;
        public vdBlocks Blocks => c.Blocks;
        public vdImages Images => c.Images;
        public vdUserTables UserTables => c.UserTables;
        public vdLayout ActiveLayOut { get => c.ActiveLayOut; set { c.ActiveLayOut = value ?? c.Model; Redraw(true); } }
        public vdLayout ActionLayout => ActiveLayOut;
        internal vdLayer ActiveLayer => c.ActiveLayer;
        internal int PointMode { get => c.PointMode; set => c.PointMode = value; }
        internal double PointSize { get => c.PointSize > 0 ? c.PointSize : 4; set => c.PointSize = value; }
        public void SetActiveLayer(vdLayer layer) { c.ActiveLayer = layer ?? c.ActiveLayer; }
        public vdSelections Selections { get; } = new vdSelections();
        public vdHatchPatterns HatchPatterns { get; } = new vdHatchPatterns();
        public vdLineTypes LineTypes { get; } = new vdLineTypes();
        public vdLineType ActiveLineType { get; set; }
        public vdTextstyles TextStyles { get; } = new vdTextstyles();
        public ActionUtility ActionUtility { get; }
        public vdCommandAction CommandAction { get; }
        public vdUndoHistory UndoHistory { get; }
        public vdFileProperties FileProperties { get; } = new vdFileProperties();
        public vdViewCube ViewCube { get; } = new vdViewCube();
        public vdRenderGlobalProperties GlobalRenderProperties { get; } = new vdRenderGlobalProperties();
        public vdToolTipProps ToolTipDispProps { get; } = new vdToolTipProps();
        public Stack<bool> FreezeEntityDrawEvents { get; } = new Stack<bool>();
        public vdRender.RenderingQualityMode RenderingQuality { get; set; }
        public LockLayerMethodEnum LockLayerMethod { get; set; }
        public OsnapMode osnapMode { get; set; } = OsnapMode.LimitPoint;
        public Color Background { get; set; } = Color.Black;
        public Matrix World2ViewMatrix { get; set; } = new Matrix();
        public Matrix World2UserMatrix => new Matrix();
        public gPoint ViewCenter { get => new gPoint(center); set { center = new gPoint(value); ViewChanged(); } }
        public bool DisableRedraw { get; set; }
        public bool EnableAutoFocus { get; set; }
        public bool IsModified { get; set; }
        public bool OsnapModePreserve { get; set; }
        public int LockLayerFadeEffect { get; set; }
        public int MouseWheelZoomScale { get; set; } = 2;
        public object ActionControl => BaseControl;
        public string FileName { get; set; } = "";
        public string ToolTipText { get => toolTip; set { toolTip = value ?? ""; Redraw(false); } }

        public event ActionStartEventHandler ActionStart;
        public event ActionEndEventHandler ActionEnd;
        public event ActionFinishEventHandler ActionFinish;
        public event ActionErrorEventHandler ActionError;
        public event AfterModifyObjectEventHandler OnAfterModifyObject;
        public event OnActionJobLoopExEventHandler OnActionJobLoopEx;
        public event OnDrawFigureEventHandler OnDrawFigure;
        public delegate void ActionStartEventHandler(object sender, string actionName, ref bool cancel);
        public delegate void ActionEndEventHandler(object sender, string actionName);
        public delegate void ActionFinishEventHandler(object sender, object action);
        public delegate void ActionErrorEventHandler(object sender, object action);
        public delegate void AfterModifyObjectEventHandler(object sender, string propertyname);
        public delegate void OnActionJobLoopExEventHandler(object sender, object action, MessageManager.MSG msg, ref bool cancel);
        public delegate void OnDrawFigureEventHandler(object sender, vdRender render, ref bool cancel);

        public enum LockLayerMethodEnum { Default, Fading }

        public enum MouseLogicEnum { Zoom_Standard }

        internal bool StartAction(BaseAction action)
        {
            bool cancel = false;
            ActionStart?.Invoke(this, action.JobName, ref cancel);
            if (!cancel) OnActionJobLoopEx?.Invoke(this, action, new MessageManager.MSG(), ref cancel);
            return !cancel;
        }

        internal void EndAction(BaseAction action) { ActionEnd?.Invoke(this, action.JobName); ActionFinish?.Invoke(this, action); }
        internal void ErrorAction(BaseAction action) { ActionError?.Invoke(this, action); }
        internal void ObjectModified(object sender, string property) { if (property != "ShowGrips") IsModified = true; OnAfterModifyObject?.Invoke(sender, property); }
        internal vdHandle NewHandle() { return new vdHandle(c.NextHandle++); }
        internal IEnumerable<vdLayout> AllLayouts() { return new[] { c.Model }.Concat(c.LayOuts); }
        internal IEnumerable<vdFigure> AllFigures() { return AllLayouts().Concat<vdPrimary>(c.Blocks).SelectMany(p => p is vdBlock b ? b.Entities : ((vdLayout)p).Entities); }
        internal bool Visible(vdFigure f) { return !f.Deleted && (f.Layer == null || f.Layer.On && !f.Layer.Frozen); }
        internal bool Selectable(vdFigure f) { return Visible(f) && f.Layer?.Lock != true; }

        public void Prompt(string text) { CommandLine?.SetPrompt(text); }
        internal void Echo(string text) { CommandLine?.Echo(text); }
        public void PostCommandActionString(object control, string command) { ActionUtility.Post(command); }

        public void Redraw(bool regen)
        {
            if (DisableRedraw || painting || BaseControl == null) return;
            (BaseControl.Parent as global::vdScrollableControl.vdScrollableControl)?.Sync();
            BaseControl.Invalidate();
        }

        public void ActionDrawFigure(vdInsert figure) { transient = figure; Redraw(false); }

        public vdSelection GetGripSelection()
        {
            string name = "VDGRIPSET_" + ActiveLayOut.Handle.ToStringValue();
            vdSelection s = Selections.FindName(name);
            if (s == null) { s = new vdSelection(name); s.SetUnRegisterDocument(this); Selections.Add(s); }
            return s;
        }

        public vdObject FindFromHandle(vdHandle handle, Type type)
        {
            IEnumerable<vdPrimary> all = c.Layers.Concat<vdPrimary>(AllLayouts()).Concat(c.Blocks).Concat(AllFigures());
            return all.FirstOrDefault(p => p.Handle.Value == handle.Value && type.IsInstanceOfType(p));
        }

        // View: a centre and the world height shown in the drawing control.
        internal vdRender MakeRender(Graphics g)
        {
            Size s = BaseControl == null || BaseControl.ClientSize.Height < 1 ? new Size(800, 600) : BaseControl.ClientSize;
            return new vdRender(g, s, center, viewSize / s.Height);
        }

        void ViewChanged() { OnAfterModifyObject?.Invoke(ActiveLayOut, "ViewSize"); Redraw(false); }

        public void ZoomWindow(gPoint p1, gPoint p2)
        {
            Size s = BaseControl != null && BaseControl.ClientSize.Height > 0 ? BaseControl.ClientSize : new Size(800, 600);
            double w = Math.Abs(p2.x - p1.x), h = Math.Abs(p2.y - p1.y);
            center = new gPoint((p1.x + p2.x) / 2, (p1.y + p2.y) / 2);
            viewSize = Math.Max(Math.Max(h, w * s.Height / s.Width) * 1.05, 1e-6);
            ViewChanged();
        }

        public void ZoomExtents()
        {
            Box b = new Box(ActiveLayOut.Entities.Where(Visible).SelectMany(f => f.Outline()));
            if (!b.IsEmpty) ZoomWindow(new gPoint(b.Xmin, b.Ymin), new gPoint(b.Xmax, b.Ymax));
        }

        internal void ZoomAt(gPoint at, double factor)
        {
            center = new gPoint(at.x + (center.x - at.x) * factor, at.y + (center.y - at.y) * factor);
            viewSize *= factor;
            ViewChanged();
        }

        internal double Tolerance => MakeRender(null).PixelSize * 6;

        internal vdFigure Pick(gPoint p)
        {
            double tolerance = Tolerance;
            return ActiveLayOut.Entities.Where(Selectable).Reverse().Select(f => new { f, d = f.Distance(p) }).Where(x => x.d <= tolerance).OrderBy(x => x.d).Select(x => x.f).FirstOrDefault();
        }

        // With any snap besides LimitPoint on, a point near a figure's grip point moves onto it.
        internal gPoint Snap(gPoint p)
        {
            if (((int)osnapMode & ~(int)OsnapMode.LimitPoint) == 0) return p;
            double tolerance = Tolerance;
            gPoint best = ActiveLayOut.Entities.Where(Visible).SelectMany(f => f.GetGripPoints()).OrderBy(q => q.Distance2D(p)).FirstOrDefault();
            return best != null && best.Distance2D(p) <= tolerance ? new gPoint(best) : p;
        }

        // A click with no input pending toggles the figure under it in the grip selection; empty space clears it.
        internal void IdleClick(gPoint p)
        {
            vdFigure f = Pick(p);
            vdSelection grips = GetGripSelection();
            if (f == null) { grips.ShowGrips(false); grips.RemoveAll(); }
            else if (grips.FindItem(f)) { grips.RemoveItem(f); f.ShowGrips = false; }
            else { grips.Add(f); f.ShowGrips = true; }
            Redraw(false);
        }

        internal void Paint(Graphics g, Point mouse)
        {
            painting = true;
            try { PaintFigures(g); }
            finally { painting = false; }
            if (toolTip == "" || mouse.X < 0) return;
            vdToolTipProps t = ToolTipDispProps;
            SizeF size = g.MeasureString(toolTip, t.FontStyle);
            RectangleF box = new RectangleF(mouse.X + t.Offset.X, mouse.Y + t.Offset.Y, size.Width, size.Height);
            using (Brush back = new SolidBrush(Color.FromArgb(255, t.BkColor))) g.FillRectangle(back, box);
            using (Brush text = new SolidBrush(Color.FromArgb(255, t.TextColor))) g.DrawString(toolTip, t.FontStyle, text, box.Location);
        }

        void PaintFigures(Graphics g)
        {
            g.Clear(Color.FromArgb(255, Background));
            vdRender r = MakeRender(g);
            vdSelection grips = Selections.FindName("VDGRIPSET_" + ActiveLayOut.Handle.ToStringValue());
            foreach (vdFigure f in ActiveLayOut.Entities.Where(Visible))
            {
                bool cancel = false;
                if (FreezeEntityDrawEvents.Count == 0 || !FreezeEntityDrawEvents.Peek()) OnDrawFigure?.Invoke(f, r, ref cancel);
                if (!cancel) f.Draw(r);
                if (f.ShowGrips || grips != null && grips.FindItem(f)) r.Grips(f.GetGripPoints(), GlobalRenderProperties.GripColor);
            }
            transient?.Draw(r);
            transient = null;
        }

        // Draws the active layout's extents into a rectangle (printing).
        internal void PaintExtents(Graphics g, Rectangle area)
        {
            Box b = new Box(ActiveLayOut.Entities.Where(Visible).SelectMany(f => f.Outline()));
            if (b.IsEmpty) return;
            double pixel = Math.Max(b.Width / area.Width, b.Height / area.Height) * 1.02;
            vdRender r = new vdRender(g, area.Size, b.MidPoint, pixel <= 0 ? 1 : pixel);
            g.TranslateTransform(area.X, area.Y);
            foreach (vdFigure f in ActiveLayOut.Entities.Where(Visible)) f.Draw(r);
        }

        // Undo: "begin" opens one group (a nested begin is ignored), "end" keeps the state before the
        // group when something changed, any other text steps back one group.
        internal void Undo(string what)
        {
            string w = (what ?? "").ToLowerInvariant();
            if (w == "begin") { if (undoStart == null) undoStart = Snapshot(); return; }
            if (undoStart != null)
            {
                string before = undoStart;
                undoStart = null;
                if (Snapshot() != before) { undo.Add(before); redo.Clear(); IsModified = true; }
            }
            if (w == "end" || undo.Count == 0) return;
            redo.Add(Snapshot());
            Restore(undo[undo.Count - 1]);
            undo.RemoveAt(undo.Count - 1);
        }

        internal void Redo()
        {
            if (redo.Count == 0) return;
            undo.Add(Snapshot());
            Restore(redo[redo.Count - 1]);
            redo.RemoveAt(redo.Count - 1);
        }

        public void ClearUndoMem() { undo.Clear(); redo.Clear(); undoStart = null; }

        public bool Open(string fileName, int flags, int unused)
        {
            try { Restore(File.ReadAllText(fileName)); }
            catch (Exception e) when (e is IOException || e is JsonException || e is UnauthorizedAccessException || e is ArgumentException) { return false; }
            FileName = fileName;
            IsModified = false;
            ClearUndoMem();
            ZoomExtents();
            return true;
        }

        public bool Save() { return FileName == "" ? SaveAs("", VdConstFileVer.DefaultVersion) : Write(FileName); }

        public bool SaveAs(string fileName, VdConstFileVer version)
        {
            if (string.IsNullOrEmpty(fileName))
                using (SaveFileDialog d = new SaveFileDialog { FileName = Path.GetFileName(FileName), Filter = Filter, InitialDirectory = Directory.GetCurrentDirectory() })
                {
                    if (d.ShowDialog() != DialogResult.OK) return false;
                    fileName = d.FileName;
                }
            if (!Write(fileName)) return false;
            FileName = fileName;
            return true;
        }

        // The dialogs open in the working folder (Mono's default folder may not exist).
        // flags and default name are not used; with multiSelect 1 the answer is a string[], else a string.
        public object GetOpenFileNameDlg(int flags, string defaultName, int multiSelect)
        {
            using (OpenFileDialog d = new OpenFileDialog { Filter = Filter, Multiselect = multiSelect == 1, InitialDirectory = Directory.GetCurrentDirectory() })
                return d.ShowDialog() != DialogResult.OK ? null : multiSelect == 1 ? (object)d.FileNames : d.FileName;
        }

        const string Filter = "Drawings (*.dwg;*.vdml)|*.dwg;*.vdml|All files (*.*)|*.*";

        bool Write(string fileName)
        {
            try { File.WriteAllText(fileName, Snapshot()); }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is ArgumentException) { return false; }
            IsModified = false;
            return true;
        }

        internal vdBlock LoadBlock(string fileName)
        {
            Content other;
            try { other = Read(File.ReadAllText(fileName)); }
            catch (Exception e) when (e is IOException || e is JsonException || e is UnauthorizedAccessException || e is ArgumentException) { return null; }
            // The block is named after the file, without the folders of a Windows path either.
            vdBlock b = Blocks.Add(Path.GetFileNameWithoutExtension(fileName.Replace('\\', '/')));
            foreach (vdFigure f in other.Model.Entities.Where(f => !f.Deleted)) b.Entities.Add(Import(f));
            return b;
        }

        // A new drawing with copies of the figures (and their layers and blocks by name), written to the file.
        internal bool WriteCopy(string fileName, IEnumerable<vdFigure> figures)
        {
            vdDocument d = new vdDocument(null);
            foreach (vdFigure f in figures) d.Model.Entities.Add(d.Import(f));
            return d.Write(fileName);
        }

        // A figure from another document: a fresh copy whose layer (and block) are this document's ones of the same name.
        internal vdFigure Import(vdFigure f)
        {
            vdFigure copy = f.Copy();
            copy.Adopt(this);
            copy.Renew(this);
            if (f.Layer != null && !c.Layers.ArrayItems.Contains(f.Layer))
            {
                vdLayer l = c.Layers.FindName(f.Layer.Name);
                if (l == null) { l = new vdLayer(this, f.Layer.Name); l.PenColor.SystemColor = f.Layer.PenColor.SystemColor; c.Layers.Add(l); }
                copy.Layer = l;
            }
            if (copy is vdInsert i && i.Block != null && !c.Blocks.ArrayItems.Contains(i.Block))
            {
                vdBlock b = c.Blocks.FindName(i.Block.Name);
                if (b == null) { b = Blocks.Add(i.Block.Name); b.Origin = i.Block.Origin; foreach (vdFigure e in i.Block.Entities) b.Entities.Add(Import(e)); }
                i.Block = b;
            }
            return copy;
        }

        string Snapshot() { return JsonConvert.SerializeObject(c, Json); }

        void Restore(string json)
        {
            c = Read(json);
            Adopt();
            foreach (vdSelection s in Selections) s.RemoveAll();
            Redraw(true);
        }

        static Content Read(string json)
        {
            Content d = JsonConvert.DeserializeObject<Content>(json, Json);
            if (d?.Model == null || d.Layers == null || d.LayOuts == null || d.Blocks == null || d.Images == null || d.UserTables == null || d.ActiveLayOut == null) throw new JsonSerializationException("not a drawing");
            return d;
        }

        void Adopt()
        {
            foreach (vdLayer l in c.Layers) l.Adopt(this);
            foreach (vdLayout l in AllLayouts()) { l.Adopt(this); l.SetUnRegisterDocument(this); }
            c.Blocks.doc = this;
            foreach (vdBlock b in c.Blocks) b.Adopt(this);
        }

        static readonly JsonSerializerSettings Json = new JsonSerializerSettings
        {
            ContractResolver = new FieldResolver(),
            TypeNameHandling = TypeNameHandling.Auto,
            PreserveReferencesHandling = PreserveReferencesHandling.Objects,
            SerializationBinder = new OwnTypes()
        };

        // Every instance field of this library's types is written (events, document links and
        // [NonSerialized] fields excepted); objects are rebuilt without running constructors.
        class FieldResolver : DefaultContractResolver
        {
            protected override JsonContract CreateContract(Type type)
            {
                if (type.Assembly != typeof(vdDocument).Assembly || type.IsEnum || type.IsValueType) return base.CreateContract(type);
                JsonObjectContract contract = CreateObjectContract(type);
                contract.DefaultCreator = () => FormatterServices.GetUninitializedObject(type);
                contract.DefaultCreatorNonPublic = false;
                return contract;
            }

            protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
            {
                List<JsonProperty> list = new List<JsonProperty>();
                for (Type b = type; b != null && b != typeof(object); b = b.BaseType)
                    foreach (FieldInfo f in b.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (f.IsNotSerialized || typeof(Delegate).IsAssignableFrom(f.FieldType) || f.FieldType == typeof(vdDocument)) continue;
                        JsonProperty p = CreateProperty(f, memberSerialization);
                        p.Readable = p.Writable = true;
                        p.Ignored = false;
                        if (list.Any(q => q.PropertyName == p.PropertyName)) p.PropertyName = b.Name + "." + f.Name;
                        list.Add(p);
                    }
                return list;
            }
        }

        // Only this library's types are named in a drawing file or read back from one.
        class OwnTypes : ISerializationBinder
        {
            public Type BindToType(string assemblyName, string typeName) { return typeof(vdDocument).Assembly.GetType(typeName) ?? throw new JsonSerializationException("type not allowed: " + typeName); }
            public void BindToName(Type serializedType, out string assemblyName, out string typeName) { assemblyName = null; typeName = serializedType.FullName; }
        }
    }
}
