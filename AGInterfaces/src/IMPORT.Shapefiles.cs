/*
 * Lists shapefiles as checked tree nodes, reads the checked ones into featuresets, and writes
 * results and attribute lists into Utils._DataFolder, alongside handlers for field expansion, the
 * TAP login reset and Trimble Ag organisation choice. The listing methods add one root node per
 * file type, each child holding a full path in its Name and Tag. ReadSHP visits only checked
 * children of expanded roots and colours each node by outcome: green while reading, blue when
 * read, red when empty, default when the coordinate system is refused. Convert2Shapefile records
 * the first successful write in _convertSucess, and ExportFullAttNames clears _ATTsShow after
 * offering to open the data folder.
 */
using AGInterfaces.Models;
using AGInterfaces.OAuth2;
using AGK_Translation_Loader;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Teltano.GeoAPI;
using Teltano.IO;
using Teltano.Licensing;
using Teltano.Shapefile;
using Teltano.Utils;

namespace AGInterfaces
{
    /// <summary>
    /// classe para manipulação de importação de arquivos de shape
    /// </summary>
    public partial class IMPORT : Form
    {
        /// <summary>
        /// For the John Deere brand, expanding asks a yes/no question first and goes ahead only on
        /// Yes; every other brand expands at once.
        /// </summary>
        private void btnExpandFields_Click(object sender, EventArgs e)
        {
            bool linkAuthorized = true;
            if (_selectedBrand == Brands.Name.JOHN_DEERE)
            {
                linkAuthorized = false;
                if (MessageBox.Show(I18n.TXT("@Adapt_btnExpandFieldsMsg"), I18n.TXT("@Adapt_APPNAME"), MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                    linkAuthorized = true;
            }
            else 
                linkAuthorized = true;

            if (linkAuthorized)
            {
                // BeginUpdate and EndUpdate bracket ExpandAll so the tree repaints once rather
                // than for each expanded node.
                tree.BeginUpdate();

                tree.ExpandAll();
                
                tree.EndUpdate();

                // The view scrolls back to the first root node when there is one.
                if (tree.Nodes.Count > 0)
                    tree.Nodes[0].EnsureVisible();
            }
        }

        private void ckbPerfil_CheckedChanged(object sender, EventArgs e)
        {
            cbPerfil.Enabled = ckbPerfil.Checked;
        }

        private void cbPerfil_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Changing the profile rebuilds the listing from _mappedFolder.
            PopulateContents(_mappedFolder);
        }

        /// <summary>
        /// The name gets "_[CLIENTE]-[FAZENDA]-[TALHAO]" only when all three are non-empty; for
        /// example "area" with "A", "B", "C" becomes "area_[A]-[B]-[C].shp", and with any of them
        /// missing it is just "area.shp".
        /// </summary>
        void Convert2Shapefile(Featureset fs, string baseName, string CLIENTE = null, string FAZENDA = null, string TALHAO = null)
        {
            string folder = Utils._DataFolder;

            if (!Directory.Exists(folder))
                Directory.CreateDirectory(folder);

            string filePath = baseName;

            if (!String.IsNullOrEmpty(CLIENTE) && !String.IsNullOrEmpty(FAZENDA) && !String.IsNullOrEmpty(TALHAO))
                filePath = baseName + "_[" + CLIENTE + "]-[" + FAZENDA + "]-[" + TALHAO + "]";

            // Invalid characters are stripped before the folder and extension are added, so only
            // the name part is cleaned.
            filePath = IO.RemoveInvalidFilenameChars(filePath);

            filePath = Path.Combine(folder, filePath + ".shp");

            // The status text shows only the file name, and Update repaints the strip at once.
            lbStatus.Text = I18n.TXT("@Adapt_GRAVANDO") + ":\n" + new FileInfo(filePath).Name;
            statusStrip.Update();

            try
            {
                if (!Directory.Exists(folder)) Directory.CreateDirectory(folder);

                // The file is written with EPSG 4326 (WGS 84 geographic coordinates).
                bool gravou = Writer.SaveAsSHP(fs, filePath, 4326);

                // The success flag is set on the first write that works. A write that fails or
                // throws leaves it as it was, and one that throws is reported.
                if (!_convertSucess)
                    _convertSucess = gravou;

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Exporta no arquivo Id e Unit
        /// </summary>
        void ExportFullAttNames(string separador, List<List<string>> atts, string ITEM, string CLIENTE, string FAZENDA, string TALHAO)
        {
            // A null or empty list writes nothing, shows no prompt and leaves _ATTsShow unchanged.
            if (atts == null || atts.Count == 0)
                return;

            string folder = Utils._DataFolder;

            if (!Directory.Exists(folder))
                Directory.CreateDirectory(folder);

            // The three bracketed parts are always added here, even when empty, so ITEM "X" with a
            // null CLIENTE gives "X_[]-[B]-[C].csv".
            string filePath = ITEM + "_[" + CLIENTE + "]-[" + FAZENDA + "]-[" + TALHAO + "]";

            filePath = IO.RemoveInvalidFilenameChars(filePath);

            filePath = filePath + ".csv";

            // FileMode.Create replaces an existing file of the same name.
            using (StreamWriter fileXML = new StreamWriter(new FileStream(Path.Combine(folder, filePath), FileMode.Create, FileAccess.Write), Encoding.UTF8))
            {
                fileXML.WriteLine($"ATT{separador}UNIT");

                foreach (List<string> att in atts)
                {
                    // Each inner list needs at least two entries; rows whose unit at index 1 is
                    // null are skipped.
                    if (att[1] != null)
                        fileXML.WriteLine(att[0] + separador + att[1]);
                }
            }

            // The offer to open the data folder appears only while _ATTsShow is true, and it is
            // cleared below whatever the answer.
            if(_ATTsShow && MessageBox.Show(I18n.TXT("@GEI_IMP_UNITS_txt"), this.Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                TeltanoIO.OpenFileOrFolder(Utils._DataFolder, "");

            _ATTsShow = false;
        }

        /// <summary>
        /// Deixa o usuário fazer um reset de todo TAP
        /// </summary>
        private void btnLimpaLogin_Click(object sender, EventArgs e)
        {
            // The reset acts only for the TOPCON TAP brand with a live _tap; it drops the static
            // API clients, empties the client list before releasing _tap, and then clears the
            // stored credential.
            if (_selectedBrand == Brands.Name.TOPCON_TAP_API && _tap != null)
            {
                tree.Nodes.Clear();

                TAP._apiClient = null;
                TAP._apiClientAuth = null;
                ApiCredentials.apiClient = null;
                _tap._LClients.Clear();

                _tap = null;
                ApiCredentials.Credencial_Limpar();

                btnLimpaLogin.Enabled = false;
            }
        }

        private void btnAuthOrgs_Click(object sender, EventArgs e)
        {
            if (_selectedBrand == Brands.Name.TRIMBLE_AG)
                TRIMBLE_AG.AuthorizeOrgs();
        }

        private void cbxOrgs_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Choosing the organisation already selected asks whether to reload it, and No leaves
            // everything unchanged; a different choice goes ahead without asking.
            if (_currentOrgSelected == cbxOrgs.SelectedIndex && MessageBox.Show(cbxOrgs.SelectedItem?.ToString() + " - " + I18n.TXT("@GEI_ReloadOrg"), this.Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
                return;

            if (_selectedBrand == Brands.Name.TRIMBLE_AG)
            {
                _currentOrgSelected = cbxOrgs.SelectedIndex;
                // The combo index is used directly as the index into _LOrgs, so both lists must
                // keep the same order.
                _trimbleAg.orgId = _trimbleAg._LOrgs[_currentOrgSelected].Id;
                GetTrimbleAgCFT();
            }
        }

        /// <summary>
        /// Builds one "SHAPEFILES" root whose children are the given paths, all pre-checked, so
        /// ReadSHP will read every one.
        /// </summary>
        private void PopulateFilesOnTreeView(string selectedFolder, List<string> LFiles)
        {
            string type = "SHAPEFILES";

            if (LFiles.Count > 0)
            {
                TreeNode nodes = tree.Nodes.Add(type, type);

                foreach (string file in LFiles)
                {
                    // Replace removes the folder text, so "C:\data\a.shp" under "C:\data" is shown
                    // as "\a.shp".
                    var nodeItem = file.Replace(selectedFolder, "");

                    var nodesSub = nodes.Nodes.Add(file, nodeItem);

                    nodesSub.Tag = file;

                    nodesSub.Checked = true;
                }

                if (tree.Nodes.Count > 0)
                {
                    // The root is expanded here because ReadSHP skips roots that are collapsed.
                    tree.Enabled = true;
                    tree.ExpandAll();
                    tree.Nodes[0].EnsureVisible();
                }
            }
            else
            {
                // An empty list adds no node and only sets the status text.
                lbStatus.Text = I18n.TXT("@GEI_IMP_NoFile");
            }
        }

        private void PopulateFilesOnTreeView(string selectedFolder, string filter, string type = "SHAPEFILES")
        {
            // Children found by this overload start unchecked, so ReadSHP reads none of them until
            // the user checks some.
            var LFiles = IO.BrowseFiles(selectedFolder, ckbSubfolders.Checked, filter);

            if (LFiles.Count > 0)
            {
                TreeNode nodes = tree.Nodes.Add(type, type);

                foreach (var file in LFiles)
                {
                    var nodeItem = file.Replace(selectedFolder, "");

                    nodes.Nodes.Add(file, nodeItem).Tag = file;
                }

                if (tree.Nodes.Count > 0)
                {
                    tree.Enabled = true;
                    tree.ExpandAll();
                    tree.Nodes[0].EnsureVisible();
                }
            }
            else
            {
                lbStatus.Text = I18n.TXT("@GEI_IMP_NoFile");
            }
        }
        private void ReadSHP(List<Featureset> LFS, bool fix = false)
        {
            // Reading is refused with the licence exception when the licence is not authorized.
            if (Licensing.authorized == false)
                throw LicenseProvider.exception;

            foreach (TreeNode node in tree.Nodes)
            {
                if (node.IsExpanded)
                {
                    foreach (TreeNode nodeItem in node.Nodes)
                    {
                        if (nodeItem.Checked)
                        {
                            lbStatus.Text = I18n.TXT("@Adapt_lbStatus_Extrair") + ": " + nodeItem.Text + "...";
                            statusStrip.Update();

                            // Invoke runs the node update on the tree's thread and waits for it.
                            tree.Invoke(new Action(() =>
                            {
                                nodeItem.ForeColor = Color.Green;
                                nodeItem.EnsureVisible();
                                tree.Update();
                            }));

                            bool pointInPoly = false;

                            // For EPSG 4326 sources, the file's first coordinate goes to CS_CHECK
                            // with index 1 first and index 0 second; CS_CHECK returns the inside
                            // flag and may replace EPSG_PROJ. When no pair is read, pointInPoly
                            // stays false and _CS_ALLOWED keeps its earlier value.
                            if (EPSG_ORI == 4326)
                            {
                                var cood = Reader.ReadSHPFirstCoordinate(nodeItem.Name);
                                if(cood.Count == 2)
                                    (pointInPoly, EPSG_PROJ) = CS_CHECK(cood[1], cood[0], EPSG_PROJ);
                            }
                            else
                                _CS_ALLOWED = _CS_CHECKED = pointInPoly = true;

                            Featureset FS = null;

                            // A refused coordinate system resets the node colour and ends the
                            // whole method, leaving later checked files unread while earlier ones
                            // stay in LFS.
                            if (!_CS_ALLOWED)
                            {
                                tree.Invoke(new Action(() =>
                                {
                                    nodeItem.ForeColor = Control.DefaultForeColor;
                                    tree.Update();
                                }));
                                return;
                            }

                            if (fix)
                                FS = Reader.ReadSHP(nodeItem.Name, ckbAtts.Checked, ckbCvtInnerRingsRate.Checked, EPSG_ORI, EPSG_PROJ);
                            else
                                FS = Reader.ReadSHPNoAutoFix(nodeItem.Name, ckbAtts.Checked, ckbCvtInnerRingsRate.Checked, EPSG_ORI, EPSG_PROJ);

                            // A point outside the check or a featureset with no features counts as
                            // empty.
                            if (pointInPoly && FS?.Features.Count > 0)
                            {
                                // Thinning keeps feature i (counted from 1) only when i % _fator
                                // is 1; with _fator 3 and seven features, i = 1, 4 and 7 are kept.
                                if(_percent != 100)
                                {
                                    // The thinned set keeps the source GeometryType,
                                    // CoordinateType and EPSG.
                                    var FSPercent = new Featureset(FS.GeometryType) { CoordinateType = FS.CoordinateType, EPSG = FS.EPSG };

                                    for(int i = 1; i <= FS.Features.Count; i++)
                                    {
                                        var reduc = i % _fator;

                                        if(reduc != 0 && !(reduc > 1))
                                            FSPercent.Features.Add(FS.Features[i - 1]);
                                    }

                                    FS = FSPercent;
                                }

                                // The brand chooses which attribute routine enriches the
                                // featureset.
                                if (ckbAtts.Checked)
                                {
                                    if (_selectedBrand == Brands.Name.TRIMBLE)
                                        FS = TRIMBLE.AddCFTAtts(FS, nodeItem.Name);
                                    else if (_selectedBrand == Brands.Name.FENDT || _selectedBrand == Brands.Name.VALTRA || _selectedBrand == Brands.Name.MASSEY)
                                        FS = FENDT.AddCFTAtts(FS, nodeItem.Name);
                                    else
                                        FS = SHP_IMPORT.AddCFTAtts(FS, nodeItem.Name);
                                }

                                tree.Invoke(new Action(() =>
                                {
                                    // Unchecking a read file means a later run skips it.
                                    nodeItem.Checked = false;
                                    nodeItem.ForeColor = Color.Blue;
                                    tree.Update();
                                }));

                                LFS.Add(FS);
                                // The shapefile copy is named from the node text, the relative
                                // path, which Convert2Shapefile then strips of invalid characters.
                                if (ckbGenerateSHP.Checked || _convert2shp)
                                    Convert2Shapefile(FS, nodeItem.Text, null, null, null);
                            }
                            else
                            {
                                // _anyEmpty is only ever set here, never cleared.
                                _anyEmpty = true;

                                tree.Invoke(new Action(() =>
                                {
                                    nodeItem.ForeColor = Color.Red;
                                    tree.Update();
                                }));

                                lbStatus.Text = I18n.TXT("@Adapt_lbStatus_Vazio");
                                statusStrip.Update();
                            }
                        }
                    }
                    // Each expanded root is scrolled into view after its children are processed.
                    node.EnsureVisible();
                }
            }
        }
    }
}
