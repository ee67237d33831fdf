/*
 * Provides a layer-assignment loop and three command handlers on the main form. MatchProps keeps
 * asking for selections and moves points, circles and polylines (optionally only closed ones) onto
 * one layer, stopping when a selection comes back empty. The fillet handler takes two picked
 * lines, arcs or polylines and joins them at their picked ends with a radius-10 fillet. The turns
 * handler reads settings from a dialog and builds a boundary around fence-selected figures. It
 * then clips, orders, connects and rounds the open polylines in one or more passes, drawing the
 * joined paths outward from a picked start point. Each handler checks verifyLogin before
 * commandInit and runs commandEnd in its finally block.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Linq;
using VectorDraw.Professional.vdObjects;
using VectorDraw.Professional.vdCollections;
using VectorDraw.Professional.vdFigures;
using VectorDraw.Professional.vdPrimaries;
using VectorDraw.Geometry;
using VectorDraw.Generics;
using VectorDraw.Actions;
using System.Collections.Generic;

using AGInterfaces;
using AGK_Translation_Loader;


namespace IxlaBex {
	public partial class Form1 : Form {

		/// <summary>
		/// The layer comes from criaLayer before any selection is made. Figures other than points,
		/// circles and polylines keep their current layer.
		/// </summary>
		private void MatchProps(vdSelection selection, string LAYNAME, Color LAYCOLOR, bool CLOSEDONLY) {
			vdLayer pLayer;
			pLayer = criaLayer(LAYNAME, false, LAYCOLOR);
			// A selection passed in by the caller is used only for the first round; every later
			// round prompts the user again.
			if (selection == null || selection.Count == 0) selection = cmdSelection("Selecione os objetos: ", "USER");
			while (selection.Count > 0) {
				for (int x = 0; x < selection.Count; x++) {
					if (selection[x] is vdPoint) {
						vdPoint pFigure = selection[x] as vdPoint;
						if (pFigure != null) {
							pFigure.Layer = pLayer;
						}
					}
					else if (selection[x] is vdCircle) {
						vdCircle pFigure = selection[x] as vdCircle;
						if (pFigure != null) {
							pFigure.Layer = pLayer;
						}
					}
					else if (selection[x] is vdPolyline) {
						vdPolyline pFigure = selection[x] as vdPolyline;
						if (pFigure != null) {
							// A polyline counts as closed if it has the close flag or if its 2D
							// start and end points are less than 0.05 apart. For example, start
							// (0,0) and end (0.03,0.04) are exactly 0.05 apart, so that polyline
							// is left unchanged.
							if (CLOSEDONLY) {
								//Somente polilinhas fechadas, ou abertas com começo e final no mesmo ponto
								if (pFigure.Flag == VectorDraw.Professional.Constants.VdConstPlineFlag.PlFlagCLOSE || pFigure.getStartPoint().Distance2D(pFigure.getEndPoint()) < 0.05) {
									pFigure.Layer = pLayer;
								}
							} else {
								//para geometrias abertas também
								pFigure.Layer = pLayer;
							}
						}
					}
				}
				// The grips are cleared and the drawing regenerated before the next prompt, so the
				// layer changes show while the user picks again.
				clearGripset();
				doc.CommandAction.RegenAll();
                selection = cmdSelection("Selecione os objetos: ", "USER");
			}
		}

		private void newCommand_Click(object sender, EventArgs e) {
			// Returning here happens before commandInit, so the finally block, and with it
			// commandEnd, is not reached on a failed login.
			if (!verifyLogin(true)) return;
			buttonHelpLink("MAKEVIEW");
			commandInit("MAKEVIEW", true, true, false, true, sender);
			try {
				
			} catch (Exception ex) {
				MessageBox.Show(ex.ToString(), I18n.TXT("@GOFARM_string69"), MessageBoxButtons.OK, MessageBoxIcon.Error);
			} finally {
				commandEnd(-1, true, true, true, true, sender);
			}
		}

		// FILLET EXAMPLE
		private void teste_Click(object sender, EventArgs e) {
			if (!verifyLogin(true)) return;
			commandInit("MAKEVIEW", true, true, false, true, sender);
			try {
				vdFigure pFigure1;
				gPoint point1;
				// A cancelled pick returns from inside the try, and the finally block still calls
				// commandEnd.
				VectorDraw.Actions.StatusCode retCode = doc.ActionUtility.getUserEntity(out pFigure1, out point1);
				if (retCode == VectorDraw.Actions.StatusCode.Cancel) return;
				// Only lines, arcs and polylines can be filleted; any other pick ends the command
				// quietly.
				if (!(pFigure1 is vdLine) && !(pFigure1 is VectorDraw.Professional.vdFigures.vdArc) && !(pFigure1 is vdPolyline)) return;
				vdFigure pFigure2;
				gPoint point2;
				VectorDraw.Actions.StatusCode retCode2 = doc.ActionUtility.getUserEntity(out pFigure2, out point2);
				if (retCode2 == VectorDraw.Actions.StatusCode.Cancel) return;
				if (!(pFigure2 is vdLine) && !(pFigure2 is VectorDraw.Professional.vdFigures.vdArc) && !(pFigure2 is vdPolyline)) return;
				Cursor.Current = Cursors.WaitCursor;
				// Arcs and lines are converted with AsPolyline, but a picked polyline is used as
				// it is.
				vdPolyline pPoly1 = new vdPolyline(doc);
				if (pFigure1 is VectorDraw.Professional.vdFigures.vdArc) pPoly1 = (pFigure1 as VectorDraw.Professional.vdFigures.vdArc).AsPolyline();
				else if (pFigure1 is vdLine) pPoly1 = (pFigure1 as vdLine).AsPolyline();
				else pPoly1 = pFigure1 as vdPolyline;
				vdPolyline pPoly2 = new vdPolyline(doc);
				if (pFigure2 is VectorDraw.Professional.vdFigures.vdArc) pPoly2 = (pFigure2 as VectorDraw.Professional.vdFigures.vdArc).AsPolyline();
				else if (pFigure2 is vdLine) pPoly2 = (pFigure2 as vdLine).AsPolyline();
				else pPoly2 = pFigure2 as vdPolyline;
				//Selecionar extremidade 1:
				gPoints gPoints1 = pFigure1.GetGripPoints();
				// The grip point nearest the pick marks which end of the figure is filleted. If no
				// grip is found, the command ends.
				gPoint gPoint1 = gPoints1.FindClosest(point1, true);
				if (gPoint1 == null) return;
				int index1 = gPoints1.FindItem(gPoint1, 0.0001);
				// A picked line is filleted itself, so its end is trimmed to the arc.
				vdLine pLine1 = pFigure1 as vdLine ?? (pPoly1.GetSegmentAtPoint(gPoint1) as vdLine);
				//Selecionar extremidade 2:
				gPoints gPoints2 = pFigure2.GetGripPoints();
				gPoint gPoint2 = gPoints2.FindClosest(point2, true);
				if (gPoint2 == null) return;
				int index2 = gPoints2.FindItem(gPoint2, 0.0001);
				vdLine pLine2 = pFigure2 as vdLine ?? (pPoly2.GetSegmentAtPoint(gPoint2) as vdLine);
				// The fillet is taken to be the entity added last, and when one was made it is
				// moved onto the first figure's layer.
				vdFigure lastEntity = doc.ActiveLayOut.Entities.Last;
				Object[] objSelect1 = { pLine1, point1 };
				Object[] objSelect2 = { pLine2, point2 };
				// Each side is passed as a pair of segment and pick point, and the fillet radius
				// is fixed at 10 drawing units.
				bool bOk = doc.CommandAction.CmdFilletRadius(objSelect1, objSelect2, 10.0d);
				// The last entity is read after the fillet call, and it only gets the first
				// figure's layer when the call reported success.
				vdFigure lastEntity2 = doc.ActiveLayOut.Entities.Last;
				if (bOk) lastEntity2.Layer = pFigure1.Layer;
				doc.Redraw(true);
			} catch (Exception ex) {
				MessageBox.Show(ex.ToString(), I18n.TXT("@GOFARM_string69"), MessageBoxButtons.OK, MessageBoxIcon.Error);
			} finally {
				commandEnd(-1, true, true, true, true, sender);
			}
		}

		private void teste2_Click(object sender, EventArgs e) {
			if (!verifyLogin(true)) return;
			commandInit("MAKEVIEW", true, true, false, true, sender);

			try {
				// The dialog returns its results through the static _turnsRet. A RETURN of 1 runs
				// the path building here, 2 hands off to aeCutLines, and any other value does
				// nothing.
				AGE.TURNS form = new AGE.TURNS();
				form.ShowDialog();
				switch (AGE.AGENGINE._turnsRet.RETURN) {
					case 1:
						double RG = AGE.AGENGINE._turnsRet.RG;
						double AFA = AGE.AGENGINE._turnsRet.AFA;
						double ESPV = AGE.AGENGINE._turnsRet.ESPV;
						int STEP = AGE.AGENGINE._turnsRet.STEP;
						bool JOIN = AGE.AGENGINE._turnsRet.JOIN;
						bool DEL = AGE.AGENGINE._turnsRet.DEL;
						int PAT = AGE.AGENGINE._turnsRet.PAT;
						bool SNA = AGE.AGENGINE._turnsRet.SNA;
						bool M135 = AGE.AGENGINE._turnsRet.M135;

						vdSelection selection = fenceSelection(I18n.TXT("@TURNS_string2").Substring(1));
						if (selection == null || selection.Count == 0) return;
						// With fewer figures than STEP there is not one full group, so the
						// highlight is removed and the command stops.
						if (selection.Count < STEP) {
							for (int x = 0; x < selection.Count; x++) selection[x].HighLight = false;
							return;
						}

						// Grip points from every selected figure are pooled and outlined with
						// parameter 40.0. Only the first ring of that outline becomes Boundary2,
						// which all later clipping and connecting use.
						gPoints points = new gPoints();
						foreach (vdFigure fig in selection) {
							gPoints points2 = fig.GetGripPoints();
							points.AddRange(points2);
						}

						vdArray<gPoints> sBoundary = points.GetOutlineBoundaryaShape(40.0);
						List<NetTopologySuite.Geometries.Coordinate> Boundary2 = new List<NetTopologySuite.Geometries.Coordinate>();
						gPoints points3 = sBoundary.ArrayItems.First();
						for (int x = 0; x < points3.Count; x++) Boundary2.Add(new NetTopologySuite.Geometries.Coordinate(points3[x].x, points3[x].y));

						// The boundary is added to the drawing in green, so the user can see it
						// while picking the start point.
						vdPolyline Poly = new vdPolyline(doc, points3);
                        Poly.PenColor.SystemColor = Color.Green;
						
						doc.ActiveLayOut.Entities.Add(Poly);

                        doc.Prompt(I18n.TXT("@TURNS_string3").Substring(1));
                        doc.ToolTipText = I18n.TXT("@TURNS_string3").Substring(1);
                        // P is the start point. Every pass orients its first path from P, and each
                        // later path from the end of the one before.
                        StatusCode retCode2 = doc.ActionUtility.getUserPoint(out gPoint P);
                        doc.Prompt(I18n.TXT("@GOFARM_string23"));
                        doc.ToolTipText = "";
                        
                        for (int x = 0; x < selection.Count; x++) selection[x].HighLight = false;

						if (retCode2 == StatusCode.Cancel || P == null) return;

						try {
							// With plain ordering there are STEP passes, each taking every STEP-th
							// line. For example, STEP 3 over 7 lines gives passes 0,3,6, then 1,4,
							// then 2,5. PAT 1, SNA and M135 instead make a single pass with their
							// own order.
							int jump = STEP;
							if (PAT == 1 || SNA || M135) jump = 1;

							// Fl1 and jump1 are used only by SNA and keep their values across the
							// whole pass.
							bool Fl1 = false;
							int jump1 = 1;

							for (int x = 0; x < jump; x++) {
								List<NetTopologySuite.Geometries.Coordinate> aux = new List<NetTopologySuite.Geometries.Coordinate>();
								List<List<NetTopologySuite.Geometries.Coordinate>> newFigure = new List<List<NetTopologySuite.Geometries.Coordinate>>();
								List<List<NetTopologySuite.Geometries.Coordinate>> newFigure2 = new List<List<NetTopologySuite.Geometries.Coordinate>>();

								int p0 = 0;
								int p1 = selection.Count - 1;
								bool flag = false;
								int pos = 0;
								int pos0 = 0;
								int pos1 = 0;

								// M135 visits each block of five lines in the order 0,2,4,1,3.
								List<int> m135 = new List<int> { 0, 2, 4, 1, 3 };
								List<int> vistos = new List<int>();

								for (int y = x; y < selection.Count; y += jump) {
									flag = !flag;

									// PAT 1 alternates between the two ends of the selection,
									// moving inward by STEP on each side. For example, STEP 2 over
									// 10 lines gives 0,9,2,7,4,5,6,3,8,1. When the two sides cross
									// onto the same lines the pass ends at the first one already
									// taken, so STEP 2 over 5 lines gives 0,4,2.
									if (PAT == 1) {
										if (flag) {
											pos = p0;
											p0 += STEP;
										} else {
											pos = p1;
											p1 -= STEP;
										}
										if (vistos.Contains(pos)) break;
										vistos.Add(pos);
									} else {
										// When SNA is set, each y is used twice: once as itself
										// and once plus STEP. The y-- keeps y in place for that
										// second use. For example, STEP 2 over 10 lines gives
										// 0,2,1,3,4,6,5,7,8, and the pass ends when 10 runs past
										// the end.
										if (SNA) {
											if (flag) {
												pos = y;
											} else {
												pos += STEP;
												y--;
											}
										} else pos = y;
									}

									vdPolyline poly;

									if (SNA) {
										int rem = 0;
										Math.DivRem(y, STEP, out rem);
										if (Fl1 && y > 0 && rem == 0) {
											if (y + STEP < selection.Count) {
												pos = y + STEP; //Seleção base
											} else {
												// When no block of STEP lines is left ahead, lines
												// are taken from the end of the selection: Count-1
												// first, then Count-2, and so on.
												pos = selection.Count - jump1;
												jump1++;
											}
											y = pos;
											flag = true;
											Fl1 = false;
										} else {
											Fl1 = true;
										}
									}

									// M135 overrides any position chosen above. If an offset would
									// run past the end, it falls back to offset 1. For example, 7
									// lines give 0,2,4,1,3,5,6.
									if (M135) {
										if (pos0 > 4) {
											pos0 = 0;
											pos1 += 5;
										}

										if (pos1 + m135[pos0] >= selection.Count) {
											pos0 = 3;
										}

										pos = pos1 + m135[pos0];
										pos0 += 1;
									}

									// A position past the last line ends the pass, not just this
									// step.
									if (pos >= selection.Count) break;
									poly = (selection[pos] as vdPolyline); // position

									aux = new List<NetTopologySuite.Geometries.Coordinate>();
									// Only open polylines produce a path. Closed polylines and
									// other figures still use up their turn in the order.
									if (poly != null && poly.Flag == VectorDraw.Professional.Constants.VdConstPlineFlag.PlFlagOPEN) {
										for (int z = 0; z < poly.VertexList.Count; z++) aux.Add(new NetTopologySuite.Geometries.Coordinate(((gPoint)poly.VertexList[z]).x, ((gPoint)poly.VertexList[z]).y));
										if (aux.Count > 1) {
											// The path is clipped to the boundary and its vertices
											// re-spaced with RG*4. The same list object is then
											// stored in both newFigure and newFigure2.
											aux = AGE.AGENGINE.AGE_STRETCH_CUT(aux, Boundary2);
											aux = AGE.AGENGINE.AGE_CONTROL_SPACES(aux, 0.001, RG * 4);

											newFigure2.Add(aux);
											newFigure.Add(aux);
											//Deletes the original polyline
											if (DEL) poly.Deleted = true;
										}
									}
								}

								List<List<List<NetTopologySuite.Geometries.Coordinate>>> pLines = new List<List<List<NetTopologySuite.Geometries.Coordinate>>>();
								if (SNA) {
									// With SNA, paths are grouped in runs of STEP*2. For example,
									// 9 paths with STEP 2 give groups 0-3 and 4-7. Then
									// GetRange(8,4) throws, and the catch adds the single
									// remaining path, since 9 % 4 = 1.
									for (int y = 0; y < newFigure2.Count; y += (STEP * 2)) {
										try {
											pLines.Add(newFigure2.GetRange(y, STEP * 2));
										} catch {
											int remainder = 0;
											Math.DivRem(newFigure2.Count, STEP * 2, out remainder);
											if (remainder > 0) pLines.Add(newFigure2.GetRange(y, remainder));
										}
									}
								} else {
									pLines.Add(newFigure2);
								}

								NetTopologySuite.Geometries.Coordinate Ptemp = new NetTopologySuite.Geometries.Coordinate(P.x, P.y);
								foreach (List<List<NetTopologySuite.Geometries.Coordinate>> Figure in pLines) {
									// A pass without open polylines has nothing to join.
									if (Figure.Count == 0) continue;
									// newFigure and newFigure2 now name the same list. So the
									// second reversal check below sees the line already flipped by
									// the first check and leaves it as it is.
									newFigure2 = Figure;
									newFigure = Figure;

									//Check if keypoint is closer to first or last vertice
									if (Ptemp.Distance(newFigure2[0].First()) > Ptemp.Distance(newFigure2[0].Last())) newFigure2[0].Reverse();

									List<NetTopologySuite.Geometries.Coordinate> shortestLine = new List<NetTopologySuite.Geometries.Coordinate>();
									List<List<NetTopologySuite.Geometries.Coordinate>> newFigure3 = new List<List<NetTopologySuite.Geometries.Coordinate>>();

									// Each neighbouring pair is linked by the shortest connector
									// inside the boundary. The next path is turned so it starts
									// near the connector's end.
									for (int y = 1; y < newFigure2.Count; y++) {
										List<NetTopologySuite.Geometries.Coordinate> aux1 = new List<NetTopologySuite.Geometries.Coordinate>();
										shortestLine = AGE.AGENGINE.AGE_GET_SHORTEST_SEGMENT(Boundary2, newFigure[y - 1], newFigure[y]);
										if (shortestLine.Count > 0) {
											//Corrigir start e end da próxima seção, com base no shortest
											if (shortestLine.Last().Distance(newFigure2[y].First()) > shortestLine.Last().Distance(newFigure2[y].Last())) newFigure2[y].Reverse();
											if (shortestLine.Last().Distance(newFigure[y].First()) > shortestLine.Last().Distance(newFigure[y].Last())) newFigure[y].Reverse();
										}

										// aux1 is a closed ring: the previous path, the connector,
										// the next path, and back to the previous path's first
										// point. The rounding step works on this ring.
										aux1.AddRange(newFigure[y - 1]); //Part1
										aux1.AddRange(shortestLine); //Shortest Segment
										aux1.AddRange(newFigure[y]); //Part2
										aux1.Add(newFigure[y - 1].First());

										try {
											ValueTuple<List<List<NetTopologySuite.Geometries.Coordinate>>, List<List<NetTopologySuite.Geometries.Coordinate>>, NetTopologySuite.Geometries.Coordinate, NetTopologySuite.Geometries.Coordinate> Shortest_round;
											Shortest_round = AGE.AGENGINE.AGE_ROUND_GEOMETRY(aux1, RG, shortestLine, Boundary2, newFigure2[y - 1], newFigure2[y]);

											List<List<NetTopologySuite.Geometries.Coordinate>> shortest = Shortest_round.Item1;
											List<List<NetTopologySuite.Geometries.Coordinate>> newpLine = Shortest_round.Item2;
											NetTopologySuite.Geometries.Coordinate cutPoints0 = Shortest_round.Item3;
											NetTopologySuite.Geometries.Coordinate cutPoints1 = Shortest_round.Item4;

											//Draw Shortests
											vdLayer L0 = criaLayer("CHECK", false, Color.White);
											foreach (List<NetTopologySuite.Geometries.Coordinate> item in shortest) {
												if (item.Count > 1) addPolyline(item, L0, 0);
											}


											//Remove shortestpoint ZERO
											if (cutPoints0.Distance(new NetTopologySuite.Geometries.Coordinate(0, 0)) > 0.01) newFigure2[y - 1] = AGE.AGENGINE.AGE_REMOVE_SEGMENT(newFigure2[y - 1], cutPoints0, 0);
											if (cutPoints1.Distance(new NetTopologySuite.Geometries.Coordinate(0, 0)) > 0.01) newFigure2[y] = AGE.AGENGINE.AGE_REMOVE_SEGMENT(newFigure2[y], cutPoints1, 1);

											//Adjust Spaces
											foreach (List<NetTopologySuite.Geometries.Coordinate> xxx in newpLine) {
												// Each rounded piece is re-spaced at ESPV before it
												// is joined.
												newFigure3.Add(AGE.AGENGINE.AGE_ADJUST_SPACING(xxx, ESPV, true));
											}
										} catch {
										}
									}

									//Changes positions
									for (int y = 0; y < newFigure2.Count; y++) {
										// The trimmed paths are added after the rounded
										// connectors, so the join below sees every piece of the
										// group.
										newFigure3.Add(newFigure2[y]);
									}

									//Join Lines
									newFigure3 = AGE.AGENGINE.AGK_JOIN_LINES_2D(newFigure3);

									//Draw lines
									vdLayer L01 = doc.Layers.FindName("0");
									for (int y = 0; y < newFigure3.Count; y++) {
										if (newFigure3[y].Count > 1) {
											// Each joined path is turned to start near Ptemp, so
											// the drawn route continues from where the previous
											// path ended.
											if (Ptemp.Distance(newFigure3[y][0]) > Ptemp.Distance(newFigure3[y].Last()))
												newFigure3[y].Reverse();
											// The colour comes from AutoCAD colour index x+1, so
											// each pass gets its own colour; pass 0 uses index 1.
											// aci2rgb gives an "r,g,b" string, which is split and
											// parsed.
											string[] aciNumber = Teltano.Utils.AutoCAD.aci2rgb(x + 1).Split(',');
											addPolyline(newFigure3[y], L01, 0, Color.FromArgb(0, Int32.Parse(aciNumber[0]), Int32.Parse(aciNumber[1]), Int32.Parse(aciNumber[2])));
											// Ptemp carries over to the next group within this
											// pass and is reset to P at the start of each pass.
											Ptemp = newFigure3[y].Last();
										}
									}
								}
							}
						} catch (Exception ex) {
							// An error in the path building is shown in a message box, and the
							// handler then goes on to its outer finally.
							MessageBox.Show(ex.ToString(), I18n.TXT("@GOFARM_string69"), MessageBoxButtons.OK, MessageBoxIcon.Error);
						}
						break;

					case 2:
						// Mode 2 passes the dialog's settings straight to aeCutLines.
						aeCutLines(AGE.AGENGINE._turnsRet.RG, AGE.AGENGINE._turnsRet.AFA, AGE.AGENGINE._turnsRet.ESPV, AGE.AGENGINE._turnsRet.STEP, AGE.AGENGINE._turnsRet.JOIN,
							AGE.AGENGINE._turnsRet.DEL, AGE.AGENGINE._turnsRet.PAT);
						break;
				}
				return;
			} catch (Exception ex) {
				MessageBox.Show(ex.ToString(), I18n.TXT("@GOFARM_string69"), MessageBoxButtons.OK, MessageBoxIcon.Error);
			} finally {
				commandEnd(-1, true, true, true, true, sender);
			}
		}
	}
}
