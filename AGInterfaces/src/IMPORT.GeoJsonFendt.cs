/*
 * Loads GeoJSON files, Fendt zipped shapefiles and AgData card folders into the import form's
 * tree, then turns the checked tree entries into featuresets. The Populate methods add child nodes
 * whose Name is the file path and whose Text is the label shown to the user. The Read methods
 * visit checked children of expanded root nodes and append the converted featuresets to the
 * caller's list. Node colour shows progress: green while processing, blue once added and
 * unchecked, red when the file gave nothing. Form-level fields carry the source and target EPSG
 * codes, the coordinate-system flags and the selected brand between calls.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Teltano.GeoAPI;
using System.Security.Cryptography;
using AGK_Translation_Loader;
using Teltano.TRIMBLE;
using Teltano.IO;
using AgGateway.ADAPT.ISOv4Plugin;
using AGInterfaces.Models;
using Teltano.Utils;
using Application = System.Windows.Forms.Application;
using Teltano.GeoJson;
using Teltano.Licensing;
using LicenseProvider = Teltano.Licensing.LicenseProvider;

namespace AGInterfaces
{
    public partial class IMPORT : Form
    {
        #region Método LerGeoJson
        /// <summary>
        /// Each checked GeoJSON node is converted and its coordinate system is checked once, from
        /// the first vertex of the first feature. Every featureset is then reprojected from
        /// EPSG_ORI to EPSG_PROJ, given brand attributes and added to LFS.
        /// </summary>
        private void ReadGeoJson(List<Featureset> LFS)
        {
            // The licence check runs before any node is touched, so an unlicensed call leaves the
            // tree unchanged.
            if (!Licensing.authorized)
            {
                throw LicenseProvider.exception;
            }
            // Checked files inside collapsed folders are skipped, because only the children of
            // expanded root nodes are visited.
            foreach (TreeNode nodes in tree.Nodes)
            {
                if (nodes.IsExpanded)
                {
                    foreach (TreeNode nodeItem in nodes.Nodes)
                    {
                        if (nodeItem.Checked)
                        {
                            lbStatus.Text = $"{I18n.TXT("@Adapt_lbStatus_Extrair")}: " + nodeItem.Text + "...";
                            statusStrip.Update();
                            // Node colour changes go through Invoke, while the status label is set
                            // directly.
                            this.tree.Invoke(new Action(() => { nodeItem.ForeColor = System.Drawing.Color.Green; tree.Update(); }));
                            string path = nodeItem.Name;
                            string geojson = File.ReadAllText(path);
                            // The converter result is dynamic. The `is` test on the next line,
                            // with its short-circuit order, ensures Count and indexing run only on
                            // a non-empty List<Featureset>.
                            dynamic featureset = new GEOJSON_IMPORT(secret, null, GEOJSON_IMPORT.OutputFormat.Featureset, Path.GetFileNameWithoutExtension(path)).GeoJson_Converter(geojson);
                            var fsets = new List<Featureset>();
                            if (featureset is List<Featureset> && featureset.Count > 0 && featureset[0].Features.Count > 0)
                            {
                                fsets = featureset;
                                var coords = new List<double>();
                                // Only Point, Line, Polygon and MultiPolygon supply a sample
                                // coordinate. Any other geometry leaves coords empty, so CS_CHECK
                                // is skipped below.
                                switch (fsets[0].GeometryType)
                                {
                                    case GeometryType.Point:
                                        var point = ((Teltano.GeoAPI.Point)fsets[0].GetFeature(0)).point;
                                        coords = new List<double>() { point.X, point.Y };
                                        break;
                                    case GeometryType.Line:
                                        var linePoint = ((Teltano.GeoAPI.Line)fsets[0].GetFeature(0)).Points[0];
                                        coords = new List<double>() { linePoint.X, linePoint.Y };
                                        break;
                                    case GeometryType.Polygon:
                                        var ringPoint = ((Teltano.GeoAPI.Polygon)fsets[0].GetFeature(0)).OuterRing[0];
                                        coords = new List<double>() { ringPoint.X, ringPoint.Y };
                                        break;

                                    case GeometryType.MultiPolygon:
                                        var multiRingPoint = ((Teltano.GeoAPI.MultiPolygon)fsets[0].GetFeature(0)).Polygons[0].OuterRing[0];
                                        coords = new List<double>() { multiRingPoint.X, multiRingPoint.Y };
                                        break;
                                }
                                var CS_CHECKED = false;
                                // For WGS 84 input, CS_CHECK receives latitude (Y) before
                                // longitude (X). For example, point X=-47.9, Y=-15.8 is passed as
                                // (-15.8, -47.9). Its second result replaces EPSG_PROJ, which then
                                // also applies to every later file in the loop.
                                if (EPSG_ORI == 4326) //WGS 84
                                {
                                    if (coords.Count == 2)
                                    { 
                                        var res = CS_CHECK(coords[1], coords[0], EPSG_PROJ);
                                        CS_CHECKED = res.Item1;
                                        EPSG_PROJ = res.Item2;
                                    }
                                }
                                else
                                    CS_CHECKED = _CS_ALLOWED = _CS_CHECKED = true;                                   

                                // In the WGS 84 branch, _CS_ALLOWED is not assigned here, so its
                                // existing value decides. When it is false, the node colour is
                                // reset and the method returns, which leaves any later checked
                                // nodes unprocessed.
                                if (!_CS_ALLOWED)
                                {
                                    this.tree.Invoke(new Action(() => { nodeItem.ForeColor = System.Windows.Forms.Control.DefaultForeColor; tree.Update(); }));
                                    return;
                                }
                               
                                foreach (var fset in fsets)
                                {
                                    // Reproject returns a featureset whose EPSG, coordinate type
                                    // and geometry type are then set explicitly from the target
                                    // code and the source set.
                                    var f = fset.Reproject(EPSG_ORI, EPSG_PROJ);
                                    f.EPSG = EPSG_PROJ;
                                    f.CoordinateType = fset.CoordinateType;
                                    f.GeometryType = fset.GeometryType;
                                    // If CS_CHECKED is false, for example when WGS 84 input had no
                                    // sample coordinate, the reprojected set is discarded. The
                                    // node then stays green and checked.
                                    if (CS_CHECKED && f.Features.Count > 0)
                                    {
                                        // Only Trimble and the Fendt, Valtra and Massey group
                                        // receive CFT attributes; any other brand is added without
                                        // them.
                                        if (_selectedBrand == Brands.Name.TRIMBLE)
                                            f = Models.TRIMBLE.AddCFTAtts(f, nodeItem.Name);
                                        else if(_selectedBrand == Brands.Name.FENDT || _selectedBrand == Brands.Name.VALTRA || _selectedBrand == Brands.Name.MASSEY)
                                            f = Models.FENDT.AddCFTAtts(f, nodeItem.Name);

                                        this.tree.Invoke(new Action(() => { nodeItem.Checked = false; nodeItem.ForeColor = Color.Blue; tree.Update(); }));
                                        LFS.Add(f);
                                        // A shapefile is written for each accepted featureset when
                                        // the checkbox or the _convert2shp flag is set.
                                        if (ckbGenerateSHP.Checked || _convert2shp)
                                            Convert2Shapefile(f, nodeItem.Text, null, null, null);
                                    }
                                }
                            }
                            else
                            {
                                // This branch is reached when the converter returned no list, an
                                // empty list, or a first featureset with no features; _anyEmpty
                                // records that at least one such file occurred.
                                _anyEmpty = true;
                                this.tree.Invoke(new Action(() => { nodeItem.ForeColor = System.Drawing.Color.Red; tree.Update(); }));
                                lbStatus.Text = $"{I18n.TXT("@Adapt_lbStatus_Vazio")}";
                                statusStrip.Update();
                            }
                        }
                    }
                }
            }
        }
        #endregion
        #region Método LerZip - Shape Fendt
        /// <summary>
        /// Every matching zip is extracted under a "Fendt" folder in the temp directory. The .shp
        /// files found there are listed under a new SHAPEFILES root node.
        /// </summary>
        private void PopulateFendtZip(string selectedFolder, string filter)
        {
            var filenames = Teltano.IO.IO.BrowseFiles(selectedFolder, this.ckbSubfolders.Checked, filter);
            var folder = "Fendt";
            var temp_dir = Path.Combine(Path.GetTempPath(), folder);
            // The temp folder is cleared first so that shapefiles extracted in earlier runs do not
            // appear in the tree.
            Teltano.IO.IO.DeleteFolderRecursively2(temp_dir);
            var files_proc = new List<string>();
            foreach (string filename in filenames)
            {
                files_proc.AddRange(ReadFendtZip(filename, folder));
            }
            if (files_proc.Count > 0)
            {
                // adds the root folder node
                var folderNode = tree.Nodes.Add("SHAPEFILES", "SHAPEFILES");
                // cycle filenames and add them to root folder node

                foreach (string file in files_proc)
                {
                    // The label is the path with the temp prefix removed. For example,
                    // "<temp>\Fendt\job1\field.shp" becomes "\job1\field.shp".
                    string fileName = file.Replace(temp_dir, "");
                    // The full extracted path is the node key, and the Fendt reader opens the file
                    // from that key.
                    folderNode.Nodes.Add(file, fileName);
                }

                // if the tree has nodes, enable it and expand all folders
                if (tree.Nodes.Count > 0)
                {
                    // The tree is enabled and expanded so that the Read methods, which only visit
                    // expanded roots, see these nodes.
                    tree.Enabled = true;
                    tree.ExpandAll();
                    tree.Nodes[0].EnsureVisible();
                }
            }
            else
                lbStatus.Text = $"Nenhum arquivo encontrado na pasta";
        }

        /// <summary>
        /// Lists only the .shp files at the top level of the extracted folder. Any extraction or
        /// listing error is swallowed, so a bad zip simply contributes no entries.
        /// </summary>
        internal List<string> ReadFendtZip(string zipFile, string specificFolder)
        {
            var shapes = new List<string>();
            try
            {
                shapes = IO.BrowseFiles(Teltano.IO.ZIP.Unzip(zipFile, true, specificFolder), false, "*.shp");
            }
            catch { }
            return shapes; 

        }
        /// <summary>
        /// Reads each checked extracted shapefile with the current EPSG pair. Unlike the GeoJSON
        /// path, it has no licence or coordinate-system check here.
        /// </summary>
        private void ReadFendtZip(List<Featureset> LFS)
        {
            // se a arvore contiver diversas pastas, antes de qualquer coisa é preciso verificar
            // se elas estão expandidas, antes de processar a pasta
            foreach (TreeNode nodes in tree.Nodes)
            {
                if (nodes.IsExpanded)
                {
                    foreach (TreeNode nodeItem in nodes.Nodes)
                    {
                        if (nodeItem.Checked)
                        {
                            var featuresets = Models.FENDT.ReadFendtZip(nodeItem.Name, EPSG_ORI, EPSG_PROJ);
                            
                            if (featuresets.Count > 0)
                            {
                                // A non-empty result marks the node done, and the node's
                                // featuresets are appended to LFS in one call.
                                this.tree.Invoke(new Action(() => { nodeItem.Checked = false; nodeItem.ForeColor = Color.Blue; tree.Update(); }));
                                LFS.AddRange(featuresets);
                            }
                            else
                            {
                                // Zero featuresets turns the node red and shows the empty-file
                                // status. Unlike the GeoJSON path, _anyEmpty is not set.
                                this.tree.Invoke(new Action(() => { nodeItem.ForeColor = System.Drawing.Color.Red; tree.Update(); }));
                                lbStatus.Text = $"{I18n.TXT("@Adapt_lbStatus_Vazio")}";
                                statusStrip.Update();
                            }
                        }
                    }
                }
            }
        }

        #endregion
        #region Método PopulateAgData Leitura de leituras gravadas em cartão AGData(Trimble,Topcon)

        /// <summary>
        /// The Trimble model is stored in _impInstance even when the card check fails. The tree is
        /// filled only when InstanciaCartao reports a usable card folder.
        /// </summary>
        private void PopulateAgData(string selectedFolder)
        {
            AGInterfaces.Models.TRIMBLE t = new AGInterfaces.Models.TRIMBLE(selectedFolder, EPSG_PROJ);
            _impInstance = t;
            if(t.InstanciaCartao())
            {
                // Missing CFF data is created before the summary is loaded into the tree, so the
                // summary shown to the user includes it.
                t.CreateMissingCFFInLoggedData();
                PopulateTrimble(t.summaryR);
                // Empty nodes are removed before the node count check, so a card that yields only
                // empty nodes leaves the tree disabled.
                LimpaNodesVazios(tree);

                if (tree.Nodes.Count > 0)
                {
                    tree.Enabled = true;
                    tree.ExpandAll();
                    tree.Nodes[0].EnsureVisible();
                }
            }
            else
            {
                // A folder that is not a valid card only updates the status text, and the tree is
                // left as it was.
                lbStatus.Text = $"{I18n.TXT("@InvalidFolder")}";
                statusStrip.Update();
            }
        }

        #endregion
    }
}
