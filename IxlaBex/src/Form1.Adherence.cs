/*
 * Adds four drawing commands that turn selected VectorDraw polylines into NetTopologySuite
 * coordinate lists, pass them to AGE.AGENGINE routines and draw the results back. Each handler
 * runs verifyLogin, buttonHelpLink and commandInit, then a modal options dialog whose choices are
 * read from static fields on AGE.AGENGINE. It then takes picks or a selection, calls the engine,
 * adds new polylines on layer "0" and builds a summary table with generateTable, with commandEnd
 * in a finally block. The length command colours lines with identifica_indice_cor and builds its
 * legend with LegendaComprimentos, and both parse the same comma-separated thresholds.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using AGk = AGK_Translation_Loader;	//MULTILINGUA
using NTS = NetTopologySuite;
using VDP = VectorDraw.Professional;

using System.Text.RegularExpressions;	//LICENCA - REGEX
using System.IO;						//LICENCA - PATH

using VectorDraw.Professional.vdPrimaries;
using VectorDraw.Professional.vdObjects;

using VectorDraw.Professional.ActionUtilities;
using VectorDraw.Professional.Constants;
using VectorDraw.Professional.vdFigures;
using VectorDraw.Professional.vdCollections;

using VectorDraw.Geometry;
using VectorDraw.Professional.Dialogs;

using Sys=System;
using VisualBasic=Microsoft.VisualBasic;

using VectorDraw.Actions;



#pragma warning disable 1591  // disable warnings for XML comments on public members



namespace IxlaBex {
    public partial class Form1 : Form //MULTILINGUA
    {

        #region ASSOCIATED FUNCTIONS
        /// <summary>
        /// Compares two sets of polylines: a destination set and an origin set, each chosen by
        /// picking one member so that its layer defines the set. The engine splits the destination
        /// lines into a within-threshold group and an outside group. The handler draws both groups
        /// and tables their totals. If the login check fails, it returns before commandInit, so
        /// commandEnd is not reached either.
        /// </summary>
        private void aderenciaStripButton_Click(System.Object sender, System.EventArgs e)
        {
            if (!verifyLogin(true))
            {
                return;
            }
            buttonHelpLink("GOADE");
            // Once commandInit has run, each later return inside the try block still passes
            // through the finally block, so commandEnd(94, ...) runs whether the user cancels or
            // the command completes.
            commandInit("GOADE", true, true, false, true, sender);
            try
            {
                AGE.ADHERE formApontar = new AGE.ADHERE();
                formApontar.ShowDialog();

                // The dialog leaves its result in the static AGE.AGENGINE._adhereRet, so it must
                // be read only after ShowDialog returns. A value of 1 runs the command, and any
                // other value skips straight to RegenAll.
                int opcao = AGE.AGENGINE._adhereRet.RETURN;
                if (opcao == 1)
                {
                    // The dialog's distance threshold is passed to AGE_ADHERE and reused later for
                    // the pen width of the outside group.
                    double LIMIAR = AGE.AGENGINE._adhereRet.DMAX;

                    //seleção vd_dest
                    doc.Prompt(AGk.I18n.TXT("@ADHERE_string1").Substring(1));
                    doc.ToolTipText = AGk.I18n.TXT("@ADHERE_string1").Substring(1);
                    vdFigure vd_dest;
                    gPoint pt_dest;
                    // The first pick names the destination layer. A cancelled pick, or one that
                    // returns no entity or point, ends the command.
                    VectorDraw.Actions.StatusCode ok_dest = doc.ActionUtility.getUserEntity(out vd_dest, out pt_dest);
                    doc.Prompt(AGk.I18n.TXT("@GOFARM_string23"));
                    // The prompt is reset and the tooltip cleared before the status is checked, so
                    // a cancelled pick leaves no stale instruction on screen.
                    doc.ToolTipText ="";
                    if (ok_dest == StatusCode.Cancel || vd_dest == null || pt_dest == null)
                    {
                        return;
                    }

                    //seleção vd_orig
                    doc.Prompt(AGk.I18n.TXT("@ADHERE_string2").Substring(1));
                    doc.ToolTipText = AGk.I18n.TXT("@ADHERE_string2").Substring(1);
                    vdFigure vd_orig;
                    gPoint pt_orig;
                    VectorDraw.Actions.StatusCode ok_orig = doc.ActionUtility.getUserEntity(out vd_orig, out pt_orig);
                    doc.Prompt(AGk.I18n.TXT("@GOFARM_string23"));
                    doc.ToolTipText = "";
                    if (ok_orig == StatusCode.Cancel || vd_orig == null || pt_orig == null)
                    {
                        return;
                    }

                    vdLayer LAYER_DEST = null;
                    vdLayer LAYER_ORIG = null;
                    // Only an exact vdPolyline gives a layer. If the pick is any other entity
                    // type, LAYER_DEST stays null.
                    if (vd_dest.GetType().ToString() == "VectorDraw.Professional.vdFigures.vdPolyline")
                    {
                        VDP.vdFigures.vdPolyline pl = vd_dest as VDP.vdFigures.vdPolyline;
                        LAYER_DEST = pl.Layer;
                    }
                    if (vd_orig.GetType().ToString() == "VectorDraw.Professional.vdFigures.vdPolyline")
                    {
                        VDP.vdFigures.vdPolyline pl = vd_orig as VDP.vdFigures.vdPolyline;
                        LAYER_ORIG = pl.Layer;
                    }

                    //seleção das entidades
                    VectorDraw.Professional.vdCollections.vdSelection SELEC = cmdSelection(AGk.I18n.TXT("@ADHERE_string3").Substring(1), "USER");
                    // An empty or cancelled selection ends the command before any conversion work
                    // starts.
                    if (SELEC == null || SELEC.Count == 0)
                    {
                        return;
                    }
                    List<VectorDraw.Professional.vdFigures.vdPolyline> LDEST = new List<VectorDraw.Professional.vdFigures.vdPolyline>();
                    List<VectorDraw.Professional.vdFigures.vdPolyline> LORIG = new List<VectorDraw.Professional.vdFigures.vdPolyline>();

                    for (int count = 0; count < SELEC.Count; count++)
                    {
                        // The check compares the full type name as a string, so it accepts only
                        // exact vdPolyline instances and rejects subclasses. The same check recurs
                        // in every handler here.
                        if (SELEC[count].GetType().ToString() == "VectorDraw.Professional.vdFigures.vdPolyline")
                        {
                            VectorDraw.Professional.vdFigures.vdPolyline pl = SELEC[count] as VDP.vdFigures.vdPolyline;
                            if(pl != null)
                            {
                                // The selection is split by the layers of the two picks: polylines
                                // on LAYER_DEST go to LDEST, those on LAYER_ORIG to LORIG, and the
                                // rest are ignored. If both picks share a layer, LORIG stays empty.
                                if (pl.Layer == LAYER_DEST)
                                {
                                    LDEST.Add(pl);
                                }
                                else if (pl.Layer == LAYER_ORIG)
                                {
                                    LORIG.Add(pl);
                                }
                            }
                        }
                    }

                    //verifica os vetores
                    System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;

                    List<List<NTS.Geometries.Coordinate>> LOAD_DEST = new List<List<NTS.Geometries.Coordinate>>();
                    for (int count = 0; count < LDEST.Count; count++)
                    {
                        if (LDEST[count].GetType().ToString() == "VectorDraw.Professional.vdFigures.vdPolyline")
                        {
                            VectorDraw.Professional.vdFigures.vdPolyline pl = LDEST[count] as VDP.vdFigures.vdPolyline;
                            if (pl != null)
                            {
                                List<NTS.Geometries.Coordinate> l = new List<NTS.Geometries.Coordinate>();
                                for (int j = 0; j < pl.VertexList.Count; j++)
                                {
                                    // Only x and y are copied. Each vertex becomes a 2D
                                    // Coordinate, and elevation and bulge are not carried over.
                                    l.Add(new NTS.Geometries.Coordinate(pl.VertexList[j].x, pl.VertexList[j].y));
                                }
                                // A closed polyline is sent as a ring by repeating its first
                                // coordinate at the end. For example, a closed square with 4
                                // vertices becomes 5 coordinates whose last one equals the first.
                                if (pl.Flag == VdConstPlineFlag.PlFlagCLOSE && l.Count > 1)
                                {
                                    l.Add(l[0]);
                                }
                                // Lists with fewer than two coordinates are dropped, so a
                                // degenerate polyline never reaches AGE_ADHERE.
                                if (l.Count > 1)
                                {
                                    LOAD_DEST.Add(l);
                                }
                            }
                        }
                    }

                    List<List<NTS.Geometries.Coordinate>> LOAD_ORIG = new List<List<NTS.Geometries.Coordinate>>();
                    for (int count = 0; count < LORIG.Count; count++)
                    {
                        if (LORIG[count].GetType().ToString() == "VectorDraw.Professional.vdFigures.vdPolyline")
                        {
                            VectorDraw.Professional.vdFigures.vdPolyline pl = LORIG[count] as VDP.vdFigures.vdPolyline;
                            if (pl != null)
                            {
                                List<NTS.Geometries.Coordinate> l = new List<NTS.Geometries.Coordinate>();
                                for (int j = 0; j < pl.VertexList.Count; j++)
                                {
                                    l.Add(new NTS.Geometries.Coordinate(pl.VertexList[j].x, pl.VertexList[j].y));
                                }
                                if (pl.Flag == VdConstPlineFlag.PlFlagCLOSE && l.Count > 1)
                                {
                                    l.Add(l[0]);
                                }
                                if (l.Count > 1)
                                {
                                    LOAD_ORIG.Add(l);
                                }
                            }
                        }
                    }
                    List<List<NTS.Geometries.Coordinate>> LOAD_DEST_GOOD = new List<List<NTS.Geometries.Coordinate>>();
                    List<List<NTS.Geometries.Coordinate>> LOAD_DEST_WRONG = new List<List<NTS.Geometries.Coordinate>>();
                    double dmax_good = 0.0;
                    double dmax_wrong = 0.0;

                    // The result is a four-item tuple: the within-threshold coordinate lists, the
                    // outside lists, and two totals that the table below labels with
                    // @ADHERE_string8 and @ADHERE_string9.
                    var retorno = AGE.AGENGINE.AGE_ADHERE(LOAD_DEST, LOAD_ORIG, LIMIAR);
                    LOAD_DEST_GOOD = retorno.Item1;
                    LOAD_DEST_WRONG = retorno.Item2;
                    dmax_good = retorno.Item3;
                    dmax_wrong = retorno.Item4;

                    //grava os polylines
                    vdLayer layer_new = doc.Layers.FindName("0");
                    
                    foreach (List<NTS.Geometries.Coordinate> l in LOAD_DEST_GOOD)
                    {
                        int CLOSED = 0;
                        // A result whose first and last points are less than 0.01 apart counts as
                        // a ring. Its duplicate closing point is removed and CLOSED = 1 is passed
                        // instead, which reverses the ring encoding used on input. For example, 5
                        // coordinates with equal ends become 4 vertices flagged closed.
                        if (l.First().Distance(l.Last()) < 0.01)
                        {
                            l.RemoveAt(l.Count - 1);
                            CLOSED = 1;
                        }
                        // Within-threshold results are drawn with a colour whose only nonzero
                        // channel is green (255).
                        addPolyline(l, layer_new, CLOSED, System.Drawing.Color.FromArgb(0, 0, 255, 0));
                    }
                    foreach (List<NTS.Geometries.Coordinate> l in LOAD_DEST_WRONG)
                    {
                        int CLOSED = 0;
                        if (l.First().Distance(l.Last()) < 0.01)
                        {
                            l.RemoveAt(l.Count - 1);
                            CLOSED = 1;
                        }
                        var polyline_new = addPolyline(l, layer_new, CLOSED, System.Drawing.Color.FromArgb(0, 255, 0, 0));
                        // The outside group uses a colour whose only nonzero channel is red (255).
                        // Its pen width is twice the threshold, so with DMAX 0.5 the line is drawn
                        // 1.0 wide, covering 0.5 on each side of its centre.
                        polyline_new.PenWidth = LIMIAR * 2;
                    }

                    System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;


                    // The guard prevents division by zero when both totals are 0, and in that case
                    // no table is produced.
                    if ((dmax_good + dmax_wrong) > 0)
                    {
                        // Each total is turned into its share of the combined sum. For example,
                        // good 30 and wrong 10 give P1 = 30 / 40 * 100 = 75 and P2 = 25.
                        double P1 = (dmax_good / (dmax_good + dmax_wrong) * 100);
                        double P2 = (dmax_wrong / (dmax_good + dmax_wrong) * 100);

                        List<List<string>> ELEMENTOS = new List<List<string>>() { // MULTILINGUA
                                    new List<string>() { " ",AGk.I18n.TXT("@ADHERE_string8")   , dmax_good.ToString("0.00000"),P1.ToString("0.00000")  },
                                    new List<string>() { " ", AGk.I18n.TXT("@ADHERE_string9") , dmax_wrong.ToString("0.00000"),P2.ToString("0.00000")  }
                                    };
                        // The drawing is redrawn before generateTable, so the new polylines are
                        // already visible when the table is placed. This command passes null
                        // instead of a picked point, unlike the other table calls here.
                        doc.Redraw(true);
                        generateTable(null, AGk.I18n.TXT("@ADHERE_string4"), 160.0, 10.0, 3.0,
                            new List<string>() { AGk.I18n.TXT("@ADHERE_string5"), AGk.I18n.TXT("@ADHERE_string6"), AGk.I18n.TXT("@ADHERE_string7"), "%" }, new List<double>() { 40.0, 40.0, 40.0, 40.0 }, 40.0, 10.0, ELEMENTOS,
                            10.0, 3.0,
                            new List<List<string>>() {
                                    new List<string>(){ AGk.I18n.TXT("@ADHERE_string10"),(dmax_good+dmax_wrong).ToString("0.00000"),"100.0" } }, 10.0, 3.0, new List<double>() { 80.0, 40.0, 40.0 },
                            new List<System.Drawing.Color>() { System.Drawing.Color.FromArgb(0, 0, 255, 0), System.Drawing.Color.FromArgb(0, 255, 0, 0) }, true, "GOADE"
                            );
                    }

                }
                // RegenAll runs whether or not the dialog was accepted. The early returns above
                // skip it.
                doc.CommandAction.RegenAll();
            }

            catch (Sys.Exception thrownException)
            {
                // Any exception in the command is shown in full, including its stack text, in a
                // message box. The finally block then still calls commandEnd.
                MessageBox.Show(thrownException.ToString(), AGk.I18n.TXT("@GOFARM_string69"), MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
            finally { commandEnd(94, true, true, true, true, sender); }
        }

        /// <summary>
        /// Builds centre lines. The whole selection goes to AGE_PROCESSA with the dialog distance.
        /// Each returned entry is then reduced by AGE_MIDLIN to one coordinate list, which is drawn
        /// in cyan on layer "0". The command ends with commandEnd(95, ...).
        /// </summary>
        private void processaStripButton_Click(System.Object sender, System.EventArgs e)
        {
            if (!verifyLogin(true))
            {
                return;
            }
            buttonHelpLink("GOMID");
            commandInit("GOMID", true, true, false, true, sender);
            try
            {
                AGE.MIDLINES formApontar = new AGE.MIDLINES();
                formApontar.ShowDialog();

                // The result is read from the static AGE.AGENGINE._midlinesRet after the modal
                // dialog closes, and only RETURN == 1 proceeds.
                int opcao = AGE.AGENGINE._midlinesRet.RETURN;
                if (opcao == 1)
                {
                    double LIMIAR = AGE.AGENGINE._midlinesRet.DIST;

                    //seleção das entidades
                    VectorDraw.Professional.vdCollections.vdSelection SELEC = cmdSelection(AGk.I18n.TXT("@MIDLINES_string1").Substring(1), "USER");
                    if (SELEC == null || SELEC.Count == 0)
                    {
                        return;
                    }
                    //verifica os vetores
                    System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;

                    List<List<NTS.Geometries.Coordinate>> LOAD = new List<List<NTS.Geometries.Coordinate>>();
                    for (int count = 0; count < SELEC.Count; count++)
                    {
                        if (SELEC[count].GetType().ToString() == "VectorDraw.Professional.vdFigures.vdPolyline")
                        {
                            VectorDraw.Professional.vdFigures.vdPolyline pl = SELEC[count] as VDP.vdFigures.vdPolyline;
                            if (pl != null)
                            {
                                List<NTS.Geometries.Coordinate> l = new List<NTS.Geometries.Coordinate>();
                                for (int j = 0; j < pl.VertexList.Count; j++)
                                {
                                    l.Add(new NTS.Geometries.Coordinate(pl.VertexList[j].x, pl.VertexList[j].y));
                                }
                                // Unlike the adherence command, this loop has no count check
                                // before repeating the first vertex of a closed polyline. Every
                                // polyline that passes the type check is added to LOAD, whatever
                                // its length.
                                if (pl.Flag == VdConstPlineFlag.PlFlagCLOSE)
                                {
                                    l.Add(l[0]);
                                }
                                LOAD.Add(l);
                            }
                        }
                    }

                    var resultados = AGE.AGENGINE.AGE_PROCESSA(LOAD, LIMIAR);
                    //grava os polylines
                    vdLayer LAYER_0 = doc.Layers.FindName("0");
                    // Each result entry is a list of coordinate lists, and AGE_MIDLIN reads only
                    // its first two members.
                    foreach (List<List<NTS.Geometries.Coordinate>> peX in resultados)
                    {
                        // The tolerance given to AGE_MIDLIN is 1.5 times the dialog distance, so
                        // DIST 2.0 becomes 3.0.
                        List<NTS.Geometries.Coordinate> lpoly = AGE.AGENGINE.AGE_MIDLIN(peX[0], peX[1], LIMIAR * 1.5);
                        // A centre line with fewer than two points is skipped rather than drawn.
                        if (lpoly.Count > 1)
                        {
                            int CLOSED = 0;
                            if (lpoly.First().Distance(lpoly.Last()) < 0.01)
                            {
                                lpoly.RemoveAt(lpoly.Count - 1);
                                CLOSED = 1;
                            }
                            addPolyline(lpoly, LAYER_0, CLOSED, System.Drawing.Color.Cyan);
                        }
                    }
                }
                // Placed after the if block, so the cursor is reset even when the dialog was
                // dismissed. It is not reset on the early return for an empty selection.
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                doc.CommandAction.RegenAll();
            }

            catch (Sys.Exception thrownException)
            {
                MessageBox.Show(thrownException.ToString(), AGk.I18n.TXT("@GOFARM_string69"), MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
            finally { commandEnd(95, true, true, true, true, sender); }
        }

        /// <summary>
        /// Finds overlaps within the selected polylines through AGE_OVERLAP_APP. It draws each
        /// overlap polygon as a solid red fill, asks for a point, and places a table of total area,
        /// overlapped area and percentage there. The command ends with commandEnd(96, ...).
        /// </summary>
        private void sobrepoeStripButton_Click(System.Object sender, System.EventArgs e)
        {
            if (!verifyLogin(true))
            {
                return;
            }
            buttonHelpLink("GOSOB");
            commandInit("GOSOB", true, true, false, true, sender);

            try
            {
                AGE.SOBREP formApontar = new AGE.SOBREP();
                formApontar.ShowDialog();
                int opcao = AGE.AGENGINE._sobrepRet.RETURN;
                // MULTI is read from the dialog's static result before the RETURN check and passed
                // unchanged to AGE_OVERLAP_APP.
                bool MULTI = AGE.AGENGINE._sobrepRet.MULTI;
                if (opcao == 1)
                {
                    //seleção das entidades
                    VectorDraw.Professional.vdCollections.vdSelection SELEC = cmdSelection(AGk.I18n.TXT("@SOBREP_string1").Substring(1), "USER");
                    if (SELEC == null || SELEC.Count == 0)
                    {
                        return;
                    }
                    //verifica os vetores
                    System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;

                    List<List<NTS.Geometries.Coordinate>> LOAD = new List<List<NTS.Geometries.Coordinate>>();
                    for (int count = 0; count < SELEC.Count; count++)
                    {
                        if (SELEC[count].GetType().ToString() == "VectorDraw.Professional.vdFigures.vdPolyline")
                        {
                            VectorDraw.Professional.vdFigures.vdPolyline pl = SELEC[count] as VDP.vdFigures.vdPolyline;
                            if (pl != null)
                            {
                                List<NTS.Geometries.Coordinate> l = new List<NTS.Geometries.Coordinate>();
                                for (int j = 0; j < pl.VertexList.Count; j++)
                                {
                                    l.Add(new NTS.Geometries.Coordinate(pl.VertexList[j].x, pl.VertexList[j].y));
                                }
                                if (pl.Flag == VdConstPlineFlag.PlFlagCLOSE)
                                {
                                    l.Add(l[0]);
                                }
                                LOAD.Add(l);
                            }
                        }
                    }
                    List<List<NTS.Geometries.Coordinate>> OLAP = new List<List<NTS.Geometries.Coordinate>>();
                    double tarea = 0.0;
                    double oarea = 0.0;
                    // The tuple holds the overlap coordinate lists, then the two area totals that
                    // the table labels with @SOBREP_string3 and @SOBREP_string4.
                    var resultados = AGE.AGENGINE.AGE_OVERLAP_APP(LOAD, MULTI);
                    OLAP = resultados.Item1;
                    tarea = resultados.Item2;
                    oarea = resultados.Item3;
                    vdLayer LAYER_0 = doc.Layers.FindName("0");
                    foreach (List<NTS.Geometries.Coordinate> ln in OLAP)
                    {
                        // Each polygon is drawn inside its own try block. If creating or hatching
                        // one polygon throws, the exception is discarded and the loop moves on to
                        // the next.
                        try
                        {
                            int CLOSED = 0;
                            if (ln.First().Distance(ln.Last()) < 0.01)
                            {
                                ln.RemoveAt(ln.Count - 1);
                                CLOSED = 1;
                            }
                            //grava o poligono de interseção
                            VDP.vdFigures.vdPolyline pl = addPolyline(ln, LAYER_0, CLOSED, System.Drawing.Color.Red);
                            // A new vdHatchProperties gives the polyline its own solid fill, using
                            // the document's "SOLID" hatch pattern and red as the fill background.
                            pl.HatchProperties = new VDP.vdObjects.vdHatchProperties();
                            pl.HatchProperties.FillMode = VdConstFill.VdFillModeSolid;
                            pl.HatchProperties.FillBkColor.SystemColor = System.Drawing.Color.Red;
                            pl.HatchProperties.HatchPattern = doc.HatchPatterns.FindName("SOLID");
                        }
                        catch
                        {

                        }
                    }
                    System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                    //ponto para elemento de tabela
                    doc.Prompt(AGk.I18n.TXT("@GOFARM_string12").Substring(1));
                    doc.ToolTipText = AGk.I18n.TXT("@GOFARM_string12").Substring(1);
                    gPoint pt_app_table;
                    // The table is placed where the user clicks. Cancelling here ends the command
                    // after the overlap polygons are drawn but before RegenAll.
                    VectorDraw.Actions.StatusCode ok_app_table = doc.ActionUtility.getUserPoint(out pt_app_table);
                    doc.Prompt(AGk.I18n.TXT("@GOFARM_string23"));
                    doc.ToolTipText = "";
                    if (ok_app_table == StatusCode.Cancel || pt_app_table == null)
                    {
                        return;
                    }
                    //gerar elemto gráfico com relatorio SOBREP
                    List<List<string>> ELEMENTOS = new List<List<string>>() { // MULTILINGUA
                                new List<string>() { AGk.I18n.TXT("@SOBREP_string3")  , (tarea / 10000).ToString("0.00")  },
                                new List<string>() { AGk.I18n.TXT("@SOBREP_string4")  , (oarea / 10000).ToString("0.00")  },
                                new List<string>() { AGk.I18n.TXT("@SOBREP_string5")  , (oarea / tarea * 100).ToString("0.00") }
                                };
                    doc.Redraw(true);
                    // This table has no header row, totals row or colour column, so those lists
                    // are passed empty and their sizes as 0.
                    generateTable(pt_app_table, AGk.I18n.TXT("@SOBREP_string2"), 100.0, 10.0, 3.0,
                    new List<string>() { }, new List<double>() { 50.0, 50.0 }, 50.0, 0.0, ELEMENTOS,
                    10.0, 3.0,
                    new List<List<string>>() { }, 0.0, 0.0, new List<double>() { }, new List<System.Drawing.Color>()
                    {
                    }, true, "GOSOB"
                    );
                }
                doc.CommandAction.RegenAll();
            }

            catch (Sys.Exception thrownException)
            {
                MessageBox.Show(thrownException.ToString(), AGk.I18n.TXT("@GOFARM_string69"), MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
            finally { commandEnd(96, true, true, true, true, sender); }
        }

        /// <summary>
        /// Colours open polylines by length class. Each open polyline's length is matched against
        /// the comma-separated thresholds from the dialog. The polyline takes that class's colour
        /// and its length is added to a running total per class. The totals then go to
        /// LegendaComprimentos. The command ends with commandEnd(97, ...).
        /// </summary>
        private void lengthStripButton_Click(object sender, System.EventArgs e)
        {
            if (!verifyLogin(true))
            {
                return;
            }
            buttonHelpLink("GOLEN");
            commandInit("GOLEN", true, true, false, true, sender);

            try
            {
                AGE.TEMACONT formApontar = new AGE.TEMACONT();
                formApontar.ShowDialog();
                int opcao = AGE.AGENGINE._temacontRet.RETURN;
                // FAIXAS is the raw threshold text, and CORES holds one [r, g, b] list per class,
                // with each class's colour at the same index as its total.
                string FAIXAS = AGE.AGENGINE._temacontRet.FAIXAS;
                List<List<int>> LCORES = AGE.AGENGINE._temacontRet.CORES;
                if (opcao == 1)
                {
                    //seleção das entidades
                    VectorDraw.Professional.vdCollections.vdSelection SELEC = cmdSelection(AGk.I18n.TXT("@BUFFER_string1").Substring(1), "USER");
                    if (SELEC == null || SELEC.Count == 0)
                    {
                        return;
                    }
                    //verifica os vetores
                    System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;

                    // Each colour gets one total, starting at 0.0, and identifica_indice_cor
                    // returns indexes into this list.
                    List<double> LCMPS = new List<double>();
                    foreach (List<int> COR in LCORES)
                    {
                        LCMPS.Add(0.0);
                    }

                    for (int count = 0; count < SELEC.Count; count++)
                    {
                        if (SELEC[count].GetType().ToString() == "VectorDraw.Professional.vdFigures.vdPolyline")
                        {
                            List<NTS.Geometries.Coordinate> l = new List<NTS.Geometries.Coordinate>();
                            VectorDraw.Professional.vdFigures.vdPolyline pl = SELEC[count] as VDP.vdFigures.vdPolyline;
                            // Only polylines flagged exactly PlFlagOPEN are measured and
                            // recoloured. Closed polylines are left unchanged and are not counted.
                            if (pl != null && pl.Flag == VdConstPlineFlag.PlFlagOPEN)
                            {
                                double comprimento = pl.Length();
                                //verifica cor da faixa
                                var ret_id = identifica_indice_cor(comprimento, FAIXAS, LCORES);
                                List<int> COR = ret_id.Item1;
                                int indice_cor = ret_id.Item2;
                                if (indice_cor > -1)
                                {
                                    LCMPS[indice_cor] += comprimento;
                                    // The existing polyline's pen colour is changed in place.
                                    // Convert.ToByte throws for a channel outside 0 to 255, and
                                    // the outer handler catches that.
                                    pl.PenColor.SystemColor = System.Drawing.Color.FromArgb(0, Convert.ToByte(COR[0]), Convert.ToByte(COR[1]), Convert.ToByte(COR[2]));
                                }
                            }
                        }
                    }
                    // The legend is requested even if no polyline was coloured, in which case
                    // every total is 0.
                    LegendaComprimentos(LCORES, FAIXAS, LCMPS);                    
                }
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                doc.CommandAction.RegenAll();
            }

            catch (Sys.Exception thrownException)
            {
                MessageBox.Show(thrownException.ToString(), AGk.I18n.TXT("@GOFARM_string69"), MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
            finally { commandEnd(97, true, true, true, true, sender); }
        }

        /// <summary>
        /// Maps a measurement to a length class. The thresholds are parsed from FAIXAS, and the
        /// result is the first index whose threshold is at least MED, or one past the last
        /// threshold if none is. For example, with "10,20", a length of 10 gives 0, 15 gives 1 and
        /// 25 gives 2. LCORES therefore needs one more entry than the number of parsed thresholds,
        /// or the fallback indexing throws.
        /// </summary>
        public (List<int>, int) identifica_indice_cor(double MED, string FAIXAS, List<List<int>> LCORES)
        {
            List<int> RET = new List<int>();

            string[] Lstring = FAIXAS.Split(',');
            List<double> LDOUBLES = new List<double>();
            foreach (string valor in Lstring)
            {
                try
                {
                    LDOUBLES.Add(Convert.ToDouble(valor));
                }
                catch { }
            }

            int indice_cor = -1;
            for (int i = 0; i < LDOUBLES.Count; i++)
            {
                // The test uses <=, so a value equal to a threshold falls into the lower class.
                // This matches the "<=" label built in LegendaComprimentos.
                if (MED <= LDOUBLES[i])
                {
                    RET = LCORES[i];
                    indice_cor = i;
                    break;
                }
            }
            if (indice_cor == -1)
            {
                indice_cor = LDOUBLES.Count;
                RET = LCORES[indice_cor];
            }

            return (RET, indice_cor);
        }



        /// <summary>
        /// Builds a legend and totals table for the length classes. It parses FAIXAS the same way
        /// as identifica_indice_cor, turns the thresholds into range labels, asks for a placement
        /// point, and passes one row per label to generateTable with that class's colour and summed
        /// length.
        /// </summary>
        public void LegendaComprimentos(List<List<int>> LCORES, string FAIXAS, List<double> LCMPS)
        {
            string[] Lstring = FAIXAS.Split(',');
            List<double> LDOUBLES = new List<double>();
            foreach (string valor in Lstring)
            {
                try
                {
                    LDOUBLES.Add(Convert.ToDouble(valor));
                }
                catch { }
            }

            // The labels line up with identifica_indice_cor's indexes. For example, "10,20" gives
            // "<= 10.00", "10.00 - 20.00" and "> 20.00" for classes 0, 1 and 2. One threshold
            // gives two labels, and no parsable threshold gives none, so an empty table body.
            List<string> LFAIXAS = new List<string>();
            for (int i = 0; i < LDOUBLES.Count; i++)
            {
                if (i == 0) LFAIXAS.Add("<= " + LDOUBLES[i].ToString("0.00"));
                if (i >= 0 && i < LDOUBLES.Count - 1) LFAIXAS.Add(LDOUBLES[i].ToString("0.00") + " - " + LDOUBLES[i + 1].ToString("0.00"));
                if (i == LDOUBLES.Count - 1) LFAIXAS.Add("> " + LDOUBLES[i].ToString("0.00"));
            }

            //ponto na tela para nova tabela
            doc.Prompt(AGk.I18n.TXT("@GOFARM_string12").Substring(1));
            doc.ToolTipText = AGk.I18n.TXT("@GOFARM_string12").Substring(1);
            gPoint PTA;
            VectorDraw.Actions.StatusCode ok1 = doc.ActionUtility.getUserPoint(out PTA);
            doc.Prompt(AGk.I18n.TXT("@GOFARM_string23"));
            doc.ToolTipText = "";
            // Cancelling the point prompt skips the table. The colours set on the polylines stay
            // in place.
            if (ok1 != StatusCode.Cancel && PTA != null)
            {
                List<List<string>> ELEMENTOS = new List<List<string>>();
                double tarea = 0;
                List<System.Drawing.Color> CORES = new List<System.Drawing.Color>();
                // LFAIXAS has one more label than the parsed thresholds, so LCMPS and LCORES must
                // each hold at least that many entries.
                for (int i = 0; i < LFAIXAS.Count; i++)
                {
                    List<string> ln = new List<string>() { " ", LFAIXAS[i], LCMPS[i].ToString("0.00000") };
                    ELEMENTOS.Add(ln);
                    CORES.Add(System.Drawing.Color.FromArgb(0, LCORES[i][0], LCORES[i][1], LCORES[i][2]));
                    // Despite its name, tarea accumulates the length totals. It becomes the single
                    // value in the footer row.
                    tarea += LCMPS[i];
                }

                doc.Redraw(true);
                generateTable(PTA, AGk.I18n.TXT("@TEMACONT_string4"), 120.0, 10.0, 3.0,
                    new List<string>() { AGk.I18n.TXT("@TEMACONT_string5"), AGk.I18n.TXT("@TEMACONT_string6"), AGk.I18n.TXT("@TEMACONT_string7") }, new List<double>() { 40.0, 40.0, 40.0 }, 40.0,
                    10.0, ELEMENTOS,
                    10.0, 3.0,
                    new List<List<string>>() {
                        new List<string>(){ AGk.I18n.TXT("@TEMACONT_string8") , tarea.ToString("0.00000") } }, 10.0, 3.0, new List<double>() { 80.0, 40.0 },
                    CORES, true, "GOLEN"
                    );
            }

        }


        #endregion

    }  //end-class
} //end-namespace
