/*
 * Fills and reads a client, farm and field tree for three import sources (Trimble Ag, the TAP API
 * and a CN1 card folder), as part of the IMPORT form. For Trimble Ag and TAP, a field node holds a
 * placeholder child whose text is _charTemp, and expanding the field replaces it with the field's
 * items, each with its source object in Tag. Each Read method walks every checked item one level
 * below the fields and casts _impInstance to its own source type. It asks that instance to extract
 * a Featureset and appends successes to the caller's list. While it runs, nodes turn green for in
 * progress, blue for done and red for empty.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Windows.Forms;
using Teltano.GeoAPI;
using Teltano.Shapefile;
using AgGateway.ADAPT.ApplicationDataModel.LoggedData;
using Teltano.TRIMBLE;
using Teltano.TRIMBLE.AgAPI;
using System.Threading.Tasks;
using AGInterfaces.TAPModels;
using Teltano.Utils;
using AGInterfaces.OAuth2;
using AGInterfaces.Models;
using AGK_Translation_Loader;

namespace AGInterfaces
{
    public partial class IMPORT : Form
    {
        #region TreeView

        /// <summary>
        /// Only a level-2 node (client &gt; farm &gt; field) whose first child is still the
        /// placeholder gets filled, so expanding the same field again keeps the items already
        /// built.
        /// </summary>
        private void FieldNodeExpandTrimbleAg(TreeViewCancelEventArgs e)
        {
            try
            {
                if (e.Node.Level != 2) return;
                if (e.Node.Nodes[0].Text != _charTemp) return;
                // The fetch runs before the cast and Clear, so if it throws, the placeholder
                // survives and a later expand tries again.
                GetTrimbleAgContents(ckbLandmarks.Checked);
                Teltano.TRIMBLE.AgAPI.Models.Field field = (Teltano.TRIMBLE.AgAPI.Models.Field)e.Node.Tag;
                // Removing the placeholder first leaves the items added by
                // PopulateTrimbleAgFieldContents as the node's only children.
                e.Node.Nodes.Clear();

                Cursor = Cursors.WaitCursor;
                lbStatus.Text = I18n.TXT("@Adapt_lbStatus_Analisar") + ": " + e.Node.FullPath + "...";

                PopulateTrimbleAgFieldContents(field, e.Node);
            }
            catch (Exception ex)
            {
                // On failure the status keeps the error text, while the normal path below clears
                // it.
                lbStatus.Text = ex.Message;
                Cursor = Cursors.Default;
                return;
            }
            lbStatus.Text = "";
            Cursor = Cursors.Default;
        }

        /// <summary>
        /// Appends to LFS without clearing it, so results from earlier calls in the same list are
        /// kept.
        /// </summary>
        private void ReadTrimbleAgItems(List<Featureset> LFS)
        {
            Models.TRIMBLE_AG trimbleAg = (Models.TRIMBLE_AG)_impInstance;
            // EPSG 4326 is WGS 84 longitude/latitude, used when the output is converted to
            // shapefile; otherwise the project's EPSG_PROJ is used.
            if (_convert2shp) trimbleAg.EPSG_OUT = 4326;
            else trimbleAg.EPSG_OUT = EPSG_PROJ;
            // The four loops follow the tree depth client > farm > field > item, so nodes nested
            // below item level are never visited.
            foreach (TreeNode Org in tree.Nodes)
            {
                foreach (TreeNode Farm in Org.Nodes)
                {
                    foreach (TreeNode Field in Farm.Nodes)
                    {
                        foreach (TreeNode nodeItem in Field.Nodes)
                        {
                            if (nodeItem.Checked)
                            {
                                object xItem = nodeItem.Tag;
                                lbStatus.Text = I18n.TXT("@Adapt_lbStatus_Extrair") + ": " + nodeItem.Text + "...";
                                statusStrip.Update();
                                // Colour changes go through Invoke so they run on the thread that
                                // owns the tree control.
                                tree.Invoke(new Action(() =>
                                {
                                    nodeItem.ForeColor = Color.Green;
                                    tree.Update();
                                }));

                                (Boolean OK, Featureset LR) = trimbleAg.ExtraiDados(xItem, nodeItem.Text, Org.Text, Farm.Text, Field.Text);
                                // An OK result with zero features counts as empty, and a failed
                                // result is never asked for its features because of the
                                // short-circuit.
                                if (OK && LR.Features.Count > 0)
                                {
                                    AttributeExtensions.AddMissingFields(LR.Features);  //avoid missing fields 
                                    tree.Invoke(new Action(() =>
                                    {
                                        // Successful items are unchecked so a second run skips
                                        // them, while failed items stay checked and can be retried
                                        // as they are.
                                        nodeItem.Checked = false;
                                        nodeItem.ForeColor = Color.Blue;
                                        tree.Update();
                                    }));
                                    LFS.Add(LR);
                                    // A shapefile is written when the user asks for one or when
                                    // conversion mode is on, using the node texts for the client,
                                    // farm and field names.
                                    if (ckbGenerateSHP.Checked || _convert2shp) Convert2Shapefile(LR, nodeItem.Text, Org.Text, Farm.Text, Field.Text);
                                }
                                else
                                {
                                    // The flag tells the rest of the form that at least one
                                    // checked item produced nothing; it is only set here, never
                                    // cleared.
                                    _anyEmpty = true;
                                    tree.Invoke(new Action(() =>
                                    {
                                        nodeItem.ForeColor = Color.Red;
                                        tree.Update();
                                    }));
                                    lbStatus.Text = I18n.TXT("@Adapt_lbStatus_Vazio");
                                    statusStrip.Update();
                                    continue;
                                }
                            }
                        }
                    }
                }
            }
            return;
        }


        #endregion

        #region TAP

        /// <summary>
        /// The TAP object is created once and reused, and it becomes _impInstance even when
        /// authentication later fails.
        /// </summary>
        private  void ConnectTAP()
        {
            try
            {
                Cursor.Current = Cursors.WaitCursor;
                lbStatus.Text = I18n.TXT("@TAP_CONECTANDO");
                if (_tap == null)
                    _tap = new TAP(EPSG_PROJ);
                _impInstance = _tap;

                // TAP._apiClient is static, so a client made by an earlier connection skips
                // Connect. ConfigureAwait(false) lets the awaited task finish off the UI thread
                // while this thread blocks on GetResult.
                if (TAP._apiClient == null)
                    _tap.Connect().ConfigureAwait(false).GetAwaiter().GetResult();

                // A client that is still null after Connect is treated as an authentication
                // failure and sent to the catch, which shows it in a message box.
                if (TAP._apiClient == null)
                {
                    lbStatus.Text = I18n.TXT("@TAP_AUTENTICACAO_ERRO");
                    throw new Exception(I18n.TXT("@TAP_AUTENTICACAO_ERRO"));
                }
                lbStatus.Text = I18n.TXT("@OPC_CONECTADO");
            }
            catch (Exception erro)
            {
                MessageBox.Show(erro.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);

            }
            // The catch does not rethrow, so the cursor is reset after both success and failure.
            Cursor.Current = Cursors.Default;
        }

        /// <summary>
        /// Requests the Clients resource with an empty id and blocks until it completes; the return
        /// value is not kept here.
        /// </summary>
        void GetTAPCFT()
        {
            try
            {
                Cursor.Current = Cursors.WaitCursor;

                int OrgSelected = cbxOrgs.SelectedIndex;
                String id = "";

                try
                {
                    lbStatus.Text = I18n.TXT("@ObtendoDados") + ": " + I18n.TXT("@Adapt_CLIENTE") + "...";
                    _tap.GetResource<Clients>(id, null).ConfigureAwait(false).GetAwaiter().GetResult();
                }
                catch (Exception error)
                {
                    lbStatus.Text = error.Message;
                    // A Forbidden response is recognised only by the exact text of the inner
                    // exception. The user may open the partner-enabling page, and choosing No
                    // shows a no-permission message instead.
                    if (error.InnerException != null && error.InnerException.Message == "Request failed with status code Forbidden")
                    {
                        if (MessageBox.Show(error.Message + "\n\n" + I18n.TXT("@TAP_status_EnablePartner"), Text, MessageBoxButtons.YesNo, MessageBoxIcon.Error) == DialogResult.Yes)
                        {
                            TeltanoIO.OpenURL(ApiURLs._basePlatformUrl + ApiURLs._enablePartner);
                        }
                        else
                            MessageBox.Show(error.Message + "\n\n" + I18n.TXT("@TAP_SEM_PERMISSAO"), Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    else MessageBox.Show(error.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }

                // Reset whether the request succeeded or its error was handled by the inner catch.
                _haveReadContents = false;
            }
            catch (Exception erro)
            {
                lbStatus.Text = erro.Message;
                MessageBox.Show(erro.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                // Runs after either catch as well, so error text they put in the status bar is
                // wiped and only the message boxes remain.
                lbStatus.Text = "";
                Cursor.Current = Cursors.Default;
            }
        }

        /// <summary>
        /// Has no body, so expanding a TAP field fetches nothing, and PopulateTAPFieldContents
        /// builds the items from the Field object in the node's Tag alone.
        /// </summary>
        void GetTAPFieldContents()
        {
        }

        /// <summary>
        /// Rebuilds the whole tree from _tap._LClients, sorted by name at every level. Only field
        /// nodes get a Tag, holding the Field that later expansion and extraction read.
        /// </summary>
        private void PopulateTAPCFTs()
        {
            tree.Nodes.Clear();
            foreach (var org in _tap._LClients.OrderBy(x => x.Name))

            {
                TreeNode OrgN = tree.Nodes.Add(org.Name);
                foreach (var farm in org.Farms.OrderBy(x => x.Name))
                {
                    TreeNode FarmN = OrgN.Nodes.Add(farm.Name);
                    foreach (var field in farm.Fields.OrderBy(x => x.Name))
                    {
                        FarmN.Nodes.Add(field.Name).Tag = field;
                    }
                }
            }

            if (tree.Nodes.Count > 0)
            {
                tree.ExpandAll();
                // Empty branches are pruned and placeholder children added only after the tree is
                // built and expanded.
                LimpaNodesVazios(tree);
                AddTempNode();
                // Pruning can leave no node when no farm has a field.
                if (tree.Nodes.Count > 0)
                    tree.Nodes[0].EnsureVisible();
            }
        }

        /// <summary>
        /// Adds items in a fixed order: one node for all boundary parts, then guidance lines, then
        /// tasks, then one node for the remaining boundaries. Each node's key is its display text
        /// in lower case.
        /// </summary>
        private void PopulateTAPFieldContents(Field field, TreeNode nodeTal)
        {
            // Boundaries whose name contains "(Boundary part)" are grouped under a single node
            // whose Tag is the whole list; a null Boundaries list adds nothing.
            List<Boundary> LBoundaryPart = field.Boundaries?.Where(x => x.Name.Contains("(Boundary part)")).ToList();
            if (LBoundaryPart?.Count > 0)
            {
                string name = "(" + Models.TRIMBLE.NomeAmigavel("Boundary") + ")";
                nodeTal.Nodes.Add(name.ToLowerInvariant(), name).Tag = LBoundaryPart;
            }

            // A null list is treated as empty. Lines sort by guidance type, then newest first,
            // then name, and the label drops ".zip" and appends the local creation date.
            foreach (GuidanceLine l in (field.GuidanceLines ?? new List<GuidanceLine>()).OrderBy(x => x.GuidanceType).ThenByDescending(x => x.CreatedAt).ThenBy(x => x.Name))
            {
                string name = "(" + Models.TRIMBLE.NomeAmigavel(l.GuidanceType) + ") " + l.Name.Replace(".zip", "") + " (" + l.CreatedAt.ToLocalTime().ToString(_dateFormatInfo) + ")";
                nodeTal.Nodes.Add(name.ToLowerInvariant(), name).Tag = l;
            }

            // Tasks sort newest first, then by name, and carry the local creation date in their
            // label.
            foreach (FieldOperation l in (field.Tasks ?? new List<FieldOperation>()).OrderByDescending(x => x.CreatedAt).ThenBy(x => x.Name))
            {
                string name = "(" + Models.TRIMBLE.NomeAmigavel(l.OperationType) + ") " + l.Name + " (" + l.CreatedAt.ToLocalTime().ToString(_dateFormatInfo) + ")";
                nodeTal.Nodes.Add(name.ToLowerInvariant(), name).Tag = l;
            }

            List<Boundary> LBoundary = field.Boundaries?.Where(x => !x.Name.Contains("(Boundary part)")).ToList();
            if (LBoundary?.Count > 0)
            {
                string name;
                // Example: boundaries "A.zip" and "A.zip" form one group, so the label is the flag
                // name plus "A"; names "A" and "B" form two groups, so only the flag name is
                // shown.
                if (LBoundary.GroupBy(x => x.Name).Count() > 1)
                    name = "(" + Models.TRIMBLE.NomeAmigavel("Flag") + ")";
                else
                    name = "(" + Models.TRIMBLE.NomeAmigavel("Flag") + ") " + LBoundary[0].Name.Replace(".zip", "");

                TreeNode nodeTalX = nodeTal.Nodes.Add(name.ToLowerInvariant(), name);
                // Each non-part boundary becomes a Flag holding just its Name and Id, and the list
                // becomes the node's Tag for extraction.
                List<Flag> LZones = new List<Flag>();
                foreach (var b in LBoundary)
                {
                    LZones.Add(new Flag() { Name = b.Name, Id = b.Id });
                }
                nodeTalX.Tag = LZones;
            }
        }

        private void FieldNodeExpandTAP(TreeViewCancelEventArgs e)
        {
            try
            {
                // Same placeholder check as the Trimble Ag expansion, so each TAP field is filled
                // once.
                if (e.Node.Level != 2) return;
                if (e.Node.Nodes[0].Text != _charTemp) return;
                GetTAPFieldContents();
                Field field = (Field)e.Node.Tag;
                e.Node.Nodes.Clear();

                Cursor = Cursors.WaitCursor;
                lbStatus.Text = I18n.TXT("@Adapt_lbStatus_Analisar") + ": " + e.Node.FullPath + "...";

                PopulateTAPFieldContents(field, e.Node);
            }
            catch (Exception ex)
            {
                lbStatus.Text = ex.Message;
                Cursor = Cursors.Default;
                return;
            }
            lbStatus.Text = "";
            Cursor = Cursors.Default;
        }


        /// <summary>
        /// Works like ReadTrimbleAgItems but also passes the field node's Tag (the Field) to
        /// ExtraiDados. The local _tap hides the form's field of that name and is cast from
        /// _impInstance.
        /// </summary>
        private void ReadTAPItems(List<Featureset> LFS)
        {
            TAP _tap = (TAP)_impInstance;
            if (_convert2shp) _tap.EPSG_OUT = 4326;
            else _tap.EPSG_OUT = EPSG_PROJ;
            foreach (TreeNode Org in tree.Nodes)
            {
                foreach (TreeNode Farm in Org.Nodes)
                {
                    foreach (TreeNode Field in Farm.Nodes)
                    {
                        foreach (TreeNode nodeItem in Field.Nodes)
                        {
                            if (nodeItem.Checked)
                            {
                                object xItem = nodeItem.Tag;
                                lbStatus.Text = I18n.TXT("@Adapt_lbStatus_Extrair") + ": " + nodeItem.Text + "...";
                                statusStrip.Update();
                                tree.Invoke(new Action(() =>
                                {
                                    nodeItem.ForeColor = Color.Green;
                                    tree.Update();
                                }));

                                (Boolean OK, Featureset LR) = _tap.ExtraiDados(xItem, nodeItem.Text, Org.Text, Farm.Text, Field.Text , Field.Tag);
                                if (OK && LR.Features.Count > 0)
                                {
                                    AttributeExtensions.AddMissingFields(LR.Features);  //avoid missing fields 
                                    tree.Invoke(new Action(() =>
                                    {
                                        nodeItem.Checked = false;
                                        nodeItem.ForeColor = Color.Blue;
                                        tree.Update();
                                    }));
                                    LFS.Add(LR);
                                    // In conversion mode, point results are not written as
                                    // shapefiles unless the user also checked shapefile
                                    // generation.
                                    if (ckbGenerateSHP.Checked || (_convert2shp && LR.GeometryType != GeometryType.Point)) Convert2Shapefile(LR, nodeItem.Text, Org.Text, Farm.Text, Field.Text);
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
                                    continue;
                                }
                            }
                        }
                    }
                }
            }
            return;
        }
        #endregion



        #region CN1 - CNH
        /// <summary>
        /// If the folder cannot be opened as a card, only the status changes and the tree and
        /// _impInstance stay as they were.
        /// </summary>
        private void PopulateCN1(string selectedFolder)
        {
            Models.CNH cnh = new Models.CNH(selectedFolder,EPSG_PROJ);
            if (cnh.InstanciaCartao())
            {
                cnh.AnalisaCartao();
                // Builds the tree from the two lists gathered by AnalisaCartao.
                PreencheNodes(cnh.LCFTG, cnh.LCFTT);
                if (tree.Nodes.Count > 0)
                {
                    // _impInstance switches to the card only when the tree has nodes, so an empty
                    // card leaves the previous source in place.
                    _impInstance = cnh;
                    tree.ExpandAll();
                    tree.Nodes[0].EnsureVisible();
                }
                else
                {
                    // The same text goes to the status bar and to a message box, so the user sees
                    // why no tree appeared.
                    string txt = I18n.TXT("@CONVERTER_MSG_CVT2");
                    lbStatus.Text = txt;
                    statusStrip.Update();
                    MessageBox.Show(txt);
                }
            }
            else
            {
                lbStatus.Text = I18n.TXT("@InvalidFolder");
                statusStrip.Update();
            }
        }


        /// <summary>
        /// Follows the same check, extract and colour steps as the other Read methods, but takes
        /// names from the item objects instead of the node texts.
        /// </summary>
        private void ReadCN1(List<Featureset> LFS)
        {
            Models.CNH cnh = (Models.CNH)_impInstance;
            if (_convert2shp) cnh.EPSG_OUT = 4326;
            else cnh.EPSG_OUT = EPSG_PROJ;

            // These settings are static on CNH, so they are copied before the loop and apply to
            // every extraction in this run.
            Models.CNH.WORKSTATUS = ckbWorkStatus.Checked;
            Models.CNH.ckbAtts = ckbAtts.Checked;
            Models.CNH._percent = _percent;
            Models.CNH._fator = _fator;

            foreach (TreeNode nodeOrg in tree.Nodes)
            {
                foreach (TreeNode nodeFarm in nodeOrg.Nodes)
                {
                    foreach (TreeNode nodeField in nodeFarm.Nodes)
                    {
                        foreach (TreeNode nodeItem in nodeField.Nodes)
                        {
                            if (nodeItem.Checked)
                            {
                                // Every checked item's Tag must be a CN1_OBJ, because the cast
                                // fails for any other type.
                                Models.CNH.CN1_OBJ xItem = (Models.CNH.CN1_OBJ)nodeItem.Tag;
                                lbStatus.Text = I18n.TXT("@Adapt_lbStatus_Extrair") + ": " + xItem.TALHAO_NOME + " - " + nodeItem.Text + "...";
                                statusStrip.Update();
                                tree.Invoke(new Action(() =>
                                {
                                    nodeItem.ForeColor = Color.Green;
                                    tree.Update();
                                }));

                                (Boolean OK, Featureset LR) = cnh.ExtraiDados(xItem, nodeItem.Text);
                                if (OK && LR.Features.Count > 0)
                                {
                                    AttributeExtensions.AddMissingFields(LR.Features);  //avoid missing fields 
                                    tree.Invoke(new Action(() =>
                                    {
                                        nodeItem.Checked = false;
                                        nodeItem.ForeColor = Color.Blue;
                                        tree.Update();
                                    }));
                                    LFS.Add(LR);
                                    // The client, farm and field names for the shapefile come from
                                    // the item's own fields, not from the parent node texts.
                                    if (ckbGenerateSHP.Checked || _convert2shp) Convert2Shapefile(LR, nodeItem.Text, xItem.CLIENTE_NOME, xItem.FAZENDA_NOME, xItem.TALHAO_NOME);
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
                                    continue;
                                }
                            }
                        }
                    }
                }
            }
            return;
        }
        #endregion
    }
}
