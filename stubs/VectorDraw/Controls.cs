// Plain stand-in for the CAD component VectorDraw's WinForms controls (VdProControl, vdControls,
// vdCommandLine, vdPropertyGrid, vdScrollableControl, VectorDraw.Professional.Control and .Dialogs):
// ordinary WinForms controls. The drawing control paints the active layout's figures as lines and
// points, turns clicks into points for the pending input (or grip picks when idle), zooms on the
// wheel and pans with the middle button; the command line feeds typed text to the pending input or
// raises UserTextEnterPressed; the property grid is a WinForms PropertyGrid; the layout tabs switch layouts.
using System;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using VectorDraw.Geometry;
using VectorDraw.Professional.Control;
using VectorDraw.Professional.vdCommandLine;
using VectorDraw.Professional.vdObjects;
using VectorDraw.Professional.vdPrimaries;

namespace VectorDraw.Professional.Control
{
    public class VectorDrawBaseControl : UserControl
    {
        Point mouse = new Point(-1, -1), panFrom;
        bool panning;
        internal vdControls.vdFramedControl Frame;

        public VectorDrawBaseControl()
        {
            DoubleBuffered = true;
            AllowDrop = true;
            SetStyle(ControlStyles.Selectable, true);
            ActiveDocument = new vdDocument(this);
        }

        public vdDocument ActiveDocument { get; }
        public event vdDragDropEventHandler vdDragDrop;
        public event vdKeyDownEventHandler vdKeyDown;
        public delegate void vdDragDropEventHandler(DragEventArgs drgevent, ref bool cancel);
        public delegate void vdKeyDownEventHandler(KeyEventArgs e, ref bool cancel);

        gPoint World(Point p) { return ActiveDocument.MakeRender(null).ToWorld(p.X, p.Y); }
        protected override void OnPaint(PaintEventArgs e) { base.OnPaint(e); ActiveDocument.Paint(e.Graphics, mouse); }
        protected override bool IsInputKey(Keys keyData) { return true; }
        protected override void OnDragEnter(DragEventArgs e) { base.OnDragEnter(e); e.Effect = DragDropEffects.Copy; }

        protected override void OnDragDrop(DragEventArgs e)
        {
            base.OnDragDrop(e);
            bool cancel = false;
            vdDragDrop?.Invoke(e, ref cancel);
            if (!cancel && e.Data.GetData(DataFormats.FileDrop) is string[] files && files.Length > 0) ActiveDocument.Open(files[0], 0, 0);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            Focus();
            if (e.Button == MouseButtons.Middle) { panning = true; panFrom = e.Location; }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (panning)
            {
                double pixel = ActiveDocument.MakeRender(null).PixelSize;
                gPoint c = ActiveDocument.ViewCenter;
                ActiveDocument.ViewCenter = new gPoint(c.x - (e.X - panFrom.X) * pixel, c.y + (e.Y - panFrom.Y) * pixel);
                panFrom = e.Location;
            }
            mouse = e.Location;
            gPoint w = ActiveDocument.Snap(World(e.Location));
            ActiveDocument.ActionUtility.Current.OsnapOrthoMouseLocation = w;
            Frame?.ShowCoord(w);
            Invalidate();
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            panning = false;
            gPoint w = ActiveDocument.Snap(World(e.Location));
            short button = (short)(e.Button == MouseButtons.Left ? 1 : e.Button == MouseButtons.Right ? 2 : e.Button == MouseButtons.Middle ? 4 : 0);
            short shift = (short)(((ModifierKeys & Keys.Shift) != 0 ? 1 : 0) | ((ModifierKeys & Keys.Control) != 0 ? 2 : 0) | ((ModifierKeys & Keys.Alt) != 0 ? 4 : 0));
            Frame?.Pro?.RaiseMouseUp(button, shift, w.x, w.y);
            if (e.Button == MouseButtons.Left) { if (ActiveDocument.ActionUtility.Waiting) ActiveDocument.ActionUtility.Answer(w); else ActiveDocument.IdleClick(w); }
            else if (e.Button == MouseButtons.Right && ActiveDocument.ActionUtility.Waiting) ActiveDocument.ActionUtility.Answer("");
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
            double step = 1 + 0.1 * Math.Max(1, ActiveDocument.MouseWheelZoomScale);
            ActiveDocument.ZoomAt(World(e.Location), e.Delta > 0 ? 1 / step : step);
        }

        protected override void OnMouseLeave(EventArgs e) { base.OnMouseLeave(e); mouse = new Point(-1, -1); Invalidate(); }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (RaiseKeyDown(e)) return;
            if (e.KeyCode == Keys.Escape && !ActiveDocument.ActionUtility.Waiting) ActiveDocument.IdleClick(new gPoint(double.MaxValue, double.MaxValue));
            else if (e.KeyCode == Keys.Escape || e.KeyCode == Keys.Enter) Frame?.CommandLine.Key(e.KeyCode);
        }

        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            base.OnKeyPress(e);
            if (char.IsControl(e.KeyChar) || Frame == null) return;
            Frame.CommandLine.UserText.Focus();
            Frame.CommandLine.UserText.AppendText(e.KeyChar.ToString());
        }

        internal bool RaiseKeyDown(KeyEventArgs e) { bool cancel = false; vdKeyDown?.Invoke(e, ref cancel); return cancel; }
    }
}

namespace VectorDraw.Professional.Dialogs
{
    // A list of the layers; the checked ones are on.
    public class LayersDialog
    {
        /// <summary>
        /// Only each layer's On switch can be changed here, and rows map back to layers by index;
        /// VectorDraw's own layers dialog also edits other layer settings, such as color.
        /// </summary>
        public static void Show(vdDocument document)
        {
            using (Form form = new Form { Text = "Layers", Width = 300, Height = 400, StartPosition = FormStartPosition.CenterParent })
            {
                CheckedListBox list = new CheckedListBox { Dock = DockStyle.Fill, CheckOnClick = true };
                foreach (vdLayer l in document.Layers) list.Items.Add(l.Name, l.On);
                Button ok = new Button { Text = "OK", Dock = DockStyle.Bottom, DialogResult = DialogResult.OK };
                form.Controls.Add(list);
                form.Controls.Add(ok);
                form.AcceptButton = ok;
                if (form.ShowDialog() != DialogResult.OK) return;
                for (int i = 0; i < list.Items.Count; i++) document.Layers[i].On = list.GetItemChecked(i);
                document.Redraw(true);
            }
        }
    }

    // One switch: snapping to figure points on or off.
    public class OSnapDialog
    {
        /// <summary>
        /// VectorDraw's own object snap dialog lists each snap mode separately, but this stub keeps
        /// the LimitPoint bit and sets or clears only bit 1.
        /// </summary>
        public static void Show(vdDocument document, IWin32Window owner)
        {
            using (Form form = new Form { Text = "Object snap", Width = 260, Height = 120, StartPosition = FormStartPosition.CenterParent })
            {
                CheckBox snap = new CheckBox { Text = "Snap to figure points", Dock = DockStyle.Top, Checked = ((int)document.osnapMode & ~(int)OsnapMode.LimitPoint) != 0 };
                Button ok = new Button { Text = "OK", Dock = DockStyle.Bottom, DialogResult = DialogResult.OK };
                form.Controls.Add(snap);
                form.Controls.Add(ok);
                form.AcceptButton = ok;
                if (form.ShowDialog(owner) == DialogResult.OK) document.osnapMode = OsnapMode.LimitPoint | (snap.Checked ? (OsnapMode)1 : 0);
            }
        }
    }
}

namespace vdCommandLine
{
    public class vdCommandLine : UserControl
    {
        readonly vdDocument doc;
        readonly Label prompt = new Label { Dock = DockStyle.Left, AutoSize = true, TextAlign = ContentAlignment.MiddleLeft };

        internal vdCommandLine(vdDocument document)
        {
            doc = document;
            doc.CommandLine = this;
            History = new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, Dock = DockStyle.Fill };
            UserText = new TextBox { Dock = DockStyle.Fill };
            Panel line = new Panel { Dock = DockStyle.Bottom, Height = UserText.PreferredHeight };
            line.Controls.Add(UserText);
            line.Controls.Add(prompt);
            Controls.Add(History);
            Controls.Add(line);
            UserText.KeyDown += UserTextKeyDown;
        }

        public TextBox History { get; }
        public TextBox UserText { get; }
        public event UserTextEnterPressedEventHandler UserTextEnterPressed;
        public event CommandExecuteEventHandler CommandExecute;
        public delegate void CommandExecuteEventHandler(string commandname, bool isDefaultImplemented, ref bool success);

        internal void SetPrompt(string text) { prompt.Text = text ?? ""; }
        internal void Echo(string text) { History.AppendText((History.TextLength == 0 || text.StartsWith("\r") || text.StartsWith("\n") ? "" : "\r\n") + prompt.Text + text); }

        void UserTextKeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter || e.KeyCode == Keys.Escape) { e.SuppressKeyPress = true; Key(e.KeyCode); }
            else if (UserText.TextLength == 0 && (e.Control || e.KeyCode == Keys.Delete || e.KeyCode >= Keys.F1 && e.KeyCode <= Keys.F12)) e.SuppressKeyPress = doc.BaseControl?.RaiseKeyDown(e) ?? false;
        }

        // Enter gives the text to the pending input, or else raises UserTextEnterPressed; with nobody
        // listening to that, the line goes to CommandExecute (this stand-in implements no command itself).
        internal void Key(Keys key)
        {
            if (key == Keys.Back) { if (UserText.TextLength > 0) UserText.Text = UserText.Text.Substring(0, UserText.TextLength - 1); return; }
            if (key == Keys.Escape) { if (doc.ActionUtility.Waiting) doc.ActionUtility.Answer(null); return; }
            if (key != Keys.Enter) return;
            string text = UserText.Text;
            Echo(text);
            if (doc.ActionUtility.Waiting) { UserText.Text = ""; doc.ActionUtility.Answer(text); return; }
            UserTextEnterPressed?.Invoke(this, new UserTextEnterPressedEventArgs(text));
            bool success = false;
            if (UserTextEnterPressed == null && text.Trim() != "") CommandExecute?.Invoke(text.Trim(), false, ref success);
            UserText.Text = "";
        }
    }
}

namespace vdPropertyGrid
{
    public class vdPropertyGrid : UserControl
    {
        readonly PropertyGrid grid = new PropertyGrid { Dock = DockStyle.Fill, ToolbarVisible = false };
        public vdPropertyGrid() { Controls.Add(grid); }
        public event SelectedObjectChangeEventHandler SelectedObjectChange;
        public delegate void SelectedObjectChangeEventHandler(object newObject, ref bool cancel);
        public void RefreshGrid() { grid.Refresh(); }

        public object SelectedObject
        {
            get => grid.SelectedObject;
            set { bool cancel = false; SelectedObjectChange?.Invoke(value, ref cancel); if (!cancel) grid.SelectedObject = value; }
        }
    }
}

namespace vdScrollableControl
{
    // The drawing control above a tab per layout ("Model" first); the stand-in has no scroll bars.
    public class vdScrollableControl : UserControl
    {
        readonly vdDocument doc;
        bool syncing;

        internal vdScrollableControl(VectorDrawBaseControl view)
        {
            doc = view.ActiveDocument;
            view.Dock = DockStyle.Fill;
            LayoutTab = new TabControl { Dock = DockStyle.Bottom, Height = 24 };
            Controls.Add(view);
            Controls.Add(LayoutTab);
            LayoutTab.Selected += (s, e) => { if (!syncing && e.TabPage != null) doc.ActiveLayOut = e.TabPageIndex == 0 ? doc.Model : doc.LayOuts.FindName(e.TabPage.Text); };
            Sync();
        }

        public TabControl LayoutTab { get; }
        public void SetShowHscroll(bool show) { }
        public void SetShowVscroll(bool show) { }

        internal void Sync()
        {
            string[] names = new[] { doc.Model.Name }.Concat(doc.LayOuts.Where(l => !l.Deleted).Select(l => l.Name)).ToArray();
            syncing = true;
            if (!names.SequenceEqual(LayoutTab.TabPages.Cast<TabPage>().Select(t => t.Text))) { LayoutTab.TabPages.Clear(); foreach (string n in names) LayoutTab.TabPages.Add(n); }
            int i = doc.ActiveLayOut == doc.Model ? 0 : Array.IndexOf(names, doc.ActiveLayOut.Name, 1);
            if (i >= 0 && LayoutTab.SelectedIndex != i) LayoutTab.SelectedIndex = i;
            syncing = false;
        }
    }
}

namespace vdControls
{
    public class vdFramedControl : UserControl
    {
        readonly ToolStripLabel coordinates = new ToolStripLabel();
        readonly ToolStripButton snap = new ToolStripButton("OSNAP");
        readonly Panel status = new Panel { Dock = DockStyle.Bottom, Height = 25 };
        int historyLines = 3;
        internal VdProControl.VdProControl Pro;

        public vdFramedControl()
        {
            BaseControl = new VectorDrawBaseControl { Frame = this };
            ScrollableControl = new vdScrollableControl.vdScrollableControl(BaseControl) { Dock = DockStyle.Fill };
            CommandLine = new vdCommandLine.vdCommandLine(BaseControl.ActiveDocument) { Dock = DockStyle.Bottom };
            vdGrid = new vdPropertyGrid.vdPropertyGrid { Dock = DockStyle.Left, Width = 250 };
            status.Controls.Add(new ToolStrip(coordinates, snap) { Dock = DockStyle.Fill, GripStyle = ToolStripGripStyle.Hidden });
            Controls.Add(ScrollableControl);
            Controls.Add(status);
            Controls.Add(CommandLine);
            Controls.Add(vdGrid);
            snap.Click += (s, e) =>
            {
                vdDocument d = BaseControl.ActiveDocument;
                d.osnapMode = ((int)d.osnapMode & ~(int)OsnapMode.LimitPoint) != 0 ? OsnapMode.LimitPoint : d.osnapMode | (OsnapMode)1;
                UpdateStatusBarButtonsText();
            };
            HistoryLines = 3;
            UpdateStatusBarButtonsText();
        }

        public VectorDrawBaseControl BaseControl { get; }
        public vdScrollableControl.vdScrollableControl ScrollableControl { get; }
        public vdCommandLine.vdCommandLine CommandLine { get; }
        public vdPropertyGrid.vdPropertyGrid vdGrid { get; }
        public bool DisplayPolarCoord { get; set; }

        public int HistoryLines
        {
            get => historyLines;
            set { historyLines = Math.Max(1, value); CommandLine.Height = CommandLine.UserText.PreferredHeight + historyLines * CommandLine.History.Font.Height + 8; }
        }

        public void UpdateStatusBarButtonsText() { snap.Text = ((int)BaseControl.ActiveDocument.osnapMode & ~(int)OsnapMode.LimitPoint) != 0 ? "OSNAP ON" : "OSNAP OFF"; }

        internal void ShowCoord(gPoint w)
        {
            string text = string.Format(CultureInfo.InvariantCulture, "{0:0.0000}, {1:0.0000}, {2:0.0000}", w.x, w.y, w.z);
            Pro?.RaiseChangeCoord(w, ref text);
            coordinates.Text = text;
        }

        internal void ShowFrames(VdProControl.FrameDisplay frames)
        {
            status.Visible = frames.HasFlag(VdProControl.FrameDisplay.Toolbars);
            CommandLine.Visible = frames.HasFlag(VdProControl.FrameDisplay.BottomFrame);
            vdGrid.Visible = frames.HasFlag(VdProControl.FrameDisplay.LeftFrame);
        }
    }
}

namespace VdProControl
{
    public delegate void _DVdrawEvents_ChangeCoordEventHandler(short stype, double x, double y, double z, ref string NewString);
    public delegate void _DVdrawEvents_MouseUpEventHandler(short button, short shift, double x, double y);

    public enum BorderStyleF { None }

    // Toolbars: status strip; BottomFrame: command line; LeftFrame: property grid; grips and Right are kept only.
    [Flags]
    public enum FrameDisplay
    {
        Toolbars = 1, Top = Toolbars, BottomFrame = 2, Bottom = BottomFrame, HGrip = 4,
        LeftFrame = 8, Left = LeftFrame, VGrip = 16, Right = 32
    }

    public class VdProControl : UserControl
    {
        FrameDisplay frames;

        public VdProControl()
        {
            FrameControl = new vdControls.vdFramedControl { Dock = DockStyle.Fill, Pro = this };
            Controls.Add(FrameControl);
            DisplayFrames = FrameDisplay.Toolbars | FrameDisplay.BottomFrame | FrameDisplay.HGrip | FrameDisplay.VGrip;
        }

        public vdControls.vdFramedControl FrameControl { get; }
        public vdDocument ActiveDocument => FrameControl.BaseControl.ActiveDocument;
        public vdCommandAction CommandAction => ActiveDocument.CommandAction;
        public FrameDisplay DisplayFrames { get => frames; set { frames = value; FrameControl.ShowFrames(value); } }
        public event _DVdrawEvents_ChangeCoordEventHandler ChangeCoord;
        public new event _DVdrawEvents_MouseUpEventHandler MouseUp;
        internal void RaiseChangeCoord(gPoint w, ref string text) { ChangeCoord?.Invoke(0, w.x, w.y, w.z, ref text); }
        internal void RaiseMouseUp(short button, short shift, double x, double y) { MouseUp?.Invoke(button, shift, x, y); }

        // Settings kept for the caller; the stand-in does not use them.
        public new BorderStyleF BorderStyle { get; set; }
        public VDrawI5.VdConstMouse MousePointer { get; set; }
        public VDrawI5.VdConstPenCaps PenCaps { get; set; }
        public VDrawI5.VdConstUCSIcon ShowWCSAxis { get; set; }
        public VectorDraw.Professional.Actions.TouchGestureActions GestureActions { get; set; }
        public vdDocument.MouseLogicEnum MouseLogic { get; set; }
        public bool BackupOnSave { get; set; }
        public bool EnableAutoGripOn { get; set; }
        public bool EnablePopupForm { get; set; }
        public bool EnableProgressBar { get; set; }
        public bool EnableToolTips { get; set; }
        public bool EnableURLs { get; set; }
        public bool FreezeDrawEntityEvents { get; set; }
        public bool Grid_ReadOnly { get; set; }
        public bool PopupFormShowIcons { get; set; }
        public bool RulerIsInMillimeters { get; set; }
        public bool RulerIsModelInPrinterPaper { get; set; }
        public bool RulerIsVisible { get; set; }
        public bool ShowPopupFormPerigram { get; set; }
        public bool StatusBar { get; set; }
        public bool StatusBarMenu { get; set; }
        public bool StatusBarOptionGrid { get; set; }
        public bool StatusBarOptionOrtho { get; set; }
        public bool StatusBarOptionOsnap { get; set; }
        public bool StatusBarOptionSnap { get; set; }
        public bool StatusBarPaper { get; set; }
        public bool UndoMode { get; set; }
        public int ActionValidates { get; set; }
        public int CrossSize { get; set; }
        public int CurveResolution { get; set; }
        public int GripSize { get; set; }
        public int IMGSaveSize { get; set; }
        public int MaxNumberOfCommandsShown { get; set; }
        public int OSnapSize { get; set; }
        public int PickSize { get; set; }
        public int PopupBackColor { get; set; }
        public int PopupFormWidth { get; set; }
        public int PopuphighlightColor { get; set; }
        public int ScrollBar { get; set; }
        public object Grid_SelectedObject { get; set; }
        public object MouseIcon { get; set; }
        public string AltTTFFont { get; set; }
        public string CursorColor { get; set; }
        public string DwgCodePage { get; set; }
        public string Grid_Font { get; set; }
        public string GripColor { get; set; }
        public string LicVAL { get; set; }
        public string MouseIconFile { get; set; }
        public string OSnapColor { get; set; }
        public string PropFileName { get; set; }
        public string RubberBandColor { get; set; }
        public string RulerBackColor { get; set; }
        public string VdrawRes { get; set; }
    }
}
