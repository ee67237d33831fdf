/*
 * Handles toolbar commands that bring geometry into the drawing and reshape contour lines:
 * importing feature sets, building contours from picked points or from map data read for a
 * user-drawn rectangle, isolating chosen contours, and smoothing polylines. Each button handler
 * checks the login, opens its command with commandInit, shows a dialog from the AGE library and
 * acts on what that dialog returns, then closes with commandEnd in a finally block. Drawing goes
 * through shared Form1 helpers such as criaLayer, addPolylineCota and cmdSelection. The coordinate
 * system string _CS, kept as code;description, is read by import and map reading and rewritten
 * after an import.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Runtime.ConstrainedExecution;
using System.Windows.Forms;
using VectorDraw.Professional.vdPrimaries;
using VectorDraw.Professional.vdObjects;
using VectorDraw.Professional.vdCollections;
using VectorDraw.Professional.vdFigures;
using VectorDraw.Actions;
using NetTopologySuite.Geometries;
using VectorDraw.Geometry;
using System.Drawing.Printing;
using Teltano.GeoAPI;
using Microsoft.VisualBasic.Logging;
using Microsoft.CSharp.RuntimeBinder;
using AGE;
using AGInterfaces;
using AGK_Translation_Loader;

namespace IxlaBex {
    public partial class Form1 : System.Windows.Forms.Form {

        /// <summary>
        /// Runs the import dialog, draws every returned featureset onto the field point, line and
        /// polygon layers, zooms to the result and then stores the coordinate system the import
        /// left in AGE.COORDINATES.
        /// </summary>
        private void importStripButton_Click(object sender, EventArgs e) {
            if (!verifyLogin(true)) return;

            buttonHelpLink("importButton");

            commandInit("GOIMP", true, true, false, true, sender);
            try {
                // _CS holds the EPSG code and its description separated by a semicolon, and only
                // the numeric code before the semicolon is handed to the import dialog.
                IMPORT _form = new IMPORT(secret, Convert.ToInt32(_CS.Split(Convert.ToChar(";"))[0]));
                _form.ShowDialog();
                AGInterfaces.IMPORT_RET r = _form._importRet;

                // Only a return code of 1 draws anything; any other value goes straight to
                // commandEnd. The undo group is opened before drawing so the whole import can be
                // undone as one step.
                if (r.RETURN == 1) {
                    doc.CommandAction.Undo("begin");
                    try {
                        Cursor.Current = Cursors.WaitCursor;
                        List<List<double>> allCoords = new List<List<double>>();
                        List<List<double>> featCoords = new List<List<double>>();

                        gPoints coordsToZoom = new gPoints();

                        // Verifica se há mapas importados antes de apagar dados
                        bool deleteBeforeImport = false;
                        // The delete question is asked once, and only when the first featureset
                        // has a feature carrying attributes; the single answer is then passed to
                        // drawFeatureset for every featureset.
                        if (r.Featuresets?[0].Features.Count > 0 && r.Featuresets?[0].Features[0].Attributes?.Count > 0) {
                            if (MessageBox.Show(AGK_Translation_Loader.I18n.TXT("@GOIMP_string1"), AGK_Translation_Loader.I18n.TXT("@GOIMP_string2"), System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question) == System.Windows.Forms.DialogResult.Yes) deleteBeforeImport = true;
                        }

                        Cursor.Current = Cursors.WaitCursor;

                        // Quando a importação for concluída, vamos carregar os mapas importados...
                        VectorDraw.Professional.vdPrimaries.vdLayer L_FIELD_POINTS = criaLayer(LAY_FIELD_POINTS, false, AGENGINE.RGB_FIELD_POINTS);
                        // The point, line and polygon layers are created once, before the loop,
                        // and shared by all featuresets.
                        VectorDraw.Professional.vdPrimaries.vdLayer L_FIELD_LINES = criaLayer(LAY_FIELD_LINES, false, AGENGINE.RGB_FIELD_LINES);
                        VectorDraw.Professional.vdPrimaries.vdLayer L_FIELD_POLYGONS = criaLayer(LAY_FIELD_POLYGONS, false, AGENGINE.RGB_FIELD_POLYGONS);

                        // Resetando as Variáveis da ProgressBar
                        AGE.PROGRESS progress = new AGE.PROGRESS();

                        foreach (Featureset feat in r.Featuresets) {
                            progress.Show();

                            progress.andamento.Maximum = feat.Features.Count;
                            progress.andamento.Minimum = 0;
                            progress.andamento.Value = 0;
                            progress.txtAndamento.Text = AGK_Translation_Loader.I18n.TXT("@GOFARM_string5");
                            progress.txtAndamento.Refresh();

                            // drawFeatureset returns the coordinates it drew, or null; they are
                            // gathered across all featuresets so the final zoom covers everything
                            // imported.
                            featCoords = drawFeatureset(feat, deleteBeforeImport, L_FIELD_POINTS, L_FIELD_LINES, L_FIELD_POLYGONS, false);
                            if (featCoords != null && featCoords.Count > 0) allCoords.AddRange(featCoords);
                            
                            progress.andamento.Value = progress.andamento.Value + 1;
                            progress.txtAndamento.Refresh();
                        }

                        progress.Close();

                        if (allCoords != null && allCoords.Count > 0) {
                            List<Coordinate> coords = allCoords.ToCoordinateList_NTS();
                            // The list is closed by repeating its first coordinate and then padded
                            // to at least five entries. Example: a single imported point becomes
                            // that point five times, one from the list, one appended and three
                            // from padding, so AGE_GET_BBOX never gets a list shorter than five.
                            coords.Add(coords[0]);

                            while (coords.Count < 5) coords.Add(coords[0]);

                            List<Coordinate> bbox = AGENGINE.AGE_GET_BBOX(coords);
                            gPoint bmin = new gPoint(bbox[0].X, bbox[0].Y, 0);
                            gPoint bmax = null;
                            // bbox[0] is used as the lower corner and bbox[2] as the opposite
                            // corner; when fewer than three corners come back, the zoom window
                            // collapses to the single point bmin.
                            if (bbox.Count < 3) bmax = bmin; else bmax = new gPoint(bbox[2].X, bbox[2].Y, 0);
                            doc.ZoomWindow(bmin, bmax);
                        }

                        doc.CommandAction.RegenAll();
                        Cursor.Current = Cursors.Default;

                        //Atualizar o enum de limites
                        if (r.Featuresets.Count > 0) populateAllowedLimits(false);

                        //Atualizar o botão de Definir Sistema de Coordenadas
                        _CS = AGE.COORDINATES.AE_EPSG_CODE + ";" + AGE.COORDINATES.AE_EPSG_DESCRIPTION;
                        // The coordinate system taken from AGE.COORDINATES is rebuilt into the
                        // code;description form of _CS, saved to the user table by its code, and
                        // its description part is shown on the button label.
                        SaveCSInUserTable(Convert.ToInt32(AGE.COORDINATES.AE_EPSG_CODE));
                        definedCoordinates.Text = _CS.Split(Convert.ToChar(";"))[1];
                    } catch (Exception ex) {
                        // Errors inside the import show the full exception text; commandEnd still
                        // runs from the outer finally.
                        MessageBox.Show(ex.ToString(), AGK_Translation_Loader.I18n.TXT("@GOFARM_string69"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
            } finally { commandEnd(38, true, true, true, true, sender); }
        }

        /// <summary>
        /// Shows the surface dialog and dispatches to contouring from picked points or from map
        /// data, passing the dialog's DV and MAXSZ through unchanged.
        /// </summary>
        private void surfaceStripButton_Click(object sender, EventArgs e) {
            if (!verifyLogin(true)) return;

            buttonHelpLink("surfaceButton");

            commandInit("GOCRV", true, true, false, true, sender);

            try {
                SURFACE _form = new SURFACE();
                _form.ShowDialog();

                // The choice is read from the static AGENGINE._surfaceRet, not from the form
                // instance, so it reflects whatever the SURFACE dialog last stored there.
                SURFACE_RET r = AGENGINE._surfaceRet;

                // Return 1 contours the user's selected points, 2 reads map elevations for a
                // picked rectangle, and any other value does nothing.
                if (r.RETURN == 1) surfaceSelectPoints(r.DV, r.MAXSZ);
                if (r.RETURN == 2) surfaceGoogleImport(r.DV, r.MAXSZ);
            } catch (Exception ex) {
                MessageBox.Show(ex.ToString(), AGK_Translation_Loader.I18n.TXT("@GOFARM_string69"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            } finally { commandEnd(39, true, true, true, true, sender); }
        }

        /// <summary>
        /// Asks for a rectangle, reads elevation points inside it with AE_READ_MAPS in the current
        /// EPSG code, builds contours from them and draws each as a leveled polyline on the
        /// contours layer.
        /// </summary>
        private void surfaceGoogleImport(double DV, double MAXSZ) {
            try {
                doc.CommandAction.Undo("begin");

                VectorDraw.Professional.vdPrimaries.vdLayer L_MY_CONTOURS = criaLayer(LAY_CONTOURS, false, AGENGINE.RGB_CONTOURS);

                // Substring(2) drops the first two characters of the translated text before it is
                // shown as prompt and tooltip.
                doc.Prompt(" " + AGK_Translation_Loader.I18n.TXT("@GOFARM_string16").Substring(2));
                doc.ToolTipText = " " + AGK_Translation_Loader.I18n.TXT("@GOFARM_string16").Substring(2);
                gPoint p1 = null;
                StatusCode r = doc.ActionUtility.getUserPoint(out p1); // X1
                doc.Prompt(AGK_Translation_Loader.I18n.TXT("@GOFARM_string23"));
                doc.ToolTipText = "";
                // A StatusCode.None result for the first point ends the method before the
                // rectangle is asked for.
                if (r == StatusCode.None) return;
                doc.Prompt(" " + AGK_Translation_Loader.I18n.TXT("@GOFARM_string17").Substring(2));
                doc.ToolTipText = " " + AGK_Translation_Loader.I18n.TXT("@GOFARM_string17").Substring(2);
                gPoint p2 = (gPoint)doc.ActionUtility.getUserRect(p1); // X2
                doc.Prompt(AGK_Translation_Loader.I18n.TXT("@GOFARM_string23"));
                doc.ToolTipText = "";
                // A null second result from getUserRect ends the method without reading any map.
                if (p2 == null) return;
                Cursor.Current = Cursors.WaitCursor;
                gPoint p3 = new gPoint();
                // p3 starts at zero, so it becomes the corner opposite p1, offset by p2.y along X
                // and p2.z along Y. Example: p1 = (100, 200), p2.y = 50 and p2.z = -30 give p3 =
                // (150, 170).
                p3.x += p1.x + p2.y;
                p3.y += p1.y + p2.z;
                // A zero offset on either axis means a rectangle with no width or height, which is
                // rejected with an information message.
                if (p1.x == p3.x || p1.y == p3.y) {
                    MessageBox.Show(AGK_Translation_Loader.I18n.TXT("@GOFARM_string18").Substring(1), AGK_Translation_Loader.I18n.TXT("@GOFARM_string68"), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
                    return;
                }

                // Min and max are taken per axis so the box is the same whichever way the
                // rectangle was dragged; with the example above, bboxMin is (100, 170) and bboxMax
                // is (150, 200).
                double minX = Math.Min(p1.x, p3.x), minY = Math.Min(p1.y, p3.y);
                double maxX = Math.Max(p1.x, p3.x), maxY = Math.Max(p1.y, p3.y);
                Coordinate bboxMin = new Coordinate(minX, minY);
                Coordinate bboxMax = new Coordinate(maxX, maxY);

                string currentEPSG = Convert.ToInt32(_CS.Split(Convert.ToChar(";"))[0]).ToString();
                List<CoordinateZ> z = AGE.AGENGINE.AE_READ_MAPS(bboxMin, bboxMax, Convert.ToInt32(_CS.Split(Convert.ToChar(";"))[0]));

                List<AGENGINE.CNIVEL> vCONTORNO = AGENGINE.AGE_CREATE_CONTOURS(z, DV, MAXSZ);

                // Loop para desenhar cada contorno
                for (int i = 0; i < vCONTORNO.Count; i++) {
                    List<Coordinate> vCoords = new List<Coordinate>();
                    // Contour vertices are copied as 2D coordinates; the height travels separately
                    // in COTA and is handed to addPolylineCota as the polyline's level.
                    foreach (Coordinate c in vCONTORNO[i].COORDS) vCoords.Add(new Coordinate(c.X, c.Y));
                    addPolylineCota(vCoords, L_MY_CONTOURS, 0, vCONTORNO[i].COTA);
                }
                // The drawing is regenerated once after all contours are added.
                doc.CommandAction.RegenAll();
            } catch (Exception ex) {
                MessageBox.Show(ex.ToString(), AGK_Translation_Loader.I18n.TXT("@GOFARM_string69"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Builds contours from the user's selected drawing points, using each point's insertion z
        /// as its elevation, and draws them on the contours layer.
        /// </summary>
        private void surfaceSelectPoints(double DV, double MAXSZ) {
            try {
                doc.CommandAction.Undo("begin");

                VectorDraw.Professional.vdPrimaries.vdLayer L_MY_CONTOURS = criaLayer(LAY_CONTOURS, false, AGENGINE.RGB_CONTOURS);
                VectorDraw.Professional.vdPrimaries.vdLayer L_MY_POINT = criaLayer(AGE.AGENGINE.LAY_FIELD_POINTS, false, AGENGINE.RGB_FIELD_POINTS);

                vdSelection selPoint = cmdSelection(AGK_Translation_Loader.I18n.TXT("@SURFACE_btnCriar") + ":", "USER");
                Cursor.Current = Cursors.WaitCursor;
                // An empty or cancelled selection leaves without contouring.
                if (selPoint == null || selPoint.Count < 1) return;

                List<CoordinateZ> vPOINT = new List<CoordinateZ>();
                for (int i = 0; i < selPoint.Count; i++) {
                    // The type name is compared exactly, so only vdPoint entities are used and
                    // every other kind of entity in the selection is skipped.
                    if (selPoint[i].GetType().ToString() == "VectorDraw.Professional.vdFigures.vdPoint") {
                        vdPoint p = ((vdPoint)selPoint[i]);
                        vPOINT.Add(new CoordinateZ { X = p.InsertionPoint.x, Y = p.InsertionPoint.y, Z = p.InsertionPoint.z });
                    }
                }

                List<AGENGINE.CNIVEL> vCONTORNO = AGENGINE.AGE_CREATE_CONTOURS(vPOINT, DV, MAXSZ);

                // Loop para desenhar cada contorno
                for (int i = 0; i < vCONTORNO.Count; i++) {
                    List<Coordinate> vCoords = new List<Coordinate>();
                    foreach (Coordinate c in vCONTORNO[i].COORDS) vCoords.Add(new Coordinate(c.X, c.Y));
                    addPolylineCota(vCoords, L_MY_CONTOURS, 0, vCONTORNO[i].COTA);
                }
            } catch (Exception ex) {
                MessageBox.Show(ex.ToString(), AGK_Translation_Loader.I18n.TXT("@GOFARM_string69"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Keeps only the chosen contour polylines by marking every other contour on that layer as
        /// deleted.
        /// </summary>
        private void isolateStripButton1_Click(object sender, EventArgs e) {
            if (!verifyLogin(true)) return;

            buttonHelpLink("isolateButton");

            commandInit("GOISO", true, false, false, true, sender);
            try {
                 VectorDraw.Professional.vdPrimaries.vdLayer L_MY_CONTOURS = criaLayer(AGENGINE.LAY_CONTOURS, false, AGENGINE.RGB_CONTOURS);
                // Every layer is locked and only the contours layer unlocked while the user picks,
                // so the pick can only take contour entities; all layers are unlocked again right
                // after picking.
                doc.LockLayerMethod = vdDocument.LockLayerMethodEnum.Default;

                // Lock para todas as camadas
                for (int i = 0; i < doc.Layers.Count; i++) doc.Layers[i].Lock = true;

                // Unlock na camada de contornos
                L_MY_CONTOURS.Lock = false;

                vdSelection sel = doc.GetGripSelection();
                // Entities already gripped are used as the selection; the user is asked to pick
                // only when nothing is gripped.
                if (sel.Count == 0) sel = cmdSelection(AGK_Translation_Loader.I18n.TXT("@GOFARM_ttp98"), "USER");

                // Unlock nas camadas
                for (int i = 0; i < doc.Layers.Count; i++) doc.Layers[i].Lock = false;

                if (sel == null || sel.Count < 1) return;
                List<string> vLAYERS = new List<string>();
                var vIDS = new List<int>();
                var vPOL = new List<vdPolyline>();
                for (int i = 0; i < sel.Count; i++) {
                    // Only polylines on a layer whose name is exactly CONTOURS are kept, so
                    // vLAYERS ends up holding at most that one name.
                    if (sel[i].Layer.ToString() != "CONTOURS") continue;
                    if (sel[i].GetType().ToString() == "VectorDraw.Professional.vdFigures.vdPolyline") {
                        string layname = sel[i].Layer.ToString();
                        vdPolyline PL = (vdPolyline)sel[i];
                        if (!vLAYERS.Contains(layname)) vLAYERS.Add(layname);
                        vIDS.Add(PL.Id);
                        vPOL.Add(PL);
                    }
                }
                for (int i = 0; i < vLAYERS.Count; i++) {
                    string layName = vLAYERS[i];
                    vdLayer L1 = doc.Layers.FindName(layName);
                    if (L1 != null) {
                        // All not-yet-deleted entities on the layer are listed in eIDS and eTMP in
                        // the same order, so index j in both lists refers to the same figure.
                        Array _TMP = L1.GetReferenceObjects().GetNotDeletedItems();
                        List<int> eIDS = new List<int>();
                        vdEntities eTMP = new vdEntities();
                        for (int j = 0; j < _TMP.Length; j++) {
                            vdFigure TMP = _TMP.GetValue(j) as vdFigure;
                            eIDS.Add(TMP.Id);
                            eTMP.Add(TMP);
                        }
                        // Figures whose Id is not among the picked polylines are marked deleted.
                        // Example: the layer holds ids 5, 6 and 7 and 6 was picked, so 5 and 7 are
                        // deleted.
                        for (int j = 0; j < eIDS.Count; j++) {
                            if (!vIDS.Contains(eIDS[j])) {
                                eTMP[j].Deleted = true;
                            }
                        }
                    }
                }
                doc.CommandAction.RegenAll();
            } catch (Exception ex) { MessageBox.Show(ex.ToString(), AGK_Translation_Loader.I18n.TXT("@GOFARM_string69"), MessageBoxButtons.OK, MessageBoxIcon.Error); } finally { commandEnd(40, true, true, true, true, sender); }
        }

        /// <summary>
        /// Runs the smoothing dialog in a loop until the user confirms or cancels, allowing
        /// repeated Check and Clear rounds in between.
        /// </summary>
        private void smoothStripButton_Click(object sender, EventArgs e) {
            if (!verifyLogin(true)) return;

            buttonHelpLink("smoothButton");

            commandInit("GOSMO", true, false, false, true, sender);

            try {
                AGE.SMOOTHING _form = new AGE.SMOOTHING();
                bool loop = true;
                // The same form instance is shown on every pass, and each choice is read from the
                // static AGENGINE._smoothingRet after the dialog closes.
                while (loop) {
                    _form.ShowDialog();
                    switch (AGENGINE._smoothingRet.RETURN) {
                        // Only Cancel (0) and Ok (1) set loop to false; a return value outside 0
                        // to 3 matches no case and leaves loop true, so the dialog opens again.
                        case 0: //Cancel
                            loop = false;
                            break;

                        case 1: //Ok
                            bezier_spline(AGENGINE._smoothingRet.SpaceSamples, AGENGINE._smoothingRet.MinSpace, AGENGINE._smoothingRet.MaxSpace, AGENGINE._smoothingRet.IncludedAng, AGENGINE._smoothingRet.TurningRadius, AGENGINE._smoothingRet.DeleteLines, AGENGINE._smoothingRet.SmoothRegions);
                            loop = false;
                            break;

                        // Check runs analisar_curvas_piloto with the spacing, angle and radius
                        // values and then reopens the dialog.
                        case 2: //Check
                            analisar_curvas_piloto(AGENGINE._smoothingRet.MinSpace, AGENGINE._smoothingRet.MaxSpace, AGENGINE._smoothingRet.IncludedAng, AGENGINE._smoothingRet.TurningRadius);
                            loop = true;
                            break;

                        // Clear removes the figures on the temporary layer through clear_temp and
                        // then reopens the dialog.
                        case 3: //Clear
                            clear_temp();
                            loop = true;
                            break;
                    }
                }
            } finally { commandEnd(41, true, true, true, true, sender); }
        }

        /// <summary>
        /// Replaces each selected polyline with the smoothed pieces from AGE_SMOOTH_CURVE,
        /// optionally limited to closed regions picked in a second selection.
        /// </summary>
        private void bezier_spline(double SpaceSamples, double MinSpace, double MaxSpace, double IncludedAng, double TurningRadius, bool DeleteLines, bool PARTIAL) {
            try {
                vdSelection sel = new vdSelection();
                vdSelection gripSel = doc.GetGripSelection();
                // Gripped entities take priority; the user is asked to pick only when nothing is
                // gripped.
                if (gripSel.Count > 0) sel.AddRange(gripSel); else sel = cmdSelection(AGK_Translation_Loader.I18n.TXT("@SMOOTHING_string1"), "USER");
                if (sel == null || sel.Count < 1) return;
                //vPARTIAL
                List<List<Coordinate>> vPARTIAL = new List<List<Coordinate>>();
                // With PARTIAL set, a second pick collects closed polylines as region rings, each
                // closed by repeating its first vertex; an empty second pick cancels the whole
                // smoothing, and picked items that are not closed polylines are skipped. Without
                // PARTIAL, vPARTIAL stays empty.
                if (PARTIAL) {
                    vdSelection selPartial = cmdSelection(AGK_Translation_Loader.I18n.TXT("@SMOOTHING_string2"), "USER");
                    if (selPartial == null || selPartial.Count < 1) return;
                    for (int i = 0; i < selPartial.Count; i++) {
                        if (selPartial[i].GetType().ToString() == "VectorDraw.Professional.vdFigures.vdPolyline") {
                            vdPolyline polySelPartial = ((vdPolyline)selPartial[i]);
                            if (polySelPartial != null && polySelPartial.Flag == VectorDraw.Professional.Constants.VdConstPlineFlag.PlineClose) {
                                List<Coordinate> vCoordsTMP = new List<Coordinate>();
                                for (int j = 0; j < polySelPartial.VertexList.Count; j++) vCoordsTMP.Add(new Coordinate { X = polySelPartial.VertexList[j].x, Y = polySelPartial.VertexList[j].y });
                                vCoordsTMP.Add(vCoordsTMP[0]);
                                vPARTIAL.Add(vCoordsTMP);
                            }
                        }
                    }
                }

                //Loop principal
                for (int i = 0; i < sel.Count; i++) {
                    if (sel[i].GetType().ToString() == "VectorDraw.Professional.vdFigures.vdPolyline") {
                        vdPolyline curSelPoly = ((vdPolyline)sel[i]);
                        vdLayer curLay = curSelPoly.Layer;
                        int IsClosed = (curSelPoly.Flag == VectorDraw.Professional.Constants.VdConstPlineFlag.PlineClose) ? 1 : 0;
                        List<Coordinate> vCoords = new List<Coordinate>();

                        // Polylines with two or fewer vertices are left untouched.
                        if (curSelPoly.VertexList.Count > 2) {
                            for (int j = 0; j < curSelPoly.VertexList.Count; j++) vCoords.Add(new Coordinate { X = ((gPoint)curSelPoly.VertexList[j])[0], Y = ((gPoint)curSelPoly.VertexList[j])[1] });
                            List<List<Coordinate>> vCONTORNO = AGENGINE.AGE_SMOOTH_CURVE(vCoords, SpaceSamples, MinSpace, MaxSpace, IncludedAng, TurningRadius, vPARTIAL, 0);
                            if (vCONTORNO.Count > 0) {
                                // The level for all pieces comes from the start point's z, so
                                // every smoothed piece gets that one level even when the
                                // original's vertices differ in height.
                                gPoint vCORNER = ((vdCurve)curSelPoly).getStartPoint(); //Get level and apply to polyline

                                // Um polyline sai de um contono e pode virar um ou vários depois de suavizado. Todos terão XPROPERTIES iguais ao original.
                                for (int j = 0; j < vCONTORNO.Count; j++) {
                                    // Each piece is added on the original's layer with the
                                    // original's closed flag, and the original's XProperties are
                                    // copied into new vdXProperty objects with the same name and
                                    // value.
                                    vdPolyline TMP = addPolylineCota(vCONTORNO[j], curLay, IsClosed, vCORNER.z);
                                    for (int k = 0; k < curSelPoly.XProperties.Count; k++) {
                                        vdXProperty XP = new vdXProperty();
                                        XP.Name = curSelPoly.XProperties[k].Name;
                                        XP.PropValue = curSelPoly.XProperties[k].PropValue;
                                        TMP.XProperties.Add(XP);
                                    }
                                }

                                // The original is deleted only when DeleteLines is set and
                                // smoothing produced at least one piece; otherwise it stays beside
                                // the new pieces.
                                if (DeleteLines) curSelPoly.Deleted = true;
                            }
                        }
                    }
                }
                doc.CommandAction.RegenAll();
            } catch (Exception ex) { MessageBox.Show(ex.ToString(), AGK_Translation_Loader.I18n.TXT("@GOFARM_string69"), MessageBoxButtons.OK, MessageBoxIcon.Error); }
        }

        /// <summary>
        /// Marks every not-yet-deleted figure on the temporary layer as deleted, then clears the
        /// grips and redraws.
        /// </summary>
        private void clear_temp() {
            try {
                VectorDraw.Professional.vdPrimaries.vdLayer vdMY_LAYER = criaLayer(LAY_TEMP, false, System.Drawing.Color.White);
                Array Tmp = vdMY_LAYER.GetReferenceObjects().GetNotDeletedItems();

                if (Tmp == null || Tmp.Length < 1) return;
                for (int i = 0; i < Tmp.Length; i++) {
                    // Entries that are not vdFigure objects are skipped.
                    var figTmp = Tmp.GetValue(i) as VectorDraw.Professional.vdPrimaries.vdFigure;
                    if (figTmp != null) figTmp.Deleted = true;
                }
                clearGripset();
                doc.Redraw(true);
            } catch (Exception ex) { MessageBox.Show(ex.ToString(), AGK_Translation_Loader.I18n.TXT("@GOFARM_string69"), MessageBoxButtons.OK, MessageBoxIcon.Error); }
        }

    }
}
