/*
 * Implements several drawing commands on the main form that edit polylines through the AGE engine
 * and the VectorDraw document. Click handlers check the login with verifyLogin, open a command
 * with commandInit, run their work inside try, show any exception in a message box, and always
 * close with commandEnd in finally. The polyline editors share one pattern. They copy a polyline's
 * vertices into NetTopologySuite coordinates, repeating the first vertex when the polyline is
 * closed, and pass that list to an AGE routine. They draw the returned list with addPolyline, copy
 * the pen color and classification onto the new polyline, and mark the original deleted. The
 * fields userpointOne and lastShortCut, together with the text in doc.ToolTipText, carry state
 * from the HME point picks into the ChangeCoord handler, which shows a live distance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using VectorDraw.Geometry;
using VectorDraw.Professional.vdPrimaries;
using VectorDraw.Professional.vdCollections;
using VectorDraw.Professional.vdObjects;
using VectorDraw.Generics;
using VectorDraw.Professional.vdFigures;
using VectorDraw.Professional.Constants;
using VectorDraw.Actions;
using Teltano.Shapefile;
using Teltano.FieldData;
using VectorDraw.Render;
using NetTopologySuite.Triangulate.QuadEdge;
using NetTopologySuite.Geometries;
using System.Linq;
using NetTopologySuite.IO;
using NetTopologySuite.Operation.Union;

namespace IxlaBex
{
    public partial class Form1 : System.Windows.Forms.Form
    {
        #region "BOTÕES AUXILIARES"
        // Verifica se pontos plotados estão dentro dos poligonos
        private void checkCovered(bool showMessages)
        {
            // The covered layer is unlocked here and switched off at the end. Its not-deleted
            // objects are the candidate areas tested against the cut points.
            VectorDraw.Professional.vdPrimaries.vdLayer layerCovered = criaLayer(LAY_COVERED, false, COVERED_COLOR);
            layerCovered.Lock = false;
            Array cCovered = layerCovered.GetReferenceObjects().GetNotDeletedItems();

            VectorDraw.Professional.vdPrimaries.vdLayer layerGetLines = criaLayer(LAY_GUIDELINES, false, GUIDELINES_COLOR);
            VectorDraw.Professional.vdPrimaries.vdLayer layerCheckLines = criaLayer(LAY_CROPLINES, false, CROPLINES_COLOR);
            VectorDraw.Professional.vdPrimaries.vdLayer layerOpimizedLines = criaLayer(LAY_OPTIMIZED_GUIDELINES, false, OPTIMIZED_GUIDELINES_COLOR);
            VectorDraw.Professional.vdPrimaries.vdLayer layerFields = criaLayer(LAY_FIELDS, false, FIELDS_COLOR);
            VectorDraw.Professional.vdPrimaries.vdLayer layerTerraces = criaLayer(LAY_TERRACES, false, TERRACES_COLOR);

            // Builds a filtered selection of not-deleted polylines on the layer literally named
            // "guidelines". Each of them gives one cut point below.
            vdSelection mySelection = new vdSelection("teste");
            mySelection.SetUnRegisterDocument(doc);
            VectorDraw.Professional.vdObjects.vdFilterObject fil = new vdFilterObject();
            fil.Deleted = 0;
            fil.Types.AddItem("vdPolyline");
            fil.Layers.Add("guidelines");
            mySelection.FilterSelect(fil);

            // When the covered layer has no items, no area is tested and the method goes straight
            // to the message, the layer switch-off and the regen.
            if (cCovered != null && cCovered.Length > 0)
            {
                List<List<Coordinate>> areas = new List<List<Coordinate>>();
                List<int> pivotIDS = new List<int>();
                for (int i = 0; i < cCovered.Length; i++)
                {
                    // Matches on the full runtime type name, so only exact vdPolyline objects
                    // count and other figure types on the layer are ignored.
                    if (cCovered.GetValue(i).GetType().ToString() == "VectorDraw.Professional.vdFigures.vdPolyline")
                    {
                        vdPolyline pr;
                        pr = cCovered.GetValue(i) as vdPolyline;
                        if (pr != null)
                        {
                            List<Coordinate> area = new List<Coordinate>();
                            for (int x = 0; x < pr.VertexList.Count; x++)
                            {
                                area.Add(new Coordinate() { X = ((gPoint)pr.VertexList[x])[0], Y = ((gPoint)pr.VertexList[x])[1] });
                            }
                            // A closed polyline gets its first vertex appended again, so the ring
                            // is explicit. For example, a square with 4 vertices becomes 5
                            // coordinates.
                            if (pr.Flag == VdConstPlineFlag.Closed) area.Add(area[0]);
                            // Lists of fewer than 3 coordinates are dropped. areas and pivotIDS
                            // are filled together, so index i in both refers to the same polyline.
                            if (area.Count > 2)
                            {
                                areas.Add(area);
                                pivotIDS.Add(pr.Id);
                            }
                        }
                    }
                }

                //Pontos de corte das linhas
                List<Coordinate> cuts = new List<Coordinate>();
                if (mySelection != null && mySelection.Count > 0)
                {
                    for (int i = 0; i < mySelection.Count; i++)
                    {
                        vdPolyline any = mySelection[i] as vdPolyline;
                        if (any != null)
                        {
                            // A guide line with more than two vertices contributes its first
                            // vertex. Otherwise it contributes the midpoint of its first two
                            // vertices, so (0,0)-(10,4) gives (5,2).
                            if (any.VertexList.Count > 2)
                            {
                                cuts.Add(new Coordinate() { X = ((gPoint)any.VertexList[0])[0], Y = ((gPoint)any.VertexList[0])[1] });
                            }
                            else
                            {
                                double x = (((gPoint)any.VertexList[0])[0] + ((gPoint)any.VertexList[1])[0]) / 2;
                                double y = (((gPoint)any.VertexList[0])[1] + ((gPoint)any.VertexList[1])[1]) / 2;
                                cuts.Add(new Coordinate(x, y));
                            }
                        }
                    }
                }
                // The engine returns one flag per index. The loop reads it against pivotIDS, so
                // the result is expected to line up with the areas list.
                List<bool> boolClass = AGE.AGENGINE.AGE_INDEX_EMPTY_COVERED(cuts, areas);
                for (int i = 0; i < boolClass.Count; i++)
                {
                    if (boolClass[i])
                    {
                        // The stored id is resolved in the active layout's entities, and a true
                        // flag marks that polyline as deleted rather than removing it.
                        vdPolyline fig = doc.ActiveLayOut.Entities.FindFromId(pivotIDS[i]) as vdPolyline;
                        if (fig != null) fig.Deleted = true;
                    }
                }
            }
            // The message appears whenever showMessages is set, including when there were no areas
            // to test.
            if (showMessages) MessageBox.Show(AGK_Translation_Loader.I18n.TXT("@GOFARM_string20"), AGK_Translation_Loader.I18n.TXT("@GOFARM_string21"), MessageBoxButtons.OK, MessageBoxIcon.Information);
            layerCovered.On = false;
            // Regenerates the drawing so the deletions and the hidden covered layer show on
            // screen.
            doc.CommandAction.RegenAll();
        }

        //<summary>
        //Evento que ordena a classificação de área coberta pelos pontos de passada
        //</summary>
        private void checkCoveredButton_Click(object sender, EventArgs e)
        {
            // Without a valid login the handler returns before commandInit, so commandEnd is not
            // reached either.
            if (!verifyLogin(true)) return;
            buttonHelpLink("checkCoveredButton");

            string comando = "GOCHK";
            commandInit(comando, true, true, false, true, sender);

            try
            {
                // Passing true shows the finishing message after the check.
                checkCovered(true);

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), AGK_Translation_Loader.I18n.TXT("@GOFARM_string69"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                // Runs on success and on failure, so the command opened by commandInit is always
                // closed.
                commandEnd(63, true, true, true, true, sender);
            }
        }


        #endregion - BOTÕES AUXILIARES
        #region "CONTROLE DO PIVÔ"
        //<summary>
        //Evento que seleciona figuras semelhantes
        //</summary>
        private void selectSimilarButton_Click(object sender, EventArgs e)
        {
            if (!verifyLogin(true)) return;
            commandInit("GOSIM", true, false, false, true, null);

            try
            {
                vdFigure refFigure = null;
                gPoint g;
                // The current grip selection decides the reference figure. Exactly one gripped
                // figure becomes the reference; any other count leaves it null, and the user is
                // asked to pick one.
                vdSelection sel1 = doc.GetGripSelection();
                if (sel1 == null) return;
                if (sel1.Count == 1) refFigure = sel1[0];
                // The grid's change handler is attached only while the selection is cleared, so
                // the clearing is reported through VdGrid_SelectedObjectChange. It is then
                // detached again.
                activeVdControl.FrameControl.vdGrid.SelectedObjectChange += VdGrid_SelectedObjectChange;
                sel1.RemoveAll();
                activeVdControl.FrameControl.vdGrid.SelectedObjectChange -= VdGrid_SelectedObjectChange;
                activeVdControl.FrameControl.vdGrid.SelectedObject = activeVdControl.ActiveDocument;
                doc.Redraw(true);
                if (refFigure == null)
                {
                    doc.Prompt(AGK_Translation_Loader.I18n.TXT("@GOFARM_string49"));
                    doc.ToolTipText = AGK_Translation_Loader.I18n.TXT("@GOFARM_string49");
                    StatusCode status1 = doc.ActionUtility.getUserEntity(out refFigure, out g);
                    doc.Prompt(AGK_Translation_Loader.I18n.TXT("@GOFARM_string23"));
                    doc.ToolTipText = "";
                    // Only a user cancel ends the command here; any other status goes on with the
                    // picked figure.
                    if (status1 == StatusCode.UserCanceled) return;
                }
                Cursor.Current = Cursors.WaitCursor;
                // Similar means the same layer and the same exact runtime type name as the
                // reference figure.
                vdLayer circleLayer = refFigure.Layer;
                string figType = refFigure.GetType().ToString();

                Array cCActualLayer = circleLayer.GetReferenceObjects().GetNotDeletedItems();
                vdSelection cSelection = new vdSelection();
                if (cCActualLayer != null && cCActualLayer.Length > 0)
                {
                    for (int i = 0; i < cCActualLayer.Length; i++)
                    {
                        if (cCActualLayer.GetValue(i).GetType().ToString() == figType)
                        {
                            vdFigure fig = cCActualLayer.GetValue(i) as vdFigure;


                            //verificação de insert
                            if (fig.GetType().ToString() == "VectorDraw.Professional.vdFigures.vdInsert")
                            {
                                vdInsert ins = fig as vdInsert;
                                vdInsert ref_ins = refFigure as vdInsert;
                                if (ins.Block.Name != ref_ins.Block.Name) continue;

                            }
                            fig.ShowGrips = true;
                            cSelection.AddItem(fig);

                        }
                    }

                    // A count of one means only the reference itself matched, so the user is
                    // warned that no similar figures exist.
                    if (cSelection.Count == 1) MessageBox.Show(AGK_Translation_Loader.I18n.TXT("@GOFARM_string50"), AGK_Translation_Loader.I18n.TXT("@GOFARM_string68"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                else MessageBox.Show(AGK_Translation_Loader.I18n.TXT("@GOFARM_string50"), AGK_Translation_Loader.I18n.TXT("@GOFARM_string68"), MessageBoxButtons.OK, MessageBoxIcon.Warning);

                activeVdControl.FrameControl.vdGrid.SelectedObject = activeVdControl.ActiveDocument;
                // The handler is attached again just for the AddRange, so adding the matches goes
                // through the same change notification as the earlier clearing.
                activeVdControl.FrameControl.vdGrid.SelectedObjectChange += VdGrid_SelectedObjectChange;

                sel1.AddRange(cSelection);
                activeVdControl.FrameControl.vdGrid.SelectedObjectChange -= VdGrid_SelectedObjectChange;

                sel1.ShowGrips(true);
                // The property grid shows the selection when it holds figures and falls back to
                // the document otherwise.
                if (sel1 != null && sel1.Count > 0)
                    activeVdControl.FrameControl.vdGrid.SelectedObject = sel1;
                else
                    activeVdControl.FrameControl.vdGrid.SelectedObject = activeVdControl.ActiveDocument;
                activeVdControl.FrameControl.vdGrid.RefreshGrid();
                doc.Redraw(true);

            }
            catch (Exception f)
            {
                MessageBox.Show(f.ToString(), AGK_Translation_Loader.I18n.TXT("@GOFARM_string69"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                // Closes the command with different flags from the other handlers and no sender.
                commandEnd(59, false, false, true, false, null);
            }
        }
        /// <summary>
        /// Sets the cancel flag for every change routed to it, whatever newObject is.
        /// </summary>
        private void VdGrid_SelectedObjectChange1(object newObject, ref bool cancel)
        {
            cancel = true;
        }

        #endregion - CONTROLE DO PIVÔ
        #region "HME"
        //<summary>
        //Evento que controla o espaçamento e a quantidade de vértices das polilinhas
        //</summary>

        private void hmeButton_Click(object sender, EventArgs e)
        {
            if (!verifyLogin(true)) return;
            buttonHelpLink("hmeButton");

            string comando = "GOHME";
            commandInit(comando, true, true, false, true, sender);



            try
            {
                // The dialog's outcome is read from the static AGE.AGENGINE._spacingRet. RETURN
                // picks the operation, and any value other than 1 to 4 does nothing.
                AGE.SPACING spacing = new AGE.SPACING();
                spacing.ShowDialog();
                switch (AGE.AGENGINE._spacingRet.RETURN)
                {
                    case 1:
                        // Keeps the range ordered by raising the maximum to the minimum. A minimum
                        // of 5 with a maximum of 2 runs as 5 and 5.
                        if (AGE.AGENGINE._spacingRet.SpacingMax < AGE.AGENGINE._spacingRet.SpacingMin) AGE.AGENGINE._spacingRet.SpacingMax = AGE.AGENGINE._spacingRet.SpacingMin;
                        spacing_control(AGE.AGENGINE._spacingRet.SpacingMin, AGE.AGENGINE._spacingRet.SpacingMax);
                        break;
                    case 2:
                        vertices_reduction();
                        break;
                    case 3:
                        hme_distances();
                        break;
                    case 4:
                        aeNumberOfVertices();
                        break;

                }

            }
            catch (Exception f)
            {
                MessageBox.Show(f.ToString(), AGK_Translation_Loader.I18n.TXT("@GOFARM_string69"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                commandEnd(60, true, true, true, true, sender);
            }

        }


        /// <summary>
        /// Lets the user pick one polyline and rebuilds it with at most a chosen number of
        /// coordinates.
        /// </summary>
        private void aeNumberOfVertices()
        {
            vdFigure ent = null;
            // Keeps prompting until a polyline is picked. Other figure types restart the loop,
            // while a cancel, an empty pick or a missing point leaves the method.
            while (ent == null)
            {
                doc.Prompt(AGK_Translation_Loader.I18n.TXT("@0217_$001").Substring(1));
                doc.ToolTipText = AGK_Translation_Loader.I18n.TXT("@0217_$001").Substring(1);
                StatusCode status1 = doc.ActionUtility.getUserEntity(out ent, out gPoint g);
                doc.Prompt(AGK_Translation_Loader.I18n.TXT("@GOFARM_string23"));
                doc.ToolTipText = "";
                if (status1 == StatusCode.UserCanceled || ent == null || g == null) return;
                if (ent.GetType().ToString() != "VectorDraw.Professional.vdFigures.vdPolyline")
                {
                    ent = null; continue;
                }
                break;
            }
            vdPolyline line = ent as vdPolyline;
            if (line != null)
            {
                List<Coordinate> areas = new List<Coordinate>();
                for (int i = 0; i < line.VertexList.Count; i++) areas.Add(new NetTopologySuite.Geometries.Coordinate(line.VertexList[i].x, line.VertexList[i].y));
                // The closing coordinate counts toward areas.Count, so a closed square reports 5
                // coordinates, not 4.
                if (line.Flag == VdConstPlineFlag.Closed) areas.Add(areas[0]);
                VectorDraw.Professional.vdPrimaries.vdLayer layer = line.Layer;

                string messageretorno = AGK_Translation_Loader.I18n.TXT("@0217_$002").Substring(1).Replace(":", "");
                string messagebox = AGK_Translation_Loader.I18n.TXT("@0217_$003");
                // The current coordinate count is passed to the prompt along with the message
                // texts.
                string vlrstr = AGE.AGENGINE.AGE_PROMPT("N", messageretorno, messagebox, 0, 1, 1e8, areas.Count, false);

                // An empty reply or text that is not an integer ends the method without changes.
                if (vlrstr == "") return;
                bool check = int.TryParse(vlrstr, out int vln);


                if (!check) return;

                // Only a target below the current count is applied. For a closed square with 5
                // coordinates, entering 5 or more does nothing.
                if (vln < areas.Count)
                {
                    List<Coordinate> areasClass = AGE.AGENGINE.AGE_SIMPLIFY_TONUM(areas, vln);
                    // The drawing is replaced only when the engine really returned fewer
                    // coordinates, so an unchanged result leaves the original in place.
                    if (areasClass.Count < areas.Count)
                    {
                        int flg = 0;
                        // Flag 1 keeps a closed polyline closed in its replacement.
                        if (line.Flag == VdConstPlineFlag.Closed) flg = 1;
                        vdPolyline pr = addPolyline(areasClass, layer, flg);
                        pr.PenColor = line.PenColor;
                        setObjectClassification(line, pr, true);
                        line.Deleted = true; //apaga o desenho original

                        // The classification file is rewritten only if it already exists on disk.
                        if (File.Exists(AGE.AGENGINE.AGE_CLA_FILENAME)) AGE.AGENGINE.AGE_WRITE_CLASSIFICATION();

                        // Reports the coordinate count before and after the simplification.
                        MessageBox.Show(AGK_Translation_Loader.I18n.TXT("@0217_$004") + areas.Count.ToString("0") + AGK_Translation_Loader.I18n.TXT("@0217_$005") + areasClass.Count.ToString("0"), "Finished", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                }
            }

        }


        /// <summary>
        /// Takes the minimum and maximum spacing from two distances the user measures in the
        /// drawing, then runs the spacing control on a new selection.
        /// </summary>
        private void hme_distances()
        {
            // These starting values are always replaced by the measured distances before use,
            // since every cancel path returns first.
            double n1 = 10;
            double n2 = 100;

            doc.Prompt(AGK_Translation_Loader.I18n.TXT("@GOHME_string2"));
            doc.ToolTipText = AGK_Translation_Loader.I18n.TXT("@GOHME_string2");
            // userpointOne is a form field because VdProControl1_ChangeCoord reads it to show the
            // live distance while the second point is picked.
            StatusCode status = doc.ActionUtility.getUserPoint(out userpointOne);
            doc.Prompt(AGK_Translation_Loader.I18n.TXT("@GOFARM_string23"));
            doc.ToolTipText = "";

            if (status == StatusCode.UserCanceled || (userpointOne == null)) return;
            // Replaces the field with a new gPoint built from the picked coordinates.
            userpointOne = new gPoint(userpointOne);
            doc.Prompt(AGK_Translation_Loader.I18n.TXT("@GOHME_string3"));
            // The tooltip is set to the prompt text before the pick because the GOHME branch of
            // the ChangeCoord handler checks for this prefix before writing the distance.
            doc.ToolTipText = AGK_Translation_Loader.I18n.TXT("@GOHME_string3");
            //Laco donde la aplicacion pintara la linea 
            activeVdControl.ChangeCoord += new VdProControl._DVdrawEvents_ChangeCoordEventHandler(VdProControl1_ChangeCoord);
            userpointTwo = (gPoint)doc.ActionUtility.getUserRefPointLine(userpointOne);
            doc.Prompt(AGK_Translation_Loader.I18n.TXT("@GOFARM_string23"));
            doc.ToolTipText = "";

            activeVdControl.ChangeCoord -= new VdProControl._DVdrawEvents_ChangeCoordEventHandler(VdProControl1_ChangeCoord);
            if (userpointOne == null || userpointTwo == null) return;
            // The first measured distance becomes the minimum spacing.
            n1 = gPoint.Distance2D(userpointOne, userpointTwo);

            doc.Prompt(AGK_Translation_Loader.I18n.TXT("@GOHME_string4"));
            doc.ToolTipText = AGK_Translation_Loader.I18n.TXT("@GOHME_string4");
            // The second measurement starts from a new base point, so the two distances are
            // independent.
            status = doc.ActionUtility.getUserPoint(out userpointOne);
            doc.Prompt(AGK_Translation_Loader.I18n.TXT("@GOFARM_string23"));
            doc.ToolTipText = "";

            if (status == StatusCode.UserCanceled || (userpointOne == null)) return;

            doc.Prompt(AGK_Translation_Loader.I18n.TXT("@GOHME_string5"));
            doc.ToolTipText = AGK_Translation_Loader.I18n.TXT("@GOHME_string5");
            //Laco donde la aplicacion pintara la linea 
            activeVdControl.ChangeCoord += new VdProControl._DVdrawEvents_ChangeCoordEventHandler(VdProControl1_ChangeCoord);
            userpointTwo = (gPoint)doc.ActionUtility.getUserRefPointLine(userpointOne);
            doc.Prompt(AGK_Translation_Loader.I18n.TXT("@GOFARM_string23"));
            doc.ToolTipText = "";

            activeVdControl.ChangeCoord -= new VdProControl._DVdrawEvents_ChangeCoordEventHandler(VdProControl1_ChangeCoord);
            if (userpointOne == null || userpointTwo == null) return;
            n2 = gPoint.Distance2D(userpointOne, userpointTwo);
            // Keeps the maximum at least as large as the minimum. Measuring 12 and then 8 gives 12
            // for both.
            if (n2 <= n1) n2 = n1;

            // A null selection makes spacing_control ask the user to select the polylines.
            spacing_control(n1, n2, null);


            doc.Prompt(AGK_Translation_Loader.I18n.TXT("@GOFARM_string23"));
            doc.ToolTipText = AGK_Translation_Loader.I18n.TXT("@GOFARM_string23");

        }

        /// <summary>
        /// Simplifies every selected polyline with AGE_MINIMIZE_VERTICES and replaces each one with
        /// the result.
        /// </summary>
        private void vertices_reduction()
        {
            vdSelection sel1 = cmdSelection(AGK_Translation_Loader.I18n.TXT("@GOFARM_string3").Substring(1), "USER");
            if (sel1 == null || sel1.Count < 1) return;
            Cursor.Current = Cursors.WaitCursor;

            for (int i = 0; i < sel1.Count; i++)
            {
                // Figures that are not polylines are skipped without a message.
                vdPolyline pg = sel1[i] as vdPolyline;
                if (pg != null)
                {
                    List<Coordinate> areas = new List<Coordinate>();
                    List<Coordinate> areasClass;
                    for (int x = 0; x < pg.VertexList.Count; x++) areas.Add(new Coordinate(pg.VertexList[x].x, pg.VertexList[x].y));
                    // A closed polyline has its first vertex appended, as in the other editors.
                    if (pg.Flag == VdConstPlineFlag.Closed) areas.Add(new Coordinate(pg.VertexList[0].x, pg.VertexList[0].y));
                    //simplificação
                    areasClass = AGE.AGENGINE.AGE_MINIMIZE_VERTICES(areas);
                    // The replacement is always added with flag 0, whatever the source polyline's
                    // flag was.
                    vdPolyline pr = addPolyline(areasClass, pg.Layer, 0);
                    pr.PenColor = pg.PenColor;

                    setObjectClassification(pg, pr, false);
                    pg.Deleted = true; //apaga o desenho original
                }
            }
            // As elsewhere, the classification file is only rewritten when it already exists.
            if (File.Exists(AGE.AGENGINE.AGE_CLA_FILENAME)) AGE.AGENGINE.AGE_WRITE_CLASSIFICATION();
            Cursor.Current = Cursors.Default;
        }
        /// <summary>
        /// Builds the live tooltip while a point is dragged. It picks the label from lastShortCut
        /// and shows the 2D distance from userpointOne to the cursor with four decimals, so
        /// userpointOne must be set before this handler is attached.
        /// </summary>
        private void VdProControl1_ChangeCoord(short stype, double x, double y, double z, ref string NewString)
        {
            if (lastShortCut == "GOSMA" || lastShortCut == "GOMIN" || lastShortCut == "DISTANCE" || lastShortCut == "GOSMP")
            {
                double d = gPoint.Distance2D(userpointOne, new gPoint(x, y));
                doc.ToolTipText = AGK_Translation_Loader.I18n.TXT("@GOFARM_string26") + " " + d.ToString("0.0000");

            }
            else if (lastShortCut == "GOPIV")
            {
                double dist = gPoint.Distance2D(userpointOne, new gPoint(x, y));
                doc.ToolTipText = AGK_Translation_Loader.I18n.TXT("@GOFARM_string51") + " " + dist.ToString("0.0000");
            }
            else if (lastShortCut == "GOHME")
            {
                // For GOHME, the tooltip is updated only while it still starts with one of the two
                // distance prompts that hme_distances sets. This keeps the label that matches the
                // current pick.
                if (doc.ToolTipText.StartsWith(AGK_Translation_Loader.I18n.TXT("@GOHME_string3")))
                {
                    double d = gPoint.Distance2D(userpointOne, new gPoint(x, y));
                    doc.ToolTipText = AGK_Translation_Loader.I18n.TXT("@GOHME_string3") + " " + d.ToString("0.0000");

                }
                else if (doc.ToolTipText.StartsWith(AGK_Translation_Loader.I18n.TXT("@GOHME_string5")))
                {
                    double d = gPoint.Distance2D(userpointOne, new gPoint(x, y));
                    doc.ToolTipText = AGK_Translation_Loader.I18n.TXT("@GOHME_string5") + " " + d.ToString("0.0000");
                }
            }
            else
            {
                // Any other command uses the generic distance label.
                double dist = gPoint.Distance2D(userpointOne, new gPoint(x, y));
                doc.ToolTipText = AGK_Translation_Loader.I18n.TXT("@GOFARM_string79") + " " + dist.ToString("0.0000");
            }
        }
        private void VdProControl1_ChangeTooltip(short stype, double x, double y, double z, ref string NewString)
        {
            // Shows tooltipString followed by the raw cursor X and Y.
            doc.ToolTipText = string.Format("{0} {1} , {2}", tooltipString, x, y);
        }

        /// <summary>
        /// Rebuilds polylines so their vertex spacing falls within espMin to espMax through
        /// AGE_CONTROL_SPACES. When no selection is given, or it is empty, the user is asked for
        /// one.
        /// </summary>
        private void spacing_control(double espMin, double espMax, vdSelection selection = null)
        {
            if (selection == null || selection.Count == 0)
            {
                selection = cmdSelection(AGK_Translation_Loader.I18n.TXT("@GOFARM_string3").Substring(1), "USER");
            }

            if (selection == null || selection.Count < 1) return;
            Cursor.Current = Cursors.WaitCursor;
            for (int i = 0; i < selection.Count; i++)
            {
                // Only exact vdPolyline objects are processed; other selected figures are left
                // unchanged.
                if (selection[i].GetType().ToString() == "VectorDraw.Professional.vdFigures.vdPolyline")
                {
                    vdPolyline pr2 = selection[i] as vdPolyline;
                    VectorDraw.Professional.vdPrimaries.vdLayer layer = pr2.Layer;


                    List<Coordinate> areas = new List<Coordinate>();
                    List<Coordinate> areasClass;

                    for (int x = 0; x < pr2.VertexList.Count; x++)
                        areas.Add(new Coordinate() { X = pr2.VertexList[x][0], Y = pr2.VertexList[x][1] });

                    // Closing the ring before the call lets the engine also space the last segment
                    // back to the start.
                    if (pr2.Flag == VdConstPlineFlag.Closed) areas.Add(areas[0]);

                    //Controle de espaçamento
                    areasClass = AGE.AGENGINE.AGE_CONTROL_SPACES(areas, espMin, espMax);
                    vdPolyline newPolyline = new vdPolyline();
                    // The closed or open flag of the source carries over to the replacement
                    // through the addPolyline flag.
                    if (pr2.Flag == VdConstPlineFlag.Closed)
                        newPolyline = addPolyline(areasClass, layer, 1);
                    else
                        newPolyline = addPolyline(areasClass, layer, 0);


                    newPolyline.PenColor = pr2.PenColor;
                    // The classification moves to the new polyline before the original is marked
                    // deleted.
                    setObjectClassification(pr2, newPolyline, true);
                    pr2.Deleted = true;

                }
            }

            if (File.Exists(AGE.AGENGINE.AGE_CLA_FILENAME)) AGE.AGENGINE.AGE_WRITE_CLASSIFICATION();
            // Regenerates once after all polylines have been processed.
            doc.CommandAction.RegenAll();
            Cursor.Current = Cursors.WaitCursor;
        }
        #endregion
        #region " INICIALIZA COMANDO REC"
        //<summary>
        //Evento que converte um retangulo em uma polilinha
        //</summary>

        private void rectToPolyline_Click(object sender, EventArgs e)
        {
            if (!verifyLogin(true)) return;
            commandInit("REC", true, true, false, true, null);
            try
            {
                // criar retangulo 
                bool status = doc.CommandAction.CmdRect(null, null);
                if (!status) return;
                // The last entity of the active layout is taken as the new figure and is converted
                // only when its exact type is vdRect.
                vdFigure item = doc.ActiveLayOut.Entities.Last;
                if (item.GetType().ToString() == "VectorDraw.Professional.vdFigures.vdRect")
                {
                    // converter retangulo para polyline
                    VectorDraw.Professional.vdFigures.IvdAsPolyline iv = item as VectorDraw.Professional.vdFigures.IvdAsPolyline;
                    vdPolyline pline = iv.AsPolyline();
                    if (iv == null) return;
                    // adicionar polyline no desenho
                    vdEntities pent = item.Owner as vdEntities;
                    if (pent == null) return;
                    pent.AddItem(pline);
                    item.Deleted = true;
                }
                doc.CommandAction.RegenAll();

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), AGK_Translation_Loader.I18n.TXT("@GOFARM_string69"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                commandEnd(61, true, true, true, true, null);
            }
        }
        #endregion - FUNCAO UMA LINHA REC2LINHA
        #region "ATUALIZACAO DE CAMPOS NA BASE DE DADOS"
        //<summary>
        //Evento que desenha no documento os campos agrícolas
        //</summary>
        public void drawRegistered(List<List<Teltano.FieldData.Point>> SFIELDS)
        {
            try
            {
                //cria layer quadras se não existir
                VectorDraw.Professional.vdPrimaries.vdLayer lFields = criaLayer(LAY_FIELDS, false, AGE.AGENGINE.RGB_FIELDS);
                vdSelection sSelection = new VectorDraw.Professional.vdCollections.vdSelection();
                for (int i = 0; i < SFIELDS.Count; i++)
                {
                    //cria objeto
                    VectorDraw.Professional.vdFigures.vdPolyline myPolyline = new VectorDraw.Professional.vdFigures.vdPolyline();
                    // Each polyline is bound to the control's active document and given its
                    // defaults before vertices are added.
                    myPolyline.SetUnRegisterDocument(activeVdControl.FrameControl.BaseControl.ActiveDocument);
                    myPolyline.setDocumentDefaults();
                    myPolyline.Flag = VdConstPlineFlag.Closed;
                    myPolyline.Layer = lFields;
                    List<Teltano.FieldData.Point> areas = SFIELDS[i];
                    for (int x = 0; x < areas.Count; x++)
                    {
                        // Z is nullable on these points, and a missing height is drawn at 0.
                        if (areas[x].Z != null)
                            myPolyline.VertexList.Add(areas[x].X, areas[x].Y, (double)areas[x].Z, 0);
                        else
                            myPolyline.VertexList.Add(areas[x].X, areas[x].Y, 0, 0);
                    }
                    doc.ActiveLayOut.Entities.AddItem(myPolyline);
                    // The new polylines are also gathered in a selection, so the zoom below covers
                    // exactly what was drawn.
                    sSelection.Add(myPolyline);
                }
                doc.CommandAction.Zoom("sel", sSelection, sSelection);
            }
            catch (Exception f)
            {
                MessageBox.Show(f.ToString(), AGK_Translation_Loader.I18n.TXT("@GOFARM_string69"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        #endregion - ATUALIZACAO DE CAMPOS NA BASE DE DADOS
    }
}
