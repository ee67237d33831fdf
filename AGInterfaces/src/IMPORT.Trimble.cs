/*
 * Builds and reads the import tree for Trimble data, and connects to the Trimble Ag API to choose
 * what to import. PopulateTrimble turns a farm-model summary into a client → farm → field tree,
 * and AddFieldContents adds the field's items as fourth-level nodes, each with a Tag that holds
 * the object to extract. ReadAgData later walks exactly those four levels and passes each checked
 * item's Tag to ExtraiDados, collecting the resulting featuresets. ConnectTrimbleAg creates the
 * shared TRIMBLE_AG instance and fills the organization combo. It must run before GetTrimbleAgCFT,
 * which looks up the selected organization in _trimbleAg._LOrgs by combo index and then fetches
 * that organization's clients, farms and fields.
 */
using AGInterfaces.Models;
using AGK_Translation_Loader;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Teltano.GeoAPI;
using Trimble.Ag.FarmModel.Extensions;

namespace AGInterfaces
{
    public partial class IMPORT : Form
    {
        /// <summary>
        /// Adds nodes to the existing tree rather than clearing it. At each level, Find reuses a
        /// child node that is already there, so fields and items from a repeated call land under
        /// existing nodes.
        /// </summary>
        private void PopulateTrimble(Trimble.Ag.FarmModel.Summary _catalog)
        {
            var index = -1;
            TreeNode nodeRoot = null;
            TreeNode nodeFarm = null;
            TreeNode nodeField = null;


            TreeNode[] nodesSelected = null;
            // Fields with no farm are set aside here and placed under a localized "not defined"
            // client and farm after the main loop.
            var _fields = _catalog.Fields.Where(x => x.Farm == null).OrderBy(x => x.Name).ToList();

            var _grower = _catalog.Clients.OrderBy(x => x.Name).ToList();
            for (var i = 0; i < _grower.Count; i++)
            {
                index++;

                var grower = _grower.ElementAt(i);
                // Find with false searches only the direct children. New nodes get the lowercased
                // name as key and the original name as text.
                nodesSelected = tree.Nodes.Find(grower.Name, false);
                if (nodesSelected.Length == 0)
                    nodeRoot = tree.Nodes.Add(grower.Name.ToLowerInvariant(), grower.Name);
                else
                    nodeRoot = nodesSelected[0];

                // Farms are matched to their client by Key, not by name, so two clients with the
                // same name still keep their own farms.
                var _farms = _catalog.Farms.Where(x => x.Client.Key == grower.Key).OrderBy(x => x.Name).ToList();
                foreach (var farm in _farms)
                {
                    index++;
                    nodesSelected = nodeRoot.Nodes.Find(farm.Name.ToLowerInvariant(), false);
                    if (nodesSelected.Length == 0)
                        nodeFarm = nodeRoot.Nodes.Add(farm.Name.ToLowerInvariant(), farm.Name);
                    else
                        nodeFarm = nodesSelected[0];

                    // The null check is needed because fields with no farm are also in
                    // _catalog.Fields, and Farm.Key would throw for them.
                    var _farmFields = _catalog.Fields.Where(x => x.Farm != null && x.Farm.Key == farm.Key).OrderBy(x => x.Name).ToList();
                    foreach (var field in _farmFields)
                    {
                        index++;

                        nodesSelected = nodeFarm.Nodes.Find(field.Name.ToLowerInvariant(), false);
                        if (nodesSelected.Length == 0)
                            nodeField = nodeFarm.Nodes.Add(field.Name.ToLowerInvariant(), field.Name);
                        else
                            nodeField = nodesSelected[0];

                        // The items added here become the fourth tree level, the only level
                        // ReadAgData extracts from.
                        AddFieldContents(field, nodeField);
                    }
                }
            }

            if (_fields.Count > 0)
            {
                var NotDefined = I18n.TXT("@NotDefinedName");

                // The localized text serves as both key and label for this client node and its
                // single farm node.
                nodeRoot = tree.Nodes.Add(NotDefined, NotDefined);
                nodeFarm = nodeRoot.Nodes.Add(NotDefined, NotDefined);
                foreach (var field in _fields)
                {
                    index++;
                    nodesSelected = nodeFarm.Nodes.Find(field.Name.ToLowerInvariant(), false);
                    if (nodesSelected.Length == 0)
                        nodeField = nodeFarm.Nodes.Add(field.Name.ToLowerInvariant(), field.Name);
                    else
                        nodeField = nodesSelected[0];

                    AddFieldContents(field, nodeField);
                }
            }
        }

        /// <summary>
        /// Adds one child node per boundary, guidance pattern, landmark group and task of the
        /// field. Labels follow the form "(friendly type) name [local update time]", and each
        /// node's Tag is the object ExtraiDados later receives for that item.
        /// </summary>
        private void AddFieldContents(Trimble.Ag.FarmModel.Field field, TreeNode nodeTal)
        {
            if (field.Boundary != null)
            {
                // The boundary is wrapped with its update time. The node's label is only the
                // friendly type name plus the optional date.
                TRIMBLE.BOUNDARY _boundary = new TRIMBLE.BOUNDARY(field.Boundary, field.BoundaryUpdatedUTC);
                var boundary = "(" + TRIMBLE.NomeAmigavel("Boundary") + ")";
                if (field.BoundaryUpdatedUTC != null)
                    boundary += " [" + field.BoundaryUpdatedUTC.Value.ToLocalTime().ToString(_dateFormatInfo) + "]";
                nodeTal.Nodes.Add(boundary.ToLowerInvariant(), boundary).Tag = _boundary;
            }

            if (field.GuidanceGroups.Count > 0)
            {
                var _curves = new List<Trimble.Ag.FarmModel.Guidance.Pattern>();
                var _ablines = new List<Trimble.Ag.FarmModel.Guidance.Pattern>();
                foreach (var patternGroup in field.GuidanceGroups)
                {
                    foreach (var pattern in patternGroup.Patterns.ToList())
                    {
                        // Patterns are sorted by their runtime type name, so curves and AB lines
                        // each get their own group. Patterns of any other type are not shown.
                        if (pattern.GetType().Name == "Curve")
                            _curves.Add(pattern);
                        else if (pattern.GetType().Name == "ABLine")
                            _ablines.Add(pattern);
                    }
                }

                if (_curves.Count > 0)
                {
                    foreach (var curve in _curves.OrderBy(x => x.Name).ToList())
                    {
                        var nodo = "(" + TRIMBLE.NomeAmigavel("Curve") + ") " + curve.Name;
                        if (curve.UpdatedUTC != null)
                            nodo += " [" + curve.UpdatedUTC.Value.ToLocalTime().ToString(_dateFormatInfo) + "]";
                        // The key is the lowercased label, and the Tag is the pattern object
                        // itself.
                        nodeTal.Nodes.Add(nodo.ToLowerInvariant(), nodo).Tag = curve;
                    }
                }

                if (_ablines.Count > 0)
                {
                    foreach (var abline in _ablines.OrderBy(x => x.Name).ToList())
                    {
                        var nodo = "(" + TRIMBLE.NomeAmigavel("ABLine") + ") " + abline.Name;
                        if (abline.UpdatedUTC != null)
                            nodo += " [" + abline.UpdatedUTC.Value.ToLocalTime().ToString(_dateFormatInfo) + "]";
                        nodeTal.Nodes.Add(nodo.ToLowerInvariant(), nodo).Tag = abline;
                    }
                }

            }

            // All landmarks of the field are sorted into three lists: adaptive lines, obstacles
            // and flags.
            var _LMarks = field.GetLandmarks(true, false).ToList();

            var _lines = new List<Trimble.Ag.FarmModel.Landmark>();
            var _obst = new List<Trimble.Ag.FarmModel.Landmark>();
            var _flags = new List<Trimble.Ag.FarmModel.Landmark>();

            if (_LMarks.Count > 0)
            {
                foreach (var mark in _LMarks)
                {
                    // Landmarks with Type 0 are sorted by geometry class. A Line goes to lines, a
                    // Point to flags, and a Polygon or MultiPolygon to obstacles. Type 0 landmarks
                    // with any other geometry are dropped.
                    if ((int)mark.Type == 0)
                    {
                        string NomeDoTipo = mark.Geometry.GetType().ToString();
                        if (NomeDoTipo == "Trimble.Ag.FarmModel.Spatial.Line")
                            _lines.Add(mark);
                        else if (NomeDoTipo == "Trimble.Ag.FarmModel.Spatial.Point")
                            _flags.Add(mark);
                        else if (NomeDoTipo == "Trimble.Ag.FarmModel.Spatial.Polygon" | NomeDoTipo == "Trimble.Ag.FarmModel.Spatial.MultiPolygon")
                            _obst.Add(mark);
                    }
                    else if ((int)mark.Type == 38) _flags.Add(mark);

                    else if ((int)mark.Type == 48 | (int)mark.Type == 1 | (int)mark.Type == 36)
                    {
                        var p1 = ((Trimble.Ag.FarmModel.Spatial.Polygon)mark.Geometry)[0][0];
                        var found = false;
                        if (field.Boundary != null)
                        foreach (var bnd in field.Boundary)
                        {
                            var p2 = bnd[0][0];
                            if (p1.Latitude == p2.Latitude && p1.Longitude == p2.Longitude)
                            {
                                found = true;
                                break;
                            }
                        }

                        if (found)
                            continue;
                        _obst.Add(mark);
                    }
                    //Qq. outro tipo, joga como obstaculo
                    else
                        _obst.Add(mark);
                }

                if (_lines.Count > 0)
                {
                    // Lines are grouped by name, so three landmarks named "A" and one named "B"
                    // give two nodes. Each node's Tag is the list of every landmark in its group,
                    // and the date shown comes from the group's first landmark.
                    foreach (var linha_sel in (_lines.OrderBy(x => x.Name).GroupBy(x => x.Name, y => y)).ToList())
                    {
                        var nodo = "(" + TRIMBLE.NomeAmigavel("Adaptive") + ") " + linha_sel.Key;
                        var nodeFirst = linha_sel.ToList()[0];
                        if (nodeFirst.UpdatedUTC != null)
                            nodo += " [" + nodeFirst.UpdatedUTC.Value.ToLocalTime().ToString(_dateFormatInfo) + "]";
                        nodeTal.Nodes.Add(nodo.ToLowerInvariant(), nodo).Tag = linha_sel.ToList();
                    }
                }
                // All obstacles go into one node whose Tag is the whole list. Its date comes from
                // the first obstacle in landmark order, not the newest one. Flags follow the same
                // pattern below.
                if (_obst.Count > 0)
                {
                    var nodo = TRIMBLE.NomeAmigavel("Obstacle");
                    var nodeFirst = _obst[0];
                    if (nodeFirst.UpdatedUTC != null)
                        nodo += " [" + nodeFirst.UpdatedUTC.Value.ToLocalTime().ToString(_dateFormatInfo) + "]";
                    nodeTal.Nodes.Add(nodo.ToLowerInvariant(), nodo).Tag = _obst;
                }
                if (_flags.Count > 0)
                {
                    var nodo = TRIMBLE.NomeAmigavel("Flag");
                    var l_first = _flags[0];
                    if (l_first.UpdatedUTC != null)
                        nodo += " [" + l_first.UpdatedUTC.Value.ToLocalTime().ToString(_dateFormatInfo) + "]";
                    nodeTal.Nodes.Add(nodo.ToLowerInvariant(), nodo).Tag = _flags;
                }
            }

            // Tasks come from the importer's summaryR. They are filtered by field Key and listed
            // newest first. Tasks with no sessions are skipped, and only the first session's
            // products are read.
            foreach (var task in ((TRIMBLE)_impInstance).summaryR.Tasks.Where(x => x.Field.Key == field.Key).OrderByDescending(x => x.UpdatedUTC))
            {
                if (task.Sessions == null || task.Sessions.Count == 0) continue;

                TRIMBLE.TASK nTask = new TRIMBLE.TASK(task);

                var sessao = task.Sessions[0];
                var nomeAmigavel = TRIMBLE.NomeAmigavel(task.Type.ToString());
                var Operacao = "(" + nomeAmigavel + ")";
                // TASK carries the type, name and product separately from the combined label, so
                // extraction can use each one on its own.
                nTask.OPERACAO_TIPO = "(" + nomeAmigavel + ")";

                if (!string.IsNullOrEmpty(task.Name))
                {
                    Operacao += " " + task.Name;
                    nTask.OPERACAO_NOME = task.Name;
                }
                if (task.Crop != null)
                {
                    Operacao += " - " + task.Crop.Name;
                    nTask.PRODUTO = task.Crop.Name;
                }
                // Product names are joined with " + ", and the trailing separator is cut off. For
                // example, products A and B with no crop give the label "... - A + B" and PRODUTO
                // "A + B". If no product has a Product set, the label ends in " - " and is left as
                // it is.
                if (sessao.Products != null && sessao.Products.Count > 0)
                {
                    Operacao += " - ";
                    foreach (var product in sessao.Products)
                    {
                        if (product.Product != null)
                        {
                            Operacao += product.Product.Name + " + ";
                            nTask.PRODUTO += product.Product.Name + " + ";
                        }
                    }
                    if (Operacao.EndsWith(" + "))
                    {
                        Operacao = Operacao.Substring(0, Operacao.Length - 3);
                        nTask.PRODUTO = nTask.PRODUTO.Substring(0, nTask.PRODUTO.Length - 3);
                    }
                }
                if (task.UpdatedUTC != null)
                    Operacao += " [" + task.UpdatedUTC.Value.ToLocalTime().ToString(_dateFormatInfo) + "]";
                // The key is only the lowercased type name, so several tasks of the same type
                // share a key. Their text labels keep them apart.
                nodeTal.Nodes.Add(nomeAmigavel.ToLowerInvariant(), Operacao).Tag = nTask;
            }
        }

        /// <summary>
        /// Sets the output projection and extraction options, then extracts every checked
        /// fourth-level node into LFS. Colors show progress: green while extracting, blue with the
        /// check cleared on success, and red when the result is empty. Red nodes stay checked.
        /// </summary>
        private void ReadAgData(List<Featureset> LFS)
        {
            var trimble = (TRIMBLE)_impInstance;
            if (_convert2shp)
            {
                // 4326 is the EPSG code for WGS 84 latitude/longitude, used when converting to
                // shapefile. Otherwise the project's EPSG_PROJ is used.
                trimble.EPSG_OUT = 4326;
            }
            else
            {
                trimble.EPSG_OUT = EPSG_PROJ;
            }

            // These are static fields on TRIMBLE, so they must be set before any ExtraiDados call
            // reads them.
            TRIMBLE.ckbAtts = ckbAtts.Checked;
            TRIMBLE._percent = _percent;
            TRIMBLE._fator = _fator;

            foreach (TreeNode nodeClient in tree.Nodes)
            {
                foreach (TreeNode nodeFarm in nodeClient.Nodes)
                {
                    foreach (TreeNode nodeField in nodeFarm.Nodes)
                    {
                        foreach (TreeNode nodeItem in nodeField.Nodes)
                        {
                            if (nodeItem.Checked)
                            {
                                var OBJ = nodeItem.Tag;
                                lbStatus.Text = I18n.TXT("@Adapt_lbStatus_Extrair") + ": " + nodeItem.Text + "...";
                                statusStrip.Update();

                                // Color changes go through tree.Invoke so they run on the thread
                                // that owns the tree control.
                                tree.Invoke(new Action(() =>
                                {
                                    nodeItem.ForeColor = Color.Green;
                                    tree.Update();
                                }));

                                // The item's label and its client, farm and field names are passed
                                // along with the Tag, and the same names are reused below for
                                // attribute export and shapefile naming.
                                var (_continue, _fs) = trimble.ExtraiDados(OBJ, nodeItem.Text, nodeClient.Text, nodeFarm.Text, nodeField.Text);
                                
                                // An unsuccessful extraction and an empty one are handled the same
                                // way: both set _anyEmpty and show the empty status.
                                if (_continue & _fs.Features.Count > 0)
                                {
                                    _fs.Features.AddMissingFields();

                                    tree.Invoke(new Action(() =>
                                    {
                                        // Clearing the check means a later run skips items that
                                        // already succeeded.
                                        nodeItem.Checked = false;
                                        nodeItem.ForeColor = Color.Blue;
                                        tree.Update();
                                    }));

                                    LFS.Add(_fs);

                                    // The null-conditional check lets a null _LATTs skip the
                                    // export, the same as an empty one.
                                    if (_LATTs?.Count > 0)
                                        ExportFullAttNames(";", _LATTs,
                                            nodeItem.Text, nodeClient.Text, nodeFarm.Text, nodeField.Text);

                                    // A shapefile is written either when the user asked for one or
                                    // when conversion mode is on.
                                    if (ckbGenerateSHP.Checked || _convert2shp)
                                    {
                                        Convert2Shapefile(_fs, nodeItem.Text, nodeClient.Text, nodeFarm.Text, nodeField.Text);
                                    }
                                }
                                else
                                {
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
                    }
                }
            }
        }

        /// <summary>
        /// Connecting runs synchronously by blocking on the async calls with
        /// GetAwaiter().GetResult(). The TRIMBLE_AG instance is created once and reused. The API
        /// client is static, so a connection made earlier is reused. Any exception, including an
        /// empty organization list, ends in an error message box.
        /// </summary>
        private void ConnectTrimbleAg()
        {
            try
            {
                Cursor.Current = Cursors.WaitCursor;
                lbStatus.Text = I18n.TXT("@TAP_CONECTANDO");
                ExpandCollapsePanel(true);

                if (_trimbleAg == null)
                    _trimbleAg = new TRIMBLE_AG(EPSG_PROJ);

                _impInstance = _trimbleAg;

                // The second null check catches a connection attempt that did not produce a
                // client. In that case the method leaves without loading organizations.
                if (TRIMBLE_AG._apiClient == null)
                    _trimbleAg.ConnectTrimbleAg().ConfigureAwait(false).GetAwaiter().GetResult();

                if (TRIMBLE_AG._apiClient == null)
                {
                    return;
                }

                // Organizations are fetched only when none are cached, so reconnecting reuses the
                // earlier list.
                if (_trimbleAg._LOrgs == null || _trimbleAg._LOrgs.Count == 0)
                    _trimbleAg.GetOrgs().ConfigureAwait(false).GetAwaiter().GetResult();

                if (_trimbleAg._LOrgs.Count > 0)
                {
                    lbStatus.Text = I18n.TXT("@OPC_CONECTADO");
                    PopulateTrimbleAgOrgs(_trimbleAg._LOrgs);
                }
                else
                {
                    lbStatus.Text = I18n.TXT("@OPC_ORGANIZACAO_ERRO");
                    // This exception goes to the catch below, which shows the same text in a
                    // message box.
                    throw new Exception(I18n.TXT("@OPC_ORGANIZACAO_ERRO"));
                }
            }
            catch (Exception exe)
            {
                Cursor.Current = Cursors.Default;
                MessageBox.Show(exe.Message, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            Cursor.Current = Cursors.Default;
        }

        private void PopulateTrimbleAgOrgs(List<Teltano.TRIMBLE.AgAPI.Models.Organization> LOrgs)
        {
            // Leaving on an empty list avoids setting SelectedIndex 0 on an empty combo, which
            // would throw.
            if (LOrgs?.Count == 0)
                return;

            cbxOrgs.Items.Clear();

            foreach (var Org in LOrgs)
            {
                cbxOrgs.Items.Add(Org.Name);
            }
            // Combo items are added in the same order as LOrgs. GetTrimbleAgCFT relies on that,
            // because it uses the combo index to look up the organization Id.
            cbxOrgs.SelectedIndex = 0;
        }

        /// <summary>
        /// Fetches clients, then farms, then fields for the selected organization, and then
        /// rebuilds the tree. The inner catch reports a failed fetch but still goes on to
        /// repopulate. The outer catch handles failures in the index lookup and in populating. The
        /// finally block always clears the status and restores the cursor.
        /// </summary>
        private void GetTrimbleAgCFT()
        {
            try
            {
                Cursor.Current = Cursors.WaitCursor;

                var index = cbxOrgs.SelectedIndex;

                // With nothing selected, SelectedIndex is -1 and this lookup throws. The outer
                // catch then reports the error.
                var organizationId = _trimbleAg._LOrgs[index].Id;

                try
                {
                    lbStatus.Text = I18n.TXT("@ObtendoDados") + ": " + cbxOrgs.SelectedItem?.ToString() + " - " + I18n.TXT("@Adapt_CLIENTE") + "...";
                    // The second argument is null for all three fetches. Where the results are
                    // stored is not visible here, and PopulateTrimbleAgCFTs reads them afterward.
                    _trimbleAg.GetResource<Teltano.TRIMBLE.AgAPI.Models.Clients>(organizationId, null)
                        .ConfigureAwait(false).GetAwaiter().GetResult();

                    lbStatus.Text = I18n.TXT("@ObtendoDados") + ": " + cbxOrgs.SelectedItem?.ToString() + " - " + I18n.TXT("@Adapt_FAZENDA") + "...";
                    _trimbleAg.GetResource<Teltano.TRIMBLE.AgAPI.Models.Farms>(organizationId, null)
                        .ConfigureAwait(false).GetAwaiter().GetResult();

                    lbStatus.Text = I18n.TXT("@ObtendoDados") + ": " + cbxOrgs.SelectedItem?.ToString() + " - " + I18n.TXT("@Adapt_TALHAO") + "...";
                    _trimbleAg.GetResource<Teltano.TRIMBLE.AgAPI.Models.Fields>(organizationId, null)
                        .ConfigureAwait(false).GetAwaiter().GetResult();
                }
                catch (Exception exe)
                {
                    lbStatus.Text = exe.Message;
                    MessageBox.Show(exe.Message, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }


                // The flag is cleared before the tree is rebuilt, so contents read for an earlier
                // selection are not treated as current.
                _haveReadContents = false;

                PopulateTrimbleAgCFTs();
            }
            catch (Exception exe)
            {
                lbStatus.Text = exe.Message;
                MessageBox.Show(exe.Message, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                lbStatus.Text = "";
                Cursor.Current = Cursors.Default;
            }
        }
    }
}
