/*
 * Checks that the editor opens with exactly one drawing tab holding the fields layer, and that
 * LINE, answered with two points and an empty entry, adds a single line of the expected length.
 */
using System.Linq;
using VectorDraw.Geometry;
using VectorDraw.Professional.vdFigures;
using Xunit;

namespace Tests
{
    [Collection("cwd")]
    public class EditorTests
    {
        [Fact]
        public void Editor_StartsWithADrawingTabAndTakesCommands()
        {
            using (var w = new EditorWindow())
            {
                // The only box allowed: the test host's own first argument, opened as a drawing.
                Assert.All(w.Boxes.Messages, m => Assert.StartsWith("@GOFARM_string78", m));
                Assert.Single(w.Get<System.Collections.IList>("drawingControlItems"));
                Assert.NotNull(w.Doc.Layers.FindName(IxlaBex.Form1.LAY_FIELDS));

                w.Type("LINE", new gPoint(0, 0), new gPoint(10, 0), "");
                var line = w.Doc.ActiveLayOut.Entities.ArrayItems.OfType<vdLine>().Single();
                // Compared to 6 decimal places: from (0,0) to (10,0) gives 10.
                Assert.Equal(10, line.Length(), 6);
            }
        }
    }
}
