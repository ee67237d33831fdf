/*
 * Holds the Form1 drawing commands for descriptive-memorial perimeters, covered-area computation,
 * KML polygon import, toggling the COVERED layer, layout viewports and their scale, draw order,
 * and copy/paste that keeps the original coordinates. Each _Click handler follows the same frame:
 * verifyLogin, then commandInit, then the body inside try, with any exception shown in a message
 * box and commandEnd run in finally with its own numeric code. Dialog results come back through
 * static fields on AGENGINE (_memorialRet, _scalesRet) after the modal dialog closes.
 * CopyBasePoint_Click fills originCopyClipPoint and PasteWithOriginalCoordinates_Click reads it,
 * so a copy has to run before the paste can do anything.
 */
using AGE;
using AGK_Translation_Loader;
using NetTopologySuite.Geometries;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Teltano;
using Teltano.GeoAPI;
using VectorDraw.Actions;
using VectorDraw.Geometry;
using VectorDraw.Professional.Constants;
using VectorDraw.Professional.vdCollections;
using VectorDraw.Professional.vdFigures;
using VectorDraw.Professional.vdPrimaries;

namespace IxlaBex
{
    partial class Form1
    {        
        /// <summary>
        /// Memorial descritivo
        /// </summary>
        private void memorial_Click(object sender, EventArgs e)
        {
            // The login check returns before the try block, so a refused login never reaches
            // commandEnd and commandInit is never called.
            if (!verifyLogin(true))
                return;

            buttonHelpLink("GOMEM");
            commandInit("GOMEM", true, true, false, true, sender);

            try
            {
                bool again = true;
                // The dialog is reopened until it returns 1, which draws the perimeter and ends
                // the loop, or returns any value other than 1 or 2, which cancels. A return of 2
                // lets the user pick an origin in the drawing and then shows a fresh dialog.
                while (again)
                {
                    MEMORIAL frmMEMORIAL = new MEMORIAL();
                    frmMEMORIAL.ShowDialog();

                    // RETURN is read from the static result only after ShowDialog has closed the
                    // modal form, so it holds this run's choice.
                    int returnMem = AGENGINE._memorialRet.RETURN;
                    if (returnMem == 1)
                    {
                        //desenha
                        DesenharPerimetro(AGENGINE._memorialRet.DADOS, AGENGINE._memorialRet.ORIGEM);
                        again = false;
                    }
                    else if (returnMem == 2)
                        LeOrigemMemorial();
                    else
                        break;

                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), I18n.TXT("@GOFARM_string69"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                // This runs on normal exit, on cancel through break, and after a caught exception.
                commandEnd(123, true, true, true, true, sender);
            }

        }
        /// <summary>
        /// Asks the user for a point and stores its X and Y as the origin for the memorial. If the
        /// pick is cancelled or yields no point, the previous MEMORIAL.ORIGEM is left as it was.
        /// </summary>
        private void LeOrigemMemorial()
        {
            doc.Prompt(I18n.TXT("@GOMEM_string8"));
            doc.ToolTipText = I18n.TXT("@GOMEM_string8");
            StatusCode status = doc.ActionUtility.getUserPoint(out gPoint originEllipse);
            // The prompt and tooltip are reset before the status is checked, so the cancel path
            // also leaves the command line clean.
            doc.Prompt(I18n.TXT("@GOFARM_string23"));
            doc.ToolTipText = "";
            if (status == StatusCode.Cancel || originEllipse == null)
                return;
            // ORIGEM is set on the MEMORIAL type, not on an instance, so it outlives this dialog
            // and the next dialog opened by the loop can see it. Only X and Y are kept, and Z is
            // dropped.
            MEMORIAL.ORIGEM = new List<double>() { originEllipse.x, originEllipse.y };
        }

        /// <summary>
        /// Desenha o perimetro com base no memorial descritivo
        /// </summary>
        private void DesenharPerimetro(List<List<string>> DADOS, List<double> ORIGEM)
        {
            (List<Coordinate> vertices, List<int> vertexesNumEdges, List<Coordinate> middleDistances) = AGENGINE.AGE_MEMORIAL_COORDS(DADOS, ORIGEM);

            // The perimeter, markers and labels all go to layer "0", while the text entities are
            // added to the active layout without a layer set here.
            vdLayer lyr = doc.Layers.FindName("0");
            // With fewer than two vertices nothing is drawn and only the redraw runs. The three
            // lists from AGE_MEMORIAL_COORDS are indexed in parallel, so vertexesNumEdges and
            // middleDistances need at least vertices.Count entries.
            if (vertices.Count > 1)
            {
                addPolyline(vertices, lyr, 0);
                // The first vertex gets its marker and number here because the loop below starts
                // at 1, since each pass needs the previous vertex to build an edge.
                AddDonut(new gPoint(vertices[0].X, vertices[0].Y), 4, Color.FromArgb(255, 255, 0), lyr);
                vdMText txt = new vdMText(doc, vertexesNumEdges[0].ToString("0"), new gPoint(middleDistances[0].X, middleDistances[0].Y, 0), 2)
                {
                    VerJustify = VdConstVerJust.VerBottom,
                    HorJustify = VdConstHorJust.HorCenter
                };
                doc.ActiveLayOut.Entities.AddItem(txt);
                // Pass i draws vertex i's number and marker, then labels the edge from vertex i-1
                // to vertex i. It uses row i-1 of DADOS, so DADOS needs vertices.Count-1 rows with
                // at least eight columns.
                for (int i = 1; i < vertices.Count; i++)
                {
                    txt = new vdMText(doc, vertexesNumEdges[i].ToString("0"), new gPoint(middleDistances[i].X, middleDistances[i].Y, 0), 2)
                    {
                        VerJustify = VdConstVerJust.VerBottom,
                        HorJustify = VdConstHorJust.HorCenter
                    };
                    doc.ActiveLayOut.Entities.AddItem(txt);
                    AddDonut(new gPoint(vertices[i].X, vertices[i].Y), 4, Color.FromArgb(255, 255, 0), lyr);
                    // The edge label sits at the midpoint of the segment. For example, vertices
                    // (0,0) and (10,4) give (5,2).
                    gPoint middle = new gPoint((vertices[i - 1].X + vertices[i].X) / 2, (vertices[i - 1].Y + vertices[i].Y) / 2, 0);

                    double angIni = AGENGINE.angpts(vertices[i - 1], vertices[i]);
                    // The label has two lines taken from columns 6 and 7 of the row for this edge.
                    string txtIni = DADOS[i - 1][6] + "\n" + DADOS[i - 1][7];
                    // Adding π when the cosine is negative turns a leftward edge's label by half a
                    // turn, so it still reads left to right. An angle of π becomes 2π, which is
                    // the same as 0. A rightward edge is left as it is.
                    if (Math.Cos(angIni) < 0) angIni += Math.PI;
                    txt = new vdMText(doc, txtIni, middle, 2)
                    {
                        Rotation = angIni,
                        VerJustify = VdConstVerJust.VerBottom,
                        HorJustify = VdConstHorJust.HorCenter
                    };
                    doc.ActiveLayOut.Entities.AddItem(txt);
                }
            }
            // Redraws even when nothing was added, so the view always reflects the current
            // document.
            doc.Redraw(true);
        }
        /// <summary>
        /// Área coberta
        /// </summary>
        private void coverage_Click(object sender, EventArgs e)
        {
            if (!verifyLogin(true))
                return;

            buttonHelpLink("GOCOB");
            commandInit("GOCOB", true, true, false, true, sender);

            try
            {
                vdLayer APPlayer = null;
                vdLayer AROlayer = null;
                // Substring(1) drops the first character of the translated prompt. The same is
                // done for each of the GOCOB prompts below.
                doc.Prompt(I18n.TXT("@GOCOB_string1").Substring(1));
                doc.ToolTipText = I18n.TXT("@GOCOB_string1").Substring(1);
                var stts = doc.ActionUtility.getUserEntity(out vdFigure figureAPP, out gPoint pAPP);
                doc.Prompt(I18n.TXT("@GOFARM_string23"));
                doc.ToolTipText = "";
                if (stts != StatusCode.Normal || figureAPP == null)
                    return;

                vdPolyline loopAPP = figureAPP as vdPolyline;
                // Only closed polylines are accepted as the picked sample. Every early return here
                // still runs commandEnd through finally.
                if (loopAPP == null || loopAPP.Flag == VdConstPlineFlag.PlFlagOPEN)
                    return;

                doc.Prompt(I18n.TXT("@GOCOB_string2").Substring(1));
                doc.ToolTipText = I18n.TXT("@GOCOB_string2").Substring(1);
                var stts2 = doc.ActionUtility.getUserEntity(out vdFigure figureAOR, out gPoint pAOR);
                doc.Prompt(I18n.TXT("@GOFARM_string23"));
                doc.ToolTipText = "";
                if (stts2 != StatusCode.Normal || figureAOR == null)
                    return;

                vdPolyline loopAOR = figureAOR as vdPolyline;
                if (loopAOR == null || loopAOR.Flag == VdConstPlineFlag.PlFlagOPEN)
                    return;

                APPlayer = loopAPP.Layer;
                AROlayer = loopAOR.Layer;

                // The two picked polylines serve only to identify the APP and AOR layers. If both
                // are on the same layer, or either layer is null, no selection or computation
                // happens and only RegenAll runs.
                if (APPlayer != AROlayer && APPlayer != null && AROlayer != null)
                {
                    vdSelection sel = cmdSelection(I18n.TXT("@GOCOB_string3").Substring(1), "USER");
                    if (sel == null || sel.Count < 1)
                        return;

                    DialogResult dialogResult = MessageBox.Show(I18n.TXT("@SOBREP_chkMulti") + "?", I18n.TXT("@SOBREP_SOBREP"), MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                    bool multiMode = false;
                    if (dialogResult == DialogResult.Yes)
                        multiMode = true;

                    List<List<Coordinate>> APP = new List<List<Coordinate>>();
                    List<List<Coordinate>> AOR = new List<List<Coordinate>>();
                    for (int i = 0; i < sel.Count; i++)
                    {
                        // Comparing the full type name accepts only exactly vdPolyline, not
                        // subclasses. The `as` cast below therefore cannot yield null.
                        if (sel[i].GetType().ToString() == "VectorDraw.Professional.vdFigures.vdPolyline")
                        {
                            vdPolyline t = sel[i] as vdPolyline;
                            // Only polylines flagged as closed on one of the two sample layers are
                            // kept. Anything else in the selection is ignored without notice.
                            if (t.Flag == VdConstPlineFlag.PlFlagCLOSE && (t.Layer == APPlayer || t.Layer == AROlayer))
                            {
                                List<Coordinate> list = new List<Coordinate>();
                                // Each vertex's X and Y are copied, and the first vertex is
                                // appended again so the ring is explicitly closed. A four-vertex
                                // square becomes five coordinates whose last equals its first. Z
                                // is dropped.
                                for (int j = 0; j < t.VertexList.Count; j++)
                                    list.Add(new Coordinate(((gPoint)t.VertexList[j]).x, ((gPoint)t.VertexList[j]).y));
                                list.Add(new Coordinate(((gPoint)t.VertexList[0]).x, ((gPoint)t.VertexList[0]).y));
                                // The two layers were checked to differ, so each polyline lands in
                                // exactly one of APP or AOR.
                                if (t.Layer == APPlayer)
                                    APP.Add(list);
                                else
                                    AOR.Add(list);
                            }
                        }
                    }

                    // The order of these four names sets the mapping used later. Index 0 pairs
                    // with FERSEkm (green), 1 with FERAKpkm (magenta), 2 with FERKkm (red) and 3
                    // with FERTkm (cyan). The layer creation, the color list and the table rows
                    // must stay in this same order.
                    List<string> colNames = new List<string>() { I18n.TXT("@GOCOB_string4").ToUpper(), I18n.TXT("@GOCOB_string5").ToUpper(), I18n.TXT("@GOCOB_string6").ToUpper(), I18n.TXT("@GOCOB_string7").ToUpper() };

                    Cursor.Current = Cursors.WaitCursor;
                    (Featureset FERSEkm, double SFERSEkmHa, Featureset FERKkm, double SFERKkmHa, Featureset FERAKpkm, double SFERAKpkmHa, Featureset FERTkm, double SFERTkmHa) = AGENGINE.AGE_COVEREDAREA(APP, AOR, colNames, multiMode);

                    // cria layers etc.
                    vdLayer layerFERSEkm = criaLayer(I18n.TXT("@GOCOB_string4"), false, Color.FromArgb(0, 255, 0));
                    // Layers are created with the untransformed names, while colNames holds the
                    // upper-cased versions passed to AGE_COVEREDAREA.
                    vdLayer layerFERAKpkm = criaLayer(I18n.TXT("@GOCOB_string5"), false, Color.FromArgb(255, 0, 255));
                    vdLayer layerFERKkm = criaLayer(I18n.TXT("@GOCOB_string6"), false, Color.FromArgb(255, 0, 0));
                    vdLayer layerFERTkm = criaLayer(I18n.TXT("@GOCOB_string7"), false, Color.FromArgb(0, 255, 255));
                    // One color per result, listed in the same order as colNames and the table
                    // rows so that generateTable receives them aligned.
                    List<Color> color = new List<Color>() { Color.FromArgb(0, 255, 0), Color.FromArgb(255, 0, 255), Color.FromArgb(255, 0, 0), Color.FromArgb(0, 255, 255) };

                    //Inicia formulário de aguarde
                    PROGRESS pro = new PROGRESS();
                    pro.Show();
                    // The bar is advanced once before each drawFeatureset call, and txtAndamento
                    // is refreshed so the text repaints while the UI thread is busy drawing.
                    pro.andamento.Maximum = 5;
                    pro.andamento.Minimum = 0;
                    pro.andamento.Value = 0;
                    pro.txtAndamento.Text = I18n.TXT("@GOFARM_string5");
                    pro.andamento.Value = pro.andamento.Value + 1;
                    pro.txtAndamento.Refresh();
                    // desenha resultados
                    drawFeatureset(FERSEkm, true, layerFERSEkm, layerFERSEkm, layerFERSEkm, true);
                    pro.andamento.Value = pro.andamento.Value + 1;
                    pro.txtAndamento.Refresh();
                    drawFeatureset(FERAKpkm, true, layerFERAKpkm, layerFERAKpkm, layerFERAKpkm, true);
                    pro.andamento.Value = pro.andamento.Value + 1;
                    pro.txtAndamento.Refresh();
                    drawFeatureset(FERKkm, true, layerFERKkm, layerFERKkm, layerFERKkm, true);
                    pro.andamento.Value = pro.andamento.Value + 1;
                    pro.txtAndamento.Refresh();
                    drawFeatureset(FERTkm, true, layerFERTkm, layerFERTkm, layerFERTkm, true);
                    pro.Close();

                    doc.Redraw(true);
                    Cursor.Current = Cursors.Default;

                    List<string> headerTable = new List<string>() { I18n.TXT("@GOCOB_string9"), I18n.TXT("@GOCOB_string10"), I18n.TXT("@GOCOB_string11") };
                    List<List<string>> bodyTable = new List<List<string>>()
                    {
                    new List<string>(){"",colNames[0].ToUpper(), SFERSEkmHa.ToString("0.00")},
                    new List<string>(){"",colNames[1].ToUpper(), SFERAKpkmHa.ToString("0.00")},
                    new List<string>(){"",colNames[2].ToUpper(), SFERKkmHa.ToString("0.00")},
                    new List<string>(){"",colNames[3].ToUpper(), SFERTkmHa.ToString("0.00")},
                    };
                    // The body table has one row per result, each with an empty first cell, the
                    // upper-cased name and the area in hectares to two decimals. For example,
                    // 12.345 is shown as "12.35".
                    generateTable(null, I18n.TXT("@GOCOB_string8"), 130, 10, 3, headerTable, new List<double>() { 20, 80, 30 }, 0, 10, bodyTable, 10, 3, new List<List<string>>(), 0, 0, new List<double>(), color, true, "GOCOB");
                }
                // Runs whether or not the coverage was computed, including when the two sample
                // layers matched.
                doc.CommandAction.RegenAll();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), I18n.TXT("@GOFARM_string69"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                commandEnd(124, true, true, true, true, sender);
            }
        }
        private void gocar_Click(object sender, EventArgs e)
        {
            if (!verifyLogin(true))
                return;

            buttonHelpLink("GOCAR");
            commandInit("GOCAR", true, true, false, true, null);

            try
            {
                // The same character list is used both when creating the layers and when looking
                // them up, so the sanitized names match.
                List<string> charsTudo = new List<string>() { "<", ">", "/", "\\", "\"", "\"", "'", ":", ";", "?", "|", ",", "=", "`", "´" };

                List<Color> colors = new List<Color>();
                // Each palette line must be three comma-separated integers from 0 to 255. For
                // example, "255,0,0" gives red. A value out of range or a line with fewer than
                // three parts throws, and the catch below reports it.
                string[] lines
                    = File.ReadAllLines(@"c:\teltano\agengine\config\palettes\arco-íris.txt");

                foreach (string ii in lines)
                {
                    string[] tokens = ii.Split(new char[]{ ',' });
                    colors
                        .Add(
                        Color.FromArgb(Convert.ToByte(tokens[0]), Convert.ToByte(tokens[1]), Convert.ToByte(tokens[2]))
                        );
                }

                OpenFileDialog dialog = new OpenFileDialog
                {
                    Filter = "KML Files|*.KML",
                    FilterIndex = 2,
                    RestoreDirectory = true
                };
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    int EPSGAUX = Convert.ToInt32(COORDINATES.AE_EPSG_CODE);
                    (List<AGENGINE.CAR_POLYGONS> polyCAR, List<string> layers) = AGENGINE.AE_READ_CAR(dialog.FileName);

                    // Layer i takes palette color i, so the palette needs at least as many lines
                    // as the KML has layers. Otherwise the index throws and the catch reports it.
                    for (int i = 0; i < layers.Count; i++)
                    {
                        criaLayer(AGENGINE.AE_REMOVE_SPECIAL_CHARS(layers[i], charsTudo), false, colors[i]);
                    }
                    foreach (AGENGINE.CAR_POLYGONS ii in polyCAR)
                    {
                        // Each polygon goes to the layer whose sanitized name matches its NAME.
                        addPolyline(ii.LCOORDS, doc.Layers.FindName(AGENGINE.AE_REMOVE_SPECIAL_CHARS(ii.NAME, charsTudo)), 1);
                    }
                    doc.ZoomExtents();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), I18n.TXT("@GOFARM_string69"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                commandEnd(125, true, true, true, true, null);
            }
        }
        /// <summary>
        /// Flips the visibility of the COVERED layer, or forces it hidden when hideCovered is true.
        /// Forcing it hidden returns at once, with no history line and no redraw. Without a COVERED
        /// layer nothing happens. It does not call commandInit or commandEnd.
        /// </summary>
        private void showCovered(bool hideCovered = false)
        {
            if (!verifyLogin(true))
                return;
            try
            {
                vdLayer lyr = doc.Layers.FindName("COVERED");
                if (lyr == null)
                    return;

                if (hideCovered)
                {
                    lyr.VisibleOnForms = false;
                    return;
                }
                else if (lyr.VisibleOnForms)
                    lyr.VisibleOnForms = false;
                else
                    lyr.VisibleOnForms = true;

                activeVdControl.FrameControl.CommandLine.History.AppendText("\r\n  " + I18n.TXT("@GOFARM_string24"));
                Cursor.Current = System.Windows.Forms.Cursors.Default;
                doc.Redraw(true);

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), I18n.TXT("@GOFARM_string69"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        private void MakeView_Click(object sender, EventArgs e)
        {
            if (!verifyLogin(true))
                return;

            commandInit("MAKEVIEW", true, true, false, true, sender);

            try
            {
                // Viewports are only created on a paper layout, so the Model layout is refused
                // with a message.
                if (this.doc.ActiveLayOut.Name == "Model")
                {
                    MessageBox.Show(I18n.TXT("@GOFARM_string83"), I18n.TXT("@GOFARM_string68"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }
                doc.Prompt(I18n.TXT("@GOFARM_string84"));
                doc.ToolTipText = I18n.TXT("@GOFARM_string84");
                var stts = doc.ActionUtility.getUserEntity(out vdFigure fig, out gPoint noEntityClicked);
                doc.Prompt(I18n.TXT("@GOFARM_string23"));
                doc.ToolTipText = "";
                // A cancelled pick, or one that hit no entity, leaves the layout unchanged.
                if (stts != StatusCode.Cancel && fig != null && noEntityClicked != null)
                {
                    vdViewport vp = new vdViewport(this.doc);
                    vp.ShowUCSAxis = false;
                    vp.ZoomExtents();
                    // The picked figure becomes the viewport's clip boundary and is then marked
                    // deleted, so only the clipped viewport stays visible.
                    vp.SetClipHandle(fig.Handle);
                    this.doc.ActiveLayOut.Entities.AddItem(vp);
                    fig.Deleted = true;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), I18n.TXT("@GOFARM_string69"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                commandEnd(126, true, true, true, true, sender);
            }
        }
        private void aeScales_Click(object sender, EventArgs e)
        {
            if (!verifyLogin(true))
                return;

            buttonHelpLink("GOSCA");
            commandInit("GOSCA", true, true, false, true, sender);

            try
            {
                SCALES frmSCALES = new SCALES();
                frmSCALES.ShowDialog();

                // The scale chosen in the SCALES dialog is read from the static result, and only a
                // RETURN of 1 applies it.
                int coordsRet = AGENGINE._scalesRet.RETURN;
                if (coordsRet == 1)
                {
                    double drawScale = AGENGINE._scalesRet.Scale;
                    apply_vp_scale(drawScale);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), I18n.TXT("@GOFARM_string69"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                commandEnd(127, true, true, true, true, sender);
            }
        }
        /// <summary>
        /// Converts the chosen scale by dividing it by 1000 and assigns the result to every
        /// viewport in the user's selection. For example, 2000 gives a ViewportScale of 2. Other
        /// entity types in the selection are skipped.
        /// </summary>
        private void apply_vp_scale(double SCALE)
        {
            double lyrScale = SCALE / 1000;
            vdSelection sel = cmdSelection(I18n.TXT("@GOFARM_string4").Substring(1), "USER");
            if (sel == null || sel.Count < 1)
                return;

            for (int i = 0; i < sel.Count; i++)
            {
                vdViewport vp = sel[i] as vdViewport;
                if (vp != null)
                    vp.ViewportScale = lyrScale;
            }
        }
        private void GOMVV_Click(object sender, EventArgs e)
        {
            if (!verifyLogin(true))
                return;
            buttonHelpLink("GOMVV");
            commandInit("GOMVV", true, true, false, true, sender);

            try
            {
                if (this.doc.ActiveLayOut.Name == "Model")
                {
                    MessageBox.Show(I18n.TXT("@GOFARM_string83"), I18n.TXT("@GOFARM_string68"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }
                doc.Prompt(I18n.TXT("@GOFARM_string84"));
                doc.ToolTipText = I18n.TXT("@GOFARM_string84");
                // CmdRect lets the user draw a rectangle. It is expected to end up as the last
                // entity of the layout, which the next block takes as the clip boundary.
                bool msucceeded = this.doc.CommandAction.CmdRect(null, null);
                doc.Prompt(I18n.TXT("@GOFARM_string23"));
                doc.ToolTipText = "";
                if (msucceeded)
                {
                    // The freshly drawn rectangle is turned into the viewport's clip outline and
                    // then marked deleted, in the same way as MakeView_Click.
                    vdFigure fig = this.doc.ActiveLayOut.Entities.Last;
                    vdViewport vp = new vdViewport(this.doc);
                    vp.ShowUCSAxis = false;
                    vp.ZoomExtents();
                    vp.SetClipHandle(fig.Handle);
                    this.doc.ActiveLayOut.Entities.AddItem(vp);
                    fig.Deleted = true;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), I18n.TXT("@GOFARM_string69"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                commandEnd(128, true, true, true, true, sender);
            }
        }
        private void ChangeOrder_Click(object sender, EventArgs e)
        {
            if (!verifyLogin(true))
                return;
            commandInit("CHANGEORDER", true, true, false, true, sender);

            try
            {
                vdSelection sel = cmdSelection(I18n.TXT("@GOFARM_string4").Substring(1), "USER");
                if (sel == null || sel.Count < 1)
                    return;

                doc.Prompt("Insira [F] para trazer os objetos selecionados para a frente ou [B] para enviar os objetos para trás");
                doc.ToolTipText = "Insira [F] para trazer os objetos selecionados para a frente ou [B] para enviar os objetos para trás";
                string resp = doc.ActionUtility.getUserString();
                doc.Prompt(I18n.TXT("@GOFARM_string23"));
                doc.ToolTipText = "";
                // An empty answer or anything other than F or B, in either case, cancels without
                // changing the order.
                if (resp == null || resp == "") return;
                if (resp.ToUpper() != "F" && resp.ToUpper() != "B") return;
                bool back = true;
                if (resp.ToUpper() == "F")
                    back = false;

                // Entities are reordered one at a time in selection order. F passes back=false to
                // bring them to the front, and B passes back=true to send them back.
                for (int i = 0; i < sel.Count; i++)
                    doc.CommandAction.CmdChangeOrder(sel[i], back);
                doc.Redraw(true);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), I18n.TXT("@GOFARM_string69"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                commandEnd(129, true, true, true, true, sender);
            }
        }
        private void PasteWithOriginalCoordinates_Click(object sender, EventArgs e)
        {
            if (!verifyLogin(true))
                return;
            commandInit("PASTEORIGINALCOORDINATES", true, true, false, true, sender);

            try
            {
                // Without a base point stored by CopyBasePoint_Click the paste does nothing. This
                // return comes before DisableRedraw is set, so there is nothing to restore.
                gPoint copyBase = null;
                if (this.originCopyClipPoint == null)
                    return;

                doc.DisableRedraw = true;

                Matrix mat = new Matrix(doc.World2ViewMatrix);
                doc.World2ViewMatrix = new Matrix();
                // The stored midpoint of the copied selection is converted through
                // World2UserMatrix and used as the paste base, so the objects land back at the
                // coordinates they were copied from.
                copyBase = doc.World2UserMatrix.Transform(originCopyClipPoint);
                bool succeeded = this.doc.CommandAction.CmdClipPaste(copyBase);
                if (succeeded)
                {
                    // The paste is taken to be the last entity of the layout. If it is a block
                    // insert, its extrusion and rotation are reset and it is exploded into plain
                    // entities, and the now-unneeded block definition is marked deleted.
                    vdInsert newIns = this.doc.ActiveLayOut.Entities.Last as vdInsert;
                    if (newIns != null)
                    {
                        newIns.ExtrusionVector = new Vector();
                        newIns.Rotation = 0;
                        this.doc.CommandAction.CmdExplode(newIns);
                        newIns.Block.Deleted = true;
                    }
                }
                doc.World2ViewMatrix = mat;
                doc.Redraw(true);
                doc.DisableRedraw = false;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), I18n.TXT("@GOFARM_string69"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                commandEnd(130, true, true, true, true, sender);
            }
        }
        private void CopyBasePoint_Click(object sender, EventArgs e)
        {
            if (!verifyLogin(true))
                return;

            commandInit("COPYBASE", true, true, false, true, sender);

            try
            {
                // Objects that are already grip-selected are copied directly, and the user is
                // asked to select only when nothing is gripped.
                vdSelection sel = this.doc.GetGripSelection();
                bool success = false;
                if (sel.Count > 0)
                    success = this.doc.CommandAction.CmdClipCopy(sel, null);
                else
                {
                    sel = cmdSelection(I18n.TXT("@GOFARM_string4").Substring(1) ?? "", "USER");
                    if (sel == null || sel.Count < 1)
                        return;
                    success = this.doc.CommandAction.CmdClipCopy(sel, null);
                }
                if (!success)
                    return;
                // The base point is the midpoint of the selection's bounding box. For example, a
                // box from (0,0) to (10,20) gives (5,10). PasteWithOriginalCoordinates_Click later
                // pastes relative to this point.
                if (success)
                    originCopyClipPoint = new gPoint(sel.GetBoundingBox().MidPoint);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), I18n.TXT("@GOFARM_string69"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                commandEnd(131, true, true, true, true, sender);
            }
        }
    }
}
