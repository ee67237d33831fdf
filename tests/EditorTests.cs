using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using AGInterfaces;
using Teltano.GeoAPI;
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
                Assert.Equal(10, line.Length(), 6);
            }
        }

        [Fact]
        public void Export_WritesTheFeaturesetsAsShapefiles()
        {
            string dir = Path.Combine(Path.GetTempPath(), "exp" + System.Guid.NewGuid().ToString("N"));
            var fs = new Featureset(GeometryType.Point) { EPSG = 4326 };
            fs.AddFeature(new Point { point = new Teltano.FieldData.Point(-51.2, -23.5), Attributes = new List<Attribute>() });
            using (var export = new EXPORT(null, 4326, new List<Featureset> { fs }, false))
            {
                export.Show();
                ((TextBox)typeof(EXPORT).GetField("txtFolder", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(export)).Text = dir;
                ((Button)typeof(EXPORT).GetField("btnOK", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(export)).PerformClick();
                Assert.Equal(1, export._exportRet.RETURN);
            }
            Assert.True(File.Exists(Path.Combine(dir, "POINTS.shp")));
            Directory.Delete(dir, true);
        }
    }
}
