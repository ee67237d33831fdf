/*
 * Sets the form's localized tooltips and labels, and runs the GOREG area-registration command. The
 * command opens the modal tela_reg dialog and reads its return code. With code 1, adicionaLimites
 * loops: the user selects closed polylines, names them as one area, and registers that area
 * through AGAreaManager. With code 2, the boundaries the dialog returns are drawn. In either case
 * populateAllowedLimits refreshes afterwards. commandInit, the undo group and commandEnd bracket
 * the whole command. ToBack is a standalone helper that reorders a figure within the active layout
 * and repaints it.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using VectorDraw.Professional.vdObjects;
using VectorDraw.Professional.vdCollections;
using VectorDraw.Professional.vdPrimaries;
using VectorDraw.Professional.vdFigures;
using VectorDraw.Professional.Constants;
using VectorDraw.Geometry;
using Teltano.FieldData;
using AGE;
using AGK_Translation_Loader;

namespace IxlaBex
{
	public partial class Form1 : Form
	{
		//HOVER TIP
        private void setTooltipsAndTexts()
		{
			// ToolStrip items are not Controls, so the drop-down and the strip buttons further
			// down get their text through ToolTipText or Text rather than through the shared
			// toolTip component.
			toolStripDropDownButton1.ToolTipText = I18n.TXT("@GOFARM_ttp1");

			// The numbers in the keys are not sequential and several are skipped. Each line's key
			// alone picks its text, so reordering lines changes nothing, but editing a key changes
			// which string appears.
			toolTip.SetToolTip(miniNew, I18n.TXT("@GOFARM_ttp5"));
			toolTip.SetToolTip(miniOpen, I18n.TXT("@GOFARM_ttp6"));
			// The shortcut hint is appended after translation, so it reads the same in every
			// language.
			toolTip.SetToolTip(miniSave, I18n.TXT("@GOFARM_ttp7") + " (CTRL + S)");
			toolTip.SetToolTip(miniSaveAs, I18n.TXT("@GOFARM_ttp8") + " (CTRL + A)");
			toolTip.SetToolTip(miniPrint, I18n.TXT("@GOFARM_ttp9"));
			toolTip.SetToolTip(miniUndo, I18n.TXT("@GOFARM_ttp10"));
			toolTip.SetToolTip(miniClearHistory, I18n.TXT("@GOFARM_ttp11"));
			toolTip.SetToolTip(miniRedo, I18n.TXT("@GOFARM_ttp12"));
			toolTip.SetToolTip(miniHelpButton, I18n.TXT("@GOFARM_ttp96"));
			toolTip.SetToolTip(miniProperties, I18n.TXT("@GOFARM_ttp15"));
			toolTip.SetToolTip(lastUpdates, I18n.TXT("@GOFARM_ttp114"));

			toolTip.SetToolTip(zoomButton, I18n.TXT("@GOFARM_ttp20"));
			toolTip.SetToolTip(panButton, I18n.TXT("@GOFARM_ttp21"));

			toolTip.SetToolTip(lineButton, I18n.TXT("@GOFARM_ttp23"));
			toolTip.SetToolTip(polylineButton, I18n.TXT("@GOFARM_ttp24"));
			toolTip.SetToolTip(arcButton, I18n.TXT("@GOFARM_ttp25"));
			toolTip.SetToolTip(circleButton, I18n.TXT("@GOFARM_ttp26"));
			toolTip.SetToolTip(hatchButton, I18n.TXT("@GOFARM_ttp28"));
			toolTip.SetToolTip(imageButton, I18n.TXT("@GOFARM_ttp31"));

			toolTip.SetToolTip(moveButton, I18n.TXT("@GOFARM_ttp32"));
			toolTip.SetToolTip(copyButton, I18n.TXT("@GOFARM_ttp33"));
			toolTip.SetToolTip(eraseButton, I18n.TXT("@GOFARM_ttp34"));
			toolTip.SetToolTip(offsetButton, I18n.TXT("@GOFARM_ttp35"));
			toolTip.SetToolTip(trimButton, I18n.TXT("@GOFARM_ttp36"));
			toolTip.SetToolTip(extendButton, I18n.TXT("@GOFARM_ttp37"));
			toolTip.SetToolTip(breakButton, I18n.TXT("@GOFARM_ttp38"));
			toolTip.SetToolTip(selectSimilarButton, I18n.TXT("@GOFARM_ttp39"));
			toolTip.SetToolTip(LoginButton, I18n.TXT("@GOFARM_ttp42"));
			toolTip.SetToolTip(osnapDialogButton, I18n.TXT("@GOFARM_ttp113"));
			toolTip.SetToolTip(configButton, I18n.TXT("@GOFARM_ttp43"));
			toolTip.SetToolTip(checkCoveredButton, I18n.TXT("@GOFARM_ttp44"));

			toolTip.SetToolTip(importButton, I18n.TXT("@GOFARM_ttp46"));

			toolTip.SetToolTip(surfaceButton, I18n.TXT("@GOFARM_ttp47"));
			toolTip.SetToolTip(boundaryButton, I18n.TXT("@GOFARM_ttp48"));
			toolTip.SetToolTip(isolateButton, I18n.TXT("@GOFARM_ttp49"));
			toolTip.SetToolTip(smoothButton, I18n.TXT("@GOFARM_ttp50"));
			toolTip.SetToolTip(hmeButton, I18n.TXT("@GOFARM_ttp51"));

			toolTip.SetToolTip(GoTrimStripButton, I18n.TXT("@GOFARM_ttp52"));
			toolTip.SetToolTip(breakLinesButton, I18n.TXT("@GOFARM_ttp53"));
			toolTip.SetToolTip(roadsButton, I18n.TXT("@GOFARM_ttp54"));
			toolTip.SetToolTip(furrowsButton, I18n.TXT("@GOFARM_ttp55"));
			toolTip.SetToolTip(deleteCoveredButton, I18n.TXT("@GOFARM_ttp56"));
			toolTip.SetToolTip(connectButton, I18n.TXT("@GOFARM_ttp57"));
			toolTip.SetToolTip(statisticsButton, I18n.TXT("@GOFARM_ttp58"));

			toolTip.SetToolTip(publishButton, I18n.TXT("@GOFARM_ttp59"));
			toolTip.SetToolTip(classifyButton, I18n.TXT("@GOFARM_ttp60"));
			toolTip.SetToolTip(exportButton, I18n.TXT("@GOFARM_ttp61"));
			toolTip.SetToolTip(GOCEN, I18n.TXT("@GOFARM_ttp62"));
			toolTip.SetToolTip(GOGRD, I18n.TXT("@GOFARM_ttp63"));
			toolTip.SetToolTip(GOPTO, I18n.TXT("@GOFARM_ttp64"));
			toolTip.SetToolTip(GOSUM, I18n.TXT("@GOFARM_ttp65"));
			toolTip.SetToolTip(GOTUR, I18n.TXT("@GOFARM_ttp66"));
			toolTip.SetToolTip(GOOBS, I18n.TXT("@GOFARM_ttp67"));
			toolTip.SetToolTip(GOGRI, I18n.TXT("@GOFARM_ttp69"));
			toolTip.SetToolTip(GOAMO, I18n.TXT("@GOFARM_ttp70"));
			toolTip.SetToolTip(GOADE, I18n.TXT("@GOFARM_ttp71"));
			toolTip.SetToolTip(GOLEN, I18n.TXT("@GOFARM_ttp72"));
			toolTip.SetToolTip(GOSOB, I18n.TXT("@GOFARM_ttp73"));
			toolTip.SetToolTip(GOREF, I18n.TXT("@GOFARM_ttp74"));
			toolTip.SetToolTip(GONUM, I18n.TXT("@GOFARM_ttp75"));
			toolTip.SetToolTip(GOSMA, I18n.TXT("@GOFARM_ttp76"));
			toolTip.SetToolTip(GOEXT, I18n.TXT("@GOFARM_ttp77"));
			toolTip.SetToolTip(GOSPL, I18n.TXT("@GOFARM_ttp78"));
			toolTip.SetToolTip(GOAEC, I18n.TXT("@GOFARM_ttp79"));
			toolTip.SetToolTip(GOVER, I18n.TXT("@GOFARM_ttp80"));
			toolTip.SetToolTip(GOBUF, I18n.TXT("@GOFARM_ttp81"));
			toolTip.SetToolTip(GOLLB, I18n.TXT("@GOFARM_ttp82"));
			toolTip.SetToolTip(GOPIV, I18n.TXT("@GOFARM_ttp83"));
			toolTip.SetToolTip(GODIV, I18n.TXT("@GOFARM_ttp84"));
			toolTip.SetToolTip(GOMIN, I18n.TXT("@GOFARM_ttp85"));
			toolTip.SetToolTip(GOMID, I18n.TXT("@GOFARM_ttp86"));
			toolTip.SetToolTip(GOPLL, I18n.TXT("@GOFARM_ttp87"));
			toolTip.SetToolTip(GOPIS, I18n.TXT("@GOFARM_ttp88"));
			toolTip.SetToolTip(GOAGX, I18n.TXT("@GOFARM_ttp99"));
			toolTip.SetToolTip(GOALI, I18n.TXT("@GOFARM_ttp100"));
			toolTip.SetToolTip(GOANI, I18n.TXT("@GOFARM_ttp101"));
			toolTip.SetToolTip(GOBRX, I18n.TXT("@GOFARM_ttp102"));
			toolTip.SetToolTip(GOCVL, I18n.TXT("@GOFARM_ttp103"));
			toolTip.SetToolTip(GOCVP, I18n.TXT("@GOFARM_ttp104"));
			toolTip.SetToolTip(GODUP, I18n.TXT("@GOFARM_ttp105"));
			toolTip.SetToolTip(GOGAP, I18n.TXT("@GOFARM_ttp107"));
			toolTip.SetToolTip(GOIMG, I18n.TXT("@GOFARM_ttp108"));
			toolTip.SetToolTip(GORAT, I18n.TXT("@GOFARM_ttp109"));
			toolTip.SetToolTip(GOSMP, I18n.TXT("@GOFARM_ttp110"));
			toolTip.SetToolTip(GOTRA, I18n.TXT("@GOFARM_ttp111"));
			toolTip.SetToolTip(GOBEZ, I18n.TXT("@GOFARM_ttp112"));
			toolTip.SetToolTip(GOCOB, I18n.TXT("@GOFARM_ttp117"));
			toolTip.SetToolTip(GOMEM, I18n.TXT("@GOFARM_ttp118"));
			toolTip.SetToolTip(GOBGI, I18n.TXT("@GOFARM_ttp123"));
			toolTip.SetToolTip(GOBGR, I18n.TXT("@GOFARM_ttp124"));
			toolTip.SetToolTip(GOQRC, I18n.TXT("@GOFARM_ttp125"));
			toolTip.SetToolTip(GOLGP, I18n.TXT("@GOFARM_ttp126"));
			toolTip.SetToolTip(GOJOI, I18n.TXT("@GOFARM_ttp127"));
			toolTip.SetToolTip(GOSID, I18n.TXT("@GOFARM_ttp130"));
			
			//SECONDARY TOOLS
			copyClipStripButton.Text = I18n.TXT("@GOFARM_ttp13");
			pasteStripButton.Text = I18n.TXT("@GOFARM_ttp14");
			propertiesStripButton.Text = I18n.TXT("@GOFARM_ttp15");
			matchPropertiesStripButton.Text = I18n.TXT("@GOFARM_ttp16");
			distanceStripButton.Text = I18n.TXT("@GOFARM_ttp17");
			areaStripButton.Text = I18n.TXT("@GOFARM_ttp18");
			insertLayoutStripButton.Text = I18n.TXT("@GOFARM_ttp19");
			
			layerButton.Text = I18n.TXT("@GOFARM_ttp22");
			pointButton.Text = I18n.TXT("@GOFARM_ttp27");
			textStyleButton.Text = I18n.TXT("@GOFARM_ttp29");
			textButton.Text = I18n.TXT("@GOFARM_ttp30");
			// copyClipStripButton keeps its label from ttp13 but takes its hover text from ttp33,
			// the same key copyButton uses for its tooltip, so label and tooltip differ.
			copyClipStripButton.ToolTipText = I18n.TXT("@GOFARM_ttp33");
			isolateLayer.Text = I18n.TXT("@GOFARM_ttp40");
			reverseIsolate.Text = I18n.TXT("@GOFARM_ttp41");
			pointStyleStripButton.Text = I18n.TXT("@GOFARM_ttp89");

			// For the block and attribute items, label and tooltip come from the same key, so both
			// show identical text.
			insertBlockStripButton.ToolTipText = I18n.TXT("@GOFARM_ttp90");
			insertBlockStripButton.Text = I18n.TXT("@GOFARM_ttp90");
			writeBlockStripButton.ToolTipText = I18n.TXT("@GOFARM_ttp91");
			writeBlockStripButton.Text = I18n.TXT("@GOFARM_ttp91");
			makeBlockStripButton.ToolTipText = I18n.TXT("@GOFARM_ttp92");
			makeBlockStripButton.Text = I18n.TXT("@GOFARM_ttp92");
			addAttributeStripButton.ToolTipText = I18n.TXT("@GOFARM_ttp93");
			addAttributeStripButton.Text = I18n.TXT("@GOFARM_ttp93");
			editAttributeStripButton.ToolTipText = I18n.TXT("@GOFARM_ttp94");
			editAttributeStripButton.Text = I18n.TXT("@GOFARM_ttp94");
			explodeStripButton.ToolTipText = I18n.TXT("@GOFARM_ttp95");
			explodeStripButton.Text = I18n.TXT("@GOFARM_ttp95");
			renameLayoutStripButton.Text = I18n.TXT("@GOFARM_ttp115");
			removeLayoutStripButton.Text = I18n.TXT("@GOFARM_ttp116");
			printLayoutStripButton.Text = I18n.TXT("@GOFARM_ttp119");
			makeViewStripButton.Text = I18n.TXT("@GOFARM_ttp120");
			customScaleStripButton.Text = I18n.TXT("@GOFARM_ttp121");
			LayerToFields.Text = I18n.TXT("@GOFARM_string59");
			LayerToGuidelines.Text	= I18n.TXT("@GOFARM_string60");
			LayerToCroplines.Text	= I18n.TXT("@GOFARM_string61");
			LayerToOptimized.Text	= I18n.TXT("@GOFARM_string62");
			LayerToContours.Text	= I18n.TXT("@GOFARM_string63");
			LayerToTerraces.Text	= I18n.TXT("@GOFARM_string64");
			LayerToFieldPoints.Text	= I18n.TXT("@GOFARM_string65");
			LayerToFieldLines.Text	= I18n.TXT("@GOFARM_string66");
			LayerToFieldPolygons.Text = I18n.TXT("@GOFARM_string67");
			// These labels append the command code to the translated name, e.g. the coordinates
			// text followed by " (GOCOO)".
			GOCOO.Text = I18n.TXT("@COORDINATES_COORDINATES") + " (GOCOO)";
			GOCVT.Text = I18n.TXT("@0208") + " (GOCVT)";
			GOFDV.Text = I18n.TXT("@GOFARM_ttp128") + " (GOFDV)";
			GODVC.Text = I18n.TXT("@GODVC_GODVC") + " (GODVC)";
			GOLIN.Text = I18n.TXT("@GOFARM_ttp129") + " (GOLIN)";
			GOCRO.Text = I18n.TXT("@GOCRO_GOCRO") + " (GOCRO)";
		}
		
        ///<summary><para><p><b>Name</b> : GOREG
        ///<p><b>Description</b> : Register a new area online, for Mobile Use.
        ///</para></summary>
		private void registryButton_Click(object sender, EventArgs e)
		{
			// This returns before the try block, so when verification fails neither commandInit
			// nor commandEnd runs.
			if (!verifyLogin(true)) return;
			
			buttonHelpLink("registryButton");
			// Pairs with commandEnd in the finally block, which runs after success, exception or
			// either branch.
			commandInit("GOREG", true, true, false, true, sender);
			Cursor.Current = Cursors.WaitCursor; //waits for loading file.
			try
			{
				// The undo group is opened before the dialog, so layer and flag changes made by
				// adicionaLimites fall inside it.
				doc.CommandAction.Undo("begin");
				
				// ShowDialog blocks until the dialog closes, and only then is RETURN read. Code 1
				// starts interactive selection, code 2 uses boundaries supplied by the dialog, and
				// any other value does nothing beyond ending the command.
				tela_reg.ShowDialog();
				int registered = tela_reg._areaRet.RETURN;
				
				// Add boundries in CAD.
				if (registered == 1)
				{
					showPropertyGrid(false);
					// adicionaLimites returns true only if at least one area was registered, so
					// the allowed limits are refreshed only then. The wait cursor is set again
					// after the interactive part.
					bool addAreas = adicionaLimites();
					Cursor.Current = Cursors.WaitCursor;
					if (addAreas)
						populateAllowedLimits(true);
				}
				
				// Find boundries in CAD.
				if (registered == 2)
				{
					// A null or empty list falls through to a warning box instead of drawing.
					List<List<Point>> reg_boundaries = tela_reg._areaRet.LBoundaries;
					
					if (reg_boundaries != null && reg_boundaries.Count > 0)
					{
						drawRegistered(reg_boundaries);
						populateAllowedLimits(true);
					}
					else MessageBox.Show("Nenhum talhão selecionado.", "Aviso", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				}
			}
			catch(Exception ex)
			{
				// Every exception is reported with its full ToString text, stack trace included;
				// the finally block still ends the command.
				MessageBox.Show(ex.ToString(), I18n.TXT("@GOFARM_string69"), MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			finally
			{
				commandEnd(34, true, true, true, true, sender);

			}
		}

		///<summary>
		///`<p>Name: <b>GOREG</b> </p>
		///`<p>Description: Adiciona os limites de talhões selecionados ao mapa. </p>
		///</summary>
		private bool adicionaLimites()
		{
			//Conceito: o desenhista deve selecionar linhas ou polilinhas que representarão os limites
			//de cada talhão. Talhões serão registrados um por vez, para permitir atribuição explícita do nome e da área.
			//O comando é encerrado uma vez que o usuário der ESC ou ENTER.
			bool ret = true;
			// bSuccess becomes true at the first successful registration and is the method's
			// result, including from the catch, so an exception after one success still returns
			// true.
			bool bSuccess = false;
			try
			{
				
				// Registered polylines are moved onto this fields layer.
				vdLayer lay_fields = criaLayer(AGENGINE.LAY_FIELDS, false, AGENGINE.RGB_FIELDS);
				List<List<Point>> areaBoundaries = new List<List<Point>>();

				// Each pass registers one named area. The loop ends on an empty selection, an
				// empty name, or a selection that contains no usable polyline.
				while (ret)
				{
					//selects area boundaries
					vdSelection selection = cmdSelection("Selecione os talhões para realizar o registro:", "USER");
					lastButton = -2;
					if (selection == null || selection.Count < 1)
					{
						//não selecionou talhões válidos
						ret = false; //finaliza registro de limites.
						break;
					}

					//gets area name
					string areaName = AGENGINE.AGE_PROMPT(
						"S",
						"Nome do talhão",
						"Por favor, informe o nome do talhão",
						0, 0d, 0d, 0d, false);
					// Cancelling the name prompt stops the loop, but areas registered in earlier
					// passes stay registered.
					if( areaName == null || areaName == "")
					{
						//desitência do usuário.
						ret = false;
						break;
					}
					// Fresh lists on each pass keep one area's boundaries and figures from leaking
					// into the next.
					areaBoundaries = new List<List<Point>>();
					vdSelection polySelection = new vdSelection();
					
					for (int i = 0; i < selection.Count; i++)
					{
						//creating subareas with these values
						if (selection[i].GetType().ToString() == "VectorDraw.Professional.vdFigures.vdPolyline")
						{
							vdPolyline linha = selection[i] as vdPolyline;

							gPoint firstPoint = linha.VertexList[0];
							gPoint lastPoint = linha.VertexList[linha.VertexList.Count - 1];

							if (firstPoint == null || lastPoint == null)
								continue;
							
							// A polyline counts as closed if its flag equals PlFlagCLOSE or its
							// ends are under 0.1 drawing units apart. Ends at (0,0) and
							// (0.05,0.05), about 0.071 apart, are accepted; ends at (0,0) and
							// (0.1,0) are rejected unless flagged closed.
							double distP1P2 = gPoint.Distance2D(firstPoint, lastPoint);
							//the user can use a polyline or a "polyline-like-closed-line"
							if (linha.Flag == VdConstPlineFlag.PlFlagCLOSE || distP1P2 < 0.1)
							{
								// Every vertex is copied as X and Y only, dropping Z, and one
								// polyline becomes one boundary ring. No closing vertex is added,
								// so a flagged-closed polyline's first point is not repeated.
								List<Point> boundaries = new List<Point>();
								for(int j = 0; j < linha.VertexList.Count; j++)
								{
									boundaries.Add(new Point()
									{
										X = ((gPoint)linha.VertexList[j])[0],
										Y = ((gPoint)linha.VertexList[j])[1]
									});
								}

								areaBoundaries.Add(boundaries);
								// The figure is kept aside so it is restyled only if the
								// registration below succeeds.
								polySelection.Add(selection[i]);
							}
						}
					}
					
					// The list is never null here. Empty means no selected figure qualified, and
					// the loop ends without a message.
					if (areaBoundaries == null || areaBoundaries.Count == 0)
					{
						//nenhum talhão selecionado pôde ser incluído na lista areaBoundaries.
						//apesar de ser indício de que o usuário tenha cancelado a função
						//ou tenha se confundido, não vou emitir mensagem de aviso.
						break;
					}
					else
					{
						// Both branches make the same call. Once bSuccess is true, later results
						// go to bEdited instead, so a later failed registration cannot turn the
						// method's result back to false.
						if (bSuccess)
						{
							//adds new areaRegion to other one, inside the same Id.
							bool bEdited = AGAreaManager.AREAS.AddNewArea(areaBoundaries, areaName, Convert.ToInt32(_CS.Split(new char[] { ';' })[0]));
							if (bEdited)
							{
								for (int i = 0; i < polySelection.Count; i++)
								{
									vdPolyline linha = polySelection[i] as vdPolyline;
									// Each accepted polyline moves to the fields layer, takes its
									// colour by layer and gets the close flag, so near-closed
									// lines become truly closed.
									linha.Layer = lay_fields;
									linha.PenColor.ByLayer = true;
									linha.Flag = VdConstPlineFlag.PlFlagCLOSE; 
								}
							}
						}
						else
						{
							bSuccess = AGAreaManager.AREAS.AddNewArea(areaBoundaries, areaName, Convert.ToInt32(_CS.Split(new char[] { ';' })[0]));
							if (bSuccess)
							{
								for (int i = 0; i < polySelection.Count; i++)
								{
									vdPolyline linha = polySelection[i] as vdPolyline;
									linha.Layer = lay_fields;
									linha.PenColor.ByLayer = true;
									linha.Flag = VdConstPlineFlag.PlFlagCLOSE;
								}
							}
						}
						// Regenerating after each pass shows the restyled lines before the next
						// selection prompt.
						doc.CommandAction.RegenAll();
					}
				}
				return bSuccess;
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.ToString(), I18n.TXT("@GOFARM_string69"), MessageBoxButtons.OK, MessageBoxIcon.Error);
				return bSuccess;
			}
		}

		static void ToBack(vdDocument doc, vdFigure fig)
		{
			// The document prompt is cleared first, whether or not a figure is passed.
			doc.Prompt(null);
			if (fig != null)
			{
				// The figure is invalidated before the reorder to repaint its old area, then
				// updated and invalidated again to redraw it in its new position in the active
				// layout's entity order.
				fig.Invalidate();

				doc.ActiveLayOut.Entities.ChangeOrder(fig, true);
				fig.Update();

				fig.Invalidate();
			}
		}
	}
}
