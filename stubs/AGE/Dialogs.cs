// Stand-in for the maker's AGE dialogs: a plain stand-in, not the maker's screens. Every dialog is
// one generic form that shows its result record (AGENGINE._xxxRet, see Results.cs) in a property
// grid for editing, with Cancel and one button per action the callers test: the action button
// stores the edited record with RETURN = that action (1 = OK), Cancel or closing the window keeps
// the previous values with RETURN = 0. PROGRESS is a plain progress window, Paletas lists the palette
// files without applying any.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using NetTopologySuite.Geometries;
using NetTopologySuite.LinearReferencing;

namespace AGE
{
    public class AGEDialog<T> : Form where T : class, new()
    {
        private static readonly FieldInfo _store = typeof(AGENGINE).GetFields(BindingFlags.Public | BindingFlags.Static).FirstOrDefault(f => f.FieldType == typeof(T));
        private readonly PropertyGrid _grid = new PropertyGrid { Dock = DockStyle.Fill, ToolbarVisible = false, PropertySort = PropertySort.NoSort };
        protected readonly TextBox Notes = new TextBox { Dock = DockStyle.Top, Height = 150, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, WordWrap = false };
        private T _edit;
        private int _code;

        protected AGEDialog(params (string text, int code)[] actions)
        {
            Text = GetType().Name;
            Size = new Size(460, 500);
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = MaximizeBox = ShowInTaskbar = false;
            var bar = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, AutoSize = true, Padding = new Padding(4) };
            foreach (var (text, code) in new[] { ("Cancel", 0) }.Concat(actions.Length > 0 ? actions : new[] { ("OK", 1) }))
            {
                var b = new Button { Text = text, AutoSize = true };
                b.Click += (s, e) => Choose(code);
                bar.Controls.Add(b);
                if (code == 0) CancelButton = b; else if (AcceptButton == null) AcceptButton = b;
            }
            Controls.Add(_grid);
            Controls.Add(Notes);
            Controls.Add(bar);
        }

        private static T Stored => (T)_store?.GetValue(null) ?? new T();
        private static T Clone(T r) => (T)typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(r, null);

        private void Choose(int code)
        {
            int c = code == 0 ? 0 : Accept(_edit, code);
            if (c < 0) return;
            _code = c;
            Store();
            DialogResult = c == 0 ? DialogResult.Cancel : DialogResult.OK;
        }

        private void Store()
        {
            if (_edit == null) return;
            T r = _code == 0 ? Clone(Stored) : _edit;
            typeof(T).GetField("RETURN")?.SetValue(r, _code);
            _store?.SetValue(null, r);
            _edit = null;
        }

        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);
            if (!Visible)
            {
                Store();
                return;
            }
            _code = 0;
            _edit = Clone(Stored);
            Prepare(_edit);
            object view = View(_edit);
            _grid.SelectedObject = view;
            _grid.Visible = view != null;
            Notes.Dock = view != null ? DockStyle.Top : DockStyle.Fill;
            Notes.Visible = Notes.Text.Length > 0 || !Notes.ReadOnly;
        }

        // Seeds the record from the dialog's static inputs before it is shown.
        protected virtual void Prepare(T r) { }
        // What the grid edits (null hides the grid).
        protected virtual object View(T r) => typeof(T).GetProperties().Length > 0 ? r : null;
        // Checks/completes the record for an action: returns the action, 0 to cancel, -1 to stay open.
        protected virtual int Accept(T r, int code) => code;

        protected static string[] PickFiles(string filter, bool multi)
        {
            using (var d = new OpenFileDialog { Filter = filter, Multiselect = multi })
                return d.ShowDialog() == DialogResult.OK ? d.FileNames : null;
        }

        protected static int Refuse(string text)
        {
            MessageBox.Show(text, "AgEngine", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return -1;
        }
    }

    public class ADHERE : AGEDialog<ADHERE_RET> { }
    public class AEC : AGEDialog<AEC_RET> { }
    public class ANIMATION : AGEDialog<ANIMATION_RET> { }
    public class BEZIER : AGEDialog<BEZIER_RET> { }
    public class BOUNDARIES : AGEDialog<BOUNDARIES_RET> { }
    public class BREAK : AGEDialog<BREAK_RET> { }
    public class BREAXTEND : AGEDialog<BREAXTEND_RET> { public BREAXTEND() : base(("Break/extend", 1), ("Extend picked", 2)) { } }
    public class BUFFER : AGEDialog<BUFFER_RET> { }
    public class CROSSINGANG : AGEDialog<CROSSINGANG_RET> { }
    public class CUSTOM_BRUSH : AGEDialog<BRUSHES_RET> { }
    public class DVC : AGEDialog<DVC_RET> { }
    public class FURROWS : AGEDialog<FURROWS_RET> { public FURROWS() : base(("Furrows", 1), ("Crop lines", 2), ("Headlands", 3)) { } }
    public class GRID : AGEDialog<GRID_RET> { }
    public class LIGAPTS : AGEDialog<LIGAPTS_RET> { }
    public class MAPGRID : AGEDialog<MAPGRID_RET> { }
    public class MIDLINES : AGEDialog<MIDLINES_RET> { }
    public class OBSTACLES : AGEDialog<OBSTACLES_RET> { }
    public class PARALLELISM : AGEDialog<PARALLELISM_RET> { }
    public class PIVOT : AGEDialog<PIVOT_RET> { }
    public class PUBLISH : AGEDialog<PUBLISH_RET> { public PUBLISH() : base(("Publish", 1), ("Google", 2), ("CFT", 3)) { } }
    public class SCALES : AGEDialog<SCALES_RET> { }
    public class SMOOTHING : AGEDialog<SMOOTHING_RET> { public SMOOTHING() : base(("OK", 1), ("Check", 2), ("Clear", 3)) { } }
    public class SOBREP : AGEDialog<SOBREP_RET> { }
    public class SPACING : AGEDialog<SPACING_RET> { public SPACING() : base(("Spacing", 1), ("Reduce vertices", 2), ("Distances", 3), ("Vertex count", 4)) { } }
    public class SURFACE : AGEDialog<SURFACE_RET> { public SURFACE() : base(("Select points", 1), ("Google import", 2)) { } }
    public class TOOCLOSE : AGEDialog<TOOCLOSE_RET> { }
    public class TRIM : AGEDialog<TRIM_RET> { public TRIM() : base(("Trim", 1), ("Trim by pairs", 3)) { } }
    public class TURNS : AGEDialog<TURNS_RET> { public TURNS() : base(("Turns", 1), ("Cut lines", 2)) { } }
    public class XJOIN : AGEDialog<XJOIN_RET> { }
    public class XTENDCVG : AGEDialog<GOCVX_RET> { }

    // EDGE sets ITEMSEL: 0 lets the engine choose the direction, n runs the lines along edge n.
    public class OPTIMIZATION : AGEDialog<OPTIMIZATION_RET>
    {
        public static int ITEMSEL;
        private class Choice
        {
            public OPTIMIZATION_RET R;
            public double ESP { get => R.ESP; set => R.ESP = value; }
            public double DV { get => R.DV; set => R.DV = value; }
            public int EDGE { get; set; }
        }
        private Choice _c;
        protected override object View(OPTIMIZATION_RET r) => _c = new Choice { R = r, EDGE = ITEMSEL };
        protected override int Accept(OPTIMIZATION_RET r, int code)
        {
            ITEMSEL = Math.Max(0, _c.EDGE);
            return code;
        }
    }

    public class SIMPLIFY : AGEDialog<SIMPLIFY_RET>
    {
        public static double TOL = 0.1;
        public static bool KEEP;
        public SIMPLIFY() : base(("OK", 1), ("Pick distance", 2)) { }
    }

    public class NUMBERING : AGEDialog<NUMBERING_RET>
    {
        public static int PROXNUM = 1;
        public NUMBERING() : base(("Number", 1), ("Area table", 2)) { }
        protected override void Prepare(NUMBERING_RET r) => r.NroInicial = PROXNUM;
    }

    public class SPLIT : AGEDialog<SPLIT_RET>
    {
        public static double ATOT;
        protected override void Prepare(SPLIT_RET r)
        {
            if (r.AREA <= 0 || r.AREA >= ATOT) r.AREA = ATOT / 2;
            Notes.Text = "Total area: " + ATOT.ToString("0.####", CultureInfo.InvariantCulture);
        }
        protected override int Accept(SPLIT_RET r, int code) => r.AREA > 0 && r.AREA < ATOT ? code : Refuse("AREA must lie between 0 and the total area.");
    }

    public class CVTCOORDS : AGEDialog<CVTCOORDS_RET>
    {
        protected override void Prepare(CVTCOORDS_RET r)
        {
            if (int.TryParse(COORDINATES.AE_EPSG_CODE, out int code)) r.CSYS_ORI = code;
        }
    }

    // The help index file named by XMLHELPFILE, shown as text.
    public class HELP : AGEDialog<HELP_RET>
    {
        public static string XMLHELPFILE = "";
        protected override void Prepare(HELP_RET r) => Notes.Text = File.Exists(XMLHELPFILE) ? File.ReadAllText(XMLHELPFILE) : "Help index not found: " + XMLHELPFILE;
    }

    // Export asks for the root folder (RAIZ) the caller writes under, import for the files to read.
    public class MANAGER : AGEDialog<MANAGER_RET>
    {
        public static string RAIZ = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "AgEngine");
        public MANAGER() : base(("Export", 1), ("Import", 2)) { }
        protected override int Accept(MANAGER_RET r, int code)
        {
            if (code == 2)
            {
                string[] f = PickFiles("AGD files|*.agd;*.agx|All files|*.*", true);
                if (f == null) return -1;
                r.FILES = f.ToList();
                return code;
            }
            using (var d = new FolderBrowserDialog { SelectedPath = RAIZ })
            {
                if (d.ShowDialog() != DialogResult.OK) return -1;
                RAIZ = d.SelectedPath;
            }
            return code;
        }
    }

    // DADOS is edited as text: one row per edge, columns separated by ';' (column 2 the azimuth,
    // 3 the distance, 7 and 8 the edge's label, as AGE_MEMORIAL_COORDS and the caller read them).
    public class MEMORIAL : AGEDialog<MEMORIAL_RET>
    {
        public static List<double> ORIGEM = new List<double> { 0, 0 };
        public MEMORIAL() : base(("Draw", 1), ("Pick origin", 2)) { Notes.ReadOnly = false; }
        protected override void Prepare(MEMORIAL_RET r)
        {
            if (ORIGEM != null && ORIGEM.Count >= 2) r.ORIGEM = ORIGEM.ToList();
            Notes.Text = string.Join("\r\n", r.DADOS.Select(row => string.Join(";", row)));
        }
        protected override int Accept(MEMORIAL_RET r, int code)
        {
            r.DADOS = Notes.Lines.Where(l => l.Trim().Length > 0).Select(l => l.Split(';').Select(c => c.Trim()).ToList()).ToList();
            return code == 1 && r.DADOS.Any(row => row.Count < 8) ? Refuse("Each row needs 8 columns separated by ';'.") : code;
        }
    }

    // CORES is edited as text: one "R,G,B" colour per line, one more than the FAIXAS bounds.
    public class TEMACONT : AGEDialog<TEMACONT_RET>
    {
        public TEMACONT() { Notes.ReadOnly = false; }
        protected override void Prepare(TEMACONT_RET r) => Notes.Text = string.Join("\r\n", r.CORES.Select(c => string.Join(",", c)));
        protected override int Accept(TEMACONT_RET r, int code)
        {
            var cores = new List<List<int>>();
            foreach (string l in Notes.Lines.Where(l => l.Trim().Length > 0))
            {
                var c = l.Split(',').Select(v => int.TryParse(v.Trim(), out int n) ? n : -1).ToList();
                if (c.Count != 3 || c.Any(n => n < 0 || n > 255)) return Refuse("Each colour must be R,G,B (0-255): " + l);
                cores.Add(c);
            }
            int bounds = (r.FAIXAS ?? "").Split(',').Count(v => double.TryParse(v, NumberStyles.Float, CultureInfo.CurrentCulture, out _));
            if (cores.Count < bounds + 1) return Refuse("Give " + (bounds + 1) + " colours for " + bounds + " bounds.");
            r.CORES = cores;
            return code;
        }
    }

    public partial class COORDINATES : AGEDialog<COORDINATES_RET>
    {
        private const string CSFILE = @"C:\Teltano\AGENGINE\CONFIG\COORDINATE_SYSTEMS.txt";
        private class Choice { public string EPSG { get; set; } public string Description { get; set; } public string KmlFile { get; set; } }
        private Choice _c;
        public COORDINATES() : base(("OK", 1), ("Read KML", 2)) { }
        protected override object View(COORDINATES_RET r) => _c = new Choice { EPSG = AE_EPSG_CODE, Description = AE_EPSG_DESCRIPTION, KmlFile = r.CoordKMLFile };
        protected override int Accept(COORDINATES_RET r, int code)
        {
            r.CoordKMLFile = _c.KmlFile ?? "";
            if (code == 2 && !File.Exists(r.CoordKMLFile))
            {
                string[] f = PickFiles("KML files|*.kml|All files|*.*", false);
                if (f == null) return -1;
                r.CoordKMLFile = f[0];
            }
            if (code == 1)
            {
                string epsg = (_c.EPSG ?? "").Trim();
                if (!int.TryParse(epsg, out _)) return Refuse("EPSG must be a number.");
                string line = File.Exists(CSFILE) ? File.ReadLines(CSFILE).FirstOrDefault(l => l.Split(';')[0].Trim() == epsg && l.Contains(";")) : null;
                AE_EPSG_CODE = epsg;
                AE_EPSG_DESCRIPTION = line != null ? line.Split(';')[1] : _c.Description ?? "";
            }
            return code;
        }
    }

    // Fills AGENGINE.LTABELA_STATS with the 61 entries the caller draws: title, then sections of a
    // heading and label/value pairs (entries 33-35 and 37-39 are "label value" strings).
    public class STATISTICS : AGEDialog<STATISTICS_RET>
    {
        public static MultiPolygon POL_FIELDS;
        public static List<LineString> LST_TERRACES = new List<LineString>();
        public static double LEN_CROPLINES, LEN_GUIDELINES, LEN_OPTIMIZEDS, LEN_POINTROWS, LEN_TERRACES;
        public static int NUM_CROPLINES, NUM_GUIDELINES, NUM_OPTIMIZEDS, NUM_POINTROWS, NUM_TERRACES;
        public STATISTICS() : base(("Insert table", 1)) { }

        protected override void Prepare(STATISTICS_RET r)
        {
            double ha = (POL_FIELDS?.Area ?? 0) / 10000, tot = LEN_GUIDELINES + LEN_CROPLINES + LEN_OPTIMIZEDS + LEN_POINTROWS + LEN_TERRACES;
            string F(double v) => v.ToString("0.00", CultureInfo.InvariantCulture);
            string M(double len, int n) => F(n > 0 ? len / n : 0);
            string H(double len) => F(ha > 0 ? len / ha : 0);
            var ter = LST_TERRACES ?? new List<LineString>();
            // Mean spacing: from the middle of each terrace to the nearest other terrace.
            double spc = ter.Count < 2 ? 0 : ter.Average(t => ter.Where(o => o != t).Min(o => o.Distance(t.Factory.CreatePoint(new LengthIndexedLine(t).ExtractPoint(t.Length / 2)))));
            var t1 = new List<string>
            {
                "STATISTICS",
                "FIELDS", "Number", (POL_FIELDS?.NumGeometries ?? 0).ToString(), "Area (ha)", F(ha), "Perimeter (m)", F(POL_FIELDS?.Boundary.Length ?? 0),
                "GUIDELINES", "Number", NUM_GUIDELINES.ToString(), "Length (m)", F(LEN_GUIDELINES), "Mean length (m)", M(LEN_GUIDELINES, NUM_GUIDELINES),
                "CROP LINES", "Number", NUM_CROPLINES.ToString(), "Length (m)", F(LEN_CROPLINES), "Mean length (m)", M(LEN_CROPLINES, NUM_CROPLINES),
                "TERRACES", "Number", NUM_TERRACES.ToString(), "Length (m)", F(LEN_TERRACES), "Mean length (m)", M(LEN_TERRACES, NUM_TERRACES), "Mean spacing (m)", F(spc),
                "LENGTH PER HECTARE",
                "LINES (m/ha)", "Guidelines " + H(LEN_GUIDELINES), "Crop-lines " + H(LEN_CROPLINES), "Terraces " + H(LEN_TERRACES),
                "OTHER LINES (m/ha)", "Optimized " + H(LEN_OPTIMIZEDS), "Point-rows " + H(LEN_POINTROWS), "All " + H(tot),
                "OPTIMIZED LINES", "Number", NUM_OPTIMIZEDS.ToString(), "Length (m)", F(LEN_OPTIMIZEDS),
                "POINT ROWS", "Number", NUM_POINTROWS.ToString(), "Length (m)", F(LEN_POINTROWS), "Mean length (m)", M(LEN_POINTROWS, NUM_POINTROWS),
                "TOTAL", "Lines", (NUM_GUIDELINES + NUM_CROPLINES + NUM_OPTIMIZEDS + NUM_POINTROWS + NUM_TERRACES).ToString(), "Length (m)", F(tot), "Area (ha)", F(ha), "Length per ha (m)", H(tot)
            };
            AGENGINE.LTABELA_STATS = t1;
            Notes.Text = string.Join("\r\n", t1);
        }
    }

    public class PROGRESS : Form
    {
        public Label txtAndamento = new Label { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter };
        public ProgressBar andamento = new ProgressBar { Dock = DockStyle.Bottom, Height = 24 };

        public PROGRESS()
        {
            Text = "AgEngine";
            Size = new Size(380, 110);
            StartPosition = FormStartPosition.CenterScreen;
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            ControlBox = false;
            TopMost = true;
            Controls.Add(txtAndamento);
            Controls.Add(andamento);
        }
    }

    // Lists the colour palettes ("R,G,B" per line) of the palettes folder; applies none.
    public class Paletas : Form
    {
        public Paletas()
        {
            const string dir = @"c:\teltano\agengine\config\palettes";
            Text = "Paletas";
            Size = new Size(420, 360);
            StartPosition = FormStartPosition.CenterParent;
            var view = new TextBox { Dock = DockStyle.Fill, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical };
            var list = new ListBox { Dock = DockStyle.Left, Width = 160 };
            if (Directory.Exists(dir)) list.Items.AddRange(Directory.GetFiles(dir, "*.txt").Select(Path.GetFileName).ToArray());
            list.SelectedIndexChanged += (s, e) => view.Text = list.SelectedItem == null ? "" : File.ReadAllText(Path.Combine(dir, (string)list.SelectedItem));
            Controls.Add(view);
            Controls.Add(list);
        }
    }
}
