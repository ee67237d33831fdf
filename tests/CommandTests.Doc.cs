/*
 * Checks undo and redo, the creation, renaming and removal of paper layouts, and layer freezing
 * and contour isolation. Each check types commands into a fresh EditorWindow and reads the
 * document's entities, layouts and layers. Layout prompts take their names from the texts queued
 * in Windows, in the order the commands ask for them. Message boxes are read from w.Boxes, and the
 * one that must be answered Yes is closed from a timer.
 */
using System.Linq;
using System.Windows.Forms;
using VectorDraw.Professional.vdFigures;
using VectorDraw.Professional.vdPrimaries;
using Xunit;

namespace Tests
{
    // Undo/redo, paper layouts and layer isolation.
    public partial class CommandTests
    {
        [Fact]
        public void UndoAndRedo_StepThroughTheDrawnFigures()
        {
            using (var w = new EditorWindow())
            {
                Square(w, 0, 0, 100);
                w.Type("LINE", "0,200", "100,200", "");

                // U takes back the last figure, the line; UNDO then takes back the square.
                w.Type("U");
                Assert.Single(Live<vdPolyline>(w));
                Assert.Empty(Live<vdLine>(w));
                w.Type("UNDO");
                Assert.Empty(Live<vdFigure>(w));

                // REDO restores the first undone step, the square; the repeat restores the line
                // and leaves nothing to redo.
                w.Type("REDO");
                Assert.Single(Live<vdPolyline>(w));
                Assert.Empty(Live<vdLine>(w));
                // Space repeats REDO.
                Space(w);
                Assert.Single(Live<vdLine>(w));
                Assert.False(w.Doc.UndoHistory.CanRedo);
            }
        }

        [Fact]
        public void LayoutRenameAndRemove_ChangeTheDocumentsLayouts()
        {
            using (var w = new EditorWindow())
            using (var windows = new Windows(Text("Plan"), Text("Plan"), Text("Sheet")))
            {
                // Viewports need a paper layout.
                w.Type("MAKEVIEW");
                Assert.Contains("@GOFARM_string83", w.Boxes.Messages);

                // The three queued texts are used in turn: Plan here, Plan again for LAY, which is
                // refused, and Sheet for the rename.
                w.Type("LAYOUT");
                Assert.Equal("Plan", w.Doc.ActiveLayOut.Name);
                Assert.Single(w.Doc.LayOuts);

                // A name in use is refused.
                w.Type("LAY");
                Assert.Single(w.Doc.LayOuts);
                Assert.Contains("@GOFARM_string72", w.Boxes.Messages);

                w.Type("RENAMELAYOUT");
                Assert.True(windows.Done);
                Assert.Null(w.Doc.LayOuts.FindName("Plan"));
                Assert.Same(w.Doc.ActiveLayOut, w.Doc.LayOuts.FindName("Sheet"));

                // Answered No, the layout stays; answered Yes, it goes and the model is active.
                w.Type("REMOVELAYOUT");
                Assert.Single(w.Doc.LayOuts);
                w.Boxes.Dispose();
                // A WinForms timer ticks on the UI thread even while the modal box runs its loop.
                // Ticks before the box appears find nothing and return, and the first tick after
                // that closes it with Yes. The box is found by its msgbox_text field.
                using (var yes = new Timer { Interval = 40 })
                {
                    yes.Tick += (s, e) =>
                    {
                        Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().GetField("msgbox_text", Any) != null);
                        if (box == null) return;
                        box.DialogResult = DialogResult.Yes;
                        box.Close();
                    };
                    yes.Start();
                    w.Type("REMOVELAYOUT");
                }
                // The only layout is gone and the model is active again.
                Assert.Empty(w.Doc.LayOuts);
                Assert.Same(w.Doc.Model, w.Doc.ActiveLayOut);
            }
        }

        [Fact]
        public void IsolateCommands_FreezeLayersAndKeepPickedContours()
        {
            using (var w = new EditorWindow())
            {
                vdLayer contours = w.Doc.Layers.FindName("CONTOURS");
                Square(w, 0, 0, 100);
                // Two contours, at y 200 and y 300, each with a middle vertex 10 higher. Each new
                // polyline is moved onto CONTOURS right after it is drawn.
                for (int y = 200; y <= 300; y += 100)
                {
                    w.Type("PL", "0," + y, "50," + (y + 10), "100," + y, "");
                    w.Doc.ActiveLayOut.Entities.Last.Layer = contours;
                }

                // GOISL freezes every layer but the picked figure's.
                w.Type("GOISL", "50,0", "");
                Assert.False(w.Doc.Layers.FindName("0").Frozen);
                Assert.All(w.Doc.Layers.Cast<vdLayer>().Where(l => l.Name != "0"), l => Assert.True(l.Frozen));

                // GOREV thaws them all.
                w.Type("GOREV");
                Assert.DoesNotContain(w.Doc.Layers.Cast<vdLayer>(), l => l.Frozen);

                // ISOLATE keeps the picked contour, deletes the other and leaves other layers and locks alone.
                w.Type("ISOLATE", "50,310", "");
                vdPolyline kept = Live<vdPolyline>(w).Single(p => p.Layer == contours);
                // The pick at 50,310 lands on the upper contour's middle vertex, so that contour
                // is kept; it and the square are the two left.
                Assert.Equal(310, kept.VertexList[1].y, 6);
                Assert.Equal(2, Live<vdPolyline>(w).Count);
                Assert.DoesNotContain(w.Doc.Layers.Cast<vdLayer>(), l => l.Lock);
            }
        }
    }
}
