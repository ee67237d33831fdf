// Stand-in for AGAreaManager.AREAS, the register of named field areas (kept in memory for the
// running program, no database) and its window, which is also the area-summary dialog:
// - AREAS(secret, unit): lists the registered areas (in the drawing's coordinate system) to pick
//   from; "Register new" gives RETURN 1, "Draw checked" RETURN 2 with the checked areas in
//   _areaRet, Cancel RETURN 0. Registered areas are also AGENGINE.AGE_ALLOWED_LIMITS.
// - AREAS(): edits TABAREAS (description, layers to add, layers to subtract; LLAYERS offered as the
//   default rows), title and total into AGENGINE._resareasRet (OK: RETURN 1, Cancel: 0).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using AGE;
using Teltano.FieldData;
using Teltano.GeoAPI;
using Point = Teltano.FieldData.Point;

namespace AGAreaManager
{
    public class AREA_RET
    {
        public int RETURN;
        public List<List<Point>> LBoundaries = new List<List<Point>>();
        public List<string> LDescriptions = new List<string>();
    }

    public class AREAS : Form
    {
        public class ITEMTAB
        {
            public string DESCRICAO { get; set; }
            public List<string> ASOMAR { get; set; } = new List<string>();
            public List<string> ASUBTRAIR { get; set; } = new List<string>();
        }

        public static List<ITEMTAB> TABAREAS = new List<ITEMTAB>();
        public static List<string> LLAYERS = new List<string>();

        // name, EPSG, points as registered, their copy in AGENGINE.AGE_ALLOWED_LIMITS (or null)
        private static readonly List<(string name, int epsg, List<Point> points, List<Point> drawn)> _areas = new List<(string, int, List<Point>, List<Point>)>();
        private readonly string _unit;
        private readonly CheckedListBox _list = new CheckedListBox { Dock = DockStyle.Fill, CheckOnClick = true };
        private readonly DataGridView _grid = new DataGridView { Dock = DockStyle.Fill, AllowUserToAddRows = true };
        private readonly TextBox _title = new TextBox { Dock = DockStyle.Top };
        private readonly CheckBox _total = new CheckBox { Dock = DockStyle.Top, Text = "Total" };
        private int _return;
        private List<int> _checked = new List<int>();

        // The registered areas (all, or the checked ones after "Draw checked") in the drawing's
        // coordinate system; areas that cannot be converted are left out.
        public AREA_RET _areaRet
        {
            get
            {
                var r = new AREA_RET { RETURN = _return };
                lock (_areas)
                {
                    for (int i = 0; i < _areas.Count; i++)
                    {
                        var pts = InDrawing(_areas[i].points, _areas[i].epsg);
                        if (pts == null || (_return == 2 && !_checked.Contains(i))) continue;
                        r.LBoundaries.Add(pts);
                        r.LDescriptions.Add(_areas[i].name + " - " + Ha(pts) + " " + _unit);
                    }
                }
                return r;
            }
        }

        public AREAS(string secret, string unit)
        {
            _unit = unit ?? "ha";
            Setup("Registered areas", _list, ("Register new", 1), ("Draw checked", 2));
            Shown += (s, e) =>
            {
                _list.Items.Clear();
                lock (_areas) foreach (var a in _areas) _list.Items.Add(a.name + " - " + Ha(a.points) + " " + _unit, true);
            };
        }

        public AREAS()
        {
            _grid.Columns.Add("D", "Description");
            _grid.Columns.Add("A", "Layers to add (;)");
            _grid.Columns.Add("S", "Layers to subtract (;)");
            _title.Text = AGENGINE._resareasRet.TITULO;
            _total.Checked = AGENGINE._resareasRet.TOTAL;
            foreach (var t in TABAREAS.Count > 0 ? TABAREAS : (LLAYERS ?? new List<string>()).Select(l => new ITEMTAB { DESCRICAO = l, ASOMAR = { l } }))
                _grid.Rows.Add(t.DESCRICAO, string.Join(";", t.ASOMAR), string.Join(";", t.ASUBTRAIR));
            Setup("Area summary", _grid, ("OK", 1));
            Controls.Add(_total);
            Controls.Add(_title);
        }

        private void Setup(string title, Control main, params (string text, int code)[] actions)
        {
            Text = title;
            Size = new Size(520, 420);
            StartPosition = FormStartPosition.CenterParent;
            var bar = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, AutoSize = true };
            foreach (var (text, code) in new[] { ("Cancel", 0) }.Concat(actions))
            {
                var b = new Button { Text = text, AutoSize = true };
                b.Click += (s, e) => Finish(code);
                bar.Controls.Add(b);
            }
            Controls.Add(main);
            Controls.Add(bar);
        }

        private void Finish(int code)
        {
            _return = code;
            _checked = _list.CheckedIndices.Cast<int>().ToList();
            if (_grid.Columns.Count > 0)
            {
                if (code == 1)
                {
                    List<string> L(object v) => (v?.ToString() ?? "").Split(';').Select(x => x.Trim()).Where(x => x != "").ToList();
                    TABAREAS = _grid.Rows.Cast<DataGridViewRow>().Where(r => !r.IsNewRow && (r.Cells[0].Value?.ToString() ?? "") != "")
                        .Select(r => new ITEMTAB { DESCRICAO = r.Cells[0].Value.ToString(), ASOMAR = L(r.Cells[1].Value), ASUBTRAIR = L(r.Cells[2].Value) }).ToList();
                    AGENGINE._resareasRet.TITULO = _title.Text;
                    AGENGINE._resareasRet.TOTAL = _total.Checked;
                }
                AGENGINE._resareasRet.RETURN = code;
            }
            DialogResult = code == 0 ? DialogResult.Cancel : DialogResult.OK;
        }

        private string Ha(List<Point> pts) => (PointExtension.Area(pts) / (_unit == "ha" ? 10000 : 1)).ToString("0.00");

        private static List<Point> InDrawing(List<Point> pts, int epsg)
        {
            try
            {
                int cur = int.Parse(COORDINATES.AE_EPSG_CODE);
                return pts.Select(p => CS_Convertion.Reproject(p, epsg, cur)).ToList();
            }
            catch (Exception)
            {
                return null;
            }
        }

        // Registers the parts (three points or more) under name, added to those already there.
        public static bool AddNewArea(List<List<Point>> parts, string name, int epsg)
        {
            int n = 0;
            foreach (var p in (parts ?? new List<List<Point>>()).Where(p => p?.Count >= 3))
            {
                var d = InDrawing(p, epsg);
                lock (_areas) _areas.Add((name, epsg, p.ToList(), d));
                if (d != null) AGENGINE.AGE_ALLOWED_LIMITS.Add(d);
                n++;
            }
            return n > 0;
        }

        // Registers areas[i] under names[i] in EPSG epsgIn (areas of fewer than three points are
        // left out); replace: an area already registered under that name is replaced, else kept.
        // True when at least one area was registered.
        public static bool AddNewArea_CRM(List<List<Point>> areas, List<string> names, int epsgIn, bool replace)
        {
            int added = 0;
            for (int i = 0; i < (areas?.Count ?? 0) && i < (names?.Count ?? 0); i++)
            {
                if (areas[i] == null || areas[i].Count < 3) continue;
                lock (_areas)
                {
                    if (_areas.Any(a => a.name == names[i]) && !replace) continue;
                    foreach (var a in _areas.Where(a => a.name == names[i])) AGENGINE.AGE_ALLOWED_LIMITS.Remove(a.drawn);
                    _areas.RemoveAll(a => a.name == names[i]);
                }
                if (AddNewArea(new List<List<Point>> { areas[i] }, names[i], epsgIn)) added++;
            }
            return added > 0;
        }
    }
}
