/*
 * Types the VectorDraw drawing, editing and measuring commands into an EditorWindow's command line
 * and answers their prompts. Answers are points, picked figures, selections, empty strings or
 * null. An empty answer ends a selection or a point list, and null cancels a prompt. The checks
 * read the resulting figures, the command line history and the message boxes. Several tests end by
 * checking that ActionUtility.Answers is empty, so no queued answer is left over for the next
 * command.
 */
using System.Linq;
using System.Windows.Forms;
using VectorDraw.Professional.Constants;
using VectorDraw.Professional.vdCollections;
using VectorDraw.Professional.vdFigures;
using VectorDraw.Professional.vdPrimaries;
using Xunit;

namespace Tests
{
    // The CAD drawing, editing and measuring commands (VectorDraw actions) typed into the command line.
    public partial class CommandTests
    {
        [Fact]
        public void PolylineAndCircle_AreDrawnAndSpaceRepeatsTheCircle()
        {
            using (var w = new EditorWindow())
            {
                Square(w, 0, 0, 100);
                vdPolyline square = Assert.Single(Live<vdPolyline>(w));
                // Square gives four vertices and the close flag, with no fifth vertex back at the
                // start.
                Assert.Equal(4, square.VertexList.Count);
                Assert.Equal(VdConstPlineFlag.PlFlagCLOSE, square.Flag);

                // Centre, then a point on the circle.
                w.Type("C", "50,50", "50,60");
                vdCircle circle = Assert.Single(Live<vdCircle>(w));
                // 50,60 is 10 from the centre 50,50, so the radius is 10 and the bounding box is
                // centred on 50,50.
                Assert.Equal(10, circle.Radius, 6);
                Assert.Equal(50, circle.BoundingBox.MidPoint.x, 6);
                Assert.Equal(50, circle.BoundingBox.MidPoint.y, 6);

                // Space runs CIRCLE again, once, with the new answers.
                Space(w, "200,0", "203,4");
                Assert.Equal(2, Live<vdCircle>(w).Count);
                vdCircle second = Live<vdCircle>(w).Last();
                // 200,0 to 203,4 forms a 3-4-5 triangle, so the radius is 5. The repeat did not
                // draw the square again.
                Assert.Equal(5, second.Radius, 6);
                Assert.Equal(200, second.BoundingBox.MidPoint.x, 6);
                Assert.Empty(w.Doc.ActionUtility.Answers);
                Assert.Single(Live<vdPolyline>(w));
            }
        }

        [Fact]
        public void MoveCopyErase_ActOnTheSelectedEntity()
        {
            using (var w = new EditorWindow())
            {
                Square(w, 0, 0, 10);
                vdPolyline square = Live<vdPolyline>(w).Single();

                // The selection (a picked figure, then Enter), the base point and the destination.
                w.Type("MOVE", square, "", "0,0", "100,0");
                // Base 0,0 to 100,0 shifts the square 100 in x only.
                Assert.Equal(100, square.BoundingBox.Xmin, 6);
                Assert.Equal(0, square.BoundingBox.Ymin, 6);

                var selection = new vdSelection();
                selection.Add(square);
                // A vdSelection is accepted as the selection answer too. 0,0 to 0,50 puts the copy
                // 50 higher, while the original stays at x 100.
                w.Type("COPY", selection, "", "0,0", "0,50");
                Assert.Equal(2, Live<vdPolyline>(w).Count);
                vdPolyline copy = Live<vdPolyline>(w).Single(p => p != square);
                Assert.Equal(100, copy.BoundingBox.Xmin, 6);
                Assert.Equal(50, copy.BoundingBox.Ymin, 6);
                Assert.Equal(100, square.BoundingBox.Xmin, 6);

                w.Type("ERASE", copy, "");
                // Erased figures are flagged Deleted and no longer appear in Live.
                Assert.True(copy.Deleted);
                Assert.False(square.Deleted);
                Assert.Equal(new[] { square }, Live<vdPolyline>(w));
                Assert.Empty(w.Doc.ActionUtility.Answers);
            }
        }

        [Fact]
        public void AreaAndDistance_ReportTheMeasuredValues()
        {
            using (var w = new EditorWindow())
            {
                TextBox history = w.Form.activeVdControl.FrameControl.CommandLine.History;
                int boxes = w.Boxes.Messages.Count;

                // DISTANCE shows the length divided by 1000 and the bearing from north.
                w.Type("DI", "0,0", "3000,4000");
                // 3000,4000 is 5000 units away, shown as 5.00000 after the division by 1000. The
                // bearing is atan(3000/4000) = 36.86990°.
                Assert.Contains("5.00000", history.Text);
                Assert.Contains("36.86990°", history.Text);
                string message = Assert.Single(w.Boxes.Messages.Skip(boxes));
                // The message box writes the same values with a decimal comma.
                Assert.Contains("5,00000", message);
                Assert.Contains("36,86990°", message);

                // AREA of the picked outline, picked clockwise.
                w.Type("AREA", "0,0", "0,50", "100,50", "100,0", "");
                // The 100 by 50 rectangle is 5000 m² with a 300 m perimeter; picking it clockwise
                // still gives a positive area.
                Assert.Contains("5000.0000 m²;  @GOFARM_string42 300 m.", history.Text);
                Assert.Equal(2, w.Boxes.Messages.Skip(boxes).Count());
                Assert.Contains("5000.0000 m²", w.Boxes.Messages.Last());
                // Measuring draws nothing.
                Assert.Empty(Live<vdFigure>(w));
            }
        }

        [Fact]
        public void CancelledInput_EndsTheCommandAndTheNextOneWorks()
        {
            using (var w = new EditorWindow())
            {
                int boxes = w.Boxes.Messages.Count;
                // The radius point is cancelled, then the first point of a distance.
                w.Type("CIRCLE", "0,0", null);
                w.Type("DISTANCE", "");
                Assert.Empty(Live<vdFigure>(w));
                // Neither cancel shows a message box, leaves an open loop or leaves the commands
                // panel disabled.
                Assert.Equal(boxes, w.Boxes.Messages.Count);
                Assert.Equal(0, w.Doc.CommandAction.OpenLoops);
                Assert.True(w.Get<Panel>("commandsPanel").Enabled);

                // A plain LINE afterwards still draws and uses up all of its answers.
                w.Type("LINE", "0,0", "10,0", "");
                vdLine line = Assert.Single(Live<vdLine>(w));
                Assert.Equal(10, line.BoundingBox.Xmax, 6);
                Assert.Empty(w.Doc.ActionUtility.Answers);
            }
        }
    }
}
