/*
 * Draws tables and several toolbar commands for the main form's VectorDraw document: an area-share
 * table, numbered area labels on closed field outlines, guidelines inside a picked boundary, a
 * coordinate readout for a picked point, and login toggling. generateTable is the shared layout
 * routine. The area table and the point readout both feed it rows, and it lays out title, header,
 * data and footer cells downward from a picked or given point. It returns the created entities and
 * can also wrap them into a block. The longer command handlers check login, bracket their work
 * with commandInit and commandEnd (in a finally block), and show any exception in an error message
 * box.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using VectorDraw.Professional.Control;
using VectorDraw.Professional.vdFigures;
using VectorDraw.Professional.vdCollections;
using VectorDraw.Professional.vdObjects;
using VectorDraw.Professional.vdPrimaries;
using VectorDraw.Geometry;
using VectorDraw.Render;
using VectorDraw.Generics;

using VectorDraw;
using static AGK_Translation_Loader.I18n;

using VectorDraw.Actions;
using System.Data.OleDb;
using VectorDraw.Professional.ActionUtilities;
using AGK_Translation_Loader;
using NetTopologySuite.Geometries;
using AGE;
using static VectorDraw.Professional.vdFigures.vdLeader;
using static VectorDraw.Professional.vdFigures.dataType;
using static VectorDraw.Professional.Constants.VdConstPhysicalModelUnit;
using VectorDraw.Professional.Constants;
using Teltano;

namespace IxlaBex
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Rewrites tableRows in place, then draws them as a three-column table. Column 1 is cut to
        /// its first space-separated token, and column 2 becomes that row's percentage of
        /// AREATOTAL.
        /// </summary>
        private void InserirTabelaAreas(List<List<string>> tableRows, double AREATOTAL)
        {
            // Unit for the middle header. It is taken from the second token of column 1, so the
            // last row that has one decides it. It stays empty when AREATOTAL is not positive.
            string unidade = "";
            for (int row = 0; row < tableRows.Count; row++)
            {
                // A positive total is required before dividing. Otherwise every percentage is
                // forced to "0.00" and column 1 is left unsplit.
                if (AREATOTAL > 0)
                {
                    // Column 1 is expected as "value unit", e.g. "12.50 ha" gives "12.50" for the
                    // cell and "ha" for the header.
                    string[] DOISVALORES = tableRows[row][1].Split(' ');
                    string UNIDADE = DOISVALORES[0];
                    tableRows[row][1] = UNIDADE;
                    if (DOISVALORES.Length > 1) unidade = DOISVALORES[1];

                    string AREA = tableRows[row][2];
                    double AREA_PARCIAL = System.Convert.ToDouble(AREA);
                    // Example: area 12.5 with total 50 gives (12.5 / 50) * 100 = 25, written as
                    // "25.00".
                    tableRows[row][2] = ((AREA_PARCIAL / AREATOTAL) * 100).ToString("0.00");
                }
                else
                {
                    tableRows[row][2] = "0.00";
                }
            }
            // Passing a null point makes generateTable ask the user where to place the table. The
            // three columns are 30 units wide, and the footer row reads TOTAL, the total and
            // 100.00. The empty colour list means no cell is filled, and true here is the addBlock
            // flag, so the table becomes an inserted block.
            generateTable(null, AGK_Translation_Loader.I18n.TXT("@NUMBERING_string1"), 90, 10, 3, new List<string>() { AGK_Translation_Loader.I18n.TXT("@NUMBERING_string2"), string.Format("{0} ({1})", AGK_Translation_Loader.I18n.TXT("@NUMBERING_string3"), unidade), "%" }, new List<double>() { 30, 30, 30 }, 30, 10, tableRows, 10, 3, new List<List<string>>() { new List<string>() { "TOTAL", AREATOTAL.ToString("0.00"), "100.00" } }, 10, 3, new List<double>() { 30, 30, 30 }, new List<Color>(), /*completeBorder*/ true, "GONUM");
            return;
        }

        /// <summary>
        /// Asks the user to select field outlines and places an "area_de_talhao" block insert at
        /// each closed polyline's label point. The insert carries a sequential number and the area
        /// converted to UNIDADE.
        /// </summary>
        private void numerar_talhoes(int NROINI, string UNIDADE, double AREATOTAL)
        {
            double multiplicador = 1;
            // Converts square units from the drawing: "ha" divides by 10000 and "ac" multiplies by
            // 0.000247105. Any other text, including "m", keeps a factor of 1, so the raw area is
            // shown with that text as its unit.
            switch (UNIDADE.ToLower().Trim())
            {
                case "m":
                    multiplicador = 1;
                    break;
                case "ha":
                    multiplicador = 1 / 10000.00;
                    break;
                case "ac":
                    multiplicador = 0.000247105;
                    break;
            }
            // The fields layer is created or fetched first, so it can be the only unlocked layer
            // during selection.
            vdLayer TALHOES = criaLayer(LAY_FIELDS, false, AGE.AGENGINE.RGB_FIELDS);
            try
            {
                // Locking every layer and then unlocking only the fields layer limits what the
                // user can pick to field outlines.
                for (int i = 0; i < doc.Layers.Count; i++) doc.Layers[i].Lock = true;
                TALHOES.Lock = false;

                doc.CommandAction.RegenAll();

                // Substring(1) drops the first character of the translated prompt before it is
                // shown.
                vdSelection sel = cmdSelection(I18n.TXT("@0025_$004").Substring(1), "USER");

                // All layers are unlocked again, including the ones that were locked before this
                // command, before any early return can happen.
                for (int i = 0; i < doc.Layers.Count; i++)
                    doc.Layers[i].Lock = false;
                doc.CommandAction.RegenAll();

                // A cancelled or empty selection ends the command without placing any labels.
                if (sel == null || sel.Count < 1) return;

                Cursor.Current = Cursors.WaitCursor;

                // The block is looked up by name and not created here, so it must already exist in
                // the document.
                vdBlock areaBlock = doc.Blocks.FindName("area_de_talhao");

                for (int i = 0; i < sel.Count; i++)
                {
                    // The exact runtime type name is compared, so only plain vdPolyline entities
                    // qualify and derived figure types are skipped.
                    if (sel[i].GetType().ToString() == "VectorDraw.Professional.vdFigures.vdPolyline")
                    {
                        vdPolyline poly = sel[i] as vdPolyline;
                        // Open polylines are ignored and do not get a label.
                        if (poly.Flag == VectorDraw.Professional.Constants.VdConstPlineFlag.ClosedPline)
                        {
                            List<Coordinate> allCoords = new List<Coordinate>();
                            for (int j = 0; j < poly.VertexList.Count; j++)
                                allCoords.Add(new Coordinate(((gPoint)poly.VertexList[j]).x, ((gPoint)poly.VertexList[j]).y));
                            // The first vertex is appended again to close the ring before
                            // AGE_LABEL_AREA computes the label point and area.
                            allCoords.Add(new Coordinate(((gPoint)poly.VertexList[0]).x, ((gPoint)poly.VertexList[0]).y));

                            (Coordinate labelAreaCoord, double area) = AGENGINE.AGE_LABEL_AREA(allCoords);

                            gPoint insertPointGP = new gPoint(labelAreaCoord.X, labelAreaCoord.Y);

                            // The insert is placed at the label point from AGE_LABEL_AREA, with
                            // rotation 0 and the remaining arguments set to 1.
                            vdInsert insert = new vdInsert(doc, areaBlock, insertPointGP, 0, 1, 1, 1);
                            insert.CreateDefaultAttributes();
                            insert.VisibleOnScreen();

                            // Numbers come from NROINI plus the selection index, not from a count
                            // of labelled outlines. For example, with NROINI 5 and a selection of
                            // closed, open, closed, the labels are 5 and 7.
                            bool nro = insert.SetAttribValue("NRO", (NROINI + i).ToString());
                            // Example: an area of 25000 with "ha" gives 25000 / 10000, shown as
                            // "2.50 ha".
                            bool areaBool = insert.SetAttribValue("AREA", ((area * multiplicador).ToString("0.00") + " " + UNIDADE));
                            // AREAREAL stores the converted value unrounded and without a unit.
                            bool areaReal = insert.SetAttribValue("AREAREAL", string.Format("{0}",(area * multiplicador)));

                            // Only the first two attributes are switched to visible. Any further
                            // attribute keeps the visibility it got from CreateDefaultAttributes.
                            insert.Attributes[0].InVisibleMode = false;
                            insert.Attributes[1].InVisibleMode = false;

                            insert.Update();
                            doc.ActiveLayOut.Entities.AddItem(insert);
                            // _NRO keeps the number of the last label placed, for use outside this
                            // method.
                            _NRO = (NROINI + i).ToString();
                        }
                    }
                }
                doc.CommandAction.RegenAll();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), AGK_Translation_Loader.I18n.TXT("@GOFARM_string69"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            return;
        }
        /// <summary>
        /// Has the user pick a closed polyline, collects parameters in the OPTIMIZATION dialog, and
        /// draws the returned guidelines on the guidelines layer.
        /// </summary>
        private void optimizeLinesStripButton_Click(object sender, EventArgs e)
        {
            if (!verifyLogin(true)) return;
            buttonHelpLink("GOLIN");
            commandInit("GOLIN", true, true, false, true, sender);
            try
            {
                vdLayer LAYER = criaLayer(LAY_GUIDELINES, false, GUIDELINES_COLOR);
                gPoint pick;
                vdFigure figura;
                bool check = false;
                vdPolyline poly = new vdPolyline();
                // Keeps asking until a closed vdPolyline is picked. Any other pick shows a warning
                // and prompts again.
                while (!check)
                {
                    doc.Prompt(I18n.TXT("@AGENGINE_039").Substring(1));
                    doc.ToolTipText = I18n.TXT("@AGENGINE_039").Substring(1);
                    StatusCode status = doc.ActionUtility.getUserEntity(out figura, out pick);
                    doc.Prompt(AGK_Translation_Loader.I18n.TXT("@GOFARM_string23"));
                    doc.ToolTipText = "";
                    // Cancelling or picking nothing returns at once. The finally block still runs
                    // commandEnd.
                    if (status == StatusCode.Canceled || pick == null) return;
                    if (figura != null && figura.GetType().ToString() == "VectorDraw.Professional.vdFigures.vdPolyline")
                    {
                        poly = figura as vdPolyline;
                        if (poly.Flag == VectorDraw.Professional.Constants.VdConstPlineFlag.ClosedPline)
                        {
                            check = true;
                            break;
                        }
                    }
                    MessageBox.Show(I18n.TXT("@GOFARM_string52"), I18n.TXT("@GOFARM_string68"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                Cursor.Current = Cursors.WaitCursor;

                AGE.AGENGINE.AGE_OPTIMIZE_LIMITS = new List<Coordinate>();

                for (int i = 0; i < poly.VertexList.Count; i++)
                {
                    List<Coordinate> allCoords = new List<Coordinate>();
                    for (int j = 0; j < poly.VertexList.Count; j++)
                        allCoords.Add(new Coordinate(((gPoint)poly.VertexList[j]).x, ((gPoint)poly.VertexList[j]).y));
                    // The boundary ring is the vertex list plus the first vertex again, and it is
                    // stored in AGE_OPTIMIZE_LIMITS for the dialog and AGE_OPTIMIZE_COVER to read.
                    if (poly.Flag == VdConstPlineFlag.ClosedPline) allCoords.Add(allCoords[0]);

                    AGE.AGENGINE.AGE_OPTIMIZE_LIMITS = allCoords;
                }
                AGE.OPTIMIZATION optimizationForm = new AGE.OPTIMIZATION();
                Cursor.Current = Cursors.Default;
                // The dialog reports back through AGENGINE._optimizationRet and
                // OPTIMIZATION.ITEMSEL, which are read right after it closes. A RETURN of 1 is the
                // only value that produces lines.
                optimizationForm.ShowDialog();
                int RETURN = AGE.AGENGINE._optimizationRet.RETURN;
                if (RETURN == 1)
                {
                    // The cover lines are computed from the stored boundary, the selected item and
                    // the ESP value from the dialog.
                    List<List<Coordinate>> linesList = AGE.AGENGINE.AGE_OPTIMIZE_COVER(AGE.AGENGINE.AGE_OPTIMIZE_LIMITS, OPTIMIZATION.ITEMSEL, AGE.AGENGINE._optimizationRet.ESP);
                    foreach (List<Coordinate> line in linesList)
                    {
                        // Only the first two coordinates of each returned line are used; they are
                        // subdivided with DV before the polyline is added.
                        List<Coordinate> verticesSubdivided = AGE.AGENGINE.AGE_SUBDIVIDE(line[0], line[1], AGE.AGENGINE._optimizationRet.DV);
                        addPolyline(verticesSubdivided, LAYER, 0);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), AGK_Translation_Loader.I18n.TXT("@GOFARM_string69"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally { commandEnd(72, true, true, true, true, sender); }
        }

        /// <summary>
        /// Logs out. If the session is really closed, verifyLogin(false) handles the logged-out
        /// state and commandEnd is not called. Otherwise the command ends normally, using
        /// lastButton.
        /// </summary>
        private void logoutStripButton_Click(object sender, EventArgs e)
        {
            commandInit("GOOUT", true, true, false, false, null);
            Teltano.LicenseSystem.Logout("GoFARM");
            if (!Teltano.LicenseSystem.IsLogged())
            {
                verifyLogin(false);
            }
            else commandEnd(lastButton, true, true, true, false, null);
        }

        /// <summary>
        /// Toggles the session: not logged in means CheckLogin; logged in means logout, which
        /// returns early through verifyLogin(false) once the logout succeeds.
        /// </summary>
        private void logInOutStripButton_Click(object sender, EventArgs e)
        {
            if (!verifyLogin(true)) return;
            buttonHelpLink("GOLOG");
            commandInit("GOLOG", true, true, false, false, null);
            if (!Teltano.LicenseSystem.IsLogged())
            {
                Teltano.LicenseSystem.CheckLogin();
            }
            else
            {
                Teltano.LicenseSystem.Logout("GoFarm");
                if (!Teltano.LicenseSystem.IsLogged())
                {
                    verifyLogin(false);
                    return;
                }
            }
            commandEnd(lastButton, true, true, true, false, null);
        }

        /// <summary>
        /// Asks for a point, shows its drawing, decimal and DMS coordinates in a table at a second
        /// picked point, and joins the point, a leader line, a marker and the table into one
        /// inserted block.
        /// </summary>
        private void ptStripButton_Click(object sender, EventArgs e)
        {
            if (!verifyLogin(true)) return;
            buttonHelpLink("GOPTO");
            commandInit("GOPTO", true, true, false, true, sender);
            try
            {
                // The tooltip handler is attached only while a point is being picked and detached
                // right after, before any cancel check returns.
                activeVdControl.ChangeCoord += VdProControl1_ChangeTooltip;
                tooltipString = I18n.TXT("@AGENGINE_041").Substring(1);
                activeVdControl.FrameControl.CommandLine.History.AppendText("\r\n  " + I18n.TXT("@AGENGINE_041"));

                gPoint clickedPtDisplay;
                StatusCode status0 = doc.ActionUtility.getUserPoint(out clickedPtDisplay);
                doc.Prompt(I18n.TXT("@GOFARM_string23"));
                doc.ToolTipText = "";
                activeVdControl.ChangeCoord -= VdProControl1_ChangeTooltip;
                // Cancelling returns before anything is drawn, and finally still ends the command.
                if (status0 == StatusCode.Canceled || clickedPtDisplay == null) return;
                // The picked point is converted to geographic coordinates using the EPSG code held
                // in COORDINATES.AE_EPSG_CODE, which must parse as an integer.
                List<Coordinate> point = AGE.AGENGINE.AGE_GET_LL(new List<Coordinate>() { new Coordinate(clickedPtDisplay.x, clickedPtDisplay.y) }, Convert.ToInt32(COORDINATES.AE_EPSG_CODE));

                string info = I18n.TXT("@AGENGINE_042") + "\n\n" + clickedPtDisplay.x.ToString("0.00") + " , " + clickedPtDisplay.y.ToString("0.00")
                    + " \n\n" + point[0].X.ToString("0.0000000") + " , " + point[0].Y.ToString("0.0000000")
                    + " \n\n" + AGENGINE.AGE_DECIMAL_DMS(point[0].Y) + " , " + AGENGINE.AGE_DECIMAL_DMS(point[0].X);


                vdLayer LAYER = criaLayer(LAY_TEMP, false, RGB_TEMP);
                vdPolyline pointShape = new vdPolyline(doc);
                // The marker is a closed two-vertex polyline one unit either side of the point,
                // e.g. a click at (100, 50) gives (101, 50) and (99, 50).
                double FACTOR = 1;
                gPoint pt0 = new gPoint(clickedPtDisplay.x + FACTOR, clickedPtDisplay.y);
                gPoint pt1 = new gPoint(clickedPtDisplay.x - FACTOR, clickedPtDisplay.y);
                pointShape.AppendVertex(new Vertex(clickedPtDisplay.x + FACTOR, clickedPtDisplay.y, 0, 1));
                pointShape.AppendVertex(new Vertex(clickedPtDisplay.x - FACTOR, clickedPtDisplay.y, 0, 1));
                pointShape.PenColor.SystemColor = Color.Orange;
                pointShape.Layer = LAYER;
                pointShape.Flag = VectorDraw.Professional.Constants.VdConstPlineFlag.ClosedPline;
                pointShape.PenWidth = 2;

                activeVdControl.ChangeCoord += VdProControl1_ChangeTooltip;
                tooltipString = I18n.TXT("@GOFARM_string12").Substring(1);
                activeVdControl.FrameControl.CommandLine.History.AppendText("\r\n  " + I18n.TXT("@GOFARM_string12"));
                gPoint ptLblDisplay;
                // The second pick sets where the table's top-left corner goes. Cancelling here
                // leaves nothing drawn.
                StatusCode status1 = doc.ActionUtility.getUserPoint(out ptLblDisplay);
                doc.Prompt(I18n.TXT("@GOFARM_string23"));
                doc.ToolTipText = "";
                activeVdControl.ChangeCoord -= VdProControl1_ChangeTooltip;
                if (status1 == StatusCode.Canceled || ptLblDisplay == null) return; 

                // The straight line from the picked point to the table corner acts as a leader.
                gPoints gpolies = new gPoints(new gPoint[] { clickedPtDisplay, ptLblDisplay});
                vdPolyline lPoints = new vdPolyline(doc, gpolies);

                List<List<string>> lstEntities = new List<List<string>>();
                lstEntities.Add(new List<string>() { clickedPtDisplay.x.ToString("0.00") + " , " + clickedPtDisplay.y.ToString("0.00") });
                lstEntities.Add(new List<string>() { point[0].X.ToString("0.0000000") + " , " + point[0].Y.ToString("0.0000000") });
                // The DMS row lists the Y value first and then X, the reverse of the decimal row
                // above it.
                lstEntities.Add(new List<string>() { AGENGINE.AGE_DECIMAL_DMS(point[0].Y) + " , " + AGENGINE.AGE_DECIMAL_DMS(point[0].X) });

                // The header list is empty, so the three data rows sit directly under the title.
                // addBlock is false, so the entities come back unblocked and can be merged with
                // the leader and marker.
                vdSelection block = generateTable(ptLblDisplay, I18n.TXT("@AGENGINE_042"), 70, 10, 3, new List<string>(), new List<double>() { 70 },
                            70, 10, lstEntities, 10, 3, new List<List<string>> { }, 0, 0, new List<double>() { 70 }, new List<Color>() { Color.Empty, Color.Empty, Color.Empty },
                            false, commandName: "GOPTO");

                // Adding the leader and marker to the returned selection puts them in the same
                // block as the table.
                block.Add(lPoints);
                block.Add(pointShape);

                string BLOCKNAME = string.Format("tabela_{0}", Guid.NewGuid());
                vdBlock BLOCK = new vdBlock(this.doc, BLOCKNAME);
                BLOCK.Entities.AddItems(block.ToArray());

                // The block's base point is the picked point, not the table corner, so the insert
                // lands where the user clicked.
                bool success0 = activeVdControl.CommandAction.CmdMakeBlock(BLOCKNAME, clickedPtDisplay, block);
                bool success1 = activeVdControl.CommandAction.CmdInsert(BLOCKNAME, clickedPtDisplay, 1, 1, 0);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), AGK_Translation_Loader.I18n.TXT("@GOFARM_string69"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally { commandEnd(73, true, true, true, true, sender); }

        }

        /// <summary>
        /// Builds the table from closed rectangles and centred multiline text. The title is at
        /// clickedPoint and the header, data rows and footer follow downward, since y decreases.
        /// Example with the area table at (0,0): title from y 0 to -10, header from -10 to -20 in
        /// columns at x 0, 30 and 60, and two data rows down to -40. The footer spans -40 to -50,
        /// with dividers at x 30 and 60.
        /// </summary>
        private vdSelection generateTable(gPoint clickedPoint, string title, double titleRowWidth, double titleRowHeigth, double titleTextHeight,
                                    List<string> columnsHeadersList, List<double> columnsWidthList,
                                    double colunsWidth, double columnsHeadersHeigth,
                                    List<List<string>> rowsTextList, double rowsHeigth, double rowsTextHeigth,
                                    List<List<string>> footerColumnsText, double footerHeigth, double footerTextHeigth, List<double> footerColumnWidth, List<Color> colors,
                                    bool addBlock, string commandName)
        {
            // A null point is asked from the user. Cancelling returns null before any entity or
            // wait cursor is created.
            if (clickedPoint == null)
            {
                doc.Prompt(I18n.TXT("@GOFARM_string12").Substring(1));
                doc.ToolTipText = I18n.TXT("@GOFARM_string12").Substring(1);
                StatusCode status0 = doc.ActionUtility.getUserPoint(out clickedPoint);
                doc.Prompt(AGK_Translation_Loader.I18n.TXT("@GOFARM_string23"));
                doc.ToolTipText = "";
                if (status0 == StatusCode.Canceled || clickedPoint == null) return null;
            }
            Cursor.Current = Cursors.WaitCursor;

            vdSelection RESULT = new vdSelection();
            gPoints polyPts = new gPoints();
            // The title cell spans titleRowWidth to the right and titleRowHeigth downward from the
            // point.
            polyPts.Add(clickedPoint.x, clickedPoint.y, 0);
            polyPts.Add(clickedPoint.x + titleRowWidth, clickedPoint.y, 0);
            polyPts.Add(clickedPoint.x + titleRowWidth, clickedPoint.y - titleRowHeigth, 0);
            polyPts.Add(clickedPoint.x, clickedPoint.y - titleRowHeigth, 0);
            vdPolyline secondRow = new vdPolyline(doc, polyPts);
            secondRow.Flag = VdConstPlineFlag.ClosedPline;
            RESULT.Add(secondRow);

            // The title is centred in its cell, and newlines and tabs are removed because they
            // would break the single-line layout.
            gPoint Midpt = new gPoint((clickedPoint.x + clickedPoint.x + titleRowWidth) / 2, (clickedPoint.y + clickedPoint.y - titleRowHeigth) / 2);
            String stringWithoutNewlines = title.Replace("\n", "").Replace("\t", "");
            vdMText textSecondObject = new vdMText(doc, stringWithoutNewlines, Midpt, titleTextHeight);
            textSecondObject.VerJustify = VdConstVerJust.VerSetMiddle;
            textSecondObject.HorJustify = VdConstHorJust.HorSetCenter;
            RESULT.Add(textSecondObject);

            // With no header columns, the header height is set to the row height. No header row is
            // drawn in that case.
            if (columnsHeadersList.Count == 0) columnsHeadersHeigth = rowsHeigth;

            int rowCount = columnsHeadersList.Count > 0 ? rowsTextList.Count + 1 : rowsTextList.Count;
            int columnCount = 0;
            foreach (List<string> row in rowsTextList)
            {
                if (row.Count > columnCount)
                {
                    columnCount = row.Count;
                }
            }
            if (columnsHeadersList.Count > columnCount) columnCount = columnsHeadersList.Count;

            double xStart = clickedPoint.x;
            double yStart = clickedPoint.y - titleRowHeigth;
            // Header cells take their widths from columnsWidthList by index, and their text uses
            // titleTextHeight, not rowsTextHeigth.
            if (columnsHeadersList.Count > 0)
            {
                for (var col = 0; col < columnsHeadersList.Count; col++)
                {
                    gPoints firstPolys = new gPoints();
                    firstPolys.Add(xStart, yStart, 0);
                    firstPolys.Add(xStart + columnsWidthList[col], yStart, 0);
                    firstPolys.Add(xStart + columnsWidthList[col], yStart - columnsHeadersHeigth, 0);
                    firstPolys.Add(xStart, yStart - columnsHeadersHeigth, 0);
                    firstPolys.Add(xStart, yStart, 0);

                    vdPolyline poly = new vdPolyline(doc, firstPolys);
                    secondRow.Flag = VdConstPlineFlag.ClosedPline;
                    RESULT.Add(poly);

                    double headerMidX = (xStart + xStart + columnsWidthList[col]) / 2;
                    gPoint headerMidpt = new gPoint(headerMidX, (yStart - columnsHeadersHeigth/2));
                    string stringWithoutNewLines = (columnsHeadersList[col]).Replace("\n", "").Replace("\t", "");
                    vdMText text = new vdMText(doc, stringWithoutNewLines, headerMidpt, titleTextHeight);
                    text.VerJustify = VdConstVerJust.VerSetMiddle;
                    text.HorJustify = VdConstHorJust.HorSetCenter;
                    RESULT.Add(text);
        
                    xStart += columnsWidthList[col];
                }
                yStart -= columnsHeadersHeigth;
            }

            // Each row starts again at the left edge. Cell widths come from columnsWidthList, so
            // it needs an entry for every column of the widest row.
            for (int row = 0; row < rowsTextList.Count; row++)
            {
                xStart = clickedPoint.x;
                for (var col = 0; col < rowsTextList[row].Count; col++)
                {
                    gPoints polys = new gPoints();
                    polys.Add(xStart, yStart, 0);
                    polys.Add(xStart + columnsWidthList[col], yStart, 0);
                    polys.Add(xStart + columnsWidthList[col], yStart - rowsHeigth, 0);
                    polys.Add(xStart, yStart - rowsHeigth, 0);
                    polys.Add(xStart, yStart, 0);

                    vdPolyline poly = new vdPolyline(doc, polys);
                    poly.Flag = VdConstPlineFlag.ClosedPline;
                    RESULT.Add(poly);

                    gPoint Midpt2 = new gPoint((xStart + xStart + columnsWidthList[col]) / 2, yStart - rowsHeigth/2);
                    String stringWithoutNewLines = (rowsTextList[row][col]).Replace("\n", "").Replace("\t", "");

                    vdMText textSecondObject1 = new vdMText(doc, stringWithoutNewLines, Midpt2, rowsTextHeigth);
                    textSecondObject1.VerJustify = VdConstVerJust.VerSetMiddle;
                    textSecondObject1.HorJustify = VdConstHorJust.HorSetCenter;

                    // Only the first cell of a row is filled, with colors[row] as a solid hatch. A
                    // non-empty colour list therefore needs an entry for each data row.
                    if (colors != null && colors.Count != 0 && colors[row] != Color.Empty && col == 0 && colors[row] != Color.Empty) //Somente na primeira coluna
                    {
                        vdHatchProperties hatchProperties = new vdHatchProperties(VdConstFill.SolidFill);
                        hatchProperties.FillColor.SystemColor = colors[row];
                        poly.HatchProperties = hatchProperties;
                    }

                    RESULT.Add(textSecondObject1);

                    xStart += columnsWidthList[col];
                }
                yStart -= rowsHeigth;
            }

            xStart = clickedPoint.x;

            // Each footer row gets an outer frame of title width and title height. Its columns
            // come from footerColumnWidth.
            if (footerColumnsText.Count > 0)
            {
                for (int row = 0; row < footerColumnsText.Count; row++)
                {
                    gPoints polys1 = new gPoints();

                    polys1.Add(xStart, yStart, 0);
                    polys1.Add(xStart + titleRowWidth, yStart, 0);
                    polys1.Add(xStart + titleRowWidth, yStart - titleRowHeigth, 0);
                    polys1.Add(xStart, yStart - titleRowHeigth, 0);
                    polys1.Add(xStart, yStart, 0);

                    vdPolyline lastCell = new vdPolyline(doc, polys1);
                    lastCell.Flag = VdConstPlineFlag.ClosedPline;
                    RESULT.Add(lastCell);

                    double auxxStart = xStart;
                    for (var col = 0; col < footerColumnsText[row].Count; col++)
                    {
                        if (col < footerColumnsText[row].Count - 1)
                        {
                            gPoints footerPoly = new gPoints();
                            // A vertical divider is drawn after every footer column except the
                            // last, spanning footerHeigth.
                            footerPoly.Add(auxxStart + footerColumnWidth[col], yStart, 0);
                            footerPoly.Add(auxxStart + footerColumnWidth[col], yStart - footerHeigth, 0);
                            vdPolyline line2 = new vdPolyline(doc, footerPoly);
                            line2.Flag = VdConstPlineFlag.OpenPline;
                            RESULT.Add(line2);
                        }
                        gPoint Midpt2 = new gPoint((auxxStart + auxxStart + footerColumnWidth[col]) / 2, yStart - footerHeigth/2);
                        String stringWithoutNewLines = (footerColumnsText[row][col]).Replace("\n", "").Replace("\t", "");

                        vdMText textSecondObject1 = new vdMText(doc, stringWithoutNewLines, Midpt2, footerTextHeigth);
                        textSecondObject1.VerJustify = VdConstVerJust.VerSetMiddle;
                        textSecondObject1.HorJustify = VdConstHorJust.HorSetCenter;
                        RESULT.Add(textSecondObject1);

                        auxxStart += footerColumnWidth[col];
                    }
                    // The next footer row moves down by the title height, the same height as its
                    // frame.
                    yStart -= titleRowHeigth;
                }
            }

            // Only when addBlock is true are the entities turned into a block and inserted.
            // Otherwise the caller gets loose entities to combine or place itself.
            if (addBlock)
            {
                // A new GUID in the name keeps every table block unique, even when the same
                // command runs many times.
                string BLOCKNAME = string.Format("tabela_{0}_{1}", commandName, Guid.NewGuid());
                vdBlock BLOCK = new vdBlock(this.doc, BLOCKNAME);
                BLOCK.Entities.AddItems(RESULT.ToArray());

                // The block's base and insertion point are both clickedPoint, so the inserted
                // table stays where it was laid out.
                bool success0 = activeVdControl.CommandAction.CmdMakeBlock(BLOCKNAME, clickedPoint, RESULT);
                bool success1 = activeVdControl.CommandAction.CmdInsert(BLOCKNAME, clickedPoint, 1, 1, 0);
            }
            Cursor.Current = Cursors.Default;
            return RESULT;
        }

    }
}
