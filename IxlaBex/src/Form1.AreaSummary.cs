/*
 * Ribbon command handlers on the main form for drawing tasks: quick selection of look-alike
 * entities, an area summary table, a QR code image, linking points into polylines with aligned
 * dimensions, extending polylines to a boundary, joining line gaps and a color palette dialog.
 * Each handler checks the login, opens the command with commandInit, does its work inside try,
 * shows any exception in a message box, and calls commandEnd in finally, so the command is closed
 * even after an early return. Where a dialog gathers options, its result is read back from a
 * static return object on AGENGINE after the modal dialog closes. Geometry is passed to AGENGINE
 * as NetTopologySuite coordinate lists, and the results are drawn back into the active layout.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Resources;
using System.Windows.Forms;
using AGE;
using VectorDraw.Actions;
using VectorDraw.Geometry;
using VectorDraw.Professional.Constants;
using VectorDraw.Professional.vdCollections;
using VectorDraw.Professional.vdFigures;
using VectorDraw.Professional.vdObjects;
using VectorDraw.Professional.vdPrimaries;

namespace IxlaBex {
	public partial class Form1 : Form {
	
		#region Códigos Fonte GeoFarm

		/// <summary>
		/// Lets the user pick one point or polyline, then grips each entity of the same kind and
		/// pen color on unlocked, unfrozen, visible layers of the active layout; polylines must
		/// also share the same Flag.
		/// </summary>
		private void QuickSelect_Click(object sender, EventArgs e)
		{
			if (!verifyLogin(true)) return;     // encriptação do solftware
			buttonHelpLink("GOQUI");           // efeito de uso Help

			commandInit("GOQUI", true, true, false, true, sender); // false -> libera comandos enquanto "faz a função"
			
				try
				{
					doc.Prompt(AGK_Translation_Loader.I18n.TXT("@GOFARM_string49"));
					doc.ToolTipText = AGK_Translation_Loader.I18n.TXT("@GOFARM_string49");
					StatusCode s;
					vdFigure vf;
					VectorDraw.Geometry.gPoint p;
					// getUserEntity fills both the picked figure and the pick point; any status
					// other than Success, or a missing figure or point, ends the command through
					// the finally block.
					s = doc.ActionUtility.getUserEntity(out vf, out p);
					doc.Prompt(AGK_Translation_Loader.I18n.TXT("@GOFARM_string23"));
					doc.ToolTipText = "";

					if (s != StatusCode.Success || vf == null || p == null)
						return;
					// Deleted entities are left out, so they are never gripped.
					Array arr = doc.ActiveLayOut.Entities.GetNotDeletedItems();
					VectorDraw.Professional.vdCollections.vdSelection fc = new vdSelection();
					for (int i = 0; i < arr.Length; i++)
					{
						// The match compares full runtime type names, so only exact vdPoint or
						// vdPolyline instances qualify, and the picked entity and the candidate
						// must be the same one of the two.
						if (vf.GetType().ToString() == "VectorDraw.Professional.vdFigures.vdPoint" 
							&& arr.GetValue(i).GetType().ToString() == "VectorDraw.Professional.vdFigures.vdPoint")
						{
							vdPoint po1 = vf as vdPoint;
							vdPoint po2 = arr.GetValue(i) as vdPoint;

							// A layer counts as hidden here when it is locked, frozen or switched
							// off; such candidates are skipped before the color test.
							bool src_layer_hidden = (po2.Layer.Lock || po2.Layer.Frozen || !po2.Layer.On);
							if (src_layer_hidden) continue; // Ignorar objetos em camadas ocultas

							if (po1.PenColor.SystemColor == po2.PenColor.SystemColor)
							{
								po2.ShowGrips = true;
								fc.Add(po2);
							}
						}
                        else if (vf.GetType().ToString() == "VectorDraw.Professional.vdFigures.vdPolyline" 
							&& arr.GetValue(i).GetType().ToString() == "VectorDraw.Professional.vdFigures.vdPolyline")
                        {
							vdPolyline po1 = vf as vdPolyline;
							vdPolyline po2 = arr.GetValue(i) as vdPolyline;

							bool src_layer_hidden = (po2.Layer.Lock || po2.Layer.Frozen || !po2.Layer.On);
							if (src_layer_hidden) continue; // Ignorar objetos em camadas ocultas

							// Flag equality keeps closed and open polylines apart; e.g. picking a
							// closed red polyline skips an open red one.
							if (po1.Flag == po2.Flag && po1.PenColor.SystemColor == po2.PenColor.SystemColor)
							{
								po2.ShowGrips = true;
								fc.Add(po2);
							}
						}
					}
					// Any previous grips are cleared before the new set is shown.
					clearGripset();
					// The picked entity is itself in arr, so on a visible layer it matches itself;
					// a lone match means nothing else was found, and its grips are switched off
					// instead of building a gripset.
					if (fc.Count == 1) { fc[0].ShowGrips = false; }
					else
					{
						// The layout's gripset is looked up by a name built from the layout
						// handle.
						VectorDraw.Professional.vdCollections.vdSelection vg = doc.Selections.FindName("VDGRIPSET_" + doc.ActiveLayOut.Handle.ToStringValue());
						// The grid change handler is attached only while the matches are added,
						// then detached before the grid is pointed at the gripset and refreshed.
						activeVdControl.FrameControl.vdGrid.SelectedObjectChange += VdGrid_SelectedObjectChange;
						vg.AddRange(fc, vdSelection.AddItemCheck.Default);
						vg.ShowGrips(true);
						activeVdControl.FrameControl.vdGrid.SelectedObjectChange -= VdGrid_SelectedObjectChange;
						activeVdControl.FrameControl.vdGrid.SelectedObject = vg;
						activeVdControl.FrameControl.vdGrid.RefreshGrid();
					}

					doc.Redraw(true);
				}
				catch (Exception xxx)
				{
					MessageBox.Show(xxx.ToString(), AGK_Translation_Loader.I18n.TXT("@GOFARM_string69"), MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
				finally
				{
					commandEnd(141, false, false, true, true, sender); // false -> awake
				}
		}


		/// <summary>
		/// Feeds the layer names to the area manager dialog and, when the dialog returns 1, builds
		/// the area summary table with the chosen totals flag and title.
		/// </summary>
		private void aeResumeAreas_Click(object sender, EventArgs e)   // Gerar Resumo de Áreas
		{
			if (!verifyLogin(true)) return;

			commandInit("GORES", true, true, false, true, sender);  // false -> libera comandos enquanto "faz a função"
		
				try
				{
					// The layer names are set on a static member before the dialog is created, so
					// the dialog can list them.
					List<string> LLAYERS = new List<string>();
					for (int i = 0; i < doc.Layers.Count; i++)
						LLAYERS.Add(doc.Layers[i].Name);
					AGAreaManager.AREAS.LLAYERS = LLAYERS;

					AGAreaManager.AREAS dlg = new AGAreaManager.AREAS();
					dlg.ShowDialog();

					// Any return value other than 1 skips the table.
					int RETURN = AGE.AGENGINE._resareasRet.RETURN;
					if (RETURN == 1)
					{
						this.ProcessaAreas(AGE.AGENGINE._resareasRet.TOTAL, AGE.AGENGINE._resareasRet.TITULO);
					}

				}
				catch (Exception x)
				{
					MessageBox.Show(x.ToString(), AGK_Translation_Loader.I18n.TXT("@GOFARM_string69"), MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
				finally
				{
					commandEnd(142, true, true, true, true, sender); // true -> awake
				}
		}
		private void QRCodeGen_Click(object sender, EventArgs e)  // QR code Generator
		{
			if (!verifyLogin(true)) return;      // encriptação do solftware
			buttonHelpLink("GOQRC");            // efeito de uso Help

			commandInit("GOQRC", true, true, false, true, sender); // false -> libera comandos enquanto "faz a função"
			
				try
				{
					this.QRCodeGen();
				}
				catch (Exception x)
				{
					MessageBox.Show(x.ToString(), AGK_Translation_Loader.I18n.TXT("@GOFARM_string69"), MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
				finally
				{
					commandEnd(143, true, true, true, true, sender); // true -> awake
				}

		}

		/// <summary>
		/// Turns the current clipboard text into a QR code image, asks the user for an insertion
		/// point, places the image there and lets the user scale it interactively from that point.
		/// </summary>
		private void QRCodeGen()
		{
			// The generated image is read back from the clipboard, so the earlier text is kept
			// here and put back afterwards unless it was empty.
			string oldtxt = Clipboard.GetText();
			AGE.AGENGINE.AGE_QRCODE(Clipboard.GetText(), "");
			Image img = Clipboard.GetImage();
			if (oldtxt != "") Clipboard.SetText(oldtxt);
			// Without an image on the clipboard nothing is drawn.
			if (img == null) return;

			doc.Prompt(AGK_Translation_Loader.I18n.TXT("@GOFARM_string25"));
			doc.ToolTipText = AGK_Translation_Loader.I18n.TXT("@GOFARM_string25");
			gPoint pt;
			StatusCode s = doc.ActionUtility.getUserPoint(out pt);
			doc.Prompt(AGK_Translation_Loader.I18n.TXT("@GOFARM_string23"));
			doc.ToolTipText = "";
			// Only Cancel stops here; other statuses continue with pt as returned.
			if (s == StatusCode.Cancel) return;

			// The image definition gets a unique name from a new GUID, so repeated QR codes do not
			// collide in doc.Images.
			vdImageDef ima = new vdImageDef(doc, "GOQRC_" + Guid.NewGuid().ToString());
			ima.Image.Image = img;
			doc.Images.AddItem(ima);

			// The image starts at scale 1.0 and rotation 0.0 at the picked point; KeepAspect is
			// switched off before scaling.
			vdImage img2 = new vdImage(doc, ima, pt, 1.0, 0.0);
			img2.KeepAspect = false;
  			VectorDraw.Professional.vdCollections.vdSelection sel2 = new VectorDraw.Professional.vdCollections.vdSelection();
   			sel2.Add(img2);
   			// CmdScale runs on a one-item selection with pt as base point; its result is not used,
   			// and the image is added to the layout only after scaling.
   			bool newval = doc.CommandAction.CmdScale(sel2, pt, null);
 			doc.ActiveLayOut.Entities.AddItem(img2);
			doc.Redraw(true);
		}

		/// <summary>
		/// For each row of the area table, collects closed polylines from the layers to add and the
		/// layers to subtract, gets the net area row from AGE_NET_AREA, and draws all rows as a
		/// two-column table with an optional total row.
		/// </summary>
		public void ProcessaAreas(bool TOTALIZAR, string TITULO)      // fim resumo areas
		{
			List<List<string>> lvalores = new List<List<string>>();
			double soma = 0.0;

			foreach (AGAreaManager.AREAS.ITEMTAB i in AGAreaManager.AREAS.TABAREAS)
			{
				// One coordinate ring per closed polyline found on this row's add layers.
				List<List<NetTopologySuite.Geometries.Coordinate>> ASOMA_COORDS = new List<List<NetTopologySuite.Geometries.Coordinate>>();

				foreach (string layer_name in i.ASOMAR)
				{
					// iterar por camadas
					vdLayer lay = doc.Layers.FindName(layer_name);
					// Layer names not found in the document are skipped.
					if (lay == null)
						continue;

					// Entities are taken through the layer's reference objects, leaving deleted
					// ones out.
					Array elist = lay.GetReferenceObjects().GetNotDeletedItems();
					if (elist == null || elist.Length == 0)
					{
						continue;
					}

					for (int n = 0; n < elist.Length; n++)
					{
						if (elist.GetValue(n).GetType().ToString() == "VectorDraw.Professional.vdFigures.vdPolyline")
						{
							vdPolyline vf = elist.GetValue(n) as vdPolyline;
							// Only polylines whose Flag equals Closed are used; open polylines add
							// nothing to the area.
							if (vf.Flag == VdConstPlineFlag.Closed)
							{
								List<NetTopologySuite.Geometries.Coordinate> COORDS = new List<NetTopologySuite.Geometries.Coordinate>();
								for (int index = 0; index < vf.VertexList.Count; index++)
									COORDS.Add(new NetTopologySuite.Geometries.Coordinate(vf.VertexList[index].x, vf.VertexList[index].y));
								// Distinct drops repeated coordinates, including a closing vertex,
								// and the first vertex is then appended to close the ring; e.g.
								// (0,0),(10,0),(10,10),(0,0) becomes (0,0),(10,0),(10,10) and then
								// (0,0),(10,0),(10,10),(0,0).
								COORDS = COORDS.Distinct().ToList();
								COORDS.Add(new NetTopologySuite.Geometries.Coordinate(vf.VertexList[0].x, vf.VertexList[0].y));
								ASOMA_COORDS.Add(COORDS);
							}
						}
					}
				}


				// Same collection as above, for the layers whose area is subtracted.
				List<List<NetTopologySuite.Geometries.Coordinate>> ASUBT_COORDS = new List<List<NetTopologySuite.Geometries.Coordinate>>();
				foreach (string layer_name in i.ASUBTRAIR)
				{
					// iterar por camadas
					vdLayer lay = doc.Layers.FindName(layer_name);
					if (lay == null)
						continue;
					Array elist = lay.GetReferenceObjects().GetNotDeletedItems();
					for (int n = 0; n < elist.Length; n++)
					{
						if (elist.GetValue(n).GetType().ToString() == "VectorDraw.Professional.vdFigures.vdPolyline")
						{
							vdPolyline vf = elist.GetValue(n) as vdPolyline;
							if (vf.Flag == VdConstPlineFlag.Closed)
							{
								List<NetTopologySuite.Geometries.Coordinate> COORDS = new List<NetTopologySuite.Geometries.Coordinate>();
								for (int index = 0; index < vf.VertexList.Count; index++)
									COORDS.Add(new NetTopologySuite.Geometries.Coordinate(vf.VertexList[index].x, vf.VertexList[index].y));
								COORDS = COORDS.Distinct().ToList();
								COORDS.Add(new NetTopologySuite.Geometries.Coordinate(vf.VertexList[0].x, vf.VertexList[0].y));
								ASUBT_COORDS.Add(COORDS);
							}
						}
					}
				}

				// The returned row is added as is; its element 1 must be numeric text, since it is
				// converted and added to the running sum.
				List<string> resultado = AGE.AGENGINE.AGE_NET_AREA(i.DESCRICAO, ASOMA_COORDS, ASUBT_COORDS);

				lvalores.Add(resultado);
				soma = soma + Convert.ToDouble(resultado[1]);
			}

			// The total row comes after all rows; e.g. 12.5 and 3.257 sum to 15.757 and print as
			// "15.76".
			if (TOTALIZAR)
				lvalores.Add(new List<string>() { "TOTAL", soma.ToString("0.00") });

			// Two columns with widths 120 and 50 hold the description and the area, labelled by
			// the translated headers.
			generateTable(null, TITULO, 170, 10, 3, new List<string>() { AGK_Translation_Loader.I18n.TXT("@GORES_string1"), AGK_Translation_Loader.I18n.TXT("@GORES_string2") }, new List<double>() { 120, 50 }, 0, 10, lvalores, 10, 3, new List<List<string>>(), 0, 0, new List<double>() { }, new List<Color>() { }, true, "GORES");
		}

		/// <summary>
		/// Connects selected points into polylines and/or aligned dimensions, using the ordering
		/// and splitting options from the LIGAPTS dialog.
		/// </summary>
		private void ligp_pontos_Click(object sender, EventArgs e)
		{
			if (!verifyLogin(true)) return;     // encriptação do solftware
			buttonHelpLink("GOLGP");            // efeito de uso Help

			commandInit("GOLGP", true, false, false, true, sender); // false -> libera comandos enquanto "faz a função"
			
				try
				{
					LIGAPTS dlg = new LIGAPTS();
					dlg.ShowDialog();

					int RETURN = AGE.AGENGINE._ligaptsRet.RETURN;
					if (RETURN == 1)
					{
						bool DESLINHA = AGE.AGENGINE._ligaptsRet.DESLINHA;
						bool DESCOTA = AGE.AGENGINE._ligaptsRet.DESCOTA;
						string CRITERIO = AGE.AGENGINE._ligaptsRet.CRITERIO;
						double MAXDIS = AGE.AGENGINE._ligaptsRet.MAXDIS;
						double MINANG = AGE.AGENGINE._ligaptsRet.MINANG;

						// A gripset of at least two entities is used as is; otherwise the grips
						// are cleared and the user selects, with the first character of the
						// translated prompt dropped.
						VectorDraw.Professional.vdCollections.vdSelection sel = doc.GetGripSelection();
						if (sel.Count < 2)
						{
							clearGripset();
							sel = cmdSelection(AGK_Translation_Loader.I18n.TXT("@lgsel_str1").Substring(1), "USER");

						}
						if (sel == null || sel.Count < 1) return;

						List<NetTopologySuite.Geometries.Coordinate> COORDS = new List<NetTopologySuite.Geometries.Coordinate>();
						// Only vdPoint entities contribute coordinates, in selection order; with
						// no points the command ends.
						for (int i = 0; i < sel.Count; i++)
						{
							if (sel[i].GetType().ToString() == "VectorDraw.Professional.vdFigures.vdPoint")
							{
								vdPoint po = sel[i] as vdPoint;
								COORDS.Add(new NetTopologySuite.Geometries.Coordinate(po.InsertionPoint.x, po.InsertionPoint.y));
							}
						}
						if (COORDS.Count == 0) return;
						// Without criterion "P" all points form one sequence in selection order;
						// with "P", AGK_ORDER_POINTS returns the ordered sequences.
						List<List<NetTopologySuite.Geometries.Coordinate>> tv = new List<List<NetTopologySuite.Geometries.Coordinate>>() { COORDS };
						if (CRITERIO == "P")
							tv = AGE.AGENGINE.AGK_ORDER_POINTS(COORDS);
						List<List<NetTopologySuite.Geometries.Coordinate>> TV = new List<List<NetTopologySuite.Geometries.Coordinate>>();
						foreach (List<NetTopologySuite.Geometries.Coordinate> lc in tv)
						{
							// Each sequence is broken into pieces by AGK_SPLIT_SEQUENCE using the
							// maximum distance and minimum angle, and the pieces replace tv.
							List<List<NetTopologySuite.Geometries.Coordinate>> r1 = AGE.AGENGINE.AGK_SPLIT_SEQUENCE(lc, MAXDIS, MINANG);
							TV.AddRange(r1);
						}
						tv = TV;

						// New polylines go to layer "0".
						vdLayer lay = doc.Layers.FindName("0");
						foreach (List<NetTopologySuite.Geometries.Coordinate> LCOORDS in tv)
						{
							int open = 0;
                            // A sequence whose ends lie less than 0.01 apart loses its last point
                            // and is passed with open set to 1; e.g. ends at (0,0) and (0,0.005)
                            // are 0.005 apart, so the repeated end is dropped.
                            if (LCOORDS.First().Distance(LCOORDS.Last()) < 0.01)
                            {
								LCOORDS.RemoveAt(LCOORDS.Count - 1);
								open = 1;
                            }
							if (DESLINHA)
								this.addPolyline(LCOORDS, lay, open, Color.Yellow);
							// Dimensions use the same list, so a removed closing point also
							// removes the closing dimension.
							if (DESCOTA)
								CriaCotasAlinhadas(LCOORDS);
						}

					}

				}
				catch (Exception x)
				{
					MessageBox.Show(x.ToString(), AGK_Translation_Loader.I18n.TXT("@GOFARM_string69"), MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
				finally
				{
					commandEnd(144, true, true, true, true, sender); // aweak, redraw
				}
		}

		/// <summary>
		/// Adds one aligned dimension per pair of consecutive coordinates, so n coordinates give n
		/// - 1 dimensions; e.g. four points give three.
		/// </summary>
		public void CriaCotasAlinhadas(List<NetTopologySuite.Geometries.Coordinate> LCOORDS)
		{
			for (int i = 1; i < LCOORDS.Count; i++)
			{		// cria a cota linear alinhada
				// The segment's end point is also passed as the dimension's location point.
				gPoint pontoAposCota = new gPoint(LCOORDS[i].X, LCOORDS[i].Y);
				gPoints gp = new gPoints(); // gPoints contém pontos para criar uma cota!
				gPoint p1 = new gPoint(LCOORDS[i - 1].X, LCOORDS[i - 1].Y, 0);
				gPoint p2 = new gPoint(LCOORDS[i].X, LCOORDS[i].Y, 0);
				gp.Add(p1);
				gp.Add(p2);
				// The result of CmdDim is not checked.
				bool result = doc.CommandAction.CmdDim(VdConstDimType.Aligned, gp, pontoAposCota, 0); // cria a cota
			}
		}

		/// <summary>
		/// Points the help engine at its index file and shows the help dialog.
		/// </summary>
		private void GOHLP_Click(object sender, EventArgs e)
		{
			if (!verifyLogin(true)) return;     // encriptação do solftware
			buttonHelpLink("GOHLP");            // efeito de uso Help

			commandInit("GOHLP", true, true, false, true, sender); // false -> libera comandos enquanto "faz a função"
			
				try
				{
					AGE.HELP.XMLHELPFILE = "c:\\teltano\\agengine\\config\\helpidx_GF.xml";
					HELP_RET RET = AGE.AGENGINE._helpRet;
					HELP help = new HELP();
					help.ShowDialog();
				}
				catch (Exception x)
				{
					MessageBox.Show(x.ToString(), AGK_Translation_Loader.I18n.TXT("@GOFARM_string69"), MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
				finally
				{
					commandEnd(145, true, true, true, true, sender); // aweak, redraw
				}
		}

		/// <summary>
		/// Lets the user pick a closed boundary polyline, then replaces each selected polyline with
		/// the one AGK_EXTEND_TOCOVER computes against that boundary and the dialog's width.
		/// </summary>
		private void ExtendToCover_Click(object sender, EventArgs e)
		{
			if (!verifyLogin(true)) return;     // encriptação do solftware
			buttonHelpLink("GOCVX");            // efeito de uso Help

			commandInit("GOCVX", true, true, false, true, sender); // false -> libera comandos enquanto "faz a função"
			
				try
				{
					XTENDCVG dlg = new XTENDCVG();
					dlg.ShowDialog();

					int RETURN = AGE.AGENGINE._gocvxRet.RETURN;
					if (RETURN == 1)
					{
						double WIDTH = AGE.AGENGINE._gocvxRet.WIDTH;

						vdFigure vf;
						gPoint p;
						vdPolyline vp = null;

						bool valida = false;
						// Repeats until a closed polyline is picked; Cancel or a missing pick
						// point ends the command, and any other pick is asked for again.
						while (!valida)
						{
							doc.Prompt(AGK_Translation_Loader.I18n.TXT("@GOFARM_string52"));
							doc.ToolTipText = AGK_Translation_Loader.I18n.TXT("@GOFARM_string52");
							StatusCode s = doc.ActionUtility.getUserEntity(out vf, out p);
							doc.Prompt(AGK_Translation_Loader.I18n.TXT("@GOFARM_string23"));
							doc.ToolTipText = "";
							if (s == StatusCode.Cancel || p == null)
								return;
							if (vf != null && vf.GetType().ToString() == "VectorDraw.Professional.vdFigures.vdPolyline")
							{
								vp = vf as vdPolyline;
								if (vp != null && vp.Flag == VdConstPlineFlag.Closed)
									valida = true;
							}
						}

						vdSelection sel = cmdSelection(AGK_Translation_Loader.I18n.TXT("@GOFARM_string3").Substring(1), "USER");
						if (sel == null || sel.Count < 1) return;

						// Boundary vertices are copied as they are, without removing repeated
						// points.
						List<NetTopologySuite.Geometries.Coordinate> COORDS = new List<NetTopologySuite.Geometries.Coordinate>();
						for (int i = 0; i < vp.VertexList.Count; i++)
						{
							COORDS.Add(new NetTopologySuite.Geometries.Coordinate(vp.VertexList[i].x, vp.VertexList[i].y));
						}

						for (int i = 0; i < sel.Count; i++)
						{
							if (sel[i].GetType().ToString() == "VectorDraw.Professional.vdFigures.vdPolyline")
							{
								vdPolyline vp1 = sel[i] as vdPolyline;
								List<NetTopologySuite.Geometries.Coordinate> COORDS1 = new List<NetTopologySuite.Geometries.Coordinate>();
								for (int j=0; j< vp1.VertexList.Count; j++)
									COORDS1.Add(new NetTopologySuite.Geometries.Coordinate(vp1.VertexList[j].x, vp1.VertexList[j].y));
								// An empty result leaves the selected polyline untouched.
								List<NetTopologySuite.Geometries.Coordinate> CV = AGE.AGENGINE.AGK_EXTEND_TOCOVER(COORDS, COORDS1, WIDTH);
								if (CV.Count > 0) {
									// The new polyline takes the old one's layer and pen width,
									// its classification is copied over, and the old one is marked
									// deleted.
									vdPolyline pol = this.addPolyline(CV, vp1.Layer, 0);
									pol.PenWidth = vp1.PenWidth;
									setObjectClassification(vp1, pol, true);
									vp1.Deleted = true;
								}
								
							}
						}
						// The classification is written only when the classification file already
						// exists.
						if (System.IO.File.Exists(AGE.AGENGINE.AGE_CLA_FILENAME))
							AGE.AGENGINE.AGE_WRITE_CLASSIFICATION();
					}
				}
				catch (Exception x)
				{
					MessageBox.Show(x.ToString(), AGK_Translation_Loader.I18n.TXT("@GOFARM_string69"), MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
				finally
				{
					commandEnd(146, true, true, true, true, sender); // aweak, redraw
				}
		}
		/// <summary>
		/// Joins gaps between selected polylines with AGK_JOIN_GAPS, using the endpoint and
		/// crossing options and the tolerances from the XJOIN dialog, and draws the result on layer
		/// "0".
		/// </summary>
		private void JuntaLinhas_Click(object sender, EventArgs e)
		{
			if (!verifyLogin(true)) return;     // encriptação do solftware
			buttonHelpLink("GOJOI");            // efeito de uso Help

			commandInit("GOJOI", true, true, false, true, sender); // false -> libera comandos enquanto "faz a função"
			
				try
				{
					XJOIN dlg = new XJOIN();
					dlg.ShowDialog();

					int RETURN = AGE.AGENGINE._xjoinRet.RETURN;
					if (RETURN == 1)
					{
						vdSelection sel = cmdSelection(AGK_Translation_Loader.I18n.TXT("@GOFARM_string3").Substring(1), "USER");
						if (sel == null || sel.Count < 1) return;

						List<List<NetTopologySuite.Geometries.Coordinate>> LC0 = new List<List<NetTopologySuite.Geometries.Coordinate>>(); 

						for (int i = 0; i < sel.Count; i++)
						{
							// Only exact vdPolyline entities are taken; anything else in the
							// selection stays as it is.
							if (sel[i].GetType().ToString() == "VectorDraw.Professional.vdFigures.vdPolyline")
							{
								vdPolyline vp1 = sel[i] as vdPolyline;
								List<NetTopologySuite.Geometries.Coordinate> COORDS1 = new List<NetTopologySuite.Geometries.Coordinate>();
								for (int j = 0; j < vp1.VertexList.Count; j++)
								{
									gPoint p1 = vp1.VertexList[j];
									COORDS1.Add(new NetTopologySuite.Geometries.Coordinate(p1.x, p1.y));
								}
								// Distinct removes repeated coordinates, so a closing vertex equal
								// to the first one is dropped.
								COORDS1 = COORDS1.Distinct().ToList();
								LC0.Add(COORDS1);
								// Each source polyline is marked deleted as soon as its
								// coordinates are copied; the joined lines drawn below take their
								// place.
								vp1.Deleted = true;
							}

						}

						if (LC0.Count > 0) {
							bool ENDPS = AGE.AGENGINE._xjoinRet.ENDPS; // Endpoint do Ponto mais próximo
							bool CROSS = AGE.AGENGINE._xjoinRet.CROSS; // Cruzar ângulos retos
											
							double E_DIS = AGE.AGENGINE._xjoinRet.E_DIS;
							double E_ANG = AGE.AGENGINE._xjoinRet.E_ANG;
							double C_DIS = AGE.AGENGINE._xjoinRet.C_DIS;

							List<List<NetTopologySuite.Geometries.Coordinate>> LC1 = AGE.AGENGINE.AGK_JOIN_GAPS(LC0, ENDPS, CROSS, E_DIS, E_ANG, C_DIS);
							// LC1 contém as novas polilinhas que precisam ser desenhadas:
							
							vdLayer lay = doc.Layers.FindName("0");
							addAllPolylines(LC1, lay, 0, false);     // cria polylnes
						}

					}
				}
				catch (Exception x)
				{
					MessageBox.Show(x.ToString(), AGK_Translation_Loader.I18n.TXT("@GOFARM_string69"), MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
				finally
				{
					commandEnd(147, true, true, true, true, sender); // aweak, redraw
				}
		}
		#endregion Geofarm

		#region Camadas - Paletas de Cor
		/// <summary>
		/// Opens the palette dialog for layer colors; the dialog result is discarded.
		/// </summary>
		private void Paletas_Cor(object sender, EventArgs e) {   // Selecionar Paletas de Cor para Camadas
			if (!verifyLogin(true)) return;

			buttonHelpLink("GOCPA");

			commandInit("GOCPA", true, true, false, true, sender);

			try {
				Paletas obj = new Paletas();
				_ = obj.ShowDialog();
			}
 			catch (Exception x) {
 				MessageBox.Show(x.ToString(), AGK_Translation_Loader.I18n.TXT("@GOFARM_string69"),
 						MessageBoxButtons.OK, MessageBoxIcon.Error);
 			}
			finally {
				commandEnd(148, true, true, true, true, sender);
			}
		}

		#endregion
	}
}
