/*
 * Drives the import window through its brand list, folder listing, check boxes and buttons, then
 * checks the featuresets it hands back in _importRet. The inputs are shapefiles, a GeoJSON file, a
 * zipped shapefile and a text log. WriteTrack builds the point tracks. Each test that reads calls
 * ImportWindow.Authorize after listing a folder and before pressing a button. Status labels and
 * message box texts are compared as the @-prefixed keys the window shows.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Windows.Forms;
using AGInterfaces;
using Teltano.GeoAPI;
using Xunit;
using FPoint = Teltano.FieldData.Point;
using GPoint = Teltano.GeoAPI.Point;

namespace Tests
{
    /// <summary>
    /// Shares the cwd collection with the other window tests: each changes the process's current
    /// directory, and tests in one collection don't run in parallel.
    /// </summary>
    [Collection("cwd")]
    public class ImportTests
    {
        // A track of points (lon, lat) with an elevation attribute, as a machine logs it.
        private static void WriteTrack(string file, int count)
        {
            var fs = new Featureset(GeometryType.Point) { EPSG = 4326 };
            // Point i lies i × 0.00001 degrees east of -51.2, all at latitude -23.5, with elev 500
            // + i; e.g. a count of 10 gives elevations 500 to 509.
            for (int i = 0; i < count; i++)
                fs.AddFeature(new GPoint { point = new FPoint(-51.2 + i * 0.00001, -23.5), Attributes = new List<Attribute> { new Attribute("elev", 500.0 + i) } });
            Teltano.Shapefile.Writer.SaveAsSHP(fs, file, 4326);
        }

        [Fact]
        public void ShapefileBrand_ListsAndImportsTheCheckedFilesWithTheOptions()
        {
            using (var w = new ImportWindow())
            {
                // Expanding before any folder is listed leaves the empty tree as it is.
                w.Click("btnExpandFields");
                Directory.CreateDirectory(Path.Combine(w.Dir, "in"));
                WriteTrack(Path.Combine(w.Dir, "in", "track.shp"), 10);
                // Lists the folder under the generic shapefile brand: one root node whose children
                // are the files, named relative to the folder.
                var tree = w.Open("SHP", Path.Combine(w.Dir, "in"));
                Assert.Equal("SHAPEFILES", tree.Nodes[0].Text);
                Assert.Equal("/track.shp", tree.Nodes[0].Nodes[0].Text);

                ImportWindow.Authorize();
                tree.Nodes[0].Nodes[0].Checked = true;
                // With the bar at 5, the assertion below expects the track's 10 points to come
                // back as 5.
                w.Get<TrackBar>("trackBar").Value = 5;
                w.Get<CheckBox>("ckbAtts").Checked = true;
                w.Get<CheckBox>("ckbCoverages").Checked = true;
                w.Get<CheckBox>("ckbLinesSHP").Checked = true;
                w.Get<TextBox>("txtCoverageWidth").Text = "3";
                // The Leave handler is invoked directly because setting Text never moves focus
                // away from the box.
                w.Call("txtCoverageWidth_Leave", w.Form, System.EventArgs.Empty);
                w.Click("btnOK");

                var ret = w.Form._importRet;
                Assert.Equal(1, ret.RETURN);
                // The options yield the points first, then a polygon featureset and a line
                // featureset, in that order.
                Assert.Equal(new[] { GeometryType.Point, GeometryType.Polygon, GeometryType.Line }, ret.Featuresets.Select(f => f.GeometryType).ToArray());
                Assert.Equal(5, ret.Featuresets[0].Features.Count);
                // With ckbAtts set, the first point's elev attribute (500) comes back as its Z.
                Assert.Equal(500.0, ((GPoint)ret.Featuresets[0].Features[0]).point.Z);
            }
        }

        [Fact]
        public void Jacto_FixPath_ReadsASelfCrossingFieldAsItsPolygons()
        {
            using (var w = new ImportWindow())
            {
                Directory.CreateDirectory(Path.Combine(w.Dir, "in"));
                var bowTie = new Featureset(GeometryType.Polygon) { EPSG = 4326 };
                // A bow tie: the second and fourth edges cross, and the assertion expects the
                // brand's reader to split it into two polygons.
                bowTie.AddFeature(new Polygon { OuterRing = new List<FPoint> { new FPoint(-51.2, -23.5), new FPoint(-51.19, -23.49), new FPoint(-51.19, -23.5), new FPoint(-51.2, -23.49), new FPoint(-51.2, -23.5) } });
                Teltano.Shapefile.Writer.SaveAsSHP(bowTie, Path.Combine(w.Dir, "in", "field.shp"), 4326);
                var tree = w.Open("JACTO", Path.Combine(w.Dir, "in"));
                ImportWindow.Authorize();
                tree.Nodes[0].Nodes[0].Checked = true;
                w.Click("btnOK");

                var field = (MultiPolygon)w.Form._importRet.Featuresets.Single().Features.Single();
                Assert.Equal(2, field.Polygons.Count);
            }
        }

        [Fact]
        public void WrongInputs_GiveTheCodesMessages()
        {
            using (var w = new ImportWindow())
            {
                Directory.CreateDirectory(Path.Combine(w.Dir, "empty"));
                // An empty folder lists nothing and sets the no-file status key.
                w.Open("RAVEN", Path.Combine(w.Dir, "empty"));
                Assert.Equal("@GEI_IMP_NoFile", w.Get<ToolStripStatusLabel>("lbStatus").Text);

                Directory.CreateDirectory(Path.Combine(w.Dir, "in"));
                WriteTrack(Path.Combine(w.Dir, "in", "a.shp"), 3);
                // b.shp has a shapefile name but text content, so reading it fails while a.shp
                // still reads.
                File.WriteAllText(Path.Combine(w.Dir, "in", "b.shp"), "not a shapefile");
                var tree = w.Open("RAVEN", Path.Combine(w.Dir, "in"));
                ImportWindow.Authorize();
                foreach (TreeNode n in tree.Nodes[0].Nodes) n.Checked = true;
                w.Click("btnOK");
                Assert.Contains("@Adapt_lbStatus_Vazio", w.Messages);
                // The unreadable file is the second child and is coloured red; only a.shp's
                // featureset is returned.
                Assert.Equal(System.Drawing.Color.Red, tree.Nodes[0].Nodes[1].ForeColor);
                Assert.Single(w.Form._importRet.Featuresets);
            }
        }

        [Fact]
        public void GeoJson_IsImportedAndWrittenAsShapefile()
        {
            using (var w = new ImportWindow())
            {
                Directory.CreateDirectory(Path.Combine(w.Dir, "in"));
                File.WriteAllText(Path.Combine(w.Dir, "in", "field.gjson"),
                    "{\"type\":\"FeatureCollection\",\"features\":[{\"type\":\"Feature\",\"properties\":{\"name\":\"F1\"},\"geometry\":{\"type\":\"Polygon\",\"coordinates\":[[[-51.2,-23.5],[-51.19,-23.5],[-51.19,-23.49],[-51.2,-23.5]]]}}]}");
                var tree = w.Open("GEOJSON", Path.Combine(w.Dir, "in"));
                ImportWindow.Authorize();
                tree.Nodes[0].Nodes[0].Checked = true;
                w.Get<CheckBox>("ckbGenerateSHP").Checked = true;
                w.Click("btnOK");
                Assert.Equal(GeometryType.Polygon, w.Form._importRet.Featuresets[0].GeometryType);
                // The generated shapefile is named after the source file with .shp appended, in
                // the program's Data folder.
                Assert.True(File.Exists(Path.Combine(@"C:\Teltano\AgroCAD", "Data", "field.gjson.shp")));
            }
        }

        [Fact]
        public void FendtZip_IsListedAndImported()
        {
            using (var w = new ImportWindow())
            {
                Directory.CreateDirectory(Path.Combine(w.Dir, "shp"));
                WriteTrack(Path.Combine(w.Dir, "shp", "track.shp"), 4);
                Directory.CreateDirectory(Path.Combine(w.Dir, "in"));
                // The zip holds the track shapefile's parts at its root; the listed node ends with
                // the inner shapefile's name, not the zip's.
                ZipFile.CreateFromDirectory(Path.Combine(w.Dir, "shp"), Path.Combine(w.Dir, "in", "Client_Farm_Field.zip"));
                var tree = w.Open("FENDT", Path.Combine(w.Dir, "in"));
                Assert.EndsWith("track.shp", tree.Nodes[0].Nodes[0].Text);

                ImportWindow.Authorize();
                tree.Nodes[0].Nodes[0].Checked = true;
                w.Click("btnOK");
                Assert.Equal(4, w.Form._importRet.Featuresets[0].Features.Count);
            }
        }

        [Fact]
        public void VerionWorkReg_IsImportedAsPointsAndConverted()
        {
            using (var w = new ImportWindow())
            {
                Directory.CreateDirectory(Path.Combine(w.Dir, "in"));
                // A header line, then two ST rows in lat, lon, alt order; alt becomes Z, 510 for
                // the first row.
                File.WriteAllLines(Path.Combine(w.Dir, "in", "WorkReg.txt"), new[] { "Type,lat,lon,alt", "ST,-23.5,-51.2,510", "ST,-23.5001,-51.2,511" });
                var tree = w.Open("VERION", Path.Combine(w.Dir, "in"));
                ImportWindow.Authorize();
                tree.Nodes[0].Nodes[0].Checked = true;
                w.Click("btnOK");
                var fs = w.Form._importRet.Featuresets[0];
                Assert.Equal(GeometryType.Point, fs.GeometryType);
                Assert.Equal(510.0, ((GPoint)fs.Features[0]).point.Z);

                tree.Nodes[0].Nodes[0].Checked = true;
                w.Click("btnConvert");
                // The converted file is named folder_file.shp, here in_WorkReg.shp from folder
                // "in" and WorkReg.txt.
                Assert.True(File.Exists(Path.Combine(@"C:\Teltano\AgroCAD", "Data", "in_WorkReg.shp")));
                Assert.Contains("@Adapt_lbStatus_Convertidos", w.Messages);

                // A shapefile that can't be written is not reported as converted.
                File.Delete(Path.Combine(@"C:\Teltano\AgroCAD", "Data", "in_WorkReg.shp"));
                // A directory with the output's name keeps the shapefile from being written, so no
                // convert message may follow.
                Directory.CreateDirectory(Path.Combine(@"C:\Teltano\AgroCAD", "Data", "in_WorkReg.shp"));
                w.Messages.Clear();
                tree.Nodes[0].Nodes[0].Checked = true;
                w.Click("btnConvert");
                Assert.Empty(w.Messages);
            }
        }

        [Fact]
        public void AutoSelectExpandOptionsAndEsc()
        {
            using (var w = new ImportWindow())
            {
                var tree = w.Get<TreeView>("tree");
                // A hand-built tree three levels deep with two leaves, so no folder listing is
                // needed.
                var field = tree.Nodes.Add("C").Nodes.Add("F").Nodes.Add("T");
                field.Nodes.Add("(@Adapt_obj_Boundary) 1");
                field.Nodes.Add("AbLine 1");
                // Choosing a type in cbSelect checks the leaves whose text contains it: the
                // boundary leaf is checked, the AbLine one is not.
                w.Get<ComboBox>("cbSelect").SelectedItem = "@Adapt_obj_Boundary";
                Assert.True(field.Nodes[0].Checked);
                Assert.False(field.Nodes[1].Checked);

                tree.CollapseAll();
                // Expanding fields makes the deepest level visible again after CollapseAll.
                w.Click("btnExpandFields");
                Assert.True(field.IsVisible);

                var split = w.Get<SplitContainer>("splitContainer1");
                // Each click toggles the second panel: the first shows it, the second hides it
                // again.
                w.Click("btnExpand");
                Assert.False(split.Panel2Collapsed);
                w.Click("btnExpand");
                Assert.True(split.Panel2Collapsed);

                // Escape through ProcessDialogKey cancels the window and leaves RETURN at 0,
                // whereas a successful OK sets it to 1.
                w.Call("ProcessDialogKey", Keys.Escape);
                Assert.Equal(DialogResult.Cancel, w.Form.DialogResult);
                Assert.Equal(0, w.Form._importRet.RETURN);
            }
        }
    }
}
