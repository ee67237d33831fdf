using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using AGInterfaces;
using IxlaBex;
using Teltano.GeoAPI;
using VectorDraw.Professional.Constants;
using VectorDraw.Professional.vdFigures;
using Xunit;
using Attribute = Teltano.GeoAPI.Attribute;
using FPoint = Teltano.FieldData.Point;

namespace Tests
{
    // Import and export: shapefiles in longitude/latitude read into the drawing and the drawing's
    // fields written out, converted from and to the drawing's coordinate system.
    public partial class CommandTests
    {
        // A drawing set to SIRGAS 2000 / UTM zone 22S through COORDINATES. The engine's coordinate
        // system is shared by every window, so it is put back to WGS 84 for the tests that follow.
        private static void InUtm22S(Action<EditorWindow> body)
        {
            using (var w = new EditorWindow())
            {
                try
                {
                    using (new Windows(Grid("OK", ("EPSG", "31982"))))
                        w.Type("COORDINATES");
                    Assert.StartsWith("31982;", w.Get<string>("_CS"));
                    body(w);
                }
                finally
                {
                    AGE.COORDINATES.AE_EPSG_CODE = "4326";
                    AGE.COORDINATES.AE_EPSG_DESCRIPTION = "WGS 84";
                }
            }
        }

        [Fact]
        public void Import_DrawsTheShapefilePolygonsInTheDrawingsCoordinates()
        {
            InUtm22S(w =>
            {
                string folder = Path.Combine(w.Dir, "in");
                var square = new List<FPoint> { new FPoint(-51.2, -23.5), new FPoint(-51.19, -23.5), new FPoint(-51.19, -23.49), new FPoint(-51.2, -23.49) };
                var fs = new Featureset(GeometryType.Polygon) { EPSG = 4326 };
                fs.AddFeature(new Polygon { OuterRing = square, Attributes = new List<Attribute> { new Attribute("name", "F1") } });
                Teltano.Shapefile.Writer.SaveAsSHP(fs, Path.Combine(folder, "field.shp"), 4326);

                // The import window: the generic shapefile brand, the folder, its file checked, OK.
                using (var windows = new Windows(f =>
                {
                    Func<string, object[], object> call = (name, args) => typeof(IMPORT).GetMethod(name, Any, null, args.Select(a => a.GetType()).ToArray(), null).Invoke(f, args);
                    var brands = Field<TreeView>(f, "treeBrands");
                    brands.SelectedNode = brands.Nodes["SHP"];
                    call("treeBrands_AfterSelect", new object[] { f, new TreeViewEventArgs(brands.SelectedNode, TreeViewAction.ByMouse) });
                    call("MapDriveIfNeeded", new object[] { folder });
                    call("PopulateContents", new object[] { folder });
                    ImportWindow.Authorize();
                    Field<TreeView>(f, "tree").Nodes[0].Nodes[0].Checked = true;
                    Field<Button>(f, "btnOK").PerformClick();
                }))
                {
                    w.Type("IMPORT");
                    Assert.True(windows.Done);
                }

                // One closed polyline on the field polygons layer: the ring as the shapefile holds
                // it (clockwise, closing vertex repeated), each corner in UTM 22S metres.
                var polygon = Live<vdPolyline>(w).Single();
                Assert.Equal(Form1.LAY_FIELD_POLYGONS, polygon.Layer.Name);
                Assert.Equal(VdConstPlineFlag.PlFlagCLOSE, polygon.Flag);
                Assert.Equal(5, polygon.VertexList.Count);
                foreach (FPoint corner in square)
                {
                    FPoint utm = CS_Convertion.Reproject(corner, 4326, 31982);
                    Assert.Contains(polygon.VertexList.Take(4), v => Math.Abs(v.x - utm.X) < 0.01 && Math.Abs(v.y - utm.Y) < 0.01);
                }
                Assert.InRange(polygon.VertexList[0].x, 479000, 481000);
                Assert.StartsWith("31982;", w.Get<string>("_CS"));
            });
        }

        [Fact]
        public void Export_WritesTheSelectedFieldAsALongitudeLatitudeShapefile()
        {
            string folder = Path.Combine(Path.GetTempPath(), "exp" + Guid.NewGuid().ToString("N"));
            InUtm22S(w =>
            {
                Square(w, 479000, 7400000, 100);
                var field = Live<vdPolyline>(w).Single();
                field.Layer = w.Doc.Layers.FindName(Form1.LAY_FIELDS);
                // The field picked, then the export window: the folder, OK.
                using (var windows = new Windows(f =>
                {
                    Field<TextBox>(f, "txtFolder").Text = folder;
                    Field<Button>(f, "btnOK").PerformClick();
                }))
                {
                    w.Type("EXPORT", field, "");
                    Assert.True(windows.Done);
                }
            });

            // One polygon in longitude/latitude with the field's layer as attribute.
            Featureset written = Teltano.Shapefile.Reader.ReadSHP(Path.Combine(folder, "POLYGONS.shp"), 4326, 4326);
            var polygon = (Polygon)written.Features.Single();
            Assert.Equal(Form1.LAY_FIELDS, polygon.Attributes.Single(a => a.Name == "LAYER").Value);
            Assert.Equal(4, polygon.OuterRing.Select(p => (p.X, p.Y)).Distinct().Count());
            FPoint corner = CS_Convertion.Reproject(new FPoint(479100, 7400100), 31982, 4326);
            Assert.Contains(polygon.OuterRing, p => Math.Abs(p.X - corner.X) < 1e-7 && Math.Abs(p.Y - corner.Y) < 1e-7);
            Assert.InRange(polygon.OuterRing[0].X, -51.3, -51.1);
            Directory.Delete(folder, true);
        }
    }
}
