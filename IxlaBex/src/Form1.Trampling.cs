/*
 * Adds two drawing commands to the main form, and both send polyline geometry to the AGENGINE
 * library and draw what it returns. Pisoteio has the user pick one polyline on each of two layers
 * and then select entities. It sorts the selected polylines by those two layers, turns them into
 * NetTopologySuite coordinate lists and passes both sets to AGE_TRAMPLING. The returned polygons
 * are drawn on layer "0" in colour groups, and the four returned sums become a percentage table.
 * The GOMIN button shows the TOOCLOSE dialog, reads its answer from the static
 * AGENGINE._toocloseRet, and then either outlines the returned geometry in red or replaces the
 * selected polylines with cut pieces.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

using VectorDraw.Professional.vdCollections;

using VectorDraw.Professional.ActionUtilities;
using VectorDraw.Professional.Control;
using VectorDraw.Professional.vdFigures;
using VectorDraw.Professional.vdObjects;
using VectorDraw.Professional.vdPrimaries;
using VectorDraw.Professional.Constants;

using VectorDraw.Geometry;
using VectorDraw.Actions;

using NetTopologySuite.Operation;
using NetTopologySuite.Geometries;
using System.Drawing;
using AGE;
using AGK_Translation_Loader;
using static AGK_Translation_Loader.I18n;
using static VectorDraw.Professional.vdPrimaries.vdActiveX;
using static System.Array;
using static System.Convert;
using static System.DateTime;
using static System.Drawing.Color;
using static System.Drawing.RotateFlipType;
using static System.IO.File;
using static System.IO.Directory;
using static System.Math;
using static System.String;
using static System.Windows.Forms.DialogResult;
using static System.Windows.Forms.MessageBoxOptions;
using static VectorDraw.Professional.Constants.VdConstFill;
using static VectorDraw.Professional.Constants.VdConstPlineFlag;
using static VectorDraw.Professional.vdPrimaries.vdRenderUtility;
using static VectorDraw.Professional.Constants.VdConstLayoutPrint;

using static System.Windows.Forms.MessageBoxIcon;
using static System.Windows.Forms.MessageBoxButtons;
using static System.Linq.Enumerable;
using System.Runtime.Remoting.Channels;

namespace IxlaBex
{
    public partial class Form1 : System.Windows.Forms.Form
    {
        #region Pisoteio - TRAMPLING
        /// <summary>
        /// The three parameters are only forwarded to AGE_TRAMPLING, in reverse order (ESPLAN,
        /// ESPNEU, LEIXO), so a change to either signature must keep that mapping.
        /// </summary>
        void Pisoteio(double LEIXO, double ESPNEU, double ESPLAN)
        {

            #region Variáveis

            // Substring(1) drops the first character of the translated text, so every key used
            // this way must return at least one character.
            doc.Prompt(I18n.TXT("@TRAMPLING_string1").Substring(1));
            doc.ToolTipText = I18n.TXT("@TRAMPLING_string1").Substring(1);

            // The first pick sets the layer that marks polylines for the first input set. The
            // prompt is reset right after the pick so it does not stay on screen.
            StatusCode Status = doc.ActionUtility.getUserEntity(out vdFigure VdFigure, out gPoint POINT);
            doc.Prompt(I18n.TXT("@GOFARM_string23"));
            doc.ToolTipText = "";

            // A cancelled pick, or a click that hits no entity or point, ends the command before
            // anything is selected or drawn.
            if (Status == StatusCode.Cancel || VdFigure == null || POINT == null)

                return;

            doc.Prompt(I18n.TXT("@TRAMPLING_string2").Substring(1));
            doc.ToolTipText = I18n.TXT("@TRAMPLING_string2").Substring(1);

            // The second pick sets the layer for the second input set, which is later split by
            // angle.
            StatusCode Status2 = doc.ActionUtility.getUserEntity(out vdFigure VdFigure2, out gPoint POINT2);
            doc.Prompt(I18n.TXT("@GOFARM_string23"));
            doc.ToolTipText = "";

            if (Status2 == StatusCode.Cancel || VdFigure2 == null || POINT2 == null)

                return;

            // Both layers stay null when the picked entity is not a polyline, so then no selected
            // polyline is sorted into that set.
            vdLayer LYRLINE = null;
            vdLayer LYRPOINTS = null;

            // Comparing the full type name matches only vdPolyline itself and not subclasses,
            // unlike an "is" test.
            if (VdFigure.GetType().ToString() == "VectorDraw.Professional.vdFigures.vdPolyline")
            {
                vdPolyline VdPlineLine = VdFigure as vdPolyline;
                LYRLINE = VdPlineLine.Layer;
            }

            if (VdFigure2.GetType().ToString() == "VectorDraw.Professional.vdFigures.vdPolyline")
            {
                vdPolyline VdPlinePoints = VdFigure2 as vdPolyline;
                LYRPOINTS = VdPlinePoints.Layer;
            }
            #endregion

            // The user's window selection supplies the candidates. The two picks above only decide
            // which layers count.
            vdSelection VdSel = cmdSelection(I18n.TXT("@TRAMPLING_string3").Substring(1), "USER");

            if (VdSel == null || VdSel.Count == 0)
                return;

            #region separar poligonos e polilinhas

            List<vdPolyline> ListPreevaLines = new List<vdPolyline>();
            List<vdPolyline> ListPrDistpoinEnt = new List<vdPolyline>();
            for (int i = 0; i < VdSel.Count; i++)
            {
                if (VdSel[i].GetType().ToString() == "VectorDraw.Professional.vdFigures.vdPolyline")
                {
                    vdPolyline VdPline = VdSel[i] as vdPolyline;

                    if (VdPline != null)
                    {
                        // The else-if order means that if both picks lie on the same layer, every
                        // matching polyline goes to the first set and the second set stays empty.
                        if (VdPline.Layer == LYRLINE)
                            ListPreevaLines.Add(VdPline);
                        else if (VdPline.Layer == LYRPOINTS)
                            ListPrDistpoinEnt.Add(VdPline);
                    }
                }
            }
            #endregion

            // The wait cursor is set only after all user input is done. It is reset once drawing
            // ends, before the results table is built.
            Cursor.Current = Cursors.WaitCursor;

            #region Moldar poligonos/polig de entrada

            List<List<Coordinate>> MPoliPreevaLines = new List<List<Coordinate>>();

            for (int i = 0; i < ListPreevaLines.Count; i++)
            {
                if (ListPreevaLines[i].GetType().ToString() == "VectorDraw.Professional.vdFigures.vdPolyline")
                {
                    vdPolyline VdPline = ListPreevaLines[i];

                    if (VdPline != null)
                    {
                        List<Coordinate> unPrevaLines = new List<Coordinate>();

                        // Only X and Y are copied, so any elevation of the vertices is dropped.
                        // The closing segment of a closed polyline is not added here, unlike in
                        // the GOMIN path.
                        for (int j = 0; j < VdPline.VertexList.Count; j++)
                            unPrevaLines.Add(new Coordinate(VdPline.VertexList[j].x, VdPline.VertexList[j].y));

                        // A polyline with fewer than two vertices cannot form a segment, so it is
                        // left out of the engine input.
                        if (unPrevaLines.Count > 1)
                            MPoliPreevaLines.Add(unPrevaLines);
                    }
                }
            }
            #endregion

            #region Moldar polils de entrada

            List<List<Coordinate>> MPolilColunasEnt = new List<List<Coordinate>>();

            for (int i = 0; i < ListPrDistpoinEnt.Count; i++)
            {
                if (ListPrDistpoinEnt[i].GetType().ToString() == "VectorDraw.Professional.vdFigures.vdPolyline")
                {
                    vdPolyline VdPline = ListPrDistpoinEnt[i];

                    if (VdPline != null)
                    {
                        List<Coordinate> unPolilColunasEnt = new List<Coordinate>();

                        for (int j = 0; j < VdPline.VertexList.Count; j++)
                            unPolilColunasEnt.Add(new Coordinate(VdPline.VertexList[j].x, VdPline.VertexList[j].y));

                        // Each second-set polyline is broken by the engine, with 90 as the angle
                        // argument, into several coordinate lists. Every piece with at least two
                        // points becomes its own input line.
                        List<List<Coordinate>> unPolilColunasEntMoldada = AGENGINE.AGE_BREAK_BYANGLE(unPolilColunasEnt, 90);

                        foreach (var item in unPolilColunasEntMoldada)
                            if (item.Count > 1)
                                MPolilColunasEnt.Add(item);
                    }
                }
            }
            #endregion

            // These four lists and four sums are overwritten by the tuple returned from
            // AGE_TRAMPLING. The initial values only give the variables a declared type.
            List<List<Coordinate>> ListPreevaLinesColunas = new();
            List<List<Coordinate>> ListPolilanNaoPrevistas = new();
            List<List<Coordinate>> ListPolilColunasDistantes = new();
            List<List<Coordinate>> ListPolilLPTRespostas = new();

            double SomathLinhasColuneas = 0;
            double SomathLinhasColNaoColuneas = 0;
            double SomathLinhasColNaoUsadas = 0;
            double SomathLinhasNaoUsadas = 0;

            #region Rodando a lib

            (   ListPolilanNaoPrevistas,
                ListPolilColunasDistantes,
                ListPolilLPTRespostas,
                ListPreevaLinesColunas,
                SomathLinhasColuneas,
                SomathLinhasColNaoColuneas,
                SomathLinhasColNaoUsadas,
                SomathLinhasNaoUsadas
             ) =
            AGENGINE.AGE_TRAMPLING(MPoliPreevaLines, MPolilColunasEnt, ESPLAN, ESPNEU, LEIXO);
            #endregion

            #region Desenho
            // All result geometry goes to layer "0", whatever the layers of the inputs were.
            vdLayer vdLayer = doc.Layers.FindName("0");
            // These lines are drawn gray with no hatch, so they work as a background outline for
            // the coloured filled groups below.
            foreach (var item in ListPreevaLinesColunas)
            {
                int S1Isclosed = 0;

                // A result whose ends lie within 0.01 is treated as a ring. The duplicate last
                // vertex is removed and closed = 1 is passed instead. For example, a square
                // returned as 5 points is drawn as 4 vertices with the closed flag.
                if (item.First().Distance(item.Last()) < 0.01)
                {
                    item.RemoveAt(item.Count - 1);
                    S1Isclosed = 1;
                }
                vdPolyline LINE = addPolyline(item, vdLayer, S1Isclosed, Color.FromArgb(0, 102, 102, 102));
            }

            foreach (var item in ListPolilanNaoPrevistas)
            {
                // An exception while building or hatching one polygon skips only that polygon, and
                // the loop goes on to the next item.
                try
                {
                    int S1Isclosed = 0;

                    if (item.First().Distance(item.Last()) < 0.01)
                    {
                        item.RemoveAt(item.Count - 1);
                        S1Isclosed = 1;
                    }

                    vdPolyline LINE = addPolyline(item, vdLayer, S1Isclosed, Cyan);
                    // A new vdHatchProperties with solid fill mode and the "SOLID" pattern turns
                    // the outline into a filled region.
                    LINE.HatchProperties = new vdHatchProperties();

                    LINE.HatchProperties.FillMode = VdConstFill.VdFillModeSolid;
                    LINE.HatchProperties.FillBkColor.SystemColor = Cyan;
                    LINE.HatchProperties.HatchPattern = doc.HatchPatterns.FindName("SOLID");
                }
                catch { }
            }

            // The second result group is drawn with a yellow outline and the same solid hatch
            // setup as the cyan group above.
            foreach (var item in ListPolilColunasDistantes)
            {
                try
                {
                    int S1Isclosed = 0;

                    if (item.First().Distance(item.Last()) < 0.01)
                    {
                        item.RemoveAt(item.Count - 1);
                        S1Isclosed = 1;
                    }

                    vdPolyline LINE = addPolyline(item, vdLayer, S1Isclosed, Yellow);
                    LINE.HatchProperties = new vdHatchProperties();

                    LINE.HatchProperties.FillMode = VdConstFill.VdFillModeSolid;
                    LINE.HatchProperties.FillBkColor.SystemColor = Cyan;
                    LINE.HatchProperties.HatchPattern = doc.HatchPatterns.FindName("SOLID");
                }
                catch { }
            }

            // The third result group is drawn with a red outline and the same solid hatch setup.
            foreach (var item in ListPolilLPTRespostas)
            {
                try
                {
                    int S1Isclosed = 0;

                    if (item.First().Distance(item.Last()) < 0.01)
                    {
                        item.RemoveAt(item.Count - 1);
                        S1Isclosed = 1;
                    }

                    vdPolyline LINE = addPolyline(item, vdLayer, S1Isclosed, Red);
                    LINE.HatchProperties = new vdHatchProperties();

                    LINE.HatchProperties.FillMode = VdConstFill.VdFillModeSolid;
                    LINE.HatchProperties.FillBkColor.SystemColor = Cyan;
                    LINE.HatchProperties.HatchPattern = doc.HatchPatterns.FindName("SOLID");
                }
                catch { }
            }
            #endregion
            Cursor.Current = Cursors.Default;

            #region Mostrando Resultados
            // All percentages divide by SomathLinhasColuneas, so the table is built only when that
            // sum is positive. This prevents division by zero.
            if (SomathLinhasColuneas > 0)
            {
                // The share of the first sum left after taking out the other three. For example,
                // sums of 1000, 100, 50 and 50 give (1000 − 200) / 1000 × 100 = 80 %, with 10 %, 5
                // % and 5 % for the other three rows.
                double AreasemPreencheimento = (((SomathLinhasColuneas -
                    (SomathLinhasColNaoColuneas + SomathLinhasColNaoUsadas + SomathLinhasNaoUsadas))) / SomathLinhasColuneas) * 100;
                double AreaPisoteada = (SomathLinhasColNaoColuneas / SomathLinhasColuneas) * 100;
                double AreaFaixaInativa = (SomathLinhasColNaoUsadas / SomathLinhasColuneas) * 100;
                double AreaInativa = (SomathLinhasNaoUsadas / SomathLinhasColuneas) * 100;

                // Items 0 to 3 are percentages and items 4 to 7 are the matching absolute amounts,
                // in the same row order. The table rows below pair ASRes[k+4] with ASRes[k].
                List<double> ASRes = new() { AreasemPreencheimento, AreaPisoteada, AreaFaixaInativa, AreaInativa,
                    (SomathLinhasColuneas -
                    (SomathLinhasColNaoColuneas + SomathLinhasColNaoUsadas + SomathLinhasNaoUsadas)),
                    (SomathLinhasColNaoColuneas), (SomathLinhasColNaoUsadas), (SomathLinhasNaoUsadas)
                };

                // Each row has a blank first cell, a translated label, the absolute amount divided
                // by 10000 to five decimals, and the percentage to two decimals.
                List<List<string>> TBD = new() {
                        new() { " ", I18n.TXT("@TRAMPLING_string7"), (ASRes[4] / 10000).ToString("0.00000"), ASRes[0].ToString("0.00")},
                        new() { " ",  I18n.TXT("@TRAMPLING_string8"), (ASRes[5] / 10000).ToString("0.00000"), ASRes[1].ToString("0.00")},
                        new() { " ",  I18n.TXT("@TRAMPLING_string9"), (ASRes[6] / 10000).ToString("0.00000"), ASRes[2].ToString("0.00")},
                        new() { " ",  I18n.TXT("@TRAMPLING_string10"), (ASRes[7] / 10000).ToString("0.00000"), ASRes[3].ToString("0.00")}
                    };

                // The drawing is redrawn so the new polygons show before the table is placed.
                doc.Redraw(true);

                // The footer total adds items 4 to 7, which always sum back to
                // SomathLinhasColuneas. That is why it is labelled "100.0". The colour list lines
                // up with the rows: none, then cyan, yellow and red, matching the hatch colours
                // drawn above.
                generateTable(null, I18n.TXT("@TRAMPLING_string4"), 120.0, 10.0, 3,
                        new() { I18n.TXT("@TRAMPLING_string5"), I18n.TXT("@TRAMPLING_string6"), I18n.TXT("@TRAMPLING_string11"), "%" },
                        new() { 30, 30, 30, 30 }, 30, 10.0, TBD, 10.0, 3,
                        new() { new() { I18n.TXT("@TRAMPLING_string12"), ((ASRes[4] + ASRes[5] + ASRes[6] + ASRes[7]) / 10000).ToString("0.00000"), "100.0" } },
                        10.0, 3, new() { 60, 30, 30 },
                        new() { Color.Empty, Cyan, Yellow, Red },
                        true, "GOPIS");
            }
            #endregion
        }
        #endregion

        #region MIN - TOO CLOSE

        /// <summary>
        /// Runs after a login check. commandInit and commandEnd surround the whole command, and the
        /// finally block runs commandEnd even on the early return after an empty selection.
        /// </summary>
        private void minDistStripButton_Click(object? sender, System.EventArgs e)
        {
            if (!verifyLogin(true))
                return;

            buttonHelpLink("GOMIN");
            commandInit("GOMIN", true, true, false, true, sender);
            try
            {
                #region MING dial
                AGE.TOOCLOSE frm = new();
                // The dialog is modal, so its result is read from the static _toocloseRet only
                // after the user closes it.
                frm.ShowDialog();
                #endregion
                //Aguarda Resposta
                int Resp = AGE.AGENGINE._toocloseRet.RETURN;

                // Any return value other than 1 skips selection and processing, but still resets
                // the cursor and regenerates the drawing.
                if (Resp == 1)
                {
                    vdSelection VdSel = cmdSelection(I18n.TXT("@AGENGINE_035").Substring(1), "USER");
                    if (VdSel == null || VdSel.Count == 0)
                        return;

                    // The distance and cut option also come from the static dialog result, so they
                    // reflect the most recent dialog.
                    double MINDist = AGENGINE._toocloseRet.DISTANCE;
                    bool cutSegments = AGENGINE._toocloseRet.CUTSEGMENTS;

                    Cursor.Current = Cursors.WaitCursor;

                    //Manter segmentos
                    if (cutSegments == false)
                    {
                        //Moldar poligonos de entrada
                        List<List<Coordinate>> LBaseLines = new List<List<Coordinate>>();

                        for (int i = 0; i < VdSel.Count; i++)
                        {
                            if (VdSel[i].GetType().ToString() == "VectorDraw.Professional.vdFigures.vdPolyline")
                            {
                                vdPolyline VdPline = VdSel[i] as vdPolyline;

                                if (VdPline != null)
                                {
                                    List<Coordinate> LBaseLine = new List<Coordinate>();

                                    for (int j = 0; j < VdPline.VertexList.Count; j++)
                                        LBaseLine.Add(new Coordinate(VdPline.VertexList[j].x, VdPline.VertexList[j].y));

                                    // When the polyline flag equals 1, the first vertex is
                                    // appended again so the coordinate list ends where it starts
                                    // and the engine sees the closing segment.
                                    if (VdPline.Flag == (VdConstPlineFlag)1)
                                        LBaseLine.Add(LBaseLine[0]);

                                    if (LBaseLine.Count > 1)
                                        LBaseLines.Add(LBaseLine); //Lines Base
                                }
                            }
                        }

                        // In this mode the selected polylines are kept. Each list the engine
                        // returns is drawn in red with pen width 2 on layer "0" as an overlay.
                        var NOK = AGENGINE.AGE_TOO_CLOSE(LBaseLines, MINDist);
                        var vdLayer = doc.Layers.FindName("0");

                        for (int i = 0; i < NOK.Count; i++)
                        {
                            int S1Isclosed = 0;

                            // Returned lists whose ends lie within 0.01 are drawn as closed
                            // polylines with the repeated end vertex removed.
                            if (NOK[i].First().Distance(NOK[i].Last()) < 0.01)
                            {
                                NOK[i].RemoveAt(NOK[i].Count - 1);
                                S1Isclosed = 1;
                            }
                            vdPolyline LINE = addPolyline(NOK[i], vdLayer, S1Isclosed, Red);
                            LINE.PenWidth = 2;
                        }
                    }
                    else
                    {
                        //Moldar poligonos de entrada
                        List<string> Layers = new List<string>();

                        List<List<Coordinate>> LBaseLines = new List<List<Coordinate>>();
                        for (int i = 0; i < VdSel.Count; i++)
                        {
                            if (VdSel[i].GetType().ToString() == "VectorDraw.Professional.vdFigures.vdPolyline")
                            {
                                vdPolyline VdPline = VdSel[i] as vdPolyline;

                                if (VdPline != null)
                                {
                                    List<Coordinate> LBaseLine = new List<Coordinate>();

                                    for (int j = 0; j < VdPline.VertexList.Count; j++)
                                        LBaseLine.Add(new Coordinate(VdPline.VertexList[j].x, VdPline.VertexList[j].y));

                                    if (VdPline.Flag == (VdConstPlineFlag)1)
                                        LBaseLine.Add(LBaseLine[0]);

                                    if (LBaseLine.Count > 1)
                                    {
                                        Layers.Add(VdPline.Layer.ToString());
                                        LBaseLines.Add(LBaseLine); //Lines Base
                                        // The source polyline is marked deleted as soon as it is
                                        // accepted, so the cut pieces drawn below take its place.
                                        VdPline.Deleted = true;
                                    }
                                }
                            }
                        }

                        // AGE_CUT_TOO_CLOSE returns one group of pieces per input line. The loop
                        // below reads the layer of group i from Layers[i], so the engine's output
                        // must keep one group per input, in input order.
                        var NOKL = AGENGINE.AGE_CUT_TOO_CLOSE(LBaseLines, MINDist);

                        for (int i = 0; i < NOKL.Count; i++)
                        {
                            foreach (var item in NOKL[i])
                            {
                                // Each piece is drawn open (closed = 0) on its source polyline's
                                // layer, looked up by the stored name.
                                vdPolyline LINE = addPolyline(item, doc.Layers.FindName(Layers[i]), 0);
                            }
                        }
                    }
                }

                Cursor.Current = Cursors.Default;
                // RegenAll refreshes the view so that deleted originals and new polylines both
                // show.
                doc.CommandAction.RegenAll();
            }
            catch (Exception ex)
            {
                // Any exception is shown in a message box with its full text. The finally block
                // then still closes the command.
                MessageBox.Show(ex.ToString(),
                            I18n.TXT("@GOFARM_string69"), MessageBoxButtons.OK, Hand);
            }
            finally
            {
                commandEnd(93, true, true, true, true, sender);
            }
        }
        #endregion
    }
}
