/*
 * Toolbar handlers that edit the CAD drawing in `doc`: joining entities, freezing and thawing
 * layers, the object snap dialog, trimming and splitting polylines, tracing a boundary from
 * points, and numbering field blocks. Most handlers check `verifyLogin`, then bracket their work
 * between `commandInit` and a `commandEnd` in `finally`, and show any exception in a message box.
 * The geometric commands take the grip selection or prompt through `cmdSelection`, turn each
 * `vdPolyline` into a list of NetTopologySuite `Coordinate`s and hand these to an `AGE.AGENGINE`
 * routine. Its results are written back with `addPolyline`, and the source polylines are marked
 * `Deleted`. Modal dialogs (TRIM, BOUNDARIES, BREAK, NUMBERING) report the user's choice through
 * static `AGENGINE._...Ret` fields, which are read right after `ShowDialog` returns.
 */
using AGE;
using NetTopologySuite.Geometries;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using VectorDraw.Actions;
using VectorDraw.Geometry;
using VectorDraw.Professional.Actions;
using VectorDraw.Professional.Constants;
using VectorDraw.Professional.Dialogs;
using VectorDraw.Professional.vdCollections;
using VectorDraw.Professional.vdObjects;
using VectorDraw.Professional.vdPrimaries;
using AGK_Translation_Loader;

namespace IxlaBex
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Joins entities with `CmdJoin`, using the grip selection if there is one and otherwise
        /// prompting. The first selected entity's layer is captured before the join and copied to
        /// the joined result, so joining three pieces on layer A leaves the new entity on A.
        /// </summary>
        public void joinButton_Click(object sender, EventArgs e)
        {
            if (!verifyLogin(true)) return;
            commandInit("PE", true, false, false, true, null);
            try
            {
                vdLayer l = null;
                VectorDraw.Professional.vdCollections.vdSelection sel = doc.GetGripSelection();
                bool ok = false;
                // Count of not-deleted entities before the join. A join that changes this count is
                // taken as having produced a new entity at the end of the collection; if the count
                // is unchanged, no layer is reassigned.
                int a = doc.ActiveLayOut.Entities.GetNotDeletedItems().Length;
                if (sel != null && sel.Count > 0)
                {
                    l = sel[0].Layer;
                    ok = doc.CommandAction.CmdJoin(sel);
                    if (ok && a != doc.ActiveLayOut.Entities.GetNotDeletedItems().Length)
                    {
                        // Puts the last entity in the layout, taken as the join result, on the
                        // captured layer.
                        doc.ActiveLayOut.Entities.Last.Layer = l;
                    }
                }
                else
                {
                    // The first character of the translated prompt text is dropped before it is
                    // shown; the other prompts in this file do the same.
                    sel = cmdSelection(I18n.TXT("@GOFARM_string3").Substring(1), "USER");
                    if ((sel == null) || (sel.Count < 1)) return;
                    l = sel[0].Layer;
                    ok = doc.CommandAction.CmdJoin(sel);
                    if (ok && a != doc.ActiveLayOut.Entities.GetNotDeletedItems().Length)
                    {
                        doc.ActiveLayOut.Entities.Last.Layer = l;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), I18n.TXT("@GOFARM_string69"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                // Sits in `finally`, so it still runs after the early return when the prompt
                // yields nothing.
                commandEnd(62, true, true, true, true, null);
            }
        }

        /// <summary>
        /// Undoes isolation by thawing every layer in `doc.Layers` and removing each layer's
        /// `ToString()` name from `LAYERSISO`, then regenerating so frozen entities show again.
        /// </summary>
        public void reverseIsolate_Click(object sender, EventArgs e)
        {
            if (!verifyLogin(true)) return;
            string comando = "GOREV";
            commandInit(comando, true, true, false, true, null);
            try
            {
                vdLayers layers = doc.Layers;
                for (int i = 0; i < layers.Count; i++)
                {
                    layers[i].Frozen = false;
                    LAYERSISO.Remove(layers[i].ToString());
                }
                doc.CommandAction.RegenAll();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), I18n.TXT("@GOFARM_string69"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                commandEnd(65, true, true, true, true, null);
            }
        }

        /// <summary>
        /// Freezes every layer that holds none of the selected entities. Example: a selection on
        /// layers A, B, A gives e1 = [A, B]; in a drawing with layers A, B and C, only C is frozen.
        /// </summary>
        public void isolateLayer_Click(object sender, EventArgs e)
        {
            if (!verifyLogin(true)) return;
            string comando = "GOISL";
            commandInit(comando, true, false, false, true, null);
            try
            {
                VectorDraw.Professional.vdCollections.vdSelection sel = doc.GetGripSelection();
                if (sel == null || sel.Count == 0) sel = cmdSelection(I18n.TXT("@GOFARM_string4").Substring(1), "USER");
                if ((sel == null) || (sel.Count < 1)) return;
                vdLayers ls = doc.Layers;
                Array layers = ls.GetNotDeletedItems();
                // Distinct upper-case layer names of the selected entities; comparing in upper
                // case makes names that differ only by case count as the same layer.
                List<string> e1 = new List<string>();
                for (int i = 0; i < sel.Count; i++)
                {
                    string sellayer1 = sel[i].Layer.ToString().ToUpper();
                    if (!e1.Contains(sellayer1)) e1.Add(sellayer1);
                }
                // Walks only the not-deleted layers, so deleted layers are neither frozen nor
                // recorded.
                for (int k = 0; k < layers.Length; k++)
                {
                    string sellayer = layers.GetValue(k).ToString().ToUpper();
                    if (!e1.Contains(sellayer)) ls.FindName(sellayer).Frozen = true;
                    // Every visited layer name goes into `LAYERSISO`, whether or not it was
                    // frozen.
                    LAYERSISO.Add(sellayer);
                }
                // Regeneration is needed for the new frozen states to show on screen.
                doc.CommandAction.RegenAll();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), I18n.TXT("@GOFARM_string69"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                commandEnd(64, true, true, true, true, null);
            }
        }

        /// <summary>
        /// Shows the object snap dialog and stores the snap mode chosen there in `OsnapDefault`.
        /// This handler has no try/finally, so an exception from the dialog skips `commandEnd`.
        /// </summary>
        private void osnapDialogButton_Click(object sender, EventArgs e)
        {
            if (!verifyLogin(true)) return;
            commandInit("OSNAP", true, true, false, true, null);
            OSnapDialog.Show(doc, activeVdControl);
            OsnapDefault = doc.osnapMode;
            commandEnd(120, true, true, false, true, null);
        }
        /// <summary>
        /// Trims polylines. After the TRIM dialog, `_trimRet.RETURN` 1 or 2 clips a second
        /// selection against closed boundaries from a first selection, 3 runs `TrimByPairs`, and
        /// any other value does nothing. `TIPO` 1 sets the flag passed to `AGE_TRIM` to false,
        /// otherwise true.
        /// </summary>
        private void GoTrimStripButton_Click(object sender, EventArgs e)
        {
            if (!verifyLogin(true)) return;
            buttonHelpLink("GoTrimStripButton");
            commandInit("GOTRM", true, true, false, true, sender);
            try
            {
                TRIM trim = new TRIM();
                trim.ShowDialog();

                switch (AGE.AGENGINE._trimRet.RETURN)
                {
                    case 1:
                    case 2:
                        #region
                        // First prompt: the boundary polylines; second prompt: the polylines to
                        // trim. An empty answer to either prompt ends the command with nothing
                        // changed.
                        VectorDraw.Professional.vdCollections.vdSelection sel = cmdSelection(I18n.TXT("@TRIM_string1").Substring(1), "USER");
                        if ((sel == null) || (sel.Count < 1)) return;
                        VectorDraw.Professional.vdCollections.vdSelection sel2 = cmdSelection(I18n.TXT("@TRIM_string2").Substring(1), "USER");
                        if ((sel2 == null) || (sel2.Count < 1)) return;
                        List<List<NetTopologySuite.Geometries.Coordinate>> LINESP = new List<List<NetTopologySuite.Geometries.Coordinate>>();
                        List<List<NetTopologySuite.Geometries.Coordinate>> LINESL = new List<List<NetTopologySuite.Geometries.Coordinate>>();
                        List<string> LINESLAYER = new List<string>();
                        for (int i = 0; i < sel.Count; i++)
                        {
                            // Matches on the exact runtime type name, so only `vdPolyline` itself
                            // qualifies, not any derived type.
                            if (sel[i].GetType().ToString() == "VectorDraw.Professional.vdFigures.vdPolyline")
                            {
                                VectorDraw.Professional.vdFigures.vdPolyline apl = sel[i] as VectorDraw.Professional.vdFigures.vdPolyline;
                                List<NetTopologySuite.Geometries.Coordinate> tmp = new List<NetTopologySuite.Geometries.Coordinate>();
                                for (int j = 0; j < apl.VertexList.Count; j++)
                                {
                                    tmp.Add(new NetTopologySuite.Geometries.Coordinate() { X = apl.VertexList[j][0], Y = apl.VertexList[j][1] });
                                }
                                // The first vertex is repeated regardless of the polyline's closed
                                // flag, so each boundary is always passed as a closed ring.
                                tmp.Add(tmp[0]);
                                LINESP.Add(tmp);
                                // `LINESLAYER` holds handles, not layer names; these handles keep
                                // the boundaries out of the set being trimmed.
                                LINESLAYER.Add(apl.Handle.ToString());
                            }
                        }
                        // Output layer. It defaults to "0" but is overwritten for each polyline in
                        // the second selection, so results land on the layer of the last
                        // `vdPolyline` there.
                        vdLayer l = doc.Layers.FindName("0");
                        List<List<NetTopologySuite.Geometries.Coordinate>> LINES = new List<List<NetTopologySuite.Geometries.Coordinate>>();
                        List<string> LAYERS = new List<string>();
                        List<int> COUNTLAYER = new List<int>();
                        for (int i = 0; i < sel2.Count; i++)
                        {
                            if (sel2[i].GetType().ToString() == "VectorDraw.Professional.vdFigures.vdPolyline")
                            {
                                VectorDraw.Professional.vdFigures.vdPolyline apl = sel2[i] as VectorDraw.Professional.vdFigures.vdPolyline;
                                List<NetTopologySuite.Geometries.Coordinate> tmp = new List<NetTopologySuite.Geometries.Coordinate>();
                                l = apl.Layer;
                                // A polyline that is also a boundary keeps an empty `tmp` and so
                                // is neither trimmed nor deleted.
                                if (!LINESLAYER.Contains(apl.Handle.ToString()))
                                {
                                    if (!LAYERS.Contains(apl.Layer.ToString()))
                                    {
                                        LAYERS.Add(apl.Layer.ToString());
                                        COUNTLAYER.Add(1);
                                    }
                                    else
                                        COUNTLAYER[LAYERS.IndexOf(apl.Layer.ToString())] = COUNTLAYER[LAYERS.IndexOf(apl.Layer.ToString())] + 1;
                                    for (int j = 0; j < apl.VertexList.Count; j++)
                                    {
                                        tmp.Add(new NetTopologySuite.Geometries.Coordinate() { X = apl.VertexList[j][0], Y = apl.VertexList[j][1] });
                                    }
                                    // Only closed polylines get their first point repeated; open
                                    // ones stay open lines.
                                    if (apl.Flag == VdConstPlineFlag.PlFlagCLOSE) tmp.Add(tmp[0]);
                                    // The original is deleted before trimming; the pieces returned
                                    // by `AGE_TRIM` replace it.
                                    apl.Deleted = true;
                                }
                                if (tmp.Count > 0)
                                    LINES.Add(tmp);
                            }
                        }
                        int maxi = 0;
                        int maxval = 0;
                        for (int i = 0; i < COUNTLAYER.Count; i++)
                        {
                            if (COUNTLAYER[i] > maxval)
                            {
                                maxval = COUNTLAYER[i];
                                maxi = i;
                            }
                        }

                        bool interna = true;
                        if (AGE.AGENGINE._trimRet.TIPO == 1)
                            interna = false;
                        List<List<NetTopologySuite.Geometries.Coordinate>> res = AGE.AGENGINE.AGE_TRIM(LINESP, LINES, interna);
                        if (res.Count > 0)
                        {
                            foreach (List<NetTopologySuite.Geometries.Coordinate> l1 in res)
                            {
                                // Each result is added as a new polyline on the output layer
                                // chosen above.
                                addPolyline(l1, l, 0);
                            }
                        }
                        #endregion
                        break;
                    case 3:
                        TrimByPairs(AGE.AGENGINE._trimRet.MAXDIST, AGE.AGENGINE._trimRet.JUSTCLOSED);
                        break;
                    default:
                        break;
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), I18n.TXT("@GOFARM_string69"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                commandEnd(66, true, true, true, true, sender);
            }
        }

        /// <summary>
        /// Second trim mode. The first selection supplies cutting polylines, limited to closed ones
        /// when `JUSTCLOSED` is set, with arc segments turned into points. The second supplies
        /// polylines to cut, leaving out any already in the first. `AGE_PAIR_CUT` receives both
        /// sets together with `MAXDIS`. This method has no `commandInit` of its own and runs inside
        /// the bracket opened by `GoTrimStripButton_Click`.
        /// </summary>
        public void TrimByPairs(double MAXDIS, bool JUSTCLOSED)
        {
            VectorDraw.Professional.vdCollections.vdSelection sel1 = cmdSelection(I18n.TXT("@TRIM_string3").Substring(1), "USER");
            if ((sel1 == null) || (sel1.Count <= 0)) return;
            // The wait cursor is set after the first prompt, and set again after the second, since
            // user interaction can reset it.
            System.Windows.Forms.Cursor.Current = Cursors.WaitCursor;

            try
            {
                List<List<NetTopologySuite.Geometries.Coordinate>> LINES1 = new List<List<NetTopologySuite.Geometries.Coordinate>>();
                List<vdHandle> LINES1H = new List<vdHandle>();

                for (int i = 0; i < sel1.Count; i++)
                {
                    if (sel1[i].GetType().ToString() == "VectorDraw.Professional.vdFigures.vdPolyline")
                    {
                        VectorDraw.Professional.vdFigures.vdPolyline apl = sel1[i] as VectorDraw.Professional.vdFigures.vdPolyline;
                        if (JUSTCLOSED && (apl.Flag == VdConstPlineFlag.PlFlagOPEN)) continue;
                        gPoints pontos = new gPoints();
                        // One pass per vertex index; `GetFigureAtSegmentIndex` gives the segment
                        // starting there, and only segments that come back as `vdArc` are treated
                        // as arcs.
                        for (int z = 0; z < apl.VertexList.Count; z++)
                        {
                            VectorDraw.Professional.vdFigures.vdCurve XC = apl.GetFigureAtSegmentIndex(z);
                            if (XC is VectorDraw.Professional.vdFigures.vdArc)
                            {
                                VectorDraw.Professional.vdFigures.vdArc arco = XC as VectorDraw.Professional.vdFigures.vdArc;
                                if (arco == null) continue;
                                double t00 = arco.StartAngle, t11 = arco.EndAngle;
                                vdLayer ll = arco.Layer;
                                gPoint ptm = arco.Center;
                                double rr = arco.Radius;
                                AGE.AGENGINE.AGE_GEOMETRY Arc = new AGE.AGENGINE.AGE_GEOMETRY();
                                Arc.CENTRO = new NetTopologySuite.Geometries.Coordinate(ptm.x, ptm.y);
                                Arc.RAIO = rr;
                                Arc.ANGINI = t00;
                                Arc.ANGFIN = t11;
                                Arc.CCW = true;
                                // `PI180` is one degree in radians; it and 0.5 are passed to
                                // `AGE_ARC2SEGS`, which returns the arc as a list of points.
                                double PI180 = Math.PI / 180;
                                List<NetTopologySuite.Geometries.Coordinate> arcpts = AGE.AGENGINE.AGE_ARC2SEGS(Arc, PI180, 0.5);
                                if (pontos.Count > 0)
                                {
                                    // Drops the arc's first point when it lies within 0.01 of the
                                    // last stored point, so the joint between segments is not
                                    // duplicated.
                                    if (pontos.Last().Distance2D(new gPoint(arcpts[0].X, arcpts[0].Y)) < 0.01) arcpts.RemoveAt(0);
                                }
                                for (int i9 = 0; i9 < arcpts.Count; i9++)
                                {
                                    gPoint p1t = new gPoint(arcpts[i9].X, arcpts[i9].Y);
                                    pontos.Add(p1t);
                                }
                            }
                            else
                            {
                                gPoint pxy = apl.VertexList[z].AsgPoint();
                                if (pontos.Count > 0)
                                {
                                    // Straight vertices closer than 0.01 to the previous point are
                                    // skipped. Example: after (10, 0.005), a vertex at (10, 0) is
                                    // not added.
                                    if (pontos.Last().Distance2D(pxy) > 0.01)
                                        pontos.Add(apl.VertexList[z].AsgPoint());
                                }
                                else
                                {
                                    pontos.Add(apl.VertexList[z].AsgPoint());
                                }
                            }
                        }
                        // The polyline's end point is appended after the loop to finish the point
                        // list.
                        pontos.Add(apl.getEndPoint());
                        List<NetTopologySuite.Geometries.Coordinate> tmp = new List<NetTopologySuite.Geometries.Coordinate>();
                        foreach (gPoint p in pontos)
                            tmp.Add(new NetTopologySuite.Geometries.Coordinate(p.x, p.y));
                        // Handles of the cutting polylines are kept so the second selection can
                        // exclude them.
                        LINES1H.Add(apl.Handle);
                        LINES1.Add(tmp);
                    }
                }
                // Redraws before the second prompt so the screen is current while the user picks.
                doc.Redraw(true);
                VectorDraw.Professional.vdCollections.vdSelection sel = cmdSelection(I18n.TXT("@TRIM_string4").Substring(1), "USER");
                if ((sel == null) || (sel.Count < 1)) return;
                System.Windows.Forms.Cursor.Current = Cursors.WaitCursor;
                List<List<NetTopologySuite.Geometries.Coordinate>> LINES2 = new List<List<NetTopologySuite.Geometries.Coordinate>>();
                List<string> LAYER2 = new List<string>();
                for (int i = 0; i < sel.Count; i++)
                {
                    if (sel[i].GetType().ToString() == "VectorDraw.Professional.vdFigures.vdPolyline")
                    {
                        if (!LINES1H.Contains(sel[i].Handle))
                        {
                            VectorDraw.Professional.vdFigures.vdPolyline apl = sel[i] as VectorDraw.Professional.vdFigures.vdPolyline;
                            string lay = apl.Layer.Name;
                            LAYER2.Add(lay);
                            List<NetTopologySuite.Geometries.Coordinate> tmp = new List<NetTopologySuite.Geometries.Coordinate>();
                            for (int j = 0; j < apl.VertexList.Count; j++) tmp.Add(new NetTopologySuite.Geometries.Coordinate(apl.VertexList[j].x, apl.VertexList[j].y));
                            // Only lines with at least two points are cut; only those originals
                            // are deleted, to be replaced by the pieces.
                            if (tmp.Count > 1)
                            {
                                LINES2.Add(tmp);
                                apl.Deleted = true;
                            }
                        }
                    }
                }
                // `res[i]` holds the pieces for the i-th line to cut, and `LAYER2[i]` names its
                // layer, so each set of pieces is placed on its source polyline's layer.
                List<List<List<NetTopologySuite.Geometries.Coordinate>>> res = AGE.AGENGINE.AGE_PAIR_CUT(LINES1, LINES2, LAYER2, MAXDIS);
                for (int i = 0; i < res.Count; i++)
                {
                    vdLayer l = doc.Layers.FindName(LAYER2[i]);
                    foreach (List<NetTopologySuite.Geometries.Coordinate> c1 in res[i])
                    {
                        // Pieces that collapsed to a single point are dropped.
                        if (c1.Count > 1)
                            addPolyline(c1, l, 0);
                    }
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), I18n.TXT("@GOFARM_string69"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Traces a boundary around selected geometry. After the BOUNDARIES dialog returns 1, the
        /// inputs are the insertion points of selected `vdPoint`s and every vertex of selected
        /// polylines, with the dialog's `HOLES` and `MAXD` values. The rings returned by
        /// `AGE_BOUNDARY` are drawn on the layer returned by `criaLayer` for `LAY_FIELDS`, which is
        /// then switched on.
        /// </summary>
        private void boundaryButton_Click(object sender, EventArgs e)
        {
            if (!verifyLogin(true)) return;
            buttonHelpLink("boundaryButton");
            commandInit("GOBND", true, true, false, true, sender);
            try
            {

                vdLayer l = criaLayer(LAY_FIELDS, false, AGE.AGENGINE.RGB_FIELDS);
                List<NetTopologySuite.Geometries.Coordinate> pts = new List<NetTopologySuite.Geometries.Coordinate>();
                BOUNDARIES b = new BOUNDARIES();
                b.ShowDialog();
                switch (AGE.AGENGINE._boundariesRet.RETURN)
                {
                    case 1:
                        #region
                        bool holes = AGE.AGENGINE._boundariesRet.HOLES;
                        double maxd = AGE.AGENGINE._boundariesRet.MAXD;

                        VectorDraw.Professional.vdCollections.vdSelection sel = cmdSelection(I18n.TXT("@GOFARM_string4").Substring(1), "USER");
                        if ((sel == null) || (sel.Count < 1)) return;
                        // Other entity types in the selection add no points.
                        for (int i = 0; i < sel.Count; i++)
                        {
                            if (sel[i].GetType().ToString() == "VectorDraw.Professional.vdFigures.vdPoint")
                            {
                                VectorDraw.Professional.vdFigures.vdPoint pt = sel[i] as VectorDraw.Professional.vdFigures.vdPoint;
                                pts.Add(new NetTopologySuite.Geometries.Coordinate(pt.InsertionPoint.x, pt.InsertionPoint.y));
                            }
                            else if (sel[i].GetType().ToString() == "VectorDraw.Professional.vdFigures.vdPolyline")
                            {
                                VectorDraw.Professional.vdFigures.vdPolyline ln = sel[i] as VectorDraw.Professional.vdFigures.vdPolyline;
                                for (int j = 0; j < ln.VertexList.Count; j++)
                                {
                                    pts.Add(new NetTopologySuite.Geometries.Coordinate(ln.VertexList[j].x, ln.VertexList[j].y));
                                }
                            }
                        }

                        List<List<NetTopologySuite.Geometries.Coordinate>> out1 = AGE.AGENGINE.AGE_BOUNDARY(pts, maxd, holes);
                        // Uses the overload that takes a list of rings, passing 1 rather than the
                        // 0 used for single polylines elsewhere in this file.
                        addPolyline(out1, l, 1);
                        // Turns the target layer on so the new boundary is visible after
                        // regeneration.
                        l.On = true;
                        doc.CommandAction.RegenAll();

                        #endregion
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), I18n.TXT("@GOFARM_string69"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                commandEnd(67, true, true, true, true, sender);
            }
        }

        /// <summary>
        /// Splits polylines. When the BREAK dialog returns 1, its criterion, distance, vertex
        /// count, angle and rounding values are forwarded to `break_curves`; any other return does
        /// nothing.
        /// </summary>
        private void breakLinesButton_Click(object sender, EventArgs e)
        {
            if (!verifyLogin(true)) return;
            buttonHelpLink("breakLinesButton");
            commandInit("GOSEG", true, false, false, true, sender);
            try
            {
                BREAK b = new BREAK();
                b.ShowDialog();
                switch (AGE.AGENGINE._breakRet.RETURN)
                {
                    case 1:
                        #region
                        break_curves(AGE.AGENGINE._breakRet.Criterio, AGE.AGENGINE._breakRet.Distancia, AGE.AGENGINE._breakRet.Vertices, AGE.AGENGINE._breakRet.Angulo, AGE.AGENGINE._breakRet.Round);
                        break;

                    #endregion
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), I18n.TXT("@GOFARM_string69"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                commandEnd(68, true, true, true, true, sender);
            }
        }
        /// <summary>
        /// Splits each selected polyline with the AGE routine chosen by `CRITERIO`. Selection comes
        /// from grips or from a prompt. Pieces are added on the source polyline's layer.
        /// </summary>
        private void break_curves(string CRITERIO, double DISTANCIA, int VERTICES, double ANGULO, string ROUND)
        {
            if (!verifyLogin(true)) return;
            try
            {
                vdSelection sel1;
                VectorDraw.Professional.vdCollections.vdSelection sell = doc.GetGripSelection();
                // A non-empty grip selection is used as is; otherwise the user is prompted.
                if (sell.Count > 0)
                    sel1 = sell;
                else
                    sel1 = cmdSelection(I18n.TXT("@GOFARM_string3").Substring(1), "USER");

                if ((sel1 == null) || (sel1.Count < 1)) return;
                System.Windows.Forms.Cursor.Current = Cursors.WaitCursor;
                List<List<NetTopologySuite.Geometries.Coordinate>> LINES = new List<List<NetTopologySuite.Geometries.Coordinate>>();
                for (int i = 0; i < sel1.Count; i++)
                {
                    if (sel1[i].GetType().ToString() == "VectorDraw.Professional.vdFigures.vdPolyline")
                    {
                        VectorDraw.Professional.vdFigures.vdPolyline ppl = sel1[i] as VectorDraw.Professional.vdFigures.vdPolyline;
                        List<NetTopologySuite.Geometries.Coordinate> tmp = new List<NetTopologySuite.Geometries.Coordinate>();
                        for (int j = 0; j < ppl.VertexList.Count; j++) tmp.Add(new NetTopologySuite.Geometries.Coordinate() { X = ppl.VertexList[j][0], Y = ppl.VertexList[j][1] });
                        // Closed polylines get their first point repeated so the closing segment
                        // is part of the line being split.
                        if (ppl.Flag == VdConstPlineFlag.PlFlagCLOSE) tmp.Add(tmp[0]);
                        // A line needs at least two points to be split.
                        if (tmp.Count > 1)
                        {
                            LINES.Add(tmp);
                            List<List<NetTopologySuite.Geometries.Coordinate>> outn = new List<List<NetTopologySuite.Geometries.Coordinate>>();
                            // The criterion must match "Distancia", "Vertices" or "Angulo"
                            // exactly. Any other value leaves `outn` empty, so nothing is added
                            // and the polyline is kept.
                            switch (CRITERIO)
                            {
                                case "Distancia":
                                    outn = AGE.AGENGINE.AGE_BREAK_BYDIST(tmp, DISTANCIA, ROUND);
                                    break;
                                case "Vertices":
                                    outn = AGE.AGENGINE.AGE_BREAK_BYVERTICES(tmp, VERTICES);
                                    break;
                                case "Angulo":
                                    outn = AGE.AGENGINE.AGE_BREAK_BYANGLE(tmp, ANGULO);
                                    break;
                                default:
                                    break;
                            }
                            foreach (List<NetTopologySuite.Geometries.Coordinate> c1 in outn)
                            {
                                addPolyline(c1, ppl.Layer, 0);
                            }
                            // The source polyline is deleted whenever the splitter returned at
                            // least one piece, so the pieces replace it.
                            if (outn.Count > 0) ppl.Deleted = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), I18n.TXT("@GOFARM_string69"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Numbers fields. `dadosDosTalhoes` scans the field blocks first; an empty number means
        /// the block could not be found or loaded, and the command stops with a warning. Otherwise
        /// the NUMBERING dialog chooses between renumbering (1) and inserting an area table (2).
        /// </summary>
        private void numberingStripButton_Click(object sender, EventArgs e)
        {
            if (!verifyLogin(true)) return;
            buttonHelpLink("GONUM");
            commandInit("GONUM", true, true, false, true, sender);
            try
            {
                string NRO = "1";
                System.Windows.Forms.Cursor.Current = Cursors.WaitCursor;
                // Returns the next free number, the attribute values of each field and the summed
                // area.
                var dados = dadosDosTalhoes();
                NRO = dados.NRO;
                List<List<string>> talhoes1 = dados.talhoes;
                double areatotal = dados.areaTotal;
                // The default cursor is restored before any message box or dialog appears.
                System.Windows.Forms.Cursor.Current = Cursors.Default;
                if (NRO == "")
                {
                    MessageBox.Show(I18n.TXT("@GOFARM_string38"), I18n.TXT("@GOFARM_string68"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
                // `_NRO` is the field `dadosDosTalhoes` just set, so it holds the same number as
                // `NRO`, and that number becomes the dialog's suggested next number.
                AGE.NUMBERING.PROXNUM = int.Parse(_NRO);
                NUMBERING n = new NUMBERING();
                n.ShowDialog();
                switch (AGE.AGENGINE._numberingRet.RETURN)
                {
                    case 1:
                        numerar_talhoes(AGE.AGENGINE._numberingRet.NroInicial, AGE.AGENGINE._numberingRet.UniArea, areatotal);
                        break;
                    case 2:
                        InserirTabelaAreas(talhoes1, areatotal);
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), I18n.TXT("@GOFARM_string69"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                commandEnd(71, true, true, true, true, sender);
            }
        }
        /// <summary>
        /// Collects the inserts of the "area_de_talhao" block and loads the block from disk if the
        /// drawing lacks it. For each non-deleted insert it resets placeholder attributes and
        /// records attributes 0 to 2 as strings. It also sums attribute 2 as area and tracks in
        /// `_NRO` the next number after the highest one seen. It returns ("", null, 0) when the
        /// block cannot be loaded or any exception occurs.
        /// </summary>
        private (string NRO, List<List<string>> talhoes, double areaTotal) dadosDosTalhoes()
        {
            try
            {
                _NRO = "1";
                vdBlock bl = doc.Blocks.FindName("area_de_talhao");
                if (bl == null)
                {
                    bl = doc.Blocks.AddFromFile(@"C:\Teltano\AgroCAD\DWG\area_de_talhao.dwg", false);
                    if (bl == null)
                    {
                        MessageBox.Show(I18n.TXT("@GOFARM_string38"), I18n.TXT("@GOFARM_string68"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return ("", null, 0);
                    }
                }
                List<List<string>> talhoes = new List<List<string>>();
                double areatotal = 0;
                // Each reference is checked with `as vdInsert`; references of other types are
                // skipped.
                vdBaseObject[] blrefs = bl.GetReferenceObjects();
                if (blrefs != null)
                {
                    Array ref1 = ((IEnumerable<vdBaseObject>)blrefs).ToArray<vdBaseObject>();
                    for (int i = 0; i < ref1.Length; i++)
                    {
                        VectorDraw.Professional.vdFigures.vdInsert bli = ref1.GetValue(i) as VectorDraw.Professional.vdFigures.vdInsert;
                        if (bli != null)
                        {
                            if (bli.Deleted == false)
                            {
                                List<string> talhaoi = new List<string>();
                                // Attributes are read by position, so each insert needs at least
                                // three; fewer throws and the whole scan returns the empty result.
                                if (bli.Attributes[0].TextString == "NRO")
                                {
                                    // A placeholder number takes the current `_NRO`, and the check
                                    // below then advances `_NRO`. Example: inserts numbered 3 and
                                    // then "NRO" give 3 → `_NRO` "4"; the placeholder becomes "4",
                                    // and `_NRO` becomes "5".
                                    bli.Attributes[0].TextString = _NRO;
                                    bli.Attributes[0].ValueString = _NRO;
                                }
                                if (bli.Attributes[1].TextString == "AREA")
                                {
                                    bli.Attributes[1].TextString = "0 ha";
                                }
                                if (bli.Attributes[1].TextString == "AREAREAL")
                                {
                                    bli.Attributes[1].TextString = "0";
                                }
                                talhaoi.Add(bli.Attributes[0].ValueString);
                                talhaoi.Add(bli.Attributes[1].ValueString);
                                talhaoi.Add(bli.Attributes[2].ValueString);
                                talhoes.Add(talhaoi);
                                // Area is parsed with the current culture; a value that does not
                                // parse adds 0 to the total.
                                bool success2 = Double.TryParse(bli.Attributes[2].ValueString, out double areaI);
                                if (!success2) areaI = 0;
                                areatotal += areaI;
                                bool success0 = Int32.TryParse(bli.Attributes[0].ValueString, out int nn); if (success0)
                                {
                                    bool success1 = Int32.TryParse(_NRO, out int _nn); ;
                                    if (success1)
                                    {
                                        // `_NRO` becomes `nn + 1` whenever `nn` is not below it.
                                        // Example: numbers 3, 7, 5 move it from "1" to "4", then
                                        // "8", and 5 leaves it at "8".
                                        if (nn < _nn) { }
                                        else
                                            _NRO = (nn + 1).ToString();
                                    }
                                }
                            }
                        }
                    }
                }
                return (_NRO, talhoes, areatotal);
            }
            catch (Exception ex)
            {
                // On failure an empty number is returned, which the caller treats like a missing
                // block.
                MessageBox.Show(ex.ToString(), I18n.TXT("@GOFARM_string69"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                return ("", null, 0);
            }
        }
    }
}
