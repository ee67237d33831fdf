/*
 * Runs the editor's agronomy commands from start to finish and checks the figures they leave in
 * the drawing. Each test opens an EditorWindow and an AgeForms, builds polylines with Poly or
 * Field, and then calls Type. Type queues the dialog answers, types the command with its picks and
 * asserts that both queues came back empty. The AgeForms timer fires on the UI thread whenever
 * messages are pumped, such as inside a modal dialog, so answers must be queued in the order the
 * dialogs open. On reads the results back without deleted figures, so a figure a command replaced
 * drops out of the lists.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using IxlaBex;
using VectorDraw.Geometry;
using VectorDraw.Professional.Constants;
using VectorDraw.Professional.vdFigures;
using VectorDraw.Professional.vdPrimaries;
using Xunit;

namespace Tests
{
    // The CAD editor's agronomy commands, typed (or clicked) as the user does: the picks come from
    // the drawing's answer queue, the AGE dialogs and value prompts from AgeForms.
    [Collection("cwd")]
    public class AgronomyTests
    {
        // The AGE dialogs and prompts a command opens, answered in turn: a dialog clicks the button
        // with the queued text, a prompt takes the text as its value and is confirmed. Message
        // boxes are left to EditorWindow's MessageBoxes (No).
        private class AgeForms : IDisposable
        {
            /// <summary>
            /// One entry is dequeued for each dialog handled; once the queue is empty, every
            /// further dialog gets "Cancel".
            /// </summary>
            internal readonly Queue<string> Answers = new Queue<string>();
            /// <summary>
            /// This is a Windows Forms timer, so Tick runs on the UI thread and only while messages
            /// are pumped, for example in a command's ShowDialog loop or in Application.DoEvents.
            /// </summary>
            private readonly Timer _timer = new Timer { Interval = 20 };

            internal AgeForms()
            {
                _timer.Tick += (s, e) =>
                {
                    foreach (Form f in Application.OpenForms)
                    {
                        // Hidden forms and the main window are passed over, and so is any form
                        // that declares a private msgbox_text field, so message boxes never take
                        // an answer from the queue.
                        if (!f.Visible || f is Form1 || f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance) != null) continue;
                        List<Control> all = All(f).ToList();
                        List<Button> buttons = all.OfType<Button>().ToList();
                        // A form with no buttons uses up no answer and stays open.
                        if (buttons.Count == 0) continue;
                        string answer = Answers.Count > 0 ? Answers.Dequeue() : "Cancel";
                        Button button = buttons.FirstOrDefault(b => b.Text == answer);
                        // Text that names no button is taken as a value: it goes into the first
                        // editable TextBox in control order, and OK is clicked; if the form has no
                        // such box or no OK button, First throws.
                        if (button == null)
                        {
                            all.OfType<TextBox>().First(t => !t.ReadOnly).Text = answer;
                            button = buttons.First(b => b.Text == "OK");
                        }
                        button.PerformClick();
                        // Only one form is answered per tick, so a dialog opened by this click
                        // waits for the next tick, 20 ms later.
                        return;
                    }
                };
                _timer.Start();
            }

            private static IEnumerable<Control> All(Control c)
            {
                // Walks depth first with each control before its own children, which fixes the
                // order that First searches the text boxes in.
                return c.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(All(x)));
            }

            public void Dispose()
            {
                // Stops the timer so that dialogs opened after the test are no longer answered
                // from this queue.
                _timer.Dispose();
            }
        }

        private static void Type(EditorWindow w, AgeForms d, string command, string[] forms, params object[] inputs)
        {
            foreach (string f in forms) d.Answers.Enqueue(f);
            w.Type(command, inputs);
            // Both checks fail when a command asked fewer questions than the test queued, because
            // an unused answer is left behind in its queue.
            Assert.Empty(d.Answers);
            Assert.Empty(w.Doc.ActionUtility.Answers);
        }

        internal static vdPolyline Poly(EditorWindow w, string layer, bool closed, params double[] xy)
        {
            gPoints points = new gPoints();
            // xy holds x,y pairs; with an odd count, the last xy[i + 1] reads past the end and
            // throws.
            for (int i = 0; i < xy.Length; i += 2) points.Add(new gPoint(xy[i], xy[i + 1]));
            vdPolyline p = new vdPolyline(w.Doc, points) { Flag = closed ? VdConstPlineFlag.PlFlagCLOSE : VdConstPlineFlag.PlFlagOPEN };
            p.Layer = w.Doc.Layers.FindName(layer);
            w.Doc.ActiveLayOut.Entities.AddItem(p);
            return p;
        }

        private static vdPolyline Field(EditorWindow w)
        {
            // A 200 by 200 square, 40000 in area, which the tests read as the 4 ha field.
            return Poly(w, Form1.LAY_FIELDS, true, 0, 0, 200, 0, 200, 200, 0, 200);
        }

        // The live figures of a kind on a layer.
        private static List<T> On<T>(EditorWindow w, string layer) where T : vdFigure
        {
            // Layer names are compared ignoring case, and a figure with no layer never matches.
            return w.Doc.ActiveLayOut.Entities.ArrayItems.OfType<T>().Where(f => !f.Deleted && string.Equals(f.Layer?.Name, layer, StringComparison.OrdinalIgnoreCase)).ToList();
        }

        private static double Area(vdPolyline p)
        {
            List<gPoint> v = p.VertexList.ArrayItems.Cast<gPoint>().ToList();
            // Shoelace formula; the modulo joins the last vertex to the first whether or not the
            // polyline is flagged closed, and bulges are ignored; for Field the terms are 0,
            // 40000, 40000 and 0, giving 80000 / 2 = 40000.
            return Math.Abs(v.Select((a, i) => a.x * v[(i + 1) % v.Count].y - v[(i + 1) % v.Count].x * a.y).Sum()) / 2;
        }

        private static string Vertices(vdPolyline p)
        {
            // "0.##" rounds to two decimals and drops trailing zeros, so 54.898979 prints as
            // "54.9" and 100.0 as "100"; the current culture picks the decimal mark.
            return string.Join(" ", p.VertexList.ArrayItems.Select(v => v.x.ToString("0.##") + "," + v.y.ToString("0.##")));
        }

        [Fact]
        public void Buffer_Grid_AreaLabels_AndCoverageCentroids_AreDrawnFromTheComputedShapes()
        {
            using (var w = new EditorWindow())
            using (var d = new AgeForms())
            {
                vdPolyline line = Poly(w, "0", false, 0, 300, 100, 300);
                d.Answers.Enqueue("OK");
                // The empty string is the Enter that ends the selection after the line.
                foreach (object input in new object[] { line, "" }) w.Doc.ActionUtility.Answers.Enqueue(input);
                w.Get<Button>("GOBUF").PerformClick();
                // Lets pending window messages run before the results are checked.
                Application.DoEvents();
                Assert.Equal(83, w.Get<int>("lastButton"));
                vdPolyline buffer = On<vdPolyline>(w, "0").Single(p => p != line);
                // The upper bound is a band 10 to each side of the 100-long line with round ends,
                // 100·20 + π·10²; the 5 below it allows for the end arcs being drawn as chords,
                // which lose area.
                Assert.InRange(Area(buffer), 100 * 20 + Math.PI * 100 - 5, 100 * 20 + Math.PI * 100);

                vdPolyline field = Field(w);
                Type(w, d, "GOGRD", new[] { "OK" }, field, "");
                // Four quarters of 100 by 100 each; rounding to 6 places absorbs float noise.
                Assert.Equal(new[] { 10000.0, 10000, 10000, 10000 }, On<vdPolyline>(w, Form1.LAY_FIELDS).Where(p => p != field).Select(p => Math.Round(Area(p), 6)));

                // Poly runs while the arguments are evaluated, so the cutting line at x = 100 is
                // in the drawing before the command starts.
                Type(w, d, "GOAEC", new[] { "OK" }, field, "", Poly(w, "0", false, 100, -10, 100, 210), "");
                // Each half is 100·200 = 20000, which is 2.00 ha, labelled at its centre, (50,100)
                // and (150,100).
                Assert.Equal(new[] { "2.00 ha at 50,100", "2.00 ha at 150,100" }, On<vdMText>(w, "0").Select(t => t.TextString + " at " + t.InsertionPoint.x + "," + t.InsertionPoint.y));

                Type(w, d, "GOCVP", new string[0], field, "");
                vdPoint centre = On<vdPoint>(w, Form1.LAY_FIELD_POINTS).Single();
                Assert.Equal("100,100", centre.InsertionPoint.x + "," + centre.InsertionPoint.y);
            }
        }

        [Fact]
        public void Simplify_Smooth_Split_AndBreak_ReplaceOrAddTheLines()
        {
            using (var w = new EditorWindow())
            using (var d = new AgeForms())
            {
                vdPolyline bent = Poly(w, "0", false, 0, 0, 50, 0.01, 100, 0);
                Type(w, d, "GOSMP", new[] { "OK" }, bent, "");
                Assert.True(bent.Deleted);
                // The original is deleted, so the straight replacement is the only live polyline
                // on layer 0.
                Assert.Equal("0,0 100,0", Vertices(On<vdPolyline>(w, "0").Single()));

                vdPolyline corner = Poly(w, Form1.LAY_CROPLINES, false, 0, 0, 50, 0, 60, 10, 60, 60);
                Type(w, d, "GOSMO", new[] { "OK" }, corner, "");
                vdPolyline smooth = On<vdPolyline>(w, Form1.LAY_CROPLINES).Single(p => p != corner);
                // Rounding the corner shortens the path: the original is 50 + √200 + 50 ≈ 114.14
                // long.
                Assert.True(smooth.VertexList.Count > 10 && smooth.Length() < corner.Length());

                vdPolyline row = Poly(w, Form1.LAY_GUIDELINES, false, 0, 200, 100, 200);
                // The two points lie 2 above and 3 below the row and cut it at x = 30 and x = 60.
                Type(w, d, "GOSPL", new string[0], row, new gPoint(30, 202), new gPoint(60, 197), "");
                // Skip(1) leaves out the line GOSMP left, the first live polyline on layer 0; the
                // row itself is on the guidelines layer.
                Assert.Equal(new[] { "0,200 30,200", "30,200 60,200", "60,200 100,200" }, On<vdPolyline>(w, "0").Skip(1).Select(Vertices));

                vdPolyline pass = Poly(w, Form1.LAY_GUIDELINES, false, 0, 300, 250, 300);
                Type(w, d, "GOSEG", new[] { "OK" }, pass, "");
                Assert.True(pass.Deleted);
                // The 250-long pass is cut into pieces of 100, 100 and 50; the row from GOSPL is
                // still live on this layer, so it is left out.
                Assert.Equal(new[] { 100.0, 100, 50 }, On<vdPolyline>(w, Form1.LAY_GUIDELINES).Where(p => p != row).Select(p => p.Length()));
            }
        }

        [Fact]
        public void DeleteSmall_GripsTheShortLines_SelfIntersections_AreCopiedAndUnlooped()
        {
            using (var w = new EditorWindow())
            using (var d = new AgeForms())
            {
                vdPolyline small = Poly(w, "0", false, 0, 0, 5, 0), big = Poly(w, "0", false, 0, 10, 100, 10);
                Type(w, d, "GOSMA", new[] { "20" }, small, big, "");
                // With 20 as the limit, only the 5-long line is grip-selected and the 100-long one
                // is not.
                Assert.Equal(new[] { small }, w.Doc.GetGripSelection().ArrayItems);

                vdPolyline bow = Poly(w, "0", false, 0, 0, 100, 100, 100, 0, 0, 100);
                Type(w, d, "GOSID", new string[0], bow, "");
                // The first and third segments cross at 50,50; a copy of the bow keeps all four
                // vertices, and the other result cuts out the loop between the two visits to
                // 50,50.
                Assert.Equal(new[] { "0,0 100,100 100,0 0,100", "0,0 50,50 0,100" }, On<vdPolyline>(w, "SELF-INTERSECTS").Select(Vertices));
            }
        }

        [Fact]
        public void Adherence_SplitsTheDestinationByItsDistanceToTheOrigin()
        {
            using (var w = new EditorWindow())
            using (var d = new AgeForms())
            {
                vdPolyline dest = Poly(w, Form1.LAY_GUIDELINES, false, 0, 0, 100, 0), orig = Poly(w, Form1.LAY_CROPLINES, false, 0, 1, 50, 1);
                Type(w, d, "GOADE", new[] { "OK" }, dest, orig, dest, orig, "", new gPoint(300, 0));
                // DMAX 5: near the origin up to x = 50 + sqrt(5 * 5 - 1 * 1).
                double near = 50 + Math.Sqrt(24);
                List<vdPolyline> parts = On<vdPolyline>(w, "0");
                // near is about 54.899, which Vertices prints as 54.9.
                Assert.Equal(new[] { "0,0 " + near.ToString("0.##") + ",0", near.ToString("0.##") + ",0 100,0" }, parts.Select(Vertices));
                Assert.Equal(new[] { 0.0, 10 }, parts.Select(p => p.PenWidth));
                Assert.Single(On<vdInsert>(w, "0"));
            }
        }

        [Fact]
        public void Divide_AreaMode_CutsThePartOfTheAreaAsked()
        {
            using (var w = new EditorWindow())
            using (var d = new AgeForms())
            {
                // The engine's result is static, so it is set before the command runs; tests in
                // the "cwd" collection run one at a time, so no other test in it touches the value
                // meanwhile.
                AGE.AGENGINE._dvcRet = new AGE.DVC_RET { AREALVO = 1 };
                vdPolyline field = Field(w);
                Type(w, d, "GODVC", new[] { "OK" }, field, Poly(w, Form1.LAY_GUIDELINES, false, -10, 0, -10, 200));
                // The 4 ha field divided on its layer into parts of 1 ha, each found in steps of
                // 0.1 m and cut from the piece the last one left, the last part the remainder, so
                // that together they fill it.
                List<double> parts = On<vdPolyline>(w, Form1.LAY_FIELDS).Where(p => p != field && p.VertexList.Count > 0).Select(Area).ToList();
                Assert.Equal(4, parts.Count);
                // One 0.1 step along the 200-long side adds at most 200·0.1 = 20 to a part, which
                // sets the upper bound.
                Assert.All(parts.Take(3), a => Assert.InRange(a, 10000 - 1e-6, 10000 + 200 * 0.1 + 1e-6));
                Assert.Equal(40000, parts.Sum(), 6);
            }
        }

        [Fact]
        public void ColourStrip_CarriesItsOwnLengthAsRate()
        {
            using (var w = new EditorWindow())
            using (var d = new AgeForms())
            {
                Type(w, d, "GOTRK", new[] { "4" }, Poly(w, "0", false, 0, 0, 100, 0), "");
                vdPolyline strip = On<vdPolyline>(w, "COLOR TRACKS").Single();
                // A strip 4 wide along the 100-long line has area 400.
                Assert.Equal(400, Area(strip), 6);
                // The cast unboxes, so RATE must be stored as a double.
                Assert.Equal(strip.Length(), (double)strip.XProperties["RATE"], 6);
            }
        }

        [Fact]
        public void EngineStandIns_Turning_AndHeadlandTransition_RunToTheirEnd()
        {
            using (var w = new EditorWindow())
            using (var d = new AgeForms())
            {
                vdPolyline a = Poly(w, Form1.LAY_GUIDELINES, false, 10, 20, 190, 20), b = Poly(w, Form1.LAY_GUIDELINES, false, 10, 40, 190, 40);
                Type(w, d, "GOTUR", new[] { "Turns" }, Field(w), "S", a, b, "", null, new gPoint(10, 20));
                Assert.Equal(87, w.Get<int>("lastButton"));
                vdPolyline turns = On<vdPolyline>(w, "0").Single();
                Assert.Contains(turns.VertexList.ArrayItems, v => v.y == 40);

                Poly(w, Form1.LAY_GUIDELINES, false, 10, 60, 90, 60, 90, 90, 10, 90, 10, 60);
                Type(w, d, "GOTRA", new string[0], new gPoint(0, 70), new gPoint(100, 71));
                Assert.Equal(115, w.Get<int>("lastButton"));
                Assert.Equal("10,60 90,60 90,90 10,90 10,60 10,60", Vertices(On<vdPolyline>(w, Form1.LAY_GUIDELINES).Last()));
                // This passes both when there are no messages and when every message starts with
                // that key.
                Assert.DoesNotContain(w.Boxes.Messages, m => !m.StartsWith("@GOFARM_string78"));
            }
        }

        [Fact]
        public void Roads_Connect_Headlands_AndPivots_DrawTheFieldParts()
        {
            using (var w = new EditorWindow())
            using (var d = new AgeForms())
            {
                vdPolyline field = Field(w);
                Type(w, d, "GOROA", new[] { "6" }, field, "", Poly(w, "0", false, 100, -10, 100, 210), "");
                List<vdPolyline> parts = On<vdPolyline>(w, Form1.LAY_FIELDS);
                Assert.True(field.Deleted);
                // The 6-wide road at x = 100 leaves each side 100 − 3 = 97 wide and 200 tall.
                Assert.Equal(new[] { 97 * 200.0, 97 * 200 }, parts.Select(p => Math.Round(Area(p), 6)));

                Type(w, d, "GOCON", new[] { "6" }, parts[0], parts[1], "");
                // The rejoined field may fall up to 100 short of the full 40000.
                Assert.InRange(Area(On<vdPolyline>(w, Form1.LAY_FIELDS).Single()), 200 * 199.5, 200 * 200);

                vdPolyline plot = Poly(w, "0", true, 300, 0, 400, 0, 400, 100, 300, 100);
                Type(w, d, "FURROWS", new[] { "Headlands" }, plot, "");
                // The paths are inset 0.75 and 2.25, 1.5 apart, and listed clockwise although the
                // plot runs anticlockwise, so the order is also checked.
                Assert.Equal(new[] { "300.75,0.75 300.75,99.25 399.25,99.25 399.25,0.75", "302.25,2.25 302.25,97.75 397.75,97.75 397.75,2.25" }, On<vdPolyline>(w, Form1.LAY_GUIDELINES).Select(Vertices));

                Type(w, d, "GOPIV", new[] { "OK" }, new gPoint(1000, 0));
                // The filter x > 500 drops the earlier figures on layer 0; the rings reach 50, 100
                // and 150 to the right of the point clicked at x = 1000.
                Assert.Equal(new[] { 50.0, 100, 150 }, On<vdPolyline>(w, "0").Where(p => p.VertexList[0].x > 500).Select(p => Math.Round(p.VertexList.ArrayItems.Max(v => v.x) - 1000, 6)));
                Assert.Equal(112, w.Get<int>("lastButton"));

                // A road wider than the field leaves no field part; the kept outline stays.
                w.Boxes.Answer = DialogResult.Yes;
                vdPolyline kept = Poly(w, Form1.LAY_FIELDS, true, 2000, 0, 2100, 0, 2100, 100, 2000, 100);
                Type(w, d, "GOROA", new[] { "600" }, kept, "", Poly(w, "0", false, 2050, -10, 2050, 110), "");
                Assert.False(kept.Deleted);
            }
        }

        [Fact]
        public void CoverageAxes_Gaps_Refuel_Duplicates_Arcs_AndVertices()
        {
            using (var w = new EditorWindow())
            using (var d = new AgeForms())
            {
                Type(w, d, "GOCVL", new string[0], Poly(w, "0", true, 0, 0, 200, 0, 200, 50, 0, 50), "");
                // The centre line of the 200 by 50 rectangle runs along y = 25.
                Assert.Equal("0,25 200,25", Vertices(On<vdPolyline>(w, Form1.LAY_GUIDELINES).Single()));

                vdPolyline field = Field(w);
                Type(w, d, "GOGAP", new string[0], field, Poly(w, Form1.LAY_COVERED, true, 0, 0, 100, 0, 100, 200, 0, 200), "");
                vdPolyline gap = On<vdPolyline>(w, Form1.LAY_COVERED).Last();
                // The field less the covered half x 0..100 leaves 100 by 200 = 20000.
                Assert.Equal(100 * 200, Area(gap), 6);
                Assert.Equal(Color.Red.ToArgb(), gap.HatchProperties.FillBkColor.SystemColor.ToArgb());

                // 200 l at 100 l/ha over 24 m: a tank every 833.33 m along the passes, end to end.
                Type(w, d, "GOREF", new[] { "200", "100", "24" }, Poly(w, "0", false, 0, 0, 1000, 0), Poly(w, "0", false, 1000, 24, 0, 24), "");
                // 200 l at 100 l/ha covers 2 ha = 20000 m², and 20000 / 24 ≈ 833.33 m; the first
                // pass leaves 166.67 m after the first tank, so the next falls 666.67 m into the
                // return pass, which runs from x = 1000 down to x = 333.33.
                Assert.Equal(new[] { "833.33,0", "333.33,24" }, On<vdPoint>(w, "REFUEL").Select(p => p.InsertionPoint.x.ToString("0.##") + "," + p.InsertionPoint.y));

                vdPolyline a = Poly(w, "0", false, 0, 500, 100, 500), b = Poly(w, "0", false, 100, 500, 0, 500);
                Type(w, d, "GODUP", new string[0], a, b, "");
                // The two lines cover the same segment in opposite directions; the later one, b,
                // is the one marked.
                Assert.Equal(new[] { b }, w.Doc.GetGripSelection().ArrayItems);

                vdCircle circle = new vdCircle(w.Doc, new gPoint(0, 800), 10) { Layer = w.Doc.Layers.FindName("0") };
                w.Doc.ActiveLayOut.Entities.AddItem(circle);
                Type(w, d, "GOALI", new[] { "0.1" }, circle, "");
                Assert.True(circle.Deleted);
                vdPolyline ring = On<vdPolyline>(w, "0").Last();
                // Each vertex must lie on the circle of radius 10 to within 1e-9, not merely near
                // it.
                Assert.True(ring.VertexList.Count >= 36 && ring.VertexList.ArrayItems.All(v => Math.Abs(Math.Sqrt(v.x * v.x + (v.y - 800) * (v.y - 800)) - 10) < 1e-9));

                Type(w, d, "GOVER", new string[0], Poly(w, "0", false, 0, 900, 100, 900, 100, 950), new gPoint(300, 900));
                // The labels are numbered from 1 in vertex order and placed on the vertices
                // themselves.
                Assert.Equal(new[] { "1 at 0,900", "2 at 100,900", "3 at 100,950" }, On<vdMText>(w, "0").Select(t => t.TextString + " at " + t.InsertionPoint.x + "," + t.InsertionPoint.y));
            }
        }
    }
}
