/*
 * Drives the field classification, layer, numbering, area table and statistics commands through
 * the command line of an EditorWindow. Their dialogs are answered from the queue handed to
 * Windows, and windows.Done is checked once all of them should have appeared. Outlines are drawn
 * with AgronomyTests.Poly on chosen layers, picked by passing the figures to Type, and ended with
 * an empty answer. Results are read back from the drawing: block inserts and their attributes,
 * entity layers, the texts of inserted tables through TableText, and the .AGM file written beside
 * a saved drawing.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using AGInterfaces.Models;
using IxlaBex;
using Newtonsoft.Json;
using VectorDraw.Professional.vdFigures;
using VectorDraw.Professional.vdPrimaries;
using Xunit;

namespace Tests
{
    // Field classification, layer and area/statistics table commands.
    public partial class CommandTests
    {
        // The texts of each table (block insert) a command inserted, one string per table.
        private static List<string> TableText(EditorWindow w, string command)
        {
            // Inserts are matched by a block name prefix of tabela_ plus the command name. Only
            // the block's vdMText entities are read, and their texts are joined with spaces.
            return Live<vdInsert>(w).Where(i => i.Block.Name.StartsWith("tabela_" + command + "_"))
                .Select(i => string.Join(" ", i.Block.Entities.ArrayItems.OfType<vdMText>().Select(t => t.TextString))).ToList();
        }

        [Fact]
        public void NumberingAndAreaSummary_LabelTheFieldsAndTabulateTheirAreas()
        {
            using (var w = new EditorWindow())
            using (var windows = new Windows(Grid("Number", ("NroInicial", 5)), Grid("Area table"), f =>
            {
                // Fills the area table dialog with a label and layers on each row. The expected
                // table shows Net as the 3.00 ha of fields less the 0.25 ha hole, 2.75, and Holes
                // as 0.25.
                var grid = All(f).OfType<DataGridView>().First();
                grid.Rows.Clear();
                grid.Rows.Add("Net", Form1.LAY_FIELDS, Form1.LAY_FIELD_POLYGONS);
                grid.Rows.Add("Holes", Form1.LAY_FIELD_POLYGONS, "");
                All(f).OfType<TextBox>().First().Text = "Summary";
                All(f).OfType<CheckBox>().First().Checked = true;
                Press(f, "OK");
            }))
            {
                // 1 ha and 2 ha fields, with a 0.25 ha hole in the first.
                vdPolyline small = AgronomyTests.Poly(w, Form1.LAY_FIELDS, true, 0, 0, 100, 0, 100, 100, 0, 100);
                // 100 m by 100 m is 1 ha and this 200 m by 100 m outline is 2 ha. The next square,
                // 50 m by 50 m, is 2500 m², the 0.25 ha hole.
                vdPolyline large = AgronomyTests.Poly(w, Form1.LAY_FIELDS, true, 200, 0, 400, 0, 400, 100, 200, 100);
                AgronomyTests.Poly(w, Form1.LAY_FIELD_POLYGONS, true, 25, 25, 75, 25, 75, 75, 25, 75);

                // Labels start at the dialog's NroInicial of 5 and are placed at each outline's
                // centre, 50,50 and 300,50.
                w.Type("GONUM", small, large, "");
                Assert.Equal(new[] { "5 1.00 ha 1 at 50,50", "6 2.00 ha 2 at 300,50" }, Live<vdInsert>(w).Where(i => i.Block.Name == "area_de_talhao")
                    .Select(i => string.Join(" ", i.Attributes.ArrayItems.Select(a => a.ValueString)) + " at " + i.InsertionPoint.x + "," + i.InsertionPoint.y));

                // Repeated, the dialog offers the next number and makes the table of the labels.
                Space(w, "0,-50");
                Assert.Equal(7, AGE.NUMBERING.PROXNUM);
                // Each percentage is the field's area over the 3.00 ha total: 1/3 gives 33.33 and
                // 2/3 gives 66.67.
                Assert.Equal(new[] { "@NUMBERING_string1 @NUMBERING_string2 @NUMBERING_string3 (ha) % 5 1.00 33.33 6 2.00 66.67 TOTAL 3.00 100.00" }, TableText(w, "GONUM"));

                w.Type("GORES", "500,0");
                Assert.True(windows.Done);
                // The title typed in the dialog heads the table, and TOTAL adds the rows, 2.75 +
                // 0.25 = 3.00. The table sits at the point typed after the command.
                Assert.Equal(new[] { "Summary @GORES_string1 @GORES_string2 Net 2.75 Holes 0.25 TOTAL 3.00" }, TableText(w, "GORES"));
                Assert.Equal("500,0", string.Join(" ", Live<vdInsert>(w).Where(i => i.Block.Name.StartsWith("tabela_GORES_")).Select(i => i.InsertionPoint.x + "," + i.InsertionPoint.y)));
            }
        }

        [Fact]
        public void LayerCommandsAndClassify_MoveAndClassifyTheRightEntities()
        {
            // A .dwg path for the save dialog. The four texts become the client, farm, field and
            // empty group, as the Client/Farm/F1/ records show.
            string file = TempFile(".dwg");
            using (var w = new EditorWindow())
            using (var windows = new Windows(File(file), Text("Client"), Text("Farm"), Text("F1"), Text("")))
            {
                vdPolyline square = AgronomyTests.Poly(w, "0", true, 0, 0, 100, 0, 100, 100, 0, 100);
                vdPolyline open = AgronomyTests.Poly(w, "0", false, 0, 0, 100, 50);
                // Its ends, 0,10 and 0,10.01, are 0.01 apart, inside the 0.05 tolerance, so FIELDS
                // takes it. The open line's ends are about 112 apart, so it stays on 0.
                vdPolyline nearlyClosed = AgronomyTests.Poly(w, "0", false, 0, 10, 50, 20, 0, 10.01);
                vdPolyline row = AgronomyTests.Poly(w, "0", false, 0, 200, 100, 200);
                w.Type("POINT", "50,50");
                w.Type("CIRCLE", "300,300", "305,300");
                w.Type("LINE", "500,0", "600,0", "");
                vdPoint point = Live<vdPoint>(w).Single();
                vdCircle circle = Live<vdCircle>(w).Single();
                vdLine line = Live<vdLine>(w).Single();

                // Fields take closed outlines (or ends within 0.05) only; the other layers any
                // polyline, circle or point, and Space repeats the last of them.
                w.Type("FIELDS", square, open, nearlyClosed, "", "");
                w.Type("GUIDELINES", row, "", "");
                Space(w, circle, "", "");
                w.Type("FIELD POINTS", point, line, "", "");
                // Traced: FIELDS takes the square and the nearly closed outline, and GUIDELINES
                // takes the row and, repeated by Space, the circle. FIELD POINTS takes the point
                // but not the vdLine, which stays on 0.
                Assert.Equal(new[] { "FIELDS", "0", "FIELDS", "GUIDELINES", "GUIDELINES", "FIELD_POINTS", "0" },
                    new vdFigure[] { square, open, nearlyClosed, row, circle, point, line }.Select(f => f.Layer.Name));

                // Classification needs a saved drawing; then what touches the picked outline
                // (an open pick is passed over) is recorded in the .AGM beside it.
                w.Type("CLASSIFY");
                // Unsaved, the command ends with this message; the queued answers then serve
                // SAVEAS and the second CLASSIFY.
                Assert.Equal("@GOFARM_string82", w.Boxes.Messages.Last());
                w.Type("SAVEAS");
                w.Type("CLASSIFY", open, square, "");
                Assert.True(windows.Done);
                var data = JsonConvert.DeserializeObject<CLASSIFICATION_DATA>(System.IO.File.ReadAllText(System.IO.Path.ChangeExtension(file, ".AGM")));
                // Only figures touching the square are recorded: the open line from its corner,
                // the nearly closed outline and the point inside it. The row, the circle and the
                // line lie outside. Both sides are sorted, so the order of the records is not
                // checked.
                var expected = new Dictionary<vdFigure, string> { { square, "BEX" }, { open, "ADA" }, { nearlyClosed, "ADA" }, { point, "FLG" } };
                Assert.Equal(expected.Select(e => e.Key.Handle + " " + e.Value + " Client/Farm/F1/").OrderBy(s => s),
                    data.APObjects.Select(o => o.Code + " " + o.Type + " " + o.Client + "/" + o.Farm + "/" + o.Field + "/" + o.Group).OrderBy(s => s));
                // The picked outline's highlight is off again once the command ends.
                Assert.False(square.HighLight);
            }
            // Deleted after the window is disposed; the .AGM sits beside the drawing under the
            // same name.
            System.IO.File.Delete(file);
            System.IO.File.Delete(System.IO.Path.ChangeExtension(file, ".AGM"));
        }

        [Fact]
        public void Statistics_InsertsTheTablesOfTheSelectedLinesAtThePoint()
        {
            using (var w = new EditorWindow())
            using (var windows = new Windows(Grid("Insert table"), Grid("Insert table")))
            {
                // The fields are 1 ha and 2 ha, with perimeters of 400 m and 600 m. The other
                // lines are 80 m each except the optimized one, which is 50 m, and the last line,
                // on layer 0, is not counted.
                var selected = new List<object>
                {
                    AgronomyTests.Poly(w, Form1.LAY_FIELDS, true, 0, 0, 100, 0, 100, 100, 0, 100),
                    AgronomyTests.Poly(w, Form1.LAY_FIELDS, true, 200, 0, 400, 0, 400, 100, 200, 100),
                    AgronomyTests.Poly(w, Form1.LAY_GUIDELINES, false, 10, 10, 90, 10),
                    AgronomyTests.Poly(w, Form1.LAY_GUIDELINES, false, 10, 40, 90, 40),
                    AgronomyTests.Poly(w, Form1.LAY_CROPLINES, false, 10, 20, 90, 20),
                    AgronomyTests.Poly(w, Form1.LAY_OPTIMIZED_GUIDELINES, false, 10, 60, 60, 60),
                    AgronomyTests.Poly(w, Form1.LAY_TERRACES, false, 10, 30, 90, 30),
                    AgronomyTests.Poly(w, Form1.LAY_TERRACES, false, 10, 50, 90, 50),
                    AgronomyTests.Poly(w, "0", false, 0, 0, 500, 0),
                };
                // A guideline in this pen colour is also a point row.
                ((vdPolyline)selected[3]).PenColor.SystemColor = Color.FromArgb(255, 127, 63, 79);

                // Enter ends the selection and 0,-200 is the insertion point.
                w.Type("STATISTICS", selected.Concat(new object[] { "", "0,-200" }).ToArray());
                // Traced: the per-hectare values divide by 3 ha, e.g. 160/3 = 53.33. The
                // recoloured guideline counts both as a guideline and as the point row, so All is
                // (160+80+160+50+80)/3 = 176.67 and TOTAL shows 7 lines of 530 m.
                Assert.Equal(new[]
                {
                    "STATISTICS",
                    "FIELDS Number 2 Area (ha) 3.00 Perimeter (m) 1000.00",
                    "GUIDELINES Number 2 Length (m) 160.00 Mean length (m) 80.00",
                    "CROP LINES Number 1 Length (m) 80.00 Mean length (m) 80.00",
                    "TERRACES Number 2 Length (m) 160.00 Mean length (m) 80.00 Mean spacing (m) 20.00",
                    "LENGTH PER HECTARE",
                    "LINES (m/ha) Guidelines  53.33 Crop-lines  26.67 Terraces  53.33",
                    "OTHER LINES (m/ha) Optimized  16.67 Point-rows  26.67 All  176.67",
                    "OPTIMIZED LINES Number 1 Length (m) 50.00",
                    "POINT ROWS Number 1 Length (m) 80.00 Mean length (m) 80.00",
                    "TOTAL Lines 7 Length (m) 530.00 Area (ha) 3.00 Length per ha (m) 176.67",
                }, TableText(w, "GOSTS"));
                // The eleven tables go downward from the picked y of -200, each at x 0.
                Assert.Equal("-200 -210 -250 -300 -350 -410 -420 -460 -510 -550 -600",
                    string.Join(" ", Live<vdInsert>(w).Where(i => i.InsertionPoint.x == 0).Select(i => i.InsertionPoint.y)));

                // Repeated and the point cancelled, nothing more is inserted.
                Space(w, selected[0], "", "");
                Assert.True(windows.Done);
                // Still the eleven tables from the first run.
                Assert.Equal(11, Live<vdInsert>(w).Count);
            }
        }
    }
}
