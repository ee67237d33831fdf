/*
 * Runs two interactive commands on the form's VectorDraw document that lay out furrow guide lines
 * and crop lines for field boundaries. furrowing_area asks for closed field boundaries, then
 * repeatedly asks for a reference polyline and a side point. It previews the first offset line
 * with AGE_COVER and, once the point is accepted, calls AGE_COVERED and AGE_FURROWS to draw
 * furrows, covered-area outlines and crop lines on their layers. Covered outlines drawn by one
 * pass are read back at the start of the next pass, so later passes see earlier coverage as
 * occupied. crop_lines turns open guide polylines picked by the user into crop lines, using the
 * covered outlines as boundaries. Both commands use the same four static layer names through
 * criaLayer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using AGInterfaces;
using VectorDraw.Generics;
using VectorDraw.Actions;
using VectorDraw.Professional.Constants;
using VectorDraw.Professional.vdCollections;
using VectorDraw.Professional.vdFigures;
using VectorDraw.Professional.vdObjects;
using VectorDraw.Professional.vdPrimaries;
using VectorDraw.Render;
using VectorDraw.Geometry;
using vdCommandLine;
using System.Threading;
using NetTopologySuite.Geometries;
using AGK_Translation_Loader;
using Microsoft.VisualBasic;
using Teltano.Shapefile;
using System.Runtime.InteropServices.ComTypes;


namespace IxlaBex
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Runs the furrowing command until the user gives an empty field selection or cancels the
        /// reference-line pick. The outer loop picks fields and the inner loop runs one pass per
        /// reference line. Cancelling the side-point prompt drops back to field selection. SPC is
        /// the line spacing used to turn the side-point distance into a line count. MAXWID &gt; 0
        /// removes roads from the field rings, CONFIRM switches from clicking to typing the count,
        /// ADJONLY feeds the reference line and covered outlines into the adjacency arguments, and
        /// MINVERTSPC &gt; 0 thins every drawn line.
        /// </summary>
        void furrowing_area(double SPC, Boolean WITHCROP, double QTDCROP, double SPCCROP, double MINVERTSPC, double SPCCARR, Boolean ROUND, Boolean CONFIRM, int ALIGN, Boolean ADJONLY, double MAXWID, Boolean RECUAR)
        {
            try
            {
                // Neither flag is ever cleared, so the outer loop ends only through return and the
                // inner loop only through break or return.
                Boolean onShow = true;
                Boolean cmdShow = true;
                // A zero SPCCARR is replaced by 0.1 before it reaches AGE_FURROWS; negative values
                // pass through unchanged.
                if (SPCCARR == 0) SPCCARR = 0.1;

                // Guide lines receive the previews and furrows, covered receives the coverage
                // outlines, fields receives the processed boundaries, and crop lines receives the
                // crop output.
                vdLayer vl_GuideLines = criaLayer(LAY_GUIDELINES, false, AGE.AGENGINE.RGB_GUIDELINES);
                vdLayer vl_Covered = criaLayer(LAY_COVERED, false, AGE.AGENGINE.RGB_COVERED);
                vdLayer vl_Fields = criaLayer(LAY_FIELDS, false, AGE.AGENGINE.RGB_FIELDS);
                vdLayer vl_CropLines = criaLayer(LAY_CROPLINES, false, AGE.AGENGINE.RGB_CROPLINES);

                // Boundaries highlighted for the current field selection, kept so every exit path
                // can turn their highlight off.
                List<vdPolyline> palhas = new List<vdPolyline>();
                while (onShow)
                {
                    // From the second pass of the outer loop on, the previous selection's
                    // highlights are cleared before the user is asked again.
                    if (palhas.Count > 0)
                    {
                        for (int i = 0; i < palhas.Count; i++)
                        {
                            palhas[i].HighLight = false;
                        }
                        palhas.Clear();
                        doc.CommandAction.RegenAll();
                    }

                    vdSelection currentSelection = null;
                    Boolean valido = false;

                    // Repeats the selection prompt until the selection holds at least one closed
                    // vdPolyline; other entities may be in it but are ignored.
                    while (!valido)
                    {
                        currentSelection = cmdSelection(I18n.TXT("@FURROWS_string1").Substring(1), "USER");

                        // An empty or cancelled selection ends the whole command after the
                        // highlights are switched off.
                        if (currentSelection == null || currentSelection.Count < 1)
                        {
                            if (palhas.Count > 0)
                            {
                                for (int i = 0; i < palhas.Count; i++) palhas[i].HighLight = false;
                            }

                            doc.Redraw(true);
                            return;
                        }

                        for (int i = 0; i < currentSelection.Count; i++)
                        {
                            // The type is compared by its full name, so only exact vdPolyline
                            // instances count; derived types are rejected.
                            if (currentSelection[i].GetType().ToString() == "VectorDraw.Professional.vdFigures.vdPolyline")
                            {
                                vdPolyline pl = currentSelection[i] as vdPolyline;
                                if (pl.Flag == VdConstPlineFlag.isClosed) valido = true;
                            }
                        }
                        if (!valido)
                        {
                            MessageBox.Show(I18n.TXT("@FURROWS_string7"), I18n.TXT("@GOFARM_string68"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        }
                    }

                    // Each selected closed polyline with at least three vertices becomes one
                    // coordinate ring. A closed polyline with fewer vertices passes the check
                    // above but is skipped here, so current_close can be empty.
                    List<List<Coordinate>> current_close = new List<List<Coordinate>>();
                    for (int i = 0; i < currentSelection.Count; i++)
                    {
                        if (currentSelection[i].GetType().ToString() == "VectorDraw.Professional.vdFigures.vdPolyline")
                        {
                            vdPolyline locL = currentSelection[i] as vdPolyline;
                            if (locL.VertexList.Count >= 3 && locL.Flag == VdConstPlineFlag.isClosed)
                            {
                                locL.HighLight = true;
                                palhas.Add(locL);

                                List<Coordinate> temp_close = new List<Coordinate>();
                                for (int j = 0; j < locL.VertexList.Count; j++)
                                {
                                    // Only X and Y are copied; any elevation is dropped.
                                    temp_close.Add(new Coordinate() { X = locL.VertexList[j][0], Y = locL.VertexList[j][1] });
                                }
                                // When the first and last entries compare unequal, the start point
                                // is appended so the ring handed to the engine ends where it
                                // starts.
                                if (temp_close[0] != temp_close[temp_close.Count - 1]) temp_close.Add(temp_close[0]);
                                current_close.Add(temp_close);
                            }
                        }
                    }

                    // AGE_REMOVE_ROADS reworks the rings with the MAXWID width once per field
                    // selection, not once per pass.
                    if (MAXWID > 0)
                        current_close = AGE.AGENGINE.AGE_REMOVE_ROADS(current_close, MAXWID);

                    // Each pass reads coverage, picks a reference line, picks a side point,
                    // previews the result and then generates; afterwards the loop starts again
                    // with the same fields.
                    while (cmdShow)
                    {
                        // Rebuilt every pass, so outlines added by earlier passes count as
                        // occupied. Only closed, non-deleted polylines with at least three
                        // vertices are used.
                        List<List<Coordinate>> occ_polyline = new List<List<Coordinate>>();
                        vdEntities refObjs = vl_Covered.GetReferenceObjects();
                        for (int i = 0; i < refObjs.ArrayItems.Count; i++)
                        {
                            if (refObjs[i].GetType().ToString() == "VectorDraw.Professional.vdFigures.vdPolyline")
                            {
                                vdPolyline locL = refObjs[i] as vdPolyline;
                                if (locL.VertexList.Count >= 3 && locL.Flag == VdConstPlineFlag.isClosed && !locL.Deleted)
                                {
                                    List<Coordinate> temp_close = new List<Coordinate>();
                                    for (int j = 0; j < locL.VertexList.Count; j++)
                                    {
                                        temp_close.Add(new Coordinate() { X = locL.VertexList[j][0], Y = locL.VertexList[j][1] });
                                    }
                                    if (temp_close[0] != temp_close[temp_close.Count - 1]) temp_close.Add(temp_close[0]);
                                    occ_polyline.Add(temp_close);
                                }
                            }
                        }

                        // The covered layer stays locked during the entity pick; every exit path
                        // below unlocks it again.
                        vl_Covered.Lock = true;
                        doc.Redraw(true);

                        vdSelection sel = new vdSelection();

                        doc.Prompt(I18n.TXT("@FURROWS_string2").Substring(1));
                        doc.ToolTipText = I18n.TXT("@FURROWS_string2").Substring(1);

                        vdFigure vdFig;
                        gPoint selPoint;
                        // getUserEntity returns both the picked figure and the click point; a null
                        // point is handled like a cancel.
                        VectorDraw.Actions.StatusCode result = doc.ActionUtility.getUserEntity(out vdFig, out selPoint);

                        doc.Prompt(I18n.TXT("@GOFARM_string23"));
                        doc.ToolTipText = "";
                        // Cancelling the reference pick ends the command and leaves the covered
                        // and crop-line layers unlocked.
                        if (result == VectorDraw.Actions.StatusCode.Canceled || selPoint == null)
                        {
                            if (palhas.Count > 0)
                            {
                                for (int i = 0; i < palhas.Count; i++) palhas[i].HighLight = false;
                            }
                            activeVdControl.FrameControl.CommandLine.UserText.Text = "";
                            vl_Covered.Lock = false;
                            vl_CropLines.Lock = false;
                            doc.CommandAction.RegenAll();
                            return;
                        }

                        // Keeps asking until the pick is exactly a vdPolyline; cancelling here
                        // also ends the command.
                        vdPolyline line1 = vdFig as vdPolyline;
                        while (line1 == null || line1.GetType().ToString() != "VectorDraw.Professional.vdFigures.vdPolyline")
                        {
                            MessageBox.Show(I18n.TXT("@FURROWS_string2").Substring(1), I18n.TXT("@GOFARM_string68"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            result = doc.ActionUtility.getUserEntity(out vdFig, out selPoint);

                            doc.Prompt(I18n.TXT("@GOFARM_string23"));
                            activeVdControl.FrameControl.CommandLine.UserText.Text = "";
                            if (result == VectorDraw.Actions.StatusCode.Canceled)
                            {
                                if (line1 != null) line1.HighLight = false;
                                if (palhas.Count > 0)
                                {
                                    for (int i = 0; i < palhas.Count; i++) palhas[i].HighLight = false;
                                }
                                vl_Covered.Lock = false;
                                vl_CropLines.Lock = false;
                                doc.CommandAction.RegenAll();
                                return;
                            }
                            line1 = vdFig as vdPolyline;
                        }

                        List<Coordinate> firstLineStr = new List<Coordinate>();
                        doc.CommandAction.RegenAll();

                        // Straight polylines contribute their vertices; spline-fitted ones are
                        // replaced by 50 samples from GetSamplePoints, so the engine always
                        // receives plain points.
                        if (line1.SPlineFlag == VdConstSplineFlag.isNone)
                        {
                            for (int i = 0; i < line1.VertexList.Count; i++)
                            {
                                firstLineStr.Add(new Coordinate() { X = line1.VertexList[i][0], Y = line1.VertexList[i][1] });
                            }
                        }
                        else
                        {
                            gPoints cgpolyline = line1.GetSamplePoints(50, 0);
                            for (int i = 0; i < cgpolyline.Count; i++)
                            {
                                firstLineStr.Add(new Coordinate() { X = cgpolyline[i][0], Y = cgpolyline[i][1] });
                            }
                        }
                        // For a closed reference line the first point is appended, so the list
                        // returns to its start.
                        if (line1.Flag == VdConstPlineFlag.isClosed) firstLineStr.Add(firstLineStr[0]);

                        doc.Prompt(I18n.TXT("@FURROWS_string3").Substring(1));
                        doc.ToolTipText = I18n.TXT("@FURROWS_string3").Substring(1);
                        // twicePoint ends the point-refinement loop below once the same point has
                        // been entered twice in a row.
                        Boolean twicePoint = false;
                        vl_Covered.Lock = false;
                        // While the side point is picked, the covered outlines are switched on
                        // with pen width 4 so existing coverage is visible; every exit resets the
                        // width to 0 and turns the layer off.
                        vdEntities coveredLines = vl_Covered.GetReferenceObjects();
                        vl_Covered.On = true;
                        for (int i = 0; i < coveredLines.Count; i++) coveredLines[i].PenWidth = 4;
                        vl_Covered.Lock = true;

                        result = doc.ActionUtility.getUserPoint(out selPoint);
                        doc.Prompt(I18n.TXT("@GOFARM_string23"));
                        doc.ToolTipText = "";
                        activeVdControl.FrameControl.CommandLine.UserText.Text = "";
                        doc.CommandAction.RegenAll();

                        // Cancelling the side point leaves the inner loop and clears palhas, so
                        // the outer loop asks for a new field selection.
                        if (result == VectorDraw.Actions.StatusCode.Canceled)
                        {
                            line1.HighLight = false;
                            for (int i = 0; i < palhas.Count; i++)
                            {
                                palhas[i].HighLight = false;
                            }
                            vl_Covered.Lock = false;
                            vl_CropLines.Lock = false;
                            vl_Covered.On = false;
                            for (int i = 0; i < coveredLines.Count; i++) coveredLines[i].PenWidth = 0;
                            palhas.Clear();
                            doc.CommandAction.RegenAll();
                            break;
                        }

                        List<Coordinate> transf = new List<Coordinate>();
                        // The original endpoints and vertex count are saved before AGE_COVER,
                        // which receives firstLineStr itself; if the list comes back with a
                        // different count, both endpoints are added back below.
                        Coordinate oriStart = firstLineStr[0];
                        Coordinate oriEnd = firstLineStr[firstLineStr.Count - 1];
                        int countPoints = firstLineStr.Count;
                        vdPolyline limpo = null;
                        Boolean reverse = false;
                        (List<Coordinate>, Boolean) retLimpo = AGE.AGENGINE.AGE_COVER(firstLineStr, new Coordinate() { X = selPoint.x, Y = selPoint.y }, SPC, SPCCROP, RECUAR);
                        // AGE_COVER returns the first offset line on the clicked side plus a flag.
                        // A set flag draws the preview in red, and an empty line restarts the pass
                        // at the reference-line prompt.
                        transf = retLimpo.Item1;
                        reverse = retLimpo.Item2;

                        if (transf.Count == 0) continue;

                        if (!reverse)
                            limpo = addPolyline(transf, vl_GuideLines, 1);
                        else
                            limpo = addPolyline(transf, vl_GuideLines, 1, Color.Red);

                        // Example: a 10-point reference line that comes back with 8 points gets
                        // oriStart inserted in front and oriEnd appended, giving 10 points again.
                        if (firstLineStr.Count != countPoints)
                        {
                            firstLineStr.Insert(0, oriStart);
                            firstLineStr.Add(oriEnd);
                        }
                        doc.CommandAction.RegenAll();

                        // The line count is the side point's distance to the nearest point of the
                        // reference line, divided by SPC and truncated. For example, 10.7 with SPC
                        // 2 gives 5 lines.
                        Coordinate closePoint = AGE.AGENGINE.AGE_CLOSEST_POINT(firstLineStr, new Coordinate() { X = selPoint.x, Y = selPoint.y });
                        gPoint gclosePoint = new gPoint(closePoint.X, closePoint.Y);
                        Double DistanciaatePrimeiraLinha = gPoint.Distance2D(selPoint, gclosePoint);
                        Int32 numLinhas = Convert.ToInt32(Math.Truncate(DistanciaatePrimeiraLinha / SPC));

                        // The count and distance are written to the command-line history so the
                        // user can check them before accepting.
                        activeVdControl.FrameControl.CommandLine.History.AppendText("\r\n CURVES: " + numLinhas.ToString("0") + " (" + DistanciaatePrimeiraLinha.ToString("0.00") + " meters)");

                        // With CONFIRM the user may type the count instead; the computed numLinhas
                        // is offered as the default, and an empty answer keeps the clicked point.
                        if (CONFIRM)
                        {
                            String cmdResult = AGE.AGENGINE.AGE_PROMPT("N", I18n.TXT("@FURROWS_string5"), I18n.TXT("@FURROWS_string6"), 0, 1, 100000, numLinhas, false);
                            if (cmdResult != "")
                            {
                                numLinhas = Convert.ToInt32(cmdResult);
                                // The typed count becomes a distance with 0.1 added, so the new
                                // point lies just past the last line. For example, 5 lines at SPC
                                // 2 gives 10.1, which truncates back to 5.
                                DistanciaatePrimeiraLinha = numLinhas * SPC + 0.1;
                                (Coordinate, Coordinate) returnedPoints = AGE.AGENGINE.AGE_OFFSET_SIDE(firstLineStr, new Coordinate(selPoint.x, selPoint.y), DistanciaatePrimeiraLinha);
                                Coordinate auxPoint1 = returnedPoints.Item1;
                                Coordinate auxPoint2 = returnedPoints.Item2;
                                // The second point returned by AGE_OFFSET_SIDE becomes the new
                                // side point, and the preview is recomputed from it.
                                selPoint = new gPoint(auxPoint2.X, auxPoint2.Y, 0);
                                (List<Coordinate>, Boolean) retLimpo2 = AGE.AGENGINE.AGE_COVER(firstLineStr, new Coordinate() { X = selPoint.x, Y = selPoint.y }, SPC, SPCCROP, RECUAR);
                                transf = retLimpo2.Item1;
                                reverse = retLimpo2.Item2;
                                if (transf.Count == 0)
                                {
                                    // An empty recomputed line removes the preview and restarts
                                    // the pass.
                                    limpo.Deleted = true;
                                    continue;
                                }
                                else
                                {
                                    if (limpo != null) limpo.Deleted = true;
                                    if (!reverse)
                                        limpo = addPolyline(transf, vl_GuideLines, 1);
                                    else
                                        limpo = addPolyline(transf, vl_GuideLines, 1, Color.Red);
                                }
                            }
                        }
                        else
                        {
                            // Without CONFIRM the user refines the side point until the same point
                            // is entered twice; each new point recomputes the count and the
                            // preview.
                            while (twicePoint == false)
                            {
                                // The current point is pre-filled on the command line with five
                                // decimals, so accepting it as it stands repeats the point and
                                // ends the loop.
                                activeVdControl.FrameControl.CommandLine.UserText.Text = string.Format("{0},{1},0.00000", double.Parse(selPoint.x.ToString("0.00000")), double.Parse(selPoint.y.ToString("0.00000")));
                                gPoint oripoint = new gPoint() { x = selPoint.x, y = selPoint.y };
                                doc.Prompt(I18n.TXT("@FURROWS_string3").Substring(1));
                                doc.ToolTipText = I18n.TXT("@FURROWS_string3").Substring(1);

                                result = doc.ActionUtility.getUserPoint(out selPoint);

                                doc.Prompt(I18n.TXT("@GOFARM_string23"));
                                doc.ToolTipText = "";
                                activeVdControl.FrameControl.CommandLine.UserText.Text = "";
                                // Cancelling restores the last accepted point, removes the
                                // preview, restores the layers and leaves only this loop. The code
                                // below still runs, so furrows are generated from the restored
                                // point when its line was not empty.
                                if (result == VectorDraw.Actions.StatusCode.Canceled)
                                {
                                    selPoint = oripoint;
                                    line1.HighLight = false;
                                    if (palhas.Count > 0)
                                    {
                                        for (int i = 0; i < palhas.Count; i++) palhas[i].HighLight = false;
                                    }
                                    if (limpo != null) limpo.Deleted = true;
                                    vl_Covered.Lock = false;
                                    vl_CropLines.Lock = false;
                                    vl_Covered.On = false;
                                    for (int i = 0; i < coveredLines.Count; i++) coveredLines[i].PenWidth = 0;
                                    doc.CommandAction.RegenAll();

                                    break;
                                }

                                if (limpo != null) limpo.Deleted = true;
                                // Two points match when both coordinates agree after formatting to
                                // five decimals.
                                if (selPoint.x.ToString("0.00000") == oripoint.x.ToString("0.00000") && selPoint.y.ToString("0.00000") == oripoint.y.ToString("0.00000")) twicePoint = true;
                                closePoint = AGE.AGENGINE.AGE_CLOSEST_POINT(firstLineStr, new Coordinate() { X = selPoint.x, Y = selPoint.y });
                                gclosePoint = new gPoint(closePoint.X, closePoint.Y);
                                DistanciaatePrimeiraLinha = gPoint.Distance2D(selPoint, gclosePoint);
                                numLinhas = Convert.ToInt32(Math.Truncate(DistanciaatePrimeiraLinha / SPC));

                                activeVdControl.FrameControl.CommandLine.History.AppendText("\r\n CURVES: " + numLinhas.ToString("0") + " (" + DistanciaatePrimeiraLinha.ToString("0.00") + " meters)");

                                (List<Coordinate>, Boolean) retLimpoSimples = AGE.AGENGINE.AGE_COVER(firstLineStr, new Coordinate() { X = selPoint.x, Y = selPoint.y }, SPC, SPCCROP, RECUAR);
                                transf = retLimpoSimples.Item1;
                                reverse = retLimpoSimples.Item2;

                                // The preview was already marked deleted above; the loop simply
                                // asks for another point.
                                if (transf.Count == 0)
                                {
                                    limpo.Deleted = true;
                                }
                                else
                                {
                                    if (!reverse)
                                        limpo = addPolyline(transf, vl_GuideLines, 1);
                                    else
                                        limpo = addPolyline(transf, vl_GuideLines, 1, Color.Red);

                                    doc.CommandAction.RegenAll();
                                    // Restores the reference-line endpoints if AGE_COVER changed
                                    // the list's length, as in the first preview.
                                    if (firstLineStr.Count != countPoints)
                                    {
                                        firstLineStr.Insert(0, oriStart);
                                        firstLineStr.Add(oriEnd);
                                    }
                                }
                            }
                        }

                        // An empty final line skips generation for this pass and returns to the
                        // reference-line prompt.
                        if (transf.Count == 0)
                        {
                            limpo.Deleted = true;
                            continue;
                        }

                        // The preview is removed and the temporary layer display is undone before
                        // the real lines are generated.
                        if (limpo != null) limpo.Deleted = true;
                        doc.CommandAction.RegenAll();
                        twicePoint = false;
                        line1.HighLight = false;
                        vl_Covered.Lock = false;
                        vl_CropLines.Lock = false;
                        vl_Covered.On = false;
                        for (int i = 0; i < coveredLines.Count; i++) coveredLines[i].PenWidth = 0;

                        List<List<Coordinate>> line_auxlines = new List<List<Coordinate>>();
                        List<List<Coordinate>> conformeAlinhado = new List<List<Coordinate>>();
                        List<List<Coordinate>> conformeAlinhadoCrop = new List<List<Coordinate>>();
                        List<Boolean> reverted = new List<Boolean>();
                        List<Boolean> changed = new List<Boolean>();
                        int linhasPormetros = 1;
                        int ParaConsiderarEstavelRestante = 1;
                        List<Coordinate> adjpointslist = null;
                        // With ADJONLY the reference line is passed to AGE_COVERED, and its result
                        // is passed to AGE_FURROWS as adjoccpoints; otherwise both arguments are
                        // null.
                        if (ADJONLY) adjpointslist = firstLineStr;
                        // AGE_COVERED takes the field rings, the accepted offset line and the
                        // occupied polygons, and returns the outlines drawn on the covered layer
                        // below.
                        line_auxlines = AGE.AGENGINE.AGE_COVERED(current_close, transf, occ_polyline, adjpointslist);

                        List<List<Coordinate>> adjoccpoints = null;
                        if (ADJONLY) adjoccpoints = line_auxlines;
                        (List<List<Coordinate>>, List<List<Coordinate>>, List<Boolean>, int, List<Boolean>) retAGEFURROWS = AGE.AGENGINE.AGE_FURROWS(current_close, occ_polyline, firstLineStr, new Coordinate() { X = selPoint.x, Y = selPoint.y }, SPC, WITHCROP, QTDCROP, SPCCROP, ParaConsiderarEstavelRestante, ROUND, SPCCARR, ALIGN, adjoccpoints, transf);
                        // AGE_FURROWS returns the furrow lines, the crop lines, a reversed flag
                        // for each furrow, an integer, and a changed flag for each furrow;
                        // ParaConsiderarEstavelRestante is passed as 1.
                        conformeAlinhado = retAGEFURROWS.Item1;
                        conformeAlinhadoCrop = retAGEFURROWS.Item2;
                        reverted = retAGEFURROWS.Item3;
                        linhasPormetros = retAGEFURROWS.Item4;
                        changed = retAGEFURROWS.Item5;


                        // Nothing is drawn unless both furrows and covered outlines came back.
                        if (conformeAlinhado.Count > 0 & line_auxlines.Count > 0)
                        {
                            // n starts at -1 and is incremented after each line, so n + 1 is the
                            // current furrow's index in reverted and changed; those lists need at
                            // least as many entries as conformeAlinhado.
                            Int32 n = -1;
                            int remainder;
                            foreach (List<Coordinate> line_trans in conformeAlinhado)
                            {
                                List<Coordinate> to_print_trans = line_trans;
                                // When MINVERTSPC is positive, the line passes through
                                // AGE_CONTROL_SPACES with that value as both limits; covered and
                                // crop lines get the same treatment below.
                                if (MINVERTSPC > 0) to_print_trans = AGE.AGENGINE.AGE_CONTROL_SPACES(to_print_trans, MINVERTSPC, MINVERTSPC);
                                Math.DivRem(n, ParaConsiderarEstavelRestante, out remainder);
                                // Furrows with fewer than two points are skipped. Reversed furrows
                                // are drawn with line weight lnWt050, and changed ones take the
                                // color RGB(127, 63, 79).
                                if (!reverted[n + 1] && to_print_trans.Count > 1)
                                {
                                    vdPolyline locLine = addPolyline(to_print_trans, vl_GuideLines, 0);
                                    if (changed[n + 1]) locLine.PenColor.SystemColor = Color.FromArgb(127, 63, 79); ;
                                }
                                else
                                {
                                    if (to_print_trans.Count > 1)
                                    {
                                        vdPolyline locLine = addPolyline(to_print_trans, vl_GuideLines, 0);
                                        if (changed[n + 1]) locLine.PenColor.SystemColor = Color.FromArgb(127, 63, 79); ;
                                        locLine.LineWeight = VdConstLineWeight.lnWt050;
                                    }
                                }
                                n++;
                            }

                            // The new outlines go onto the covered layer, where the next pass
                            // reads them back as occupied.
                            foreach (List<Coordinate> line_cc in line_auxlines)
                            {
                                List<Coordinate> toPrint_CC = line_cc;
                                if (MINVERTSPC > 0) toPrint_CC = AGE.AGENGINE.AGE_CONTROL_SPACES(toPrint_CC, MINVERTSPC, MINVERTSPC);
                                addPolyline(toPrint_CC, vl_Covered, 1);
                            }

                            // Every selected closed boundary moves to the fields layer and takes
                            // that layer's color, including ones skipped above for having fewer
                            // than three vertices.
                            for (int i = 0; i < currentSelection.Count; i++)
                            {
                                if (currentSelection[i].GetType().ToString() == "VectorDraw.Professional.vdFigures.vdPolyline")
                                {
                                    vdPolyline locL = currentSelection[i] as vdPolyline;
                                    if (locL.Flag == VdConstPlineFlag.isClosed)
                                    {
                                        locL.Layer = vl_Fields;
                                        locL.PenColor.ByLayer = true;
                                    }
                                }
                            }

                            // Crop lines are drawn only when AGE_FURROWS returned some.
                            if (conformeAlinhadoCrop.Count > 0)
                            {
                                foreach (List<Coordinate> line_mini in conformeAlinhadoCrop)
                                {
                                    List<Coordinate> to_printMini = line_mini;
                                    if (MINVERTSPC > 0) to_printMini = AGE.AGENGINE.AGE_CONTROL_SPACES(to_printMini, MINVERTSPC, MINVERTSPC);
                                    addPolyline(to_printMini, vl_CropLines, 0);
                                }
                            }

                            Cursor.Current = Cursors.WaitCursor;

                            doc.CommandAction.RegenAll();
                        }
                        // The prompt is reset before the next pass asks for another reference
                        // line.
                        doc.Prompt(I18n.TXT("@GOFARM_string23"));
                        doc.ToolTipText = "";
                    }
                }
            }
            catch (Exception contaError)
            {
                // Any exception ends the command and shows the full exception text.
                MessageBox.Show(contaError.ToString(), I18n.TXT("@GOFARM_string69"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        /// <summary>
        /// Turns open guide lines picked by the user into crop lines; NLINES, SPC and ROUND go to
        /// AGE_CROP_LINES unchanged. onShow is never set, so the prompt repeats after each result
        /// or exception. The command ends only on an empty selection or when the covered and guide
        /// layers are both empty.
        /// </summary>
        void crop_lines(Int32 NLINES, double SPC, bool ROUND)
        {
            Boolean onShow = false;

            while (!onShow)
            {
                try
                {
                    // The layers are looked up again on every iteration.
                    vdLayer vl_lines = criaLayer(LAY_CROPLINES, false, AGE.AGENGINE.RGB_CROPLINES);
                    vdLayer vl_CoverLayer = criaLayer(LAY_COVERED, false, AGE.AGENGINE.RGB_COVERED);
                    vdLayer vl_GuideLayer = criaLayer(LAY_GUIDELINES, false, AGE.AGENGINE.RGB_GUIDELINES);
                    vdLayer vl_Fields = criaLayer(LAY_FIELDS, false, AGE.AGENGINE.RGB_FIELDS);

                    // BOUND collects every non-deleted covered-layer polyline with at least three
                    // vertices, open or closed, and closes each one into a ring.
                    List<List<Coordinate>> BOUND = new List<List<Coordinate>>();
                    vdEntities closedlines = vl_CoverLayer.GetReferenceObjects();
                    for (int i = 0; i < closedlines.Count; i++)
                    {

                        if (closedlines[i].GetType().ToString() == "VectorDraw.Professional.vdFigures.vdPolyline")
                        {
                            vdPolyline locL = closedlines[i] as vdPolyline;
                            if (locL.VertexList.Count >= 3 && locL.Deleted == false)
                            {
                                List<Coordinate> temp_close = new List<Coordinate>();
                                for (int j = 0; j < locL.VertexList.Count; j++)
                                {
                                    temp_close.Add(new Coordinate() { X = locL.VertexList[j][0], Y = locL.VertexList[j][1] });
                                }
                                if (temp_close[0] != temp_close[temp_close.Count - 1]) temp_close.Add(temp_close[0]);
                                BOUND.Add(temp_close);
                            }
                        }
                    }

                    vdEntities guideLines = vl_GuideLayer.GetReferenceObjects();
                    // The guide-layer count covers all of its entities, not only polylines.
                    if (BOUND.Count==0 && guideLines.Count==0)
                    {
                        MessageBox.Show(I18n.TXT("@FURROWS_string8"), I18n.TXT("@GOFARM_string68"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return;

                    }

                    // All layers are locked and only the layer named GUIDELINES is unlocked, to
                    // confine the pick to guide lines.
                    for (int i = 0; i < doc.Layers.Count; i++) doc.Layers[i].Lock = true;
                    vdLayer rightlayer = doc.Layers.FindName("GUIDELINES");
                    rightlayer.Lock = false;
                    doc.CommandAction.RegenAll();

                    vdSelection currentSelection_orig = cmdSelection(I18n.TXT("@FURROWS_string4").Substring(1), "USER");

                    // The layers are unlocked right after the pick; on an empty selection the
                    // method returns, and the finally block still runs.
                    for (int i = 0; i < doc.Layers.Count; i++) doc.Layers[i].Lock = false;
                    doc.CommandAction.RegenAll();
                    if (currentSelection_orig == null || currentSelection_orig.Count < 1) return;

                    List<List<Coordinate>> BBOUND = new List<List<Coordinate>>();
                    for (int i = 0; i < currentSelection_orig.Count; i++) 
                    {
                        if (currentSelection_orig[i].GetType().ToString() == "VectorDraw.Professional.vdFigures.vdPolyline")
                        {
                            vdPolyline locL2 = currentSelection_orig[i] as vdPolyline;
                            // Only open polylines on the guide layer are used, and their
                            // coordinates are passed as open lists, not rings.
                            if (locL2.Flag == VdConstPlineFlag.isNone && locL2.Layer == vl_GuideLayer)
                            {
                                List<Coordinate> temp_close2 = new List<Coordinate>();
                                for (int j = 0; j < locL2.VertexList.Count; j++)
                                {
                                    temp_close2.Add(new Coordinate() { X = locL2.VertexList[j][0], Y = locL2.VertexList[j][1] });
                                }
                                BBOUND.Add(temp_close2);
                            }
                        }
                    }
                    
                    // AGE_CROP_LINES receives the guide lines, the covered outlines and the
                    // options, and every returned line goes to the crop lines layer in a single
                    // addPolyline call.
                    List<List<Coordinate>> QUEBRAS = AGE.AGENGINE.AGE_CROP_LINES(BBOUND, BOUND, NLINES, SPC, ROUND);

                    addPolyline(QUEBRAS, vl_lines, 0);
                }
                catch (Exception contaError2)
                {
                    MessageBox.Show(contaError2.ToString(), I18n.TXT("@GOFARM_string69"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                finally
                {
                    // Runs on every iteration, including the return paths, so every layer is left
                    // unlocked when the command ends or repeats.
                    for (int i = 0; i < doc.Layers.Count; i++) doc.Layers[i].Lock = false;
                    doc.CommandAction.RegenAll();
                }
            }
        }
        
        /// <summary>
        /// Static layer names used by both commands through criaLayer, shared by every Form1
        /// instance.
        /// </summary>
        public static string LAY_GUIDELINES;
        public static string LAY_CROPLINES;
        public static string LAY_COVERED;
        public static string LAY_FIELDS;

    }
}
