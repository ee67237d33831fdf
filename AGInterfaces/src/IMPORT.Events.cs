/*
 * Event handlers for the import dialog, all working on state shared across the partial class.
 * Choosing a brand or folder calls PopulateContents, which clears the tree and _impInstance and
 * then, based on the brand and on the folder's name, calls a routine that lists files or builds a
 * reader. Expanding a node hands off to the loader that matches the type of _impInstance. OK reads
 * the checked items through the reader for that brand and instance, may add coverage or line
 * featuresets and fill point Z values, and returns a result only when _CS_CHECKED is set. Convert
 * runs the same OK path with _convert2shp set, so nothing is returned and the dialog stays open.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using AGInterfaces.Models;
using Teltano.Utils;
using Teltano.IO;
using AGK_Translation_Loader;
using Teltano.GeoAPI;

namespace AGInterfaces
{
    public partial class IMPORT:Form
    {
		/// <summary>
		/// Starts from an empty tree, a null _impInstance and a disabled Convert button; a branch
		/// that loads nothing leaves them that way, and btnOK_Click treats a null instance as file
		/// input for several brands.
		/// </summary>
		void PopulateContents(String selectedFolder)
		{
			Cursor = Cursors.WaitCursor;
			lbStatus.Text = $"{I18n.TXT("@Adapt_lbStatus_Analisar")}...";
			statusStrip.Refresh();
			btnConvert.Enabled = false;
			_impInstance = null;
			tree.Nodes.Clear();
			switch (_selectedBrand)
			{
				case Brands.Name.CNH:

					// A path containing "TASKDATA" is read as ISOXML and one ending in ".cn1" as
					// CN1; any other CNH path loads nothing.
					if (selectedFolder.Contains("TASKDATA"))
					{
						PopulateISOXML(selectedFolder);
						btnConvert.Enabled = true;
					}
					else if (selectedFolder.EndsWith(".cn1", StringComparison.InvariantCultureIgnoreCase))
					{
						PopulateCN1(selectedFolder);
						btnConvert.Enabled = true;
					}

					break;
				case Brands.Name.AGCO:

					// AGCO task data disables the subfolder option and enables work status; any
					// other folder is listed as shapefiles with the reverse settings.
					if (selectedFolder.Contains("TASKDATA"))
					{
						ckbSubfolders.Enabled = false;
						ckbWorkStatus.Enabled = true;
						PopulateISOXML(selectedFolder);
						btnConvert.Enabled = true;
					}
					else
					{
						ckbSubfolders.Enabled = true;
						ckbWorkStatus.Enabled = false;
						PopulateFilesOnTreeView(selectedFolder, "*.shp", "SHAPEFILES");
					}
					break;

				case Brands.Name.JOHN_DEERE:

					// A folder ending in "Gen4" is listed as GeoJSON files; any other folder is
					// checked as an ADAPT folder.
					if (selectedFolder.EndsWith("Gen4", StringComparison.InvariantCultureIgnoreCase))
					{
						ckbSubfolders.Enabled = true;
						ckbWorkStatus.Enabled = false;
						PopulateFilesOnTreeView(selectedFolder, "*.gjson", "*.gjson");
						btnConvert.Enabled = true;
					}
					else
					{
						var adapt = new ADAPT(selectedFolder, EPSG_PROJ);
						if (adapt.IsJDFolder(selectedFolder))
						{
							adapt.CarregaPlugins();
							ADAPT.PluginFormat gs = adapt._tipoGS;
							tree.Enabled = true;
							// Only these three plugin formats use profiles; every other format is
							// imported with index 0.
							if (gs == ADAPT.PluginFormat.GS3_2630 | gs == ADAPT.PluginFormat.GS2_1800 | gs == ADAPT.PluginFormat.GS2_CommandCenter)
							{
								cbPerfil.Enabled = ckbPerfil.Checked;
								adapt.LePerfis();
								// When the remembered profile is not in this folder, the list is
								// refilled; with exactly one profile it is selected and break
								// leaves the whole switch, so nothing is imported in this call.
								if (ckbPerfil.Checked && !adapt.lPerfis.Contains(cbPerfil.Text))
								{
									cbPerfil.Items.Clear();
									cbPerfil.Text = "";
									for (var p = 0; p <= adapt.lPerfis.Count - 1; p++)
									{
										cbPerfil.Items.Add(adapt.lPerfis[p]);
									}

									if (adapt.lPerfis.Count == 1)
									{
										cbPerfil.SelectedIndex = 0;
										break;
									}
								}

								if (ckbPerfil.Checked)
								{
									// With the profile option on, only the selected profile is
									// imported, and nothing is imported when none is selected.
									if (cbPerfil.SelectedIndex != -1)
									{
										cbPerfil.Update();
										lbStatus.Text = $"{I18n.TXT("@Adapt_lbStatus_Analisar")}: {adapt.lPerfis[cbPerfil.SelectedIndex]}...";
										statusStrip.Update();
										adapt.ImportStream(cbPerfil.SelectedIndex);
									}
								}
								else
								{
									// With the profile option off, every profile is imported into
									// the same reader, so all of their contents end up in one
									// tree.
									for (var p = 0; p <= adapt.lPerfis.Count - 1; p++)
									{
										lbStatus.Text = $"{I18n.TXT("@Adapt_lbStatus_Analisar")}: {adapt.lPerfis[p]}...";
										statusStrip.Update();
										adapt.ImportStream(p);
									}

									cbPerfil.Enabled = false;
								}
							}
							else
							{
								cbPerfil.Enabled = false;
								lbStatus.Text = $"{I18n.TXT("@Adapt_lbStatus_Analisar")}...";
								statusStrip.Update();
								adapt.ImportStream(0);
							}

							if (adapt._CardContents.Count > 0)
							{
								PreencheNodes(adapt._CardContents);
								LimpaNodesVazios(tree);
								tree.Nodes[0].EnsureVisible();
								AddTempNode();
								_impInstance = adapt;
								btnConvert.Enabled = true;
							}
						}
						else
						{
							lbStatus.Text = I18n.TXT("@InvalidFolder");
							statusStrip.Update();
						}
					}

					break;
				case Brands.Name.JD_OPSCENTER:
					// The shapefiles reached this way are listed from Utils._DataFolder, not from
					// the folder the user picked.
					OPC.OpenEXE("R");
					var shpFiles = OPC.GetImportedSHPs();
					if (shpFiles.Count > 0)
					{
						selectedFolder = Utils._DataFolder;
						MapDriveIfNeeded(selectedFolder);
						PopulateFilesOnTreeView(selectedFolder, shpFiles);
					}

					break;
				case Brands.Name.PRECISION_PLANTING:
					var files2020 = new string[0];
					var filesDat = new string[0];
					// An empty path leaves both arrays empty and falls through to the shapefile
					// listing; .2020 files take precedence over .dat files.
					if (!string.IsNullOrEmpty(selectedFolder))
					{
						files2020 = Directory.GetFiles(selectedFolder, "*.2020", SearchOption.AllDirectories);
						filesDat = Directory.GetFiles(selectedFolder, "*.dat", SearchOption.AllDirectories);
					}

					if (files2020.Length > 0)
					{
						ckbSubfolders.Enabled = false;
						ckbWorkStatus.Enabled = true;
						PopulatePP(selectedFolder);
						btnConvert.Enabled = true;
					}
					
					else if(filesDat.Length > 0)
                    {
						ckbSubfolders.Enabled = false;
						ckbWorkStatus.Enabled = true;
						PopulateFieldView(selectedFolder);
						btnConvert.Enabled = true;
					}
					else
					{
						ckbSubfolders.Enabled = true;
						ckbWorkStatus.Enabled = false;
						PopulateFilesOnTreeView(selectedFolder, "*.shp", "SHAPEFILES");
					}
					break;        
				case Brands.Name.TRIMBLE:
					if (selectedFolder.Contains("AgData"))
					{
						ckbSubfolders.Enabled = false;
						ckbWorkStatus.Enabled = true;
						PopulateAgData(selectedFolder);
						btnConvert.Enabled = true;
					}
					else
					{
						ckbSubfolders.Enabled = true;
						ckbWorkStatus.Enabled = false;

						PopulateFilesOnTreeView(selectedFolder, "*.shp", "SHAPEFILES");
					}
					break;

				case Brands.Name.ISOXML:

					PopulateISOXML(selectedFolder);
					btnConvert.Enabled = true;
					break;

				case Brands.Name.FIELDVIEW:

					ckbWorkStatus.Enabled = true;
					PopulateFieldView(selectedFolder);
					btnConvert.Enabled = true;
					break;

				case Brands.Name.SHP:
					PopulateFilesOnTreeView(selectedFolder, "*.shp", "SHAPEFILES");
					break;

				case Brands.Name.JACTO:
				case Brands.Name.RAVEN:
				case Brands.Name.AGRES:
				case Brands.Name.FJDYNAMICS:
				case Brands.Name.TOPCON:
				case Brands.Name.HEXAGON:
				case Brands.Name.DJI:
				case Brands.Name.PLA:
				case Brands.Name.STARA:
				case Brands.Name.SOLINFTEC:
					PopulateFilesOnTreeView(selectedFolder, "*.shp", "SHAPEFILES");
					break;
				case Brands.Name.VALTRA:
				case Brands.Name.FENDT:
				case Brands.Name.MASSEY:

					if (selectedFolder.Contains("TASKDATA"))
					{
						ckbSubfolders.Enabled = false;
						ckbWorkStatus.Enabled = true;
						PopulateISOXML(selectedFolder);
						btnConvert.Enabled = true;
					}
					else
					{
						ckbSubfolders.Enabled = false;
						ckbWorkStatus.Enabled = false;

						PopulateFendtZip(selectedFolder, "*.zip");
					}

					break;

				case Brands.Name.VERION:
					PopulateFilesOnTreeView(selectedFolder, "WorkReg.txt", I18n.TXT("@WORKS"));
					btnConvert.Enabled = true;
					break;
				case Brands.Name.GEOJSON:
					PopulateFilesOnTreeView(selectedFolder, "*.gjson", "GEOJSON");
					break;
				case Brands.Name.TOPCON_TAP_API:
					ConnectTAP();
					// Convert is enabled whenever a client connection exists, even if no clients
					// were returned.
					if (TAP._apiClient != null)      
                    {
						GetTAPCFT();
						if (_tap._LClients?.Count > 0)
						{
							PopulateTAPCFTs();
						}
						btnConvert.Enabled = true;
					}
					break;
				case Brands.Name.TRIMBLE_AG:
					ConnectTrimbleAg();
					break;

            }
            // The status is cleared only when something was loaded, so messages such as an invalid
            // folder stay visible.
            Cursor = Cursors.Default;
            if (tree.Nodes.Count > 0)
            {
                tree.Nodes[0].EnsureVisible();
                lbStatus.Text = "";
            }
        }

		/// <summary>
		/// Lazy loading of a node's children happens only for these three reader types; for any
		/// other instance, or none, the node expands with the children it already has.
		/// </summary>
		private void tree_BeforeExpand(object sender, TreeViewCancelEventArgs e)
		{
			if (_impInstance is ADAPT)
			{
				 FieldNodeExpandAdapt(e);				
			}
			else if(_impInstance is TRIMBLE_AG)
            {
				FieldNodeExpandTrimbleAg(e);
			}
			else if(_impInstance is TAP)
            {
				FieldNodeExpandTAP(e);
			}
		}

		private void treeBrands_AfterSelect(object sender,TreeViewEventArgs e)
		{
			// Selections made in code arrive as Unknown and are ignored, so only a real user
			// choice reloads the contents.
			if (e.Action == TreeViewAction.Unknown)
			{
				return;
			}
		
			treeBrands.SelectedImageIndex = e.Node.ImageIndex;
			// The node's Name must match a Brands.Name member exactly, or Enum.Parse throws.
			Object o = Enum.Parse(typeof(Brands.Name), e.Node.Name);
			_selectedBrand = (Brands.Name)o;
			_currentOrgSelected = -2;
			LiberaControles();
			PopulateContents( _mappedFolder);
			if (tree.Nodes.Count == 0)
			{
				LiberaControles();
			}
		
		}
		void btnExpand_Click(object sender, EventArgs e)
		{
			ExpandCollapsePanel();
			LiberaControles();
		}
		/// <summary>
		/// The form is widened before the panel is shown and the panel is hidden before the form is
		/// narrowed.
		/// </summary>
		private void ExpandCollapsePanel()
		{
			if (splitContainer1.Panel2Collapsed)
			{
				ResizeForm(true);
				splitContainer1.Panel2Collapsed = false;
				btnExpand.Text = "<<";
			}
			else
			{
				splitContainer1.Panel2Collapsed = true;
				ResizeForm(false);
				btnExpand.Text = ">>";
			}
		}
		/// <summary>
		/// Does nothing when the panel is already in the requested state.
		/// </summary>
		private void ExpandCollapsePanel(Boolean Expand)
		{
			if (Expand)
			{
				if (splitContainer1.Panel2Collapsed)
				{
					ResizeForm(true);
					splitContainer1.Panel2Collapsed = false;
					btnExpand.Text = "<";
				}
			}
			else
			{
				if (!splitContainer1.Panel2Collapsed)
				{
					splitContainer1.Panel2Collapsed = true;
					ResizeForm(false);
					btnExpand.Text = ">";
				}
			}
		}
		void tree_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
		{
			// A click on the label text toggles the check box as well, not only a click on the box
			// itself.
			if(tree.HitTest(e.X, e.Y).Location == TreeViewHitTestLocations.Label)
            {
				e.Node.Checked = !e.Node.Checked;
			}
		}
		void tree_AfterCheck(object sender,TreeViewEventArgs e)
		{

			// Only checks made with the mouse spread to child nodes; the child checks set below do
			// not spread again.
			if (e.Action == TreeViewAction.ByMouse)
			{
				switch (e.Node.Level)
				{
					// Only expanded branches are affected; a collapsed level-1 node is checked
					// only when it is a .shp or .gjson file entry.
					case 0:
						if (e.Node.IsExpanded)
						{
							foreach (TreeNode n in e.Node.Nodes)
							{
								if (n.IsExpanded)
								{
									n.Checked = e.Node.Checked;
									foreach (TreeNode c in n.Nodes)
									{
										if (c.IsExpanded)
										{
											c.Checked = e.Node.Checked;
											foreach (TreeNode vr in c.Nodes)
											{
												vr.Checked = e.Node.Checked;
											}
										}
									}
								}
								else
								{
									if (n.Text.EndsWith(".shp")|| n.Text.EndsWith(".gjson"))
									{
										n.Checked = e.Node.Checked;
									}
								}
							}
						}
						break;
					// Each expanded child is checked together with all of its own children;
					// collapsed children are left unchanged.
					case 1:
						if (e.Node.IsExpanded)
						{
							foreach (TreeNode n in e.Node.Nodes)
							{
								if (n.IsExpanded)
								{
									n.Checked = e.Node.Checked;
									foreach (TreeNode c in n.Nodes)
									{
										c.Checked = e.Node.Checked;
									}
								}
							}
						}
						break;
					case 2:
						if (e.Node.IsExpanded)
						{
							foreach (TreeNode n in e.Node.Nodes)
							{
								n.Checked = e.Node.Checked;
							}
						}
						break;
				}
			}
		}
		
		/// <summary>
		/// Removes first the level-1 nodes that have no children, then the roots left without any;
		/// for example, a client whose only farm has no fields disappears completely. Nodes are
		/// gathered first and removed afterwards, so a collection is never changed while it is
		/// being enumerated.
		/// </summary>
		void LimpaNodesVazios(TreeView tree)
		{
			List<TreeNode> lTemp = new List<TreeNode>();
			foreach (TreeNode n in tree.Nodes)
			{
				foreach (TreeNode c in n.Nodes)
				{
					if (c.Nodes.Count == 0)
					{
						lTemp.Add(c);
					}
				}
			}
			foreach (TreeNode n in lTemp)
			{
				n.Remove();
			}
			lTemp = new List<TreeNode>();
			foreach (TreeNode n in tree.Nodes)
			{
				if (n.Nodes.Count == 0)
				{
					lTemp.Add(n);
				}
			}
			foreach (TreeNode n in lTemp)
			{
				n.Remove();
			}
		}
		/// <summary>
		/// Gives each childless level-2 node a _charTemp placeholder so that it shows an expand
		/// sign; FieldNodeExpandAdapt recognises the placeholder and swaps it for the real layers
		/// on the first expand.
		/// </summary>
		void AddTempNode()
		{
			foreach (TreeNode n in tree.Nodes)
			{
				foreach (TreeNode c in n.Nodes)
				{
					foreach (TreeNode vr in c.Nodes)
					{
						if (vr.Nodes.Count == 0)
						{
							vr.Nodes.Add(_charTemp);
						}
					}
				}
			}
		}

		void IMPORT_FormClosing(object sender,FormClosingEventArgs e)
		{
			ExpandCollapsePanel(false);
			try
			{
				// Any error here is ignored, for example when no drive is currently mapped.
				Teltano.IO.Subst.UnmapDrive(letra);
			}
			catch
			{
			}

			_impInstance = null;
			System.GC.Collect();

		}
		void btnFolder_Click(object sender, EventArgs e)
		{
			String lastText = lbStatus.Text;
			LiberaControles();
			btnFolder.Enabled = false;
			FolderPicker f = new FolderPicker();
			f.Title = lbStatus.Text;
			f.InputPath = Utils.CheckLastUsedFolder(_lastFolder);
			// On cancel the earlier status text is restored and nothing is reloaded.
			if (f.ShowDialog(IntPtr.Zero, false) != true)
			{
				btnFolder.Enabled = true;lbStatus.Text = lastText;
				return;
			}
			else
			{
				btnFolder.Enabled = true;
				IMPORT imp = this;
				TextBox tb = txtFolder;
				String s = f.ResultPath;
				_lastFolder=s;
				tb.Text = s;
				imp._selectedFolder = s;
				// The folder is mapped before it is populated, because PopulateContents reads
				// _mappedFolder and not the chosen path.
				MapDriveIfNeeded(_selectedFolder);
				PopulateContents( _mappedFolder);
			}
		}
		private void MapDriveIfNeeded(String folder)
		{
			// Paths longer than 120 characters are reached through a substituted drive. For
			// example, a long path ending in "\Field1" has its parent mapped to a free letter such
			// as Z, which gives "Z:\Field1". Any previous mapping is removed first.
			if (folder.Length > 120)
			{
				try
				{
					Teltano.IO.Subst.UnmapDrive(letra);
				}
				catch
				{
				}
				String initPath = _mappedFolder;
				String endPath = "";
				System.IO.DirectoryInfo di = new System.IO.DirectoryInfo(folder);

				initPath = di.Parent.FullName;
				endPath = di.Name;				
				letra = Teltano.IO.Subst.GetAvailable();
				Teltano.IO.Subst.MapDrive(letra, initPath);
				_mappedFolder = letra.ToString() + ":\\" + endPath;
			}
			else
			{
				_mappedFolder = folder;
			}
		}

		void btnCancel_Click(object sender, EventArgs e)
		{

			_importRet = new IMPORT_RET
			{
				RETURN = 0
			};


		}

		protected override Boolean ProcessDialogKey(Keys keyData)
		{
			// Escape pressed without modifiers cancels with RETURN 0 and closes the form; all
			// other keys go to the default handling.
			if (Control.ModifierKeys == Keys.None)
			{
				if (keyData == Keys.Escape)
				{
					_importRet = new IMPORT_RET
					{
						RETURN = 0
					};
					DialogResult = DialogResult.Cancel;
					Close();
				}
			}

			return base.ProcessDialogKey(keyData);
		}

		void btnConvert_Click(object sender, EventArgs e)
		{
			// With _convert2shp set, btnOK_Click neither sets DialogResult nor fills _importRet,
			// so the dialog stays open after converting; both flags are reset afterwards so that a
			// later OK click imports normally.
			_convert2shp = true;
			_convertSucess = false;
			btnOK_Click(sender, e);
			if (_convertSucess)
				if (MessageBox.Show(I18n.TXT("@Adapt_lbStatus_Convertidos"), I18n.TXT("@Adapt_SUCESSO"), MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
				{
					TeltanoIO.OpenFileOrFolder(Utils._DataFolder);
				}
			_convert2shp = false;
			_convertSucess = false;
		}

		void btnOK_Click(object sender, EventArgs e)
		{
			// State from a previous run is reset before reading, because the readers and the
			// checks below depend on it.
			_LATTs = new List<List<String>>();
			_CS_ALLOWED = false;
			_CS_CHECKED = false;
			_anyEmpty = false;
			// An item such as "4326;WGS 84" yields the number before the first semicolon, and no
			// selection falls back to 4326.
			EPSG_ORI = Convert.ToInt32(cbCoords.SelectedItem?.ToString().Split(';')[0] ?? "4326");
			List<Teltano.GeoAPI.Featureset> lFeaturesets = new List<Teltano.GeoAPI.Featureset>();
			Cursor = Cursors.WaitCursor;
			switch (_selectedBrand)
			{
				case Brands.Name.CNH:
					if (_impInstance is CNH)
					{
						ReadCN1(lFeaturesets);
					}
					else if (_impInstance is ADAPT)
					{ 
						ReadAdapt(lFeaturesets);
					}
					break;
				case Brands.Name.AGCO:

					// A null instance means PopulateContents only listed files, so the files are
					// read directly.
					if (_impInstance == null)
					{
						ReadSHP(lFeaturesets);
					}
					else if (_impInstance is ADAPT)
					{
						ReadAdapt(lFeaturesets);
					}

					break;
				case Brands.Name.JOHN_DEERE:

					if (_impInstance == null)
					{
						ReadGeoJson(lFeaturesets);
					}
					else if (_impInstance is ADAPT)
					{
						ReadAdapt(lFeaturesets);
					}
					break;
				case Brands.Name.JD_OPSCENTER:
				case Brands.Name.AGRES:
				case Brands.Name.FJDYNAMICS:
				case Brands.Name.TOPCON:
				case Brands.Name.DJI:
				case Brands.Name.HEXAGON:
				case Brands.Name.PLA:
				case Brands.Name.SOLINFTEC:
				case Brands.Name.RAVEN:
				case Brands.Name.SHP:
					ReadSHP(lFeaturesets);
					break;
				case Brands.Name.PRECISION_PLANTING:

					if (_impInstance == null)
					{
						ReadSHP(lFeaturesets);
					}
					else if (_impInstance is ADAPT)
					{
						ReadAdapt(lFeaturesets);
					}

					break;
				case Brands.Name.TRIMBLE:

					if (_impInstance == null)
					{
						ReadSHP(lFeaturesets, true);
					}
					else if (_impInstance is Models.TRIMBLE)
					{
						ReadAgData(lFeaturesets);
					}

					break;
				case Brands.Name.ISOXML:

					ReadAdapt(lFeaturesets);
					break;

				case Brands.Name.FIELDVIEW:

					ReadAdapt(lFeaturesets);
					break;

				case Brands.Name.JACTO:
				case Brands.Name.STARA:
					ReadSHP(lFeaturesets,true);
					break;
				case Brands.Name.VALTRA:
				case Brands.Name.FENDT:
				case Brands.Name.MASSEY:
					if (_impInstance is ADAPT)
					{
						ReadAdapt(lFeaturesets);
					}
					else
					{
						ReadSHP(lFeaturesets);
					}
					break;
				case Brands.Name.VERION:
					ReadVERION(lFeaturesets);
					break;
				case Brands.Name.GEOJSON:
					ReadGeoJson(lFeaturesets);
					break;
				case Brands.Name.TOPCON_TAP_API:
					ReadTAPItems(lFeaturesets);
					break;
				case Brands.Name.TRIMBLE_AG:
					ReadTrimbleAgItems(lFeaturesets);
					break;
            }

			Cursor = Cursors.Default;
			lbStatus.Text = "";
			List<Featureset> addFeaturesets = new List<Featureset>();
			// The extra coverage and line sets go into a separate list and are appended after the
			// loop, because adding to lFeaturesets while enumerating it would throw.
			foreach (Teltano.GeoAPI.Featureset fs in lFeaturesets)
			{
				if (fs.GeometryType == Teltano.GeoAPI.GeometryType.Point)
				{
					Teltano.GeoAPI.Featureset coverageFS = null;
					if (ckbCoverages.Checked)
					{
						coverageFS = fs.Points2Coverage(_coverageWidth, _distLiga);						
					}
					if (coverageFS != null)
					{
						if (coverageFS.Features.Count > 0)
						{
							addFeaturesets.Add(coverageFS);
						}
					}

					Featureset lineFS = null;
					if (ckbLinesSHP.Checked)
					{
						lineFS = fs.Points2Line(_distLiga);						
					}
					if (lineFS != null)
					{
						if (lineFS.Features.Count > 0)
						{
							addFeaturesets.Add(lineFS);
						}
					}

					// The first attribute whose name contains "elev", "alt" or "height" is taken
					// as elevation; for example, attributes Speed and Altitude give index 1.
					List<string> pAttributes = AttributeExtensions.GetAttributesNames(fs.Features[0]);
					int zIndex = -1;
					var zNames = new List<string>() { "elev", "alt", "height" };
					for (int i = 0; i < pAttributes.Count; i++)
					{
						if (pAttributes[i].ContainsAny(zNames, StringComparison.InvariantCultureIgnoreCase))
						{
							zIndex = i;
							break;
						}
					}
					
					if(zIndex >= 0)
                    {
						foreach (Point item in fs.Features)
						{
							// Only points with no Z, or a Z of 0, take the attribute value; a
							// failed cast is swallowed and leaves that point unchanged.
							if (!item.point.Z.HasValue || item.point.Z.Value == 0)
							{
								try
								{										
									item.point.Z = (double) item.Attributes[zIndex].Value;										
									// An XYM set becomes XYZ as soon as one positive Z has been
									// filled in.
									if(fs.CoordinateType == Featureset.Coordinate_Type.XYM)
									{
										if (item.point.Z.Value > 0)
										{
											fs.CoordinateType = Teltano.GeoAPI.Featureset.Coordinate_Type.XYZ;
										}
									}
                                }
								catch
								{
									//	Do nothing
								}
							}

						}
					}
					

				}
					
			}
			if(addFeaturesets.Count > 0)
            {
				lFeaturesets.AddRange(addFeaturesets);
            }
			if (_anyEmpty)
			{
				MessageBox.Show(I18n.TXT("@Adapt_lbStatus_Vazio"));
			}
			// _CS_CHECKED is not set in this method, so the result depends on the readers; nothing
			// is returned when no featureset was read or when converting.
			if (_CS_CHECKED)
			{
				if (lFeaturesets.Count > 0)
				{
					if (!_convert2shp)
					{
						DialogResult = DialogResult.OK;
						_importRet = new IMPORT_RET
						{
							Featuresets = lFeaturesets,
							RETURN = 1
						};
					}						
				}
			}


		}
		private void trackBar_ValueChanged(object sender, EventArgs e)
		{
			// The slider value maps to _percent and _fator; for example, 2 gives 80 and 1.25. A
			// value of 10 gives 0 and a division result of infinity instead of an exception.
			int value = trackBar.Value; //0-10
			_percent = (10 - value) * 10;
			_fator = (double)100 / (double)_percent;

		}
		void ckbLinesSHP_CheckedChanged(object sender, EventArgs e)
		{
			// The distance box serves both line building and coverage building, while the width
			// box is used only for coverages.
			if (ckbLinesSHP.Checked | ckbCoverages.Checked)
			{
				txtDistLiga.Enabled = true;
			}
			else
			{
				txtDistLiga.Enabled = false;
			}
			txtCoverageWidth.Enabled = ckbCoverages.Checked;
		}
		void txtCoverageWidth_TextChanged(object sender, EventArgs e)
		{
			if (Regex.IsMatch(txtCoverageWidth.Text, "  ^ [0-9]"))
			{
				txtCoverageWidth.Text = "";
			}
		}
		void txtCoverageWidth_KeyPress(object sender, KeyPressEventArgs e)
		{
			// Only control keys, digits and '.' are accepted, so commas and minus signs cannot be
			// typed.
			if (!(char.IsControl(e.KeyChar) || char.IsDigit(e.KeyChar) || e.KeyChar == '.'))
			{
				e.Handled = true;
			}
		}
		void txtCoverageWidth_Leave(object sender, EventArgs e)
		{
			// Parsing uses the invariant culture to match the '.' key, and text that fails to
			// parse sets the width to 0.
			Double.TryParse(txtCoverageWidth.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out _coverageWidth);
		}
		void txtDistLiga_TextChanged(object sender, EventArgs e)
		{
			if (Regex.IsMatch(txtDistLiga.Text, "  ^ [0-9]"))
			{
				txtDistLiga.Text = "";
			}
		}
		void txtDistLiga_KeyPress(object sender, KeyPressEventArgs e)
		{
			if (!(char.IsControl(e.KeyChar) || char.IsDigit(e.KeyChar) || e.KeyChar == '.'))
			{
				e.Handled = true;
			}
		}
		void txtDistLiga_Leave(object sender, EventArgs e)
		{
			// Text that fails to parse sets the distance to 0.
			Double.TryParse(txtDistLiga.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out _distLiga);
		}

		void SelectNodesbyType(string selected)
		{
			foreach (TreeNode nodeItem0 in tree.Nodes)
			{
				foreach (TreeNode nodeItem1 in nodeItem0.Nodes)
				{
					foreach (TreeNode nodeItem2 in nodeItem1.Nodes)
					{
						foreach (TreeNode nodeItem3 in nodeItem2.Nodes)
						{
							// Matches level-3 labels that start with the type, either bare or in
							// the "(type) name" form used by the tree loaders.
							if (nodeItem3.Text.StartsWith(selected) | nodeItem3.Text.StartsWith("(" + selected))
							{
								tree.Invoke(new Action(() => { nodeItem3.Checked = true; }));
							}
						}
					}
				}
			}
		}
		void cbSelect_SelectedIndexChanged(Object sender, EventArgs e)
		{
			if (cbSelect.SelectedIndex != -1)
			{
				SelectNodesbyType(cbSelect.SelectedItem.ToString());
				// Resetting to -1 lets the same type be chosen again, and the -1 guard above keeps
				// this reset from starting another selection.
				cbSelect.SelectedIndex = -1;
			}
		}

	}
}
