/*
 * Provides interactive polyline-editing commands on a VectorDraw document: splitting a picked
 * polyline at picked points, a dialog-driven choice between a turning command and a line-cutting
 * command, cutting open lines against boundary lines built from a closed polyline, and a repeating
 * multi-mode selection prompt. Vertex lists are copied into NetTopologySuite Coordinate lists,
 * passed to AGENGINE routines, and the results are written back with addPolyline. The two toolbar
 * handlers check the login first, wrap their work between commandInit and commandEnd, and show any
 * exception in a message box. After each user input the prompt is reset to the same shared text
 * and the tooltip is cleared.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using VectorDraw.Actions;
using VectorDraw.Geometry;
using VectorDraw.Professional.ActionUtilities;
using VectorDraw.Professional.Constants;
using VectorDraw.Professional.vdCollections;
using VectorDraw.Professional.vdFigures;
using VectorDraw.Professional.vdObjects;
using VectorDraw.Professional.vdPrimaries;
using VectorDraw.Render;
using AGE;
using AGK_Translation_Loader;
using NetTopologySuite.Geometries;
using System.Drawing;
using NetTopologySuite.Planargraph;

namespace IxlaBex
{
    public partial class Form1 : Form
    {
        //GOSPL: Divide a polilinha escolhida nos pontos indicados;
        private void splitLinesStripButton_Click(object sender, EventArgs e)
        {
            // A failed login returns before commandInit, so no matching commandEnd is needed.
            if (!verifyLogin(true)) return;
            buttonHelpLink(nameof(GOSPL));
            commandInit(nameof(GOSPL), true, true, false, true, sender);
            try
            {
                VectorDraw.Professional.vdPrimaries.vdFigure fig = null;
                VectorDraw.Geometry.gPoint pt;
                List<Coordinate> localPTS;
                List<Coordinate> allPTS;
                VectorDraw.Professional.vdPrimaries.vdLayer layer;
                // The exact runtime type name is compared, so a subclass of vdPolyline would be
                // rejected and the user asked again.
                while (fig is null || fig.GetType().ToString() != "VectorDraw.Professional.vdFigures.vdPolyline")
                {
                    doc.Prompt(I18n.TXT("@AGENGINE_037").Substring(1));
                    doc.ToolTipText = I18n.TXT("@AGENGINE_037").Substring(1);
                    StatusCode z1 = doc.ActionUtility.getUserEntity(out fig, out pt);
                    doc.Prompt(I18n.TXT("@GOFARM_string23"));
                    doc.ToolTipText = "";
                    // Cancelling leaves the method here, and the finally block still runs
                    // commandEnd.
                    if (z1 == StatusCode.NoValue || pt is null) return;
                    if (fig is null || fig.GetType().ToString() != "VectorDraw.Professional.vdFigures.vdPolyline")
                    {
                        // After the warning the loop asks for an entity again.
                        MessageBox.Show(I18n.TXT("@GOFARM_string56"), I18n.TXT("@GOFARM_string68"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                }
                localPTS = new List<Coordinate>();
                allPTS = new List<Coordinate>();
                VectorDraw.Professional.vdFigures.vdPolyline pl = fig as VectorDraw.Professional.vdFigures.vdPolyline;
                if (pl != null)
                {
                    // Only x and y are copied, so any z value is dropped.
                    for (int j = 0; j < pl.VertexList.Count; j++) allPTS.Add(new Coordinate(((VectorDraw.Geometry.gPoint)pl.VertexList[j]).x, ((VectorDraw.Geometry.gPoint)pl.VertexList[j]).y));
                    // For a closed polyline the first vertex is repeated so the closing segment is
                    // included in snapping and splitting; for example, a square with 4 vertices
                    // becomes 5 coordinates.
                    if (pl.Flag == VectorDraw.Professional.Constants.VdConstPlineFlag.PlFlagCLOSE) allPTS.Add(allPTS[0]);
                }
                StatusCode status = StatusCode.Yes;
                // The markers are kept so they can be removed once the split is done.
                List<VectorDraw.Professional.vdFigures.vdPolyline> insertedPts = new List<VectorDraw.Professional.vdFigures.vdPolyline>();
                // Layer "0" receives both the temporary markers and the resulting pieces.
                layer = doc.Layers.FindName("0");
                // Points are read until getUserPoint returns anything other than Yes, which ends
                // the input.
                while (status == StatusCode.Yes)
                {
                    doc.Prompt(I18n.TXT("@AGENGINE_038").Substring(1));
                    doc.ToolTipText = I18n.TXT("@AGENGINE_038").Substring(1);
                    VectorDraw.Geometry.gPoint point;
                    status = doc.ActionUtility.getUserPoint(out point);
                    if (status == StatusCode.Yes && point != null)
                    {
                        // Each picked point is snapped to the closest point of the chosen
                        // polyline; the marker is drawn there and the split is made there.
                        Coordinate ptImanh = AGENGINE.AGE_CLOSEST_POINT(allPTS, new Coordinate(point.x, point.y));
                        localPTS.Add(ptImanh);
                        VectorDraw.Geometry.gPoint pt2 = new VectorDraw.Geometry.gPoint(ptImanh.X, ptImanh.Y);
                        // A yellow marker is drawn at the snapped point so the user can see each
                        // split location.
                        VectorDraw.Professional.vdFigures.vdPolyline ins = AddDonut(pt2, 4, Color.FromArgb(255, 255, 000), layer);
                        insertedPts.Add(ins);
                        // Regenerating here shows each marker as soon as it is placed.
                        doc.CommandAction.RegenAll();
                    }
                }
                doc.Prompt(I18n.TXT("@GOFARM_string23"));
                doc.ToolTipText = "";
                Cursor.Current = Cursors.WaitCursor;
                // At least two coordinates, meaning one segment, are needed before splitting.
                if (allPTS.Count > 1)
                {
                    // All snapped points are passed together in the order they were picked; the
                    // chosen polyline itself is not removed here, only the pieces are added.
                    List<List<Coordinate>> lsvx = AGENGINE.AGE_SPLIT_LS_BYPOINTS(allPTS, localPTS.ToArray());
                    foreach (List<Coordinate> l in lsvx) addPolyline(l, layer, 0);
                }
                // The markers are marked deleted whether or not a split took place.
                for (int j = 0; j < insertedPts.Count; j++) insertedPts[j].Deleted = true; 
                Cursor.Current = Cursors.Default;
                doc.CommandAction.RegenAll();
            }
            catch (Exception er)
            {
                MessageBox.Show(er.ToString(), I18n.TXT("@GOFARM_string69"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                // This runs on every exit path, including a cancel inside either input loop.
                commandEnd(86, true, true, true, true, sender);
            }
        }

        //GOTUR -> Abre o diálogo de manobras e executa a opção escolhida
        private void turningStripButton_Click(object sender, EventArgs e)
        {
            if (!verifyLogin(true)) return;
            buttonHelpLink(nameof(GOTUR));
            commandInit(nameof(GOTUR), true, true, false, true, sender);
            try
            {
                // The dialog is modal, and its choice is read afterwards from the static
                // AGENGINE._turnsRet, so the dialog must fill that object before it closes.
                AGE.TURNS formTurn = new AGE.TURNS();
                formTurn.ShowDialog();
                int retCommand = AGENGINE._turnsRet.RETURN;
                // A value of 1 runs the turning command with every parameter, 2 runs line cutting
                // without SNA and M135, and any other value does nothing.
                switch (retCommand)
                {
                    case 1:
                        aeNewTurning(AGENGINE._turnsRet.RG, AGENGINE._turnsRet.AFA, AGENGINE._turnsRet.ESPV, AGENGINE._turnsRet.STEP,
                            AGENGINE._turnsRet.JOIN, AGENGINE._turnsRet.DEL, AGENGINE._turnsRet.PAT, AGENGINE._turnsRet.SNA, AGENGINE._turnsRet.M135);
                        break;
                    case 2:
                        aeCutLines(AGENGINE._turnsRet.RG, AGENGINE._turnsRet.AFA, AGENGINE._turnsRet.ESPV, AGENGINE._turnsRet.STEP,
                            AGENGINE._turnsRet.JOIN, AGENGINE._turnsRet.DEL, AGENGINE._turnsRet.PAT);
                        break;
                }
            }
            catch (Exception er)
            {
                MessageBox.Show(er.ToString(), I18n.TXT("@GOFARM_string69"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                commandEnd(GO_ID.TURNS, true, true, true, true, sender);
            }
        }

        //Form instruçções - CORTA LINHAS
        private void aeCutLines(double RGIRO, double AFA, double ESPV, int STEP, bool JOIN, bool DEL, int PAT)
        {
            VectorDraw.Professional.vdPrimaries.vdFigure fig;
            VectorDraw.Geometry.gPoint pt;
            VectorDraw.Professional.vdFigures.vdPolyline pl = null;
            bool isPL = false;
            // Only a closed polyline ends this loop; open polylines and other entities are ignored
            // without a warning and the user is asked again.
            while (!isPL)
            {
                doc.Prompt(I18n.TXT("@TURNS_string1").Substring(1));
                doc.ToolTipText = I18n.TXT("@TURNS_string1").Substring(1);
                StatusCode z1 = doc.ActionUtility.getUserEntity(out fig, out pt);
                doc.Prompt(I18n.TXT("@GOFARM_string23"));
                doc.ToolTipText = "";
                // Cancelling returns before anything in the drawing changes.
                if (z1 == StatusCode.NoValue || pt is null) return;
                if (fig != null && fig.GetType().ToString() == "VectorDraw.Professional.vdFigures.vdPolyline")
                {
                    pl = fig as VectorDraw.Professional.vdFigures.vdPolyline;
                    if (pl != null && pl.Flag == VectorDraw.Professional.Constants.VdConstPlineFlag.PlFlagCLOSE) isPL = true;
                }
            }
            List<Coordinate> localPTS = new List<Coordinate>();
            List<List<Coordinate>> lsv = new List<List<Coordinate>>();
            VectorDraw.Professional.vdPrimaries.vdLayer layer;
            layer = doc.Layers.FindName("0");
            System.Drawing.Color entityColor = System.Drawing.Color.White;
            if (pl != null)
            {
                // Unlike the split command, the first vertex is not repeated here, so
                // AGE_AFASTA_BDY receives the raw vertex list.
                for (int j = 0; j < pl.VertexList.Count; j++) localPTS.Add(new Coordinate(((VectorDraw.Geometry.gPoint)pl.VertexList[j]).x, ((VectorDraw.Geometry.gPoint)pl.VertexList[j]).y));
            }
            // The boundary's own layer and pen color replace the layer "0" lookup and the white
            // default.
            layer = pl.Layer;
            entityColor = pl.PenColor.SystemColor;
            // The boundary lines are built from the closed outline and AFA; when the list is empty
            // the method ends without asking for a selection.
            lsv = AGENGINE.AGE_AFASTA_BDY(localPTS, AFA);
            if (lsv.Count > 0)
            {
                // The selection is asked for only after the boundary lines exist; an empty or
                // cancelled selection returns before anything is added.
                VectorDraw.Professional.vdCollections.vdSelection vdSelLS = cmdSelection(I18n.TXT("@GOFARM_string3").Substring(1), "USER");
                if (vdSelLS is null || vdSelLS.Count == 0) return;
                try
                {
                    // The boundary lines are drawn first, with the source boundary's layer and
                    // color.
                    foreach (List<Coordinate> ls in lsv)
                        addPolyline(ls, layer, 1, entityColor);
                    // Only open polylines in the selection are cut; closed polylines and other
                    // entities are left as they are.
                    for (int i = 0; i < vdSelLS.Count; i++)
                    {
                        List<Coordinate> locL = new List<Coordinate>();
                        VectorDraw.Professional.vdFigures.vdPolyline vdPL = vdSelLS[i] as VectorDraw.Professional.vdFigures.vdPolyline;
                        if (vdPL != null && vdPL.Flag == VectorDraw.Professional.Constants.VdConstPlineFlag.PlFlagOPEN)
                        {
                            // Each cut line keeps its own layer and color for its pieces.
                            layer = vdPL.Layer;
                            entityColor = vdPL.PenColor.SystemColor;
                            locL = new List<Coordinate>();
                            for (int j = 0; j < vdPL.VertexList.Count; j++) locL.Add(new Coordinate(((VectorDraw.Geometry.gPoint)vdPL.VertexList[j]).x, ((VectorDraw.Geometry.gPoint)vdPL.VertexList[j]).y));
                            // An open polyline with fewer than two vertices is not cut, but it
                            // still reaches the deletion below, so it disappears without
                            // replacement.
                            if (locL.Count > 1)
                            {
                                List<List<Coordinate>> locLS = AGENGINE.AGE_CUT_LINE(locL, lsv);
                                foreach (List<Coordinate> ls in locLS)
                                {
                                    int jn = 0;
                                    // A piece whose ends lie less than .01 apart has its last
                                    // point removed; for example, ends at (0,0) and (0,0.005)
                                    // leave the piece ending at its second-to-last vertex.
                                    if (ls.First().Distance(ls.Last()) < .01)
                                    {
                                        ls.RemoveAt(ls.Count - 1);
                                        jn = 1;
                                    }
                                    addPolyline(ls, layer, 0, entityColor);
                                }
                            }
                            // The original line is removed, leaving only its pieces.
                            vdPL.Deleted = true;
                        }
                    }
                }
                catch (Exception er)
                {
                    // Boundary lines and pieces added before an error stay in the drawing.
                    MessageBox.Show(er.ToString(), I18n.TXT("@GOFARM_string69"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        //Comando de Fence Selection
        //options:
        //frame: F
        //user points: S
        private VectorDraw.Professional.vdCollections.vdSelection fenceSelection(string cmdTooltip)
        {
            // This selection gathers entities across every round of the prompt and is what the
            // method returns.
            VectorDraw.Professional.vdCollections.vdSelection fs = new VectorDraw.Professional.vdCollections.vdSelection();
            fs.SetUnRegisterDocument(doc);
            string txt = "";
            // The empty string is listed so that the loop starts and so that resetting txt after
            // invalid input keeps it going.
            List<string> options = new List<string>() { "", "USER", "FP", "ALL", "USERCP", "USERWP", "USERLS" };
            // Each branch leaves txt either as a known code or as "", so the loop ends only
            // through one of the break statements.
            while (options.Contains(txt))
            {
                //Menu de opções (Selecionar o frame, ou selecionar por user points)
                VectorDraw.Professional.vdCollections.vdSelection sel2 = new VectorDraw.Professional.vdCollections.vdSelection();
                sel2.SetUnRegisterDocument(doc);
                //(F)rame or select (S)hapes or (A)ll shapes or (C)losed shapes or (W)indow or (L)ines? <S>:
                doc.Prompt(I18n.TXT("@GOFARM_string87"));
                doc.ToolTipText = I18n.TXT("@GOFARM_string87");
                txt = doc.ActionUtility.getUserString();
                // A null answer ends the prompt and returns whatever has been collected so far.
                if(txt is null)
                {
                    break;
                }
                // Short answers are mapped to codes; for example, "c" becomes "C" and then
                // "USERCP", and "P" maps to the same code.
                txt = txt.ToUpper();
                if (txt == "S") txt = "USER";
                else if (txt == "F" || txt == "FP") txt = "FP";
                else if (txt == "A" || txt == "AL") txt = "ALL";
                else if (txt == "C" || txt == "P") txt = "USERCP";
                else if (txt == "W" || txt == "WP") txt = "USERWP";
                else if (txt == "L" || txt == "LS") txt = "USERLS";

                if (!options.Contains(txt))
                {
                    // An unknown answer is reported in the command history, and txt is reset so
                    // the question is asked again.
                    activeVdControl.FrameControl.CommandLine.History.AppendText("\r\n " + I18n.TXT("@GOFARM_string23") + " Opção inválida!");
                    txt = "";
                }
                else
                {
                    activeVdControl.FrameControl.CommandLine.History.AppendText("\r\n " + I18n.TXT("@GOFARM_string23") + " " + txt);
                    doc.Prompt(cmdTooltip);
                    doc.ToolTipText = cmdTooltip;
                    if (txt == "FP")
                    {
                        // The dashed line type is used only while the fence is drawn, and the
                        // previous type is then restored by name.
                        string lnT = doc.ActiveLineType.Name;
                        doc.ActiveLineType = doc.LineTypes.DPIDash;
                        VectorDraw.Professional.vdFigures.vdPolyline pl=doc.CommandAction.getUserPolyline();
                        doc.ActiveLineType = doc.LineTypes.FindName(lnT);
                        // A fence with fewer than two vertices is discarded and the question is
                        // asked again.
                        if (pl is null || pl.VertexList.Count < 2)
                        {
                            continue; 
                        }
                        else
                        {
                            VectorDraw.Geometry.gPoints gPs = pl.GetSamplePoints(0, 0);
                            // The fence samples are transformed with World2ViewMatrix before they
                            // are used for fence selection.
                            VectorDraw.Geometry.gPoints gpts = gPs.GetTransformCopy(doc.World2ViewMatrix);
                            if (!sel2.Select( VectorDraw.Render.RenderSelect.SelectingMode.Fence, gpts) || sel2.Count == 0)
                            { 
                                continue; 
                            }
                            // A single hit is added and highlighted only if it is not already
                            // collected.
                            if (sel2.Count == 1)
                            {
                                if (!fs.FindItem(sel2[0]))
                                {
                                    sel2[0].HighLight = true;
                                    fs.Add(sel2[0]);
                                }
                            }
                            else if (sel2.Count > 1)
                            {
                                // Each hit gets the fence parameter of its first intersection, or
                                // 0 if none is found; for example, parameters 3.2, 0 and 1.5 put
                                // the hits in the order 0, 1.5, 3.2.
                                double[] intParam = new double[sel2.Count];
                                for (int i = 0; i < sel2.Count; i++)
                                {
                                    VectorDraw.Geometry.gPoints intPts= new VectorDraw.Geometry.gPoints();
                                    if (!pl.IntersectWith(sel2[i], VectorDraw.Professional.Constants.VdConstInters.VdIntOnBothOperands, intPts)) intParam[i] = 0;
                                    else intParam[i] = pl.getParamAtPoint(intPts[0]);
                                }
                                VectorDraw.Professional.vdPrimaries.vdFigure[] fgs = sel2.ToArray();
                                // Array.Sort with a key array reorders the figures in step with
                                // their parameters.
                                Array.Sort(intParam, fgs); //sort the objects along the frame line
                                for (int i = 0; i < fgs.Length; i++)
                                {
                                    fgs[i].HighLight = true;
                                    if(!fs.FindItem(fgs[i]))fs.AddItem(fgs[i]);                                
                                }
                            }
                        }
                    }
                    else if (txt == "USER")
                    {
                        // In USER mode an empty or cancelled selection ends the whole prompt,
                        // unlike fence mode, which asks again.
                        sel2 = doc.ActionUtility.getUserSelection();
                        if (sel2 is null || sel2.Count == 0)
                        {
                            break;
                        }
                        for (int i = 0; i < sel2.Count; i++) if (!fs.FindItem(sel2[i])) { fs.Add(sel2[i]); sel2[i].HighLight = true; }
                    }
                    else
                    {
                        // Every other code, including the empty answer, is passed to cmdSelection
                        // as its mode.
                        sel2 = cmdSelection(cmdTooltip, txt);
                        for (int i = 0; i < sel2.Count; i++) if (!fs.FindItem(sel2[i])) { fs.Add(sel2[i]); sel2[i].HighLight = true; }
                    }
                    // Regenerating makes the newly highlighted entities visible before the next
                    // question.
                    doc.CommandAction.RegenAll();
                }
            }
            doc.Prompt(I18n.TXT("@GOFARM_string23"));
            doc.ToolTipText = "";
            doc.CommandAction.RegenAll();
            // The returned entities are still highlighted.
            return fs;
        }
    }
}
