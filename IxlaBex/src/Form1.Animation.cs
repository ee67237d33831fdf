/*
 * Runs an interactive coverage animation: a modal dialog collects options, the user may pick a
 * closed boundary polyline, and the user fence-selects guide polylines. The guide lines are
 * oriented head to tail and passed to AGENGINE.AGE_ANIMATION, which returns swath polygons, gap
 * rings and a total area. The method can then fill the gaps, insert a vehicle block and step
 * through the swaths, moving the vehicle and drawing each track with a short await between steps.
 * While the loop runs, the command line's Enter handler is swapped for Animation_KeyDown, and the
 * loop polls the stopAnimation field. commandInit runs before any of this and commandEnd runs in
 * the finally, so each exit after the login check closes the command.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using AGE;
using AGK_Translation_Loader;
using NetTopologySuite.Geometries;
using VectorDraw.Actions;
using VectorDraw.Geometry;
using VectorDraw.Professional.Constants;
using VectorDraw.Professional.vdCollections;
using VectorDraw.Professional.vdFigures;
using VectorDraw.Professional.vdObjects;
using VectorDraw.Professional.vdPrimaries;

namespace IxlaBex
{
    public partial class Form1 : Form
    {
        public delegate void MouseMovedEvent();

        /// <summary>
        /// Declared async void so that each await Task.Delay returns control to the message loop;
        /// this is what lets key input reach the stopAnimation flag while the animation is running.
        /// </summary>
        public async void animateMachineryCalveno(object sender)
        {
            // When the login check fails nothing runs, and commandEnd is not called either.
            if (verifyLogin(true))
            {
                buttonHelpLink("GOANI");
                // Paired with commandEnd(106, ...) in the finally, which receives the same sender.
                commandInit("GOANI", true, true, false, true, sender);
                Form1.lastButton = 106;
                try
                {
                    int RET1, velocidade = 0;
                    string veiculo = "";
                    double largura = 0, passo = 0;
                    bool animar = false, falhas = false, preencher = false, preencherFalhas = false, trajeto = false;

                    // Pause between animation steps in milliseconds; the pause prompt toggles it
                    // between 20 and 1.
                    int actualDelay = 20;
                    // blobs is the swath index where the next drawing pass starts, and cnt is one
                    // past the swath last reached. Setting blobs to allLINES.Count skips the
                    // drawing loop entirely.
                    int i, cnt, blobs;
                    int cot;

                    // ShowDialog blocks until the dialog closes, and its choices are then read
                    // from the static AGENGINE._animationRet. Only RETURN == 1 continues; any
                    // other value goes straight to the finally.
                    AGE.ANIMATION window_1_anim = new ANIMATION();
                    window_1_anim.ShowDialog();
                    RET1 = AGE.AGENGINE._animationRet.RETURN;

                    if (RET1 == 1)
                    {
                        veiculo = AGE.AGENGINE._animationRet.VEHICLE;
                        largura = AGE.AGENGINE._animationRet.WIDTH;
                        passo = AGE.AGENGINE._animationRet.STEP;
                        velocidade = AGE.AGENGINE._animationRet.SPEED;
                        falhas = AGE.AGENGINE._animationRet.GAPS;
                        // The dialog reports NOANIMATION, so the flag is inverted here;
                        // animar is true when the vehicle should actually move.
                        animar = (AGE.AGENGINE._animationRet.NOANIMATION == false);
                        preencher = AGE.AGENGINE._animationRet.FILL;
                        preencherFalhas = AGE.AGENGINE._animationRet.FILLGAPS;
                        trajeto = AGE.AGENGINE._animationRet.TRACKS;
                        // Treated as square units where 10000 make one hectare, so a value of
                        // 25000 is reported as "2.50 ha".
                        double areaTotal = 0;

                        cnt = 0;
                        blobs = 0;

                        // bndList stays empty unless a closed boundary is picked, and an empty
                        // bndList turns off gap filling and the area report further down.
                        List<List<Coordinate>> listBlob = new List<List<Coordinate>> { };
                        List<Coordinate> bndList = new List<Coordinate> { };

                        if (falhas)
                        {
                            doc.Prompt(I18n.TXT("@ANIMATION_string1").Substring(1));
                            doc.ToolTipText = I18n.TXT("@ANIMATION_string1").Substring(1);
                            StatusCode z = doc.ActionUtility.getUserEntity(out vdFigure getFig, out gPoint getPNT);
                            doc.Prompt(I18n.TXT("@GOFARM_string23"));
                            doc.ToolTipText = "";
                            // A cancelled pick returns before fence selection; the finally still
                            // ends the command.
                            if ((z == StatusCode.Cancel) || getFig == null || getPNT == null)
                            {
                                return;
                            }
                            else if (getFig.GetType().ToString() == "VectorDraw.Professional.vdFigures.vdPolyline")
                            {
                                vdPolyline plFigBND = getFig as vdPolyline;
                                // An open polyline, or any other entity, leaves bndList empty and
                                // the run continues without gap detection.
                                if (plFigBND != null && plFigBND.Flag == VdConstPlineFlag.PlFlagCLOSE)
                                {
                                    List<Coordinate> tempList = new List<Coordinate> { };
                                    for (i = 0; i < plFigBND.VertexList.Count; i++) { tempList.Add(new Coordinate(((gPoint)plFigBND.VertexList[i]).x, ((gPoint)plFigBND.VertexList[i]).y)); }
                                    // The boundary is only kept when it has at least two vertices.
                                    if (tempList.Count > 1) { bndList = tempList; }
                                    tempList = null;
                                }
                                plFigBND = null;
                            }
                            getFig = null; getPNT = null;

                        }

                        #region 2.ANIMATION
                        #region ANIMATION PART1
                        vdSelection selANI;
                        selANI = fenceSelection(I18n.TXT("@ANIMATION_string2").Substring(1));
                        // An empty or cancelled fence selection ends the command through the
                        // finally.
                        if (selANI == null || selANI.Count == 0) { return; }
                        List<List<Coordinate>> allLINES = new List<List<Coordinate>>();

                        vdBlock get_NfigVEH = doc.Blocks.FindName(veiculo);
                        // A block definition marked Deleted is treated as missing, so the vehicle
                        // is imported again from its drawing file further down.
                        if (get_NfigVEH != null && get_NfigVEH.Deleted == true)
                        {
                            get_NfigVEH = null;
                        }
                        vdInsert vehIns = null;

                        try
                        {

                            gPoint getBSE = new gPoint(0, 0, 0);
                            // A base point is only requested when animating. Otherwise getBSE
                            // stays at (0,0,0), and the X == 0 test below skips orienting the
                            // first line.
                            if (animar)
                            {
                                doc.Prompt(I18n.TXT("@ANIMATION_string10").Substring(1));
                                doc.ToolTipText = I18n.TXT("@ANIMATION_string10").Substring(1);
                                StatusCode z = doc.ActionUtility.getUserPoint(out getBSE);
                                doc.Prompt(I18n.TXT("@GOFARM_string23"));
                                doc.ToolTipText = "";
                                if (z != StatusCode.Cancel && getBSE != null) { }
                                else
                                {
                                    // The highlight is cleared before returning so the selection
                                    // does not stay marked after a cancel.
                                    for (int k = 0; k < selANI.Count; k++) { selANI[k].HighLight = false; }
                                    return;
                                }
                            }
                            for (int k = 0; k < selANI.Count; k++) { selANI[k].HighLight = false; }
                            // Reset to false in the finally.
                            forceSpaceAsEnter = true;
                            Coordinate pontoBase = new Coordinate(getBSE.x, getBSE.y);

                            // Processa AÇÕES para cada linha
                            List<List<Coordinate>> newNewLines = new List<List<Coordinate>>();
                            // Each selected polyline becomes a coordinate list, and the lists are
                            // chained so that every line starts near where the previous one ended.
                            for (i = 0; i < selANI.Count; i++)
                            {
                                vdPolyline tempFig = selANI[i] as vdPolyline;

                                List<Coordinate> twoList = new List<Coordinate> { };
                                for (int j2 = 0; j2 < tempFig.VertexList.Count; j2++) { twoList.Add(new Coordinate(((gPoint)tempFig.VertexList[j2]).x, ((gPoint)tempFig.VertexList[j2]).y)); }
                                if (twoList.Count > 1)
                                {

                                    if (newNewLines.Count > 0)
                                    {
                                        // A line is reversed when its first point lies farther
                                        // from the previous line's end than from its start.
                                        // Example: the previous line runs (0,0)→(100,0) and the
                                        // next one starts at (0,10); 100.5 > 10, so the next line
                                        // is reversed to start at its far end, which gives a
                                        // back-and-forth pattern.
                                        if (twoList.First().Distance(newNewLines.Last().Last()) > twoList.First().Distance(newNewLines.Last().First())) { twoList.Reverse(); }
                                    }
                                    else if (pontoBase.X != 0)
                                    {
                                        // The first line is reversed when its last point is nearer
                                        // the base point than its first point.
                                        if (twoList.First().Distance(pontoBase) > twoList.Last().Distance(pontoBase)) { twoList.Reverse(); }
                                    }
                                    newNewLines.Add(twoList);
                                }
                            }
                            if (newNewLines.Count > 0)
                            {
                                List<List<Coordinate>> listLinesOld = new List<List<Coordinate>>();
                                // Gera linhas para as replicações
                                (listLinesOld, listBlob, areaTotal) = AGENGINE.AGE_ANIMATION(newNewLines, bndList, passo, largura, falhas, animar);
                                if (listLinesOld.Count > 0) { allLINES.AddRange(listLinesOld); }
                                listLinesOld = null;
                            }

                            // Gap rings are drawn only when a boundary was picked and the
                            // fill-gaps option is on.
                            if (bndList.Count > 0 & preencherFalhas)
                            {
                                vdLayer layOperations = doc.Layers.FindName("0");
                                foreach (var blob in listBlob)
                                {
                                    try
                                    {
                                        // Closes each gap ring by repeating its first vertex. If
                                        // the ring was already closed, the added copy lies within
                                        // 0.01 of the start, so it is removed again and the
                                        // polyline is drawn with the closed flag (fechada = 1)
                                        // instead.
                                        blob.Add(blob[0]);
                                        int fechada = 0;
                                        if (blob.First().Distance(blob.Last()) < 0.01) { blob.RemoveAt(blob.Count - 1); fechada = 1; }
                                        vdPolyline blobPolyline = addPolyline(blob, layOperations, fechada, Color.FromArgb(0, 255, 0, 0));
                                        blobPolyline.HatchProperties = new vdHatchProperties();
                                        blobPolyline.HatchProperties.FillMode = VdConstFill.VdFillModeSolid;
                                        blobPolyline.HatchProperties.FillBkColor.SystemColor = System.Drawing.Color.Black;
                                        blobPolyline.HatchProperties.HatchPattern = doc.HatchPatterns.FindName("SOLID");
                                        blobPolyline = null;
                                    }
                                    catch { }
                                }
                                layOperations = null;
                            }

                            //
                            // Ação para o veículo
                            if (animar)
                            {
                                // "---" means no vehicle was chosen, so no block is inserted or
                                // moved.
                                if (veiculo != "---")
                                {
                                    gPoint blockInsPnt;
                                    // The block is placed at the first vertex of the first
                                    // oriented line, and imported from its drawing file when no
                                    // live definition exists.
                                    blockInsPnt = new gPoint(newNewLines[0][0].X, newNewLines[0][0].Y, 0);
                                    if (get_NfigVEH != null)
                                    {
                                        get_NfigVEH = InsertExistentBlock(veiculo, blockInsPnt, new List<string>());
                                    }
                                    else
                                    {
                                        get_NfigVEH = InsertDrawingAsBlock(doc, @"C:\Teltano\AgroCAD\Config\Vehicles\" + veiculo + ".dwg", veiculo, blockInsPnt, new List<string>());
                                    }

                                    gPoint ptoInic = new gPoint(newNewLines[0][1].X, newNewLines[0][1].Y, 0);
                                    // BlockReposition receives the current insert (null at first)
                                    // and returns the one to keep moving. The vehicle starts at
                                    // the second vertex of the first line.
                                    vehIns = BlockReposition(doc, get_NfigVEH, ptoInic, vehIns);
                                    doc.Redraw(true);
                                    blockInsPnt = null;
                                    ptoInic = null;
                                }
                            }
                            // Yes keeps the animation, No draws the tracks without moving the
                            // vehicle, and Cancel sets blobs to allLINES.Count so that nothing is
                            // drawn.
                            if (bndList.Count > 0)
                            {
                                doc.CommandAction.RegenAll();
                                if (animar)
                                {
                                    var resposta = MessageBox.Show(I18n.TXT("@ANIMATION_string3") + (areaTotal / 10000).ToString("0.00") + " ha" + I18n.TXT("@ANIMATION_string4"), I18n.TXT("@ANIMATION_string5"), MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning);
                                    if (resposta == DialogResult.No) { animar = false; }
                                    if (resposta == DialogResult.Cancel) { blobs = allLINES.Count; }
                                }
                                else
                                {
                                    var resposta = MessageBox.Show(I18n.TXT("@ANIMATION_string6") + (areaTotal / 10000).ToString("0.00") + " ha", I18n.TXT("@ANIMATION_string5"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                }
                            }

                            getBSE = null;
                            pontoBase = null;
                            newNewLines = null;

                        }
                        catch (System.Exception ex)
                        {
                            // The error is shown and execution falls through to the drawing loop
                            // with whatever allLINES already holds.
                            MessageBox.Show(ex.Message);
                        }
                        #endregion

                        #region ANIMATION PART2
                        stopAnimation = false;
                        Cursor.Current = Cursors.WaitCursor;
                        // This handler swap is undone on both exit paths below: the abort option
                        // at the pause prompt and the normal end.
                        activeVdControl.FrameControl.CommandLine.UserText.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Animation_KeyDown); 
                        activeVdControl.FrameControl.CommandLine.UserTextEnterPressed -=
                                        new VectorDraw.Professional.vdCommandLine.UserTextEnterPressedEventHandler(this.CommandLine_TextEnterPressed);
                        vdLayer layer0 = doc.Layers.FindName("0");
                        // The outer loop restarts the inner loop after a failed swath. cnt is set
                        // before a swath is read, so a failing swath is skipped. Example: with 10
                        // swaths, if swath 4 throws, cnt = 5, blobs becomes 5 and drawing resumes
                        // at swath 5.
                        while (blobs < allLINES.Count) // calcula cada replicação 
                        {
                            try
                            {
                                cot = blobs;
                                while (cot < allLINES.Count) // calcula cada replicação 
                                {
                                    enableButtons(false);
                                    // Pause prompt: 1 stops moving the vehicle but keeps drawing
                                    // the tracks; 2 deletes the vehicle, restores the handlers and
                                    // returns through the finally; any other number toggles the
                                    // delay and resumes.
                                    if (stopAnimation)
                                    {
                                        doc.ToolTipText = I18n.TXT("@ANIMATION_string7").Substring(1) + " " + I18n.TXT("@ANIMATION_string8") + " " + I18n.TXT("@ANIMATION_string9") + " " + I18n.TXT("@ANIMATION_string11");
                                        doc.Prompt(I18n.TXT("@ANIMATION_string7").Substring(1) + " " + I18n.TXT("@ANIMATION_string8") + " " + I18n.TXT("@ANIMATION_string9") + " " + I18n.TXT("@ANIMATION_string11"));
                                        StatusCode status = doc.ActionUtility.getUserInt(out int opcao);
                                        doc.ToolTipText = "";
                                        doc.Prompt(I18n.TXT("@GOFARM_string23"));
                                        if (opcao == 1) { animar = false; stopAnimation = false; }
                                        else if (opcao == 2)
                                        {
                                            blobs = allLINES.Count; stopAnimation = false;
                                            if (vehIns != null) { vehIns.Deleted = true; }
                                            activeVdControl.FrameControl.CommandLine.UserText.KeyDown -= new System.Windows.Forms.KeyEventHandler(this.Animation_KeyDown); activeVdControl.FrameControl.CommandLine.UserTextEnterPressed +=
                                        new VectorDraw.Professional.vdCommandLine.UserTextEnterPressedEventHandler(this.CommandLine_TextEnterPressed);
                                            return;
                                        }
                                        else
                                        {
                                            if (actualDelay == 20)
                                            {
                                                actualDelay = 1;
                                            }
                                            else
                                            {
                                                actualDelay = 20;
                                            }
                                            stopAnimation = false;
                                        }
                                    }

                                    // Insertion point for the vehicle
                                    cnt = cot + 1;
                                    // The vehicle is placed at the midpoint of vertices 1 and 2 of
                                    // each swath, so a swath needs at least three points. Example:
                                    // (10,0) and (10,4) give (10,2).
                                    double pX = (allLINES[cot][1].X + allLINES[cot][2].X) / 2;
                                    double pY = (allLINES[cot][1].Y + allLINES[cot][2].Y) / 2;


                                    if (animar)
                                    {
                                        // The delay is awaited only while animating; without
                                        // animation the tracks are drawn with no pause.
                                        await Task.Delay(actualDelay);
                                        if (veiculo != "---")
                                        {
                                            vehIns = BlockReposition(doc, get_NfigVEH, new gPoint(pX, pY, 0), vehIns);
                                        }
                                    }

                                    // Cria polyline com o trajeto completo!
                                    if (trajeto)
                                    {
                                        if (preencher == false)
                                        {
                                            // Without fill, the whole swath is drawn as a closed
                                            // polyline.
                                            vdPolyline faixa = addPolyline(allLINES[cot], layer0, 1);
                                            faixa = null;
                                        }
                                        else
                                        {
                                            // With fill, only the first four vertices are used, as
                                            // a closed quadrilateral with a solid white fill.
                                            vdPolyline faixa = addPolyline(new List<Coordinate> { allLINES[cot][0], allLINES[cot][1], allLINES[cot][2], allLINES[cot][3] }, doc.Layers.FindName("0"), 1);
                                            faixa.HatchProperties = new vdHatchProperties();
                                            faixa.HatchProperties.FillMode = VdConstFill.VdFillModeSolid;
                                            faixa.HatchProperties.FillBkColor.SystemColor = System.Drawing.Color.White;
                                            faixa.HatchProperties.HatchPattern = doc.HatchPatterns.FindName("SOLID");
                                            faixa = null;
                                        }
                                    }

                                    // The drawing is redrawn after each swath so the progress is
                                    // visible during the awaits.
                                    doc.Redraw(false);
                                    cot++;

                                }
                            }
                            catch (System.Exception)
                            {

                            }
                            layer0.Lock = false;

                            blobs = cnt;
                            // The area line is appended to the history once per drawing pass.
                            if (bndList.Count > 0)
                                AppendToHistory(doc, null, "\n" + I18n.TXT("@ANIMATION_string6") + (areaTotal / 10000).ToString("0.00") + " ha");
                        }
                        #endregion

                        activeVdControl.FrameControl.CommandLine.UserText.KeyDown -= new System.Windows.Forms.KeyEventHandler(this.Animation_KeyDown); activeVdControl.FrameControl.CommandLine.UserTextEnterPressed +=
                                        new VectorDraw.Professional.vdCommandLine.UserTextEnterPressedEventHandler(this.CommandLine_TextEnterPressed);
                        // Only the vehicle insert is removed; the drawn tracks and gap fills stay
                        // in the document.
                        if (vehIns != null) { vehIns.Deleted = true; }
                        Cursor.Current = Cursors.Default;

                        get_NfigVEH = null; listBlob = null; bndList = null;
                        selANI = null; allLINES = null; layer0 = null; vehIns = null;
                        #endregion


                    }

                    window_1_anim = null;


                }
                catch (Exception ex)
                {
                    // Shows the full exception text for any failure not caught inside the drawing
                    // steps.
                    System.Windows.Forms.MessageBox.Show(ex.ToString(), I18n.TXT("@GOFARM_string69"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                finally
                {
                    // Runs after every early return and exception, closing command 106 and
                    // clearing forceSpaceAsEnter.
                    commandEnd(106, true, true, true, true, sender);
                    forceSpaceAsEnter = false;
                }
            }
        }
    }
}
