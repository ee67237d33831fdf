/*
 * Builds tractor turning paths between planting rows inside a field perimeter and draws them into
 * the VectorDraw document. aeNewTurning asks for a closed perimeter, a fence selection of rows and
 * a start point, then orders the rows by pattern (step, both-ends, snake or 135). It joins each
 * consecutive pair through AGE_GET_SHORTEST_SEGMENT and AGE_ROUND_GEOMETRY, trims the rows at the
 * returned points and chains the joined result from the start point. aeManobras is the older
 * route: it cuts every STEP-th row by a buffer and links pairs with AGE_TURN and
 * AGE_CONNECT_TURNS. The two click handlers show a parameter dialog, read its static result and
 * wrap the chosen routine in commandInit/commandEnd.
 */
using AGK_Translation_Loader;
using Microsoft.Win32;
using NetTopologySuite.Geometries;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Security.Permissions;
using System.Windows.Forms;
using Teltano.Licensing;
using IxlaBex;
using VectorDraw.Actions;
using VectorDraw.Generics;
using VectorDraw.Geometry;
using VectorDraw.Professional;
using VectorDraw.Professional.Actions;
using VectorDraw.Professional.ActionUtilities;
using VectorDraw.Professional.Constants;
using VectorDraw.Professional.vdCollections;
using VectorDraw.Professional.vdFigures;
using ArrayList = System.Collections.ArrayList;
using Color = System.Drawing.Color;
using File = System.IO.File;
using Font = System.Drawing.Font;

namespace IxlaBex {
    public partial class Form1 : Form {
        
        //-MANOBRAS
        private void aeNewTurning(double RGIRO, double AFA, double ESPV, int STEP, bool JOIN, bool DEL, int PAT, bool SNA, bool M135)          
        {
            //Seleciona o Perimetro
            VectorDraw.Professional.vdPrimaries.vdFigure fig;
            gPoint pt;
            vdPolyline plOut = null;
            bool GoOut = false;
            // Re-prompts until a closed polyline is picked; a cancel, or a pick with no point,
            // leaves the method without drawing anything.
            while (!GoOut)
            {
                doc.Prompt(I18n.TXT("@TURNS_string1").Substring(1));
                doc.ToolTipText = I18n.TXT("@TURNS_string1").Substring(1);
                StatusCode rc = doc.ActionUtility.getUserEntity(out fig, out pt);

                doc.Prompt(I18n.TXT("@GOFARM_string23"));
                doc.ToolTipText = "";
                if (rc == StatusCode.Cancel || pt == null)
                    return;

                // The full type name is compared, so only an exact vdPolyline is accepted; any
                // other figure, or an open polyline, goes round the loop again.
                if (fig.GetType().ToString() == "VectorDraw.Professional.vdFigures.vdPolyline")
                {
                    plOut = fig as vdPolyline;
                    if (plOut != null)
                        if (plOut.Flag == VdConstPlineFlag.PlFlagCLOSE)
                            GoOut = true;
                }
            }
            
            // Perimeter vertices as NetTopologySuite coordinates; every later cut, connector and
            // rounding step is measured against this ring.
            List<Coordinate> OUTTER = new List<Coordinate>();

            if (plOut != null)
            {
                for (int i = 0; i < plOut.VertexList.Count; i++)
                {
                    OUTTER.Add(new Coordinate((plOut.VertexList[i] as gPoint).x, (plOut.VertexList[i] as gPoint).y));
                }
            }

            
            
            // A null or empty fence selection ends the command here, before the start point is
            // asked for.
            VectorDraw.Professional.vdCollections.vdSelection plantation = fenceSelection(I18n.TXT("@TURNS_string2").Substring(1));
            
            if (plantation == null || plantation.Count == 0)
                return;
            
            // With fewer rows than STEP nothing is generated; the selection highlight is cleared
            // and the method falls through to its end.
            if (plantation.Count < STEP)
            {
                for (int i = 0; i < plantation.Count; i++)
                    plantation[i].HighLight = false;
            }
            else
            {
                //Origem do talhao seco
                doc.Prompt(I18n.TXT("@TURNS_string3").Substring(1));
                doc.ToolTipText = I18n.TXT("@TURNS_string3").Substring(1);
                // The picked point is the origin that decides which end of the first row the path
                // starts from.
                StatusCode cod = doc.ActionUtility.getUserPoint(out pt);

                doc.Prompt(I18n.TXT("@GOFARM_string23"));
                doc.ToolTipText = "";
                // Highlights are cleared before the cancel check, so they are removed even when
                // the user cancels the point pick.
                for (int i = 0; i < plantation.Count; i++)
                    plantation[i].HighLight = false;

                if (cod == StatusCode.Cancel || pt == null)
                    return;

                bool chkSna = false;
                // The answer only matters for snake mode: Yes later merges all snake groups into
                // one chain instead of drawing them separately.
                if (SNA)
                {
                    var sna = MessageBox.Show(I18n.TXT("@TURNS_string4"), I18n.TXT("@TURNS_chkCaracol"), MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                    if (sna == DialogResult.Yes)
                        chkSna = true;
                }

                try {
                    // add is both the number of passes and the stride of j; PAT 1, snake and 135
                    // walk every row in one pass, otherwise STEP passes each take rows i, i+STEP,
                    // i+2*STEP and so on.
                    int add = STEP;
                    if ((PAT == 1)| SNA | M135)
                        add = 1;
                    bool ForceSNA = false;
                    int greaterShift = 1;
                    // Each pass i builds its own chain and is drawn in its own colour, taken from
                    // ACI index i+1.
                    for (int i = 0; i < add; i++)
                    {
                        List<Coordinate> Est = new List<Coordinate>();
                        List<List<Coordinate>> cross = new List<List<Coordinate>>();
                        List<List<Coordinate>> crossTurnArcs = new List<List<Coordinate>>();
                        //DIRECTION
                        int VIndStart = 0;
                        // VIndStart and VIndEnd are the two moving ends used by PAT 1; they are
                        // reset for every pass.
                        int VIndEnd = plantation.Count - 1;
                        bool Direction = false;
                        int temp = 0;
                        int counter = 0;
                        int matrixCounter = 0;
                        // Visit order inside each block of five rows for the 135 pattern;
                        // matrixCounter holds the block offset.
                        int[] counter135 = { 0, 2, 4, 1, 3 };
                        // Rows already used in this pass; only PAT 1 and snake consult it, because
                        // their index arithmetic can revisit a row.
                        HashSet<int> taken = new HashSet<int>();

                        // j drives the loop, but the row actually used is temp, which the pattern
                        // code below may move away from j.
                        for (int j = i; j < plantation.Count; j += add)
                        {
                            Direction = !Direction;
                            // PAT 1 takes rows alternately from both ends, moving inward by STEP
                            // each time. With STEP 2 and 10 rows the order is 0, 9, 2, 7, 4, 5, 6,
                            // 3... until temp runs past the count or repeats a row.
                            if (PAT == 1)    
                            {
                                if (Direction)
                                {
                                    temp = VIndStart;
                                    VIndStart += STEP;
                                }
                                else
                                {
                                    temp = VIndEnd;
                                    VIndEnd -= STEP;
                                }
                            }
                            else
                            { 
                                if (SNA)
                                {
                                    if (Direction)
                                    {
                                        temp = j;
                                    }
                                    else
                                    {
                                        // On the backward half of a snake the row index moves
                                        // forward by STEP from the last forward row while j is
                                        // held back, so each pair of iterations goes out along one
                                        // row and back along a row STEP further on. When that
                                        // row would pass the last one, row j is taken instead.
                                        if (temp + STEP < plantation.Count)
                                        {
                                            temp += STEP;
                                            j--;
                                        }
                                        else
                                            temp = j;
                                    }
                                }
                                else
                                {
                                    temp = j;
                                }
                            }

                            if (SNA)
                            {
                                //Garantees snake when using more than 7 rows without breaking break in the middle (end group broken in two)
                                int remainder = 0;
                                Math.DivRem(j, STEP, out remainder);
                                // The override fires only when the previous snake iteration left
                                // ForceSNA set, j is past 0 and a multiple of STEP. It then jumps
                                // j and temp forward by STEP, or, when that would pass the end, to
                                // rows counted back from the last (Count-1, then Count-2, and so
                                // on). Direction is reset to forward, so the next toggle starts a
                                // backward half.
                                if (ForceSNA && j > 0 && remainder == 0)
                                {
                                    if (j + STEP < plantation.Count)
                                        temp = j + STEP;
                                    else
                                    {
                                        temp = plantation.Count - greaterShift;
                                        greaterShift++;
                                    }
                                    j = temp;
                                    Direction = true;
                                    ForceSNA = false;
                                }
                                else
                                {
                                    ForceSNA = true;
                                }
                            }
                            //135 Algorithm
                            if (M135)
                            { 
                                // Every fifth row the offset advances by five. With 7 rows the
                                // order traced through this code is 0, 2, 4, 1, 3, then 5, and
                                // then 5+2=7 is out of range, so counter drops to 3 and row 6 is
                                // used.
                                if (counter > 4)
                                { 
                                    counter = 0;
                                    matrixCounter += 5;
                                }

                                if(matrixCounter + counter135[counter] >= plantation.Count)
                                {
                                    counter = 3;
                                }
                                temp = matrixCounter + counter135[counter];
                                counter++;
                            }

                            // Running past the last row ends the pass rather than wrapping round.
                            if (temp >= plantation.Count)
                                break;
                            // A row index seen a second time ends the pass, which is how PAT 1
                            // stops once its two ends meet.
                            if ((PAT == 1 || SNA) && !taken.Add(temp))
                                break;
                            vdPolyline p = plantation[temp] as vdPolyline;
                            Est = new List<Coordinate>();
                            // Closed polylines and non-polylines in the selection are skipped, as
                            // is any open row with a single vertex.
                            if (p != null && p.Flag == VdConstPlineFlag.PlFlagOPEN)
                            {
                                for (int v = 0; v < p.VertexList.Count; v++)
                                    Est.Add(new Coordinate((p.VertexList[v] as gPoint).x, (p.VertexList[v] as gPoint).y));
                                if (Est.Count > 1)
                                {
                                    Est = AGE.AGENGINE.AGE_STRETCH_CUT(Est, OUTTER);
                                    Est = AGE.AGENGINE.AGE_CONTROL_SPACES(Est, 0.001, RGIRO * 4); //Corrige segmentos curtos no final das Pranchas
                                    // The same list object goes into both collections, so a
                                    // Reverse or trim made through one is seen through the other.
                                    crossTurnArcs.Add(Est);
                                    cross.Add(Est);
                                    // With DEL the source row is marked deleted once its cut copy
                                    // has been kept.
                                    if (DEL)
                                        p.Deleted = true;
                                }
                            }
                        }
                        //Each group will dislpay the inter Arcs if they have INTER checked
                        List<List<List<Coordinate>>> pltours = new List<List<List<Coordinate>>>();
                        // Snake mode splits the ordered rows into groups of STEP*2, and each group
                        // is chained separately from the shared start point.
                        if (SNA)
                        {
                            int result;
                            // With 7 rows and STEP 2 the groups are rows 0-3, then GetRange(4,4)
                            // throws because only three rows are left, and the catch adds rows
                            // 4-6.
                            for(int c = 0; c < crossTurnArcs.Count; c += STEP * 2)
                            {
                                try 
                                {
                                    pltours.Add(crossTurnArcs.GetRange(c, STEP * 2)); 
                                }
                                catch 
                                {
                                    // Because c is always a multiple of STEP*2, the remainder of
                                    // the whole count equals the number of rows still left.
                                    Math.DivRem(crossTurnArcs.Count, STEP * 2, out result);
                                    if (result > 0)
                                        pltours.Add(crossTurnArcs.GetRange(c, result));
                                }
                            }
                        }
                        else
                        {
                            pltours.Add(crossTurnArcs);
                        }
                        //MERGE INTER-ARCS
                        if (chkSna)
                        {
                            // Merging discards the grouping, so a single chain then runs through
                            // every row of the pass.
                            List<List<Coordinate>> chkSnake = new List<List<Coordinate>>();
                            foreach (var item in pltours)
                            {
                                chkSnake.AddRange(item);
                            }
                            pltours = new List<List<List<Coordinate>>> { chkSnake };
                        }
                        // start is advanced to the end of each drawn polyline, so later groups
                        // continue from where the previous one finished.
                        Coordinate start = new Coordinate(pt.x, pt.y);
                        foreach (var plt in pltours)
                        {
                            // cross and crossTurnArcs name the same list here, so a trim stored at
                            // index j is what the next pair reads as cross[j-1].
                            cross = plt;
                            crossTurnArcs = plt;
                            //REVERSE START PLANTATIONS
                            if (start.Distance(crossTurnArcs.First().First()) > start.Distance(crossTurnArcs.First().Last()))
                                crossTurnArcs.First().Reverse();
                            List<Coordinate> pt1 = new List<Coordinate>();
                            List<List<Coordinate>> final = new List<List<Coordinate>>();
                            // Each pair of neighbouring rows gets one turn; with n rows there are
                            // n-1 attempts.
                            for (int j = 1; j < crossTurnArcs.Count; j++)
                            {

                                List<Coordinate> segment = new List<Coordinate>();
                                // The connector between the two rows is taken along the perimeter;
                                // when it is empty the next row keeps its current direction.
                                pt1 = AGE.AGENGINE.AGE_GET_SHORTEST_SEGMENT(OUTTER, cross[j - 1], cross[j]);
                                //REVERSE SEGMENTS
                                if (pt1.Count > 0)
                                {
                                    if (pt1.Last().Distance(crossTurnArcs[j].First()) > pt1.Last().Distance(crossTurnArcs[j].Last()))
                                    {
                                        crossTurnArcs[j].Reverse();
                                    }
                                    if (pt1.Last().Distance(cross[j].First()) > pt1.Last().Distance(cross[j].Last()))
                                    {
                                        cross[j].Reverse();
                                    }
                                }
                                segment.AddRange(cross[j - 1]);
                                segment.AddRange(pt1);
                                segment.AddRange(cross[j]);
                                // Repeating the first point of the previous row closes the outline
                                // that is handed to the rounding step.
                                segment.Add(cross[j - 1].First());
                                try
                                {
                                    // Any failure while rounding one pair is swallowed, so that
                                    // pair gets no turn while both rows are still drawn below.
                                    var Rarcs = AGE.AGENGINE.AGE_ROUND_GEOMETRY(segment, RGIRO, pt1, OUTTER, crossTurnArcs[j - 1], crossTurnArcs[j]);
                                    List<List<Coordinate>> arcs = Rarcs.Item1;
                                    List<List<Coordinate>> trimarcs = Rarcs.Item2;
                                    Coordinate ip1 = (Coordinate)Rarcs.Item3;
                                    Coordinate ip2 = (Coordinate)Rarcs.Item4;



                                    // Every arc returned by the rounding step is also drawn on a
                                    // separate CHECK layer for inspection; single-point arcs are
                                    // skipped.
                                    VectorDraw.Professional.vdPrimaries.vdLayer Layera = criaLayer("CHECK", false, Color.White);
                                    foreach (List<Coordinate> arc in arcs)
                                    {
                                        if (arc.Count > 1)
                                            addPolyline(arc, Layera, 0);
                                    }

                                    // A point within 0.01 of the origin is taken to mean no trim
                                    // point was returned; otherwise the row is shortened at it, 0
                                    // marking the previous row and 1 the next.
                                    if (ip1.Distance(new Coordinate(0, 0)) > 0.01)
                                        crossTurnArcs[j - 1] = AGE.AGENGINE.AGE_REMOVE_SEGMENT(crossTurnArcs[j - 1], ip1, 0);
                                    if (ip2.Distance(new Coordinate(0, 0)) > 0.01)
                                        crossTurnArcs[j] = AGE.AGENGINE.AGE_REMOVE_SEGMENT(crossTurnArcs[j], ip2, 1);

                                    // The trimmed turn arcs are resampled to the ESPV spacing
                                    // before they join the output.
                                    foreach (List<Coordinate> au in trimarcs)
                                    {
                                        final.Add(AGE.AGENGINE.AGE_ADJUST_SPACING(au, ESPV, true));
                                    }
                                }
                                catch { }
                            }
                            // Rows are appended after all turns, so the join step receives the
                            // rows already shortened at the trim points.
                            for (int j = 0; j < crossTurnArcs.Count; j++)
                            {
                                final.Add(crossTurnArcs[j]);
                            }

                            //JOIN LINES
                            final = AGE.AGENGINE.AGK_JOIN_LINES_2D(final);
                            // Joined chains go on layer 0, whereas the inspection arcs went to
                            // CHECK.
                            VectorDraw.Professional.vdPrimaries.vdLayer layw = doc.Layers.FindName("0");

                            for (int j = 0; j < final.Count; j++)
                            {
                                if (final[j].Count > 1)
                                {
                                    // Each chain is flipped so that it begins at the end nearer
                                    // the current start, then start moves to its last point, so
                                    // successive chains follow on from one another.
                                    if (start.Distance(final[j].First()) > start.Distance(final[j].Last()))final[j].Reverse();
                                    // aci2rgb gives an "r,g,b" string that is split and parsed
                                    // into the colour for this pass.
                                    var aci_col = Teltano.Utils.AutoCAD.aci2rgb(i + 1).Split(',');
                                    int isClose = 0;
                                    // Ends within 0.01 of each other count as closed: the repeated
                                    // last point is dropped and the polyline is added with the
                                    // closed flag 1.
                                    if (final[j].First().Distance(final[j].Last()) < 0.01)
                                    {
                                        final[j].RemoveAt(final[j].Count - 1);
                                        isClose = 1;
                                    }
                                    addPolyline(final[j], layw, isClose, Color.FromArgb(00, int.Parse(aci_col[0].ToString()), int.Parse(aci_col[1].ToString()), int.Parse(aci_col[2].ToString())));
                                    start = final[j].Last();
                                }
                            }
                        }
                    }
                            
                } catch (Exception e) { MessageBox.Show(e.ToString(), I18n.TXT("@GOFARM_string69"), MessageBoxButtons.OK, MessageBoxIcon.Hand); }
                            
                    
            }
        }

        /// <summary>
        /// Runs the older turning routine: after a login check it shows the TURNS dialog and reads
        /// its result from static fields on AGE.AGENGINE, not from the form.
        /// </summary>
        private void OLDturningStripButton_Click(object sender, EventArgs e)
        {
            if (!verifyLogin(true)) return;
            buttonHelpLink("GOTUR");
            commandInit("GOTUR", true, true, false, true, sender);
            try
            {
                try
                {
                    AGE.TURNS frm_turns = new AGE.TURNS();
                    frm_turns.ShowDialog();
                    // RETURN 1 means the dialog was confirmed; any other value skips generation
                    // but still regenerates the drawing.
                    int ret = AGE.AGENGINE._turnsRet.RETURN;
                    if (ret == 1)
                    {
                        aeManobras(AGE.AGENGINE._turnsRet.RG, AGE.AGENGINE._turnsRet.AFA, AGE.AGENGINE._turnsRet.ESPV, AGE.AGENGINE._turnsRet.STEP, AGE.AGENGINE._turnsRet.JOIN, AGE.AGENGINE._turnsRet.DEL);
                    }
                    doc.CommandAction.RegenAll();
                }
                catch (Exception lx) { MessageBox.Show(lx.ToString(), I18n.TXT("@GOFARM_string69"), MessageBoxButtons.OK, MessageBoxIcon.Hand); }
            }
            finally
            {
                // In the finally block, so the command is closed even when generation throws and
                // the error has been shown.
                commandEnd(GO_ID.TURNS, true, true, true, true, sender);
            }

        }

        /// <summary>
        /// Links every STEP-th selected row to the next one with AGE_TURN and hands the turn
        /// curves, together with the uncut rows, to AGE_CONNECT_TURNS. Unlike aeNewTurning it
        /// accepts any picked figure, takes a single selection pass and draws the rows in selection
        /// order.
        /// </summary>
        private void aeManobras(double RGIRO, double AFA, double ESPV, int STEP, bool JOIN, bool DEL)
        {
            //Seleciona o Perimetro
            doc.Prompt(I18n.TXT("@TURNS_string1").Substring(1));
            doc.ToolTipText = I18n.TXT("@TURNS_string1").Substring(1);
            VectorDraw.Professional.vdPrimaries.vdFigure fig;
            gPoint pt;
            // Any figure is accepted; a pick that is not a polyline leaves Sector empty instead of
            // re-prompting.
            StatusCode rc = doc.ActionUtility.getUserEntity(out fig, out pt);

            doc.Prompt(I18n.TXT("@GOFARM_string23"));
            doc.ToolTipText = "";
            if (rc == StatusCode.Cancel || pt == null)
                return;
            // Selection goes through cmdSelection with "USER"; a null or empty result ends the
            // command.
            VectorDraw.Professional.vdCollections.vdSelection plantation = cmdSelection(I18n.TXT("@TURNS_string2").Substring(1), "USER");
            
            if (plantation == null || plantation.Count == 0)
                return;

            doc.Prompt(I18n.TXT("@TURNS_string3").Substring(1));
            doc.ToolTipText = I18n.TXT("@TURNS_string3").Substring(1);
            gPoint Pt;
            StatusCode cod = doc.ActionUtility.getUserPoint(out Pt);

            doc.Prompt(I18n.TXT("@GOFARM_string23"));
            doc.ToolTipText = "";
            if (cod == StatusCode.Cancel || Pt == null)
                return;
            // The wait cursor is set only after all picks have succeeded and is restored at the
            // end of the method.
            System.Windows.Forms.Cursor.Current = Cursors.WaitCursor;
            //Origem do talhao seco
            Coordinate start = new Coordinate(Pt.x, Pt.y);
            // pEnd keeps the picked origin, because start is moved to each row end inside the pair
            // loop.
            Coordinate pEnd = start;
            VectorDraw.Professional.vdPrimaries.vdLayer lcl = criaLayer(LAY_CROPLINES, false, CROPLINES_COLOR);
            vdPolyline p = fig as vdPolyline;
            List<Coordinate> Sector = new List<Coordinate>();
            if (p != null)
            {
                for (int i = 0; i < p.VertexList.Count; i++)
                    Sector.Add(new Coordinate((p.VertexList[i] as gPoint).x, (p.VertexList[i] as gPoint).y));
            }
            // A positive AFA replaces the perimeter with the result of AGE_AFASTA before any row
            // is cut.
            if (AFA > 0)
                Sector = AGE.AGENGINE.AGE_AFASTA(Sector, AFA);
            List<List<Coordinate>> cropLines = new List<List<Coordinate>>();
            List<List<Coordinate>> OPLines = new List<List<Coordinate>>();
            List<Coordinate> ophelper = new List<Coordinate>();
            List<Coordinate> croplines = new List<Coordinate>();
            // Only rows whose selection index is a multiple of STEP are used; with STEP 3 these
            // are rows 0, 3, 6 and so on.
            for (int i = 0; i < plantation.Count; i++)
            {
                int rest = 0;
                Math.DivRem(i, STEP, out rest);
                if (rest == 0)
                {
                    vdPolyline p2 = plantation[i] as vdPolyline;
                    ophelper = new List<Coordinate>();
                    croplines = new List<Coordinate>();
                    if (p2 != null)
                    {
                        for (int j = 0; j < p2.VertexList.Count; j++)
                        {
                            ophelper.Add(new Coordinate((p2.VertexList[j] as gPoint).x, (p2.VertexList[j] as gPoint).y));
                        }
                        // croplines keeps the uncut vertex list, while ophelper is replaced by the
                        // result cut with a buffer of twice RGIRO.
                        croplines = ophelper;
                        ophelper = AGE.AGENGINE.AGE_CUT_BYBUFFER(ophelper, Sector, RGIRO * 2);
                        // A row is kept only if at least two points survive the cut, which
                        // guarantees the Count-2 and [1] indexing further down.
                        if (ophelper.Count > 1)
                        {
                            cropLines.Add(ophelper);
                            OPLines.Add(croplines);
                            if (DEL)
                                p2.Deleted = true;
                        }
                    }
                }
            }
            // At least two usable rows are needed; otherwise no turn is drawn and only the cursor
            // is reset.
            if (cropLines.Count > 1)
            {
                List<List<Coordinate>> helper = new List<List<Coordinate>>();
                List<List<Coordinate>> OPHELP = new List<List<Coordinate>>();
                ophelper = cropLines[0];
                croplines = OPLines[0];
                List<Coordinate> segment = new List<Coordinate>();
                List<Coordinate> OPsegment = new List<Coordinate>();
                // RUN GEOMETRY
                for (int i = 1; i < cropLines.Count; i++)
                {
                    
                    //Inverte a linha caso a extremidade esteja mais perto do ponto de inicio
                    double d1 = ophelper[0].Distance(start);
                    // Since start is set to l2[0] at the end of each pass, d1 is zero from the
                    // second pass on, and only the first row is really reoriented here.
                    double d2 = ophelper.Last().Distance(start);
                    if (d2 < d1)
                        ophelper.Reverse();
                    List<Coordinate> l2 = cropLines[i];
                    List<Coordinate> l2op = OPLines[i];
                    //Inverte a linha caso a extremidade esteja mais perto do ponto de inicio
                    d1 = l2[0].Distance(ophelper.Last());
                    // The next row is turned so that its first point lies nearer the current row's
                    // last point.
                    d2 = l2.Last().Distance(ophelper.Last());
                    if (d2 < d1)
                        l2.Reverse();
                    segment = ophelper;
                    OPsegment = l2;
                    double DST1 = AGE.AGENGINE.angpts(segment[segment.Count-2], segment[segment.Count-1]);
                    double DST2 = AGE.AGENGINE.angpts(OPsegment[1], OPsegment[0]);
                    try
                    {
                        // AGE_TURN gets the uncut and the cut version of both rows plus the
                        // perimeter; any exception for a pair is swallowed and that pair gets no
                        // turn.
                        var ret = AGE.AGENGINE.AGE_TURN(croplines, l2op, ophelper, l2, Sector, RGIRO);
                        List<Coordinate> curve = ret.Item1;
                        bool linetrim = ret.Item2;
                        List<List<Coordinate>> arcs = ret.Item3;
                        // Extra arcs from AGE_TURN are drawn in red on the crop-lines layer,
                        // separate from the connected output.
                        if (arcs.Count > 0)
                        {
                            foreach (List<Coordinate> ar in arcs)
                            {
                                addPolyline(ar, lcl, 0, Color.FromArgb(00, 255, 0, 0));
                            }
                        }
                        if (curve.Count > 1)
                        {
                            // The curve is reversed when its last point makes the smaller included
                            // angle with the end of the current row.
                            double a1 = AGE.AGENGINE.included_angle(segment[segment.Count - 2], segment[segment.Count - 1], curve[0]);
                            double a2 = AGE.AGENGINE.included_angle(segment[segment.Count - 2], segment[segment.Count - 1], curve.Last());
                            if (a1 < a2)
                                curve.Reverse();
                            // Without a trim flag the curve is only resampled between ESPV/4 and
                            // ESPV; with it the curve is bridged, extended and filleted first.
                            if (!linetrim)
                            {
                                curve = AGE.AGENGINE.AGE_CONTROL_SPACES(curve, ESPV / 4, ESPV);
                                OPHELP.Add(curve);
                            }
                            else
                            {
                                // Bridging from the current row's end to the next row's start lets
                                // the fillet step work on one continuous line.
                                curve.Insert(0, segment.Last());
                                curve.Add(l2[0]);
                                // RUN GEOMETRY
                                List<Coordinate> curve1 = curve.ToList();
                                // The bridged curve is extended by 10 at both ends before
                                // filleting against the perimeter with radius RGIRO.
                                curve = AGE.AGENGINE.AE_ESTENDE_CURVA(curve, 10, true, true);
                                try
                                {
                                    // A failed fillet is swallowed, so that pair then contributes
                                    // no curve to OPHELP.
                                    List<List<Coordinate>> fillets1 = AGE.AGENGINE.AGE_FILLET2(curve, Sector, RGIRO);
                                    if (fillets1.Count > 0)
                                    {
                                        foreach (List<Coordinate> f1 in fillets1)
                                        {
                                            OPHELP.Add(AGE.AGENGINE.AGE_CONTROL_SPACES(f1, ESPV / 4, ESPV));
                                        }
                                    }
                                }
                                catch { }
                            }
                        }
                    }
                    catch { }
                    // The next row becomes the current one, carrying its cut and uncut versions
                    // together.
                    ophelper = l2;
                    croplines = l2op;
                    start = l2[0];

                }
                VectorDraw.Professional.vdPrimaries.vdLayer layer = doc.Layers.FindName("0");
                // The turn curves and uncut rows are combined from the original start point, with
                // JOIN passed through; the result goes to layer 0.
                List<List<Coordinate>> ret2 = AGE.AGENGINE.AGE_CONNECT_TURNS(OPHELP, OPLines, pEnd, JOIN);
                foreach (List<Coordinate> sa in ret2)
                {
                    addPolyline(sa, layer, 0);
                }
            }
            // Not reached when an exception escapes before this line, such as one from
            // AGE_CONNECT_TURNS.
            System.Windows.Forms.Cursor.Current = Cursors.Default;
        }

        /// <summary>
        /// Same command pattern as the turning button, using the OBSTACLES dialog and passing its
        /// static result fields to aeObstacles.
        /// </summary>
        private void obstaclesStripButton_Click(object sender, EventArgs e)
        {
            if (!verifyLogin(true)) return;
            buttonHelpLink("GOOBS");
            commandInit("GOOBS", true, true, false, true, sender);
            try
            {
                try
                {
                    AGE.OBSTACLES frm_obs = new AGE.OBSTACLES();
                    frm_obs.ShowDialog();
                    // RETURN 1 marks a confirmed dialog; other values skip aeObstacles but still
                    // regenerate the drawing.
                    int ret = AGE.AGENGINE._obstaclesRet.RETURN;
                    if (ret == 1)
                    {
                        aeObstacles(AGE.AGENGINE._obstaclesRet.AFA, AGE.AGENGINE._obstaclesRet.RAIO, AGE.AGENGINE._obstaclesRet.INTER, AGE.AGENGINE._obstaclesRet.VOLTA, AGE.AGENGINE._obstaclesRet.LADO, AGE.AGENGINE._obstaclesRet.SELECIONAR);
                    }
                    doc.CommandAction.RegenAll();
                }
                catch (Exception lx) { MessageBox.Show(lx.ToString(), I18n.TXT("@GOFARM_string69"), MessageBoxButtons.OK, MessageBoxIcon.Hand); }
            }
            finally
            {
                // Runs whether or not aeObstacles threw, so the obstacles command is always ended.
                commandEnd(GO_ID.OBSTACLES, true, true, true, true, sender);
            }

        }
    }
}
