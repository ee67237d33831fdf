/*
 * Adds six drawing commands to the main form: a labelled coordinate grid over a picked rectangle,
 * grids inside selected polylines, concentric circles around a picked point, buffers around points
 * and polylines, length labels on polylines, and area labels for regions bounded by field outlines
 * and midlines. Each handler runs in the same order: the verifyLogin gate, a help link and
 * commandInit, a settings dialog or prompt whose values are read back from a static result object
 * on AGENGINE, user picks or selections, conversion of VectorDraw vertices into NetTopologySuite
 * Coordinate lists, an AGENGINE computation, and new entities added to the document. Exceptions
 * are shown in a message box, and commandEnd runs in finally on every path, including early
 * returns.
 */
using AGE;
using AGInterfaces;
using AGK_Translation_Loader;
using NetTopologySuite.Geometries;
using NetTopologySuite.Operation.Polygonize;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using vdControls;
using VectorDraw.Actions;
using VectorDraw.Geometry;
using VectorDraw.Professional.Actions;
using VectorDraw.Professional.Constants;
using VectorDraw.Professional.Dialogs;
using VectorDraw.Professional.vdCollections;
using VectorDraw.Professional.vdFigures;
using VectorDraw.Professional.vdObjects;
using VectorDraw.Professional.vdPrimaries;
using VectorDraw.Render;

namespace IxlaBex
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Draws a coordinate grid over a rectangle the user drags. The spacing and text height
        /// come from the MAPGRID dialog. Each grid line returned by the engine becomes a polyline
        /// with a text label beside its first vertex.
        /// </summary>
        private void gridStripButton_Click(object sender, EventArgs e) //----------------------------- GRID MAPA
        {
            // A failed login check returns before commandInit, so commandEnd in finally is never
            // reached for this case.
            if (!verifyLogin(true)) { return; };
            buttonHelpLink("GOGRI");
            commandInit("GOGRI", true, true, false, true, sender);
            try
            {
                MAPGRID MAPGRID = new MAPGRID();
                MAPGRID.ShowDialog();
                // The dialog reports its outcome through AGENGINE._mapgridRet rather than through
                // ShowDialog's result; only RETURN == 1 continues, and any other value skips
                // straight to the regen.
                int RETURN = AGENGINE._mapgridRet.RETURN;

                if (RETURN == 1)
                {
                    Cursor.Current = Cursors.WaitCursor;

                    // GRID DE COORDENADAS
                    double DX = AGENGINE._mapgridRet.DX;
                    // DX and DY are passed to the engine as the grid steps along each axis.
                    double DY = AGENGINE._mapgridRet.DY;
                    // HT is used both as the text height and as the offset that moves each label
                    // off its line.
                    double HT = AGENGINE._mapgridRet.HT;

                    // SELECIONANDO DOIS PONTOS DA JANELA
                    doc.Prompt(I18n.TXT("@MAPGRID_string1").Substring(1));
                    doc.ToolTipText = I18n.TXT("@MAPGRID_string1").Substring(1);
                    gPoint gPoint;
                    VectorDraw.Actions.StatusCode rc = doc.ActionUtility.getUserPoint(out gPoint);
                    doc.Prompt(I18n.TXT("@GOFARM_string23"));
                    doc.ToolTipText = "";
                    // A cancelled pick returns inside try, which skips the cursor reset and
                    // RegenAll but still runs commandEnd in finally.
                    if (rc == VectorDraw.Actions.StatusCode.Cancel || gPoint == null) return;

                    doc.Prompt(I18n.TXT("@MAPGRID_string2").Substring(1));
                    doc.ToolTipText = I18n.TXT("@MAPGRID_string2").Substring(1);
                    Box box;
                    // The rectangle is rubber-banded in view coordinates, starting from the first
                    // picked point.
                    VectorDraw.Actions.StatusCode rc_box = doc.ActionUtility.getUserRectViewCS(gPoint, out box);
                    doc.Prompt(I18n.TXT("@GOFARM_string23"));
                    doc.ToolTipText = "";
                    if (rc_box == VectorDraw.Actions.StatusCode.Cancel || box == null) return;

                    // The box's lower-right and upper-left corners are the two opposite corners
                    // handed to the engine.
                    gPoint gPoint1 = box.LowerRight;
                    gPoint gPoint2 = box.UpperLeft;

                    // A zero-width or zero-height rectangle, such as a click with no drag, cannot
                    // hold a grid, so the command ends here.
                    if (gPoint1.x == gPoint2.x || gPoint1.y == gPoint2.y) return;

                    // VA (vertical area) - HA (horizontal area)
                    List<List<Coordinate>> VAs = new List<List<Coordinate>>();
                    List<List<Coordinate>> HAs = new List<List<Coordinate>>();

                    // VT (vertical texts) - HT (horizontal texts)
                    List<List<string>> VTs = new List<List<string>>();
                    List<List<string>> HTs = new List<List<string>>();

                    (List<List<Coordinate>> VAs, List<List<Coordinate>> HAs, List<List<string>> VTs, List<List<string>> HTs) AGResult = AGENGINE.AGE_GRID_COORDS(new Coordinate(gPoint1.x, gPoint1.y), new Coordinate(gPoint2.x, gPoint2.y), DX, DY, 2, 7);
                    VAs = AGResult.VAs;
                    HAs = AGResult.HAs;
                    VTs = AGResult.VTs;
                    HTs = AGResult.HTs;

                    // TEXTOS VERTICAIS
                    for (int i = 0; i < VAs.Count; i++)
                    {
                        // Grid lines always go on layer "0" with flag 0, whatever layer is
                        // current.
                        addPolyline(VAs[i], doc.Layers.FindName("0"), 0);
                        // Only the first string of VTs[i] is used. The label is anchored HT below
                        // the line's first vertex; with HT = 5 and a vertex at (100, 200), the
                        // anchor is (100, 195).
                        vdMText vdMText = new vdMText(doc, VTs[i][0], new gPoint(VAs[i][0].X, VAs[i][0].Y - HT, 0), HT);
                        // A rotation of PI/2 makes the vertical labels read upwards along their
                        // lines.
                        vdMText.Rotation = Math.PI / 2;
                        vdMText.HorJustify = VdConstHorJust.VdTextHorLeft;
                        vdMText.VerJustify = VdConstVerJust.VdTextVerTop;
                        doc.ActiveLayOut.Entities.AddItem(vdMText);
                    }

                    // TEXTOS HORIZONTAIS
                    for (int i = 0; i < HAs.Count; i++)
                    {
                        addPolyline(HAs[i], doc.Layers.FindName("0"), 0);
                        // Horizontal labels sit HT to the left of the line's first vertex and are
                        // not rotated.
                        vdMText vdMText = new vdMText(doc, HTs[i][0], new gPoint(HAs[i][0].X - HT, HAs[i][0].Y, 0), HT);
                        vdMText.Rotation = 0;
                        vdMText.HorJustify = VdConstHorJust.VdTextHorLeft;
                        vdMText.VerJustify = VdConstVerJust.VdTextVerTop;
                        doc.ActiveLayOut.Entities.AddItem(vdMText);
                    }
                }

                Cursor.Current = Cursors.Default;
                // RegenAll rebuilds the display so the newly added entities appear.
                doc.CommandAction.RegenAll();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), I18n.TXT("@GOFARM_string69"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                // Each command passes its own number to commandEnd; the four flags match the ones
                // passed to commandInit.
                commandEnd(80, true, true, true, true, sender);
            }
        }

        /// <summary>
        /// Builds a grid inside each selected polyline using spacing D. Depending on the dialog's
        /// OQDES value, it draws the grid cells, their centroids as points, or both.
        /// </summary>
        private void intGridStripButton_Click(object sender, EventArgs e) //-------------------------- GRID INTERNO
        {
            if (!verifyLogin(true)) { return; };
            buttonHelpLink("GOGRD");
            commandInit("GOGRD", true, true, false, true, sender);
            try
            {
                GRID GRID = new GRID();
                GRID.ShowDialog();
                int RETURN = AGENGINE._gridRet.RETURN;
                if (RETURN == 1)
                {
                    // CUT is passed unchanged to AGE_POLYGON_GRID along with the spacing.
                    bool CUT = AGENGINE._gridRet.CUT;
                    // Selection happens after the dialog, so cancelling the dialog never prompts
                    // for entities. An empty selection ends the command.
                    vdSelection ent_selset = cmdSelection(I18n.TXT("@GRID_string1").Substring(1), "USER");
                    if (ent_selset == null || ent_selset.Count == 0) { return; }

                    Cursor.Current = Cursors.WaitCursor;

                    double D = AGENGINE._gridRet.D;

                    List<List<Coordinate>> Polygons = new List<List<Coordinate>>();
                    // The output layer defaults to "0". It switches to the layer of the first
                    // selected entity only if that entity is a polyline.
                    vdLayer lay1 = doc.Layers.FindName("0");
                    for (int i = 0; i < ent_selset.Count; i++)
                    {
                        // Entities are matched by their full runtime type name. Anything that is
                        // not a polyline is skipped silently.
                        if (ent_selset[i].GetType().ToString() == "VectorDraw.Professional.vdFigures.vdPolyline")
                        {
                            vdPolyline ent_TEMPv1 = (vdPolyline)ent_selset[i];
                            if (i == 0) lay1 = ((vdFigure)ent_TEMPv1).Layer;
                            List<Coordinate> d1 = new List<Coordinate>();
                            for (int n = 0; n < ent_TEMPv1.VertexList.Count; n++)
                            {
                                d1.Add(new Coordinate(((gPoint)ent_TEMPv1.VertexList[n]).x, ((gPoint)ent_TEMPv1.VertexList[n]).y));
                            }
                            if (ent_TEMPv1.Flag == VdConstPlineFlag.Closed)
                            {
                                // For a closed polyline, the first vertex is appended again so the
                                // ring ends where it starts. Four vertices give five coordinates.
                                d1.Add(d1[0]);

                            }
                            // A lone open vertex is dropped, but a closed one-vertex polyline
                            // reaches two coordinates and is kept.
                            if (d1.Count > 1)
                            {
                                Polygons.Add(d1);
                            }
                        }
                    }

                    string TIPO1 = AGENGINE._gridRet.OQDES;

                    foreach (List<Coordinate> poly in Polygons)
                    {
                        // Each polygon is processed separately, and each returned coordinate list
                        // is drawn or reduced to a point on its own.
                        List<List<Coordinate>> CROSSES = AGENGINE.AGE_POLYGON_GRID(poly, D, CUT);
                        foreach (List<Coordinate> d in CROSSES)
                        {
                            // OQDES "0" draws cell outlines only, "1" draws centroid points only,
                            // and "2" draws both. Any other value adds nothing.
                            if (TIPO1 == "0" || TIPO1 == "2") addPolyline(d, lay1, 1);
                            if (TIPO1 == "1" || TIPO1 == "2")
                            {
                                Coordinate centroid = AGENGINE.AGE_CENTROID(d);
                                // Points are passed as an x, y, z list with z fixed at 0.
                                addPoint(new List<double>() { centroid.X, centroid.Y, 0 }, lay1);
                            }
                        }
                    }
                }

                Cursor.Current = Cursors.Default;
                doc.CommandAction.RegenAll();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), I18n.TXT("@GOFARM_string69"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                commandEnd(81, true, true, true, true, sender);
            }
        }

        /// <summary>
        /// Draws concentric circles around one picked point, one for each number in the
        /// comma-separated text from the PIVOT dialog.
        /// </summary>
        private void rodadosStripButton_Click(object sender, EventArgs e) //--------------------------- RODADOS
        {
            if (!verifyLogin(true)) { return; };
            buttonHelpLink("GORDD");
            commandInit("GORDD", true, true, false, true, sender);
            try
            {
                PIVOT PIVOT = new PIVOT();
                PIVOT.ShowDialog();
                int RETURN = AGENGINE._pivotRet.RETURN;
                if (RETURN == 1)
                {
                    doc.Prompt(I18n.TXT("@GORDD_string1"));
                    doc.ToolTipText = I18n.TXT("@GORDD_string1");
                    gPoint gPoint;
                    VectorDraw.Actions.StatusCode rc = doc.ActionUtility.getUserPoint(out gPoint);
                    doc.Prompt(I18n.TXT("@GOFARM_string23"));
                    doc.ToolTipText = "";
                    // Nothing is drawn if the centre pick is cancelled.
                    if (rc == VectorDraw.Actions.StatusCode.Cancel || gPoint == null)
                        return;

                    Cursor.Current = Cursors.WaitCursor;

                    string RODADOS = AGENGINE._pivotRet.RODADOS;
                    // Entries that do not parse as numbers are skipped. "12.5,20,abc" yields 12.5
                    // and 20. double.TryParse uses the current culture, so the decimal separator
                    // depends on the system settings.
                    string[] values = RODADOS.Split(',');
                    List<double> DMs = new List<double>();
                    vdLayer lay1 = doc.Layers.FindName("0");
                    foreach (var value in values)
                    {
                        bool success = double.TryParse(value, out double number);
                        if (success)
                        {
                            DMs.Add(number);
                        }
                    }
                    foreach (var DM in DMs)
                    {
                        // Each value is passed to AGE_CIRCLE as DM together with the constant 5.
                        // The returned coordinate list is drawn as a polyline on layer "0".
                        List<Coordinate> CIRC = AGENGINE.AGE_CIRCLE(new Coordinate(gPoint.x, gPoint.y), DM, 5);
                        // A result with one coordinate or none cannot form a line and is not
                        // drawn.
                        if (CIRC.Count > 1) addPolyline(CIRC, lay1, 1);
                    }
                }

                Cursor.Current = Cursors.Default;
                doc.CommandAction.RegenAll();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), I18n.TXT("@GOFARM_string69"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                commandEnd(82, true, true, true, true, sender);
            }
        }

        /// <summary>
        /// Buffers the selected points and polylines by the distance from the BUFFER dialog. Unir
        /// is passed along with the geometries, and every ring the engine returns is drawn on layer
        /// "0".
        /// </summary>
        private void bufferStripButton_Click(object sender, EventArgs e) //--------------------------- BUFFER
        {
            if (!verifyLogin(true)) { return; };
            buttonHelpLink("GOBUF");
            commandInit("GOBUF", true, true, false, true, sender);
            try
            {
                BUFFER BUFFER = new BUFFER();
                BUFFER.ShowDialog();
                int RETURN = AGENGINE._bufferRet.RETURN;
                if (RETURN == 1)
                {
                    double MedBuffer = AGENGINE._bufferRet.MedBuffer;
                    bool Unir = AGENGINE._bufferRet.Unir;
                    // The distance and flag are read before selection, so they stay fixed for the
                    // whole command.
                    vdSelection ent_selset = cmdSelection(I18n.TXT("@BUFFER_string1").Substring(1), "USER");
                    if (ent_selset == null || ent_selset.Count == 0) { return; }

                    Cursor.Current = Cursors.WaitCursor;

                    List<List<Coordinate>> Geoms = new List<List<Coordinate>>();
                    for (int i = 0; i < ent_selset.Count; i++)
                    {
                        if (ent_selset[i].GetType().ToString() == "VectorDraw.Professional.vdFigures.vdPoint")
                        {
                            List<Coordinate> d1 = new List<Coordinate>();
                            vdPoint ent_TEMPv1 = (vdPoint)ent_selset[i];

                            // A point becomes a one-coordinate list, so Geoms can mix points, open
                            // lines and closed rings.
                            d1.Add(new Coordinate(ent_TEMPv1.InsertionPoint.x, ent_TEMPv1.InsertionPoint.y));
                            Geoms.Add(d1);
                        }
                        else if (ent_selset[i].GetType().ToString() == "VectorDraw.Professional.vdFigures.vdPolyline")
                        {
                            List<Coordinate> d1 = new List<Coordinate>();
                            vdPolyline ent_TEMPv1 = (vdPolyline)ent_selset[i];

                            for (int n = 0; n < ent_TEMPv1.VertexList.Count; n++)
                            {
                                d1.Add(new Coordinate(((gPoint)ent_TEMPv1.VertexList[n]).x, ((gPoint)ent_TEMPv1.VertexList[n]).y));
                            }
                            if (ent_TEMPv1.Flag == VdConstPlineFlag.Closed)
                            {
                                // A closed polyline is turned into a closed ring by repeating its
                                // first vertex at the end.
                                d1.Add(d1[0]);
                            }

                            // Unlike the other commands, polylines are added with no minimum
                            // vertex count.
                            Geoms.Add(d1);
                        }
                    }

                    vdLayer lay1 = doc.Layers.FindName("0");

                    // A selection with no points and no polylines skips the engine call, and
                    // nothing is drawn.
                    if (Geoms.Count > 0)
                    {
                        // All geometries go to the engine in a single call.
                        List<List<Coordinate>> BUFFERs = AGENGINE.AGE_BUFFER(Geoms, MedBuffer, Unir);
                        foreach (List<Coordinate> TESTEa in BUFFERs)
                        {
                            addPolyline(TESTEa, lay1, 1);
                        }
                    }
                }

                Cursor.Current = Cursors.Default;
                doc.CommandAction.RegenAll();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), I18n.TXT("@GOFARM_string69"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                commandEnd(83, true, true, true, true, sender);
            }
        }

        /// <summary>
        /// Labels the length of selected polylines with text of a height the user enters. The loop
        /// repeats until the user makes an empty selection.
        /// </summary>
        private void labelStripButton_Click(object sender, EventArgs e) //---------------------------- TEXT LENGTH
        {
            if (!verifyLogin(true)) { return; };
            buttonHelpLink("GOLLB");
            commandInit("GOLLB", true, true, false, true, sender);
            try
            {
                // AGE_PROMPT returns the entered height as text. An empty string means no value
                // was given, and the command ends without selecting anything.
                string CDM1 = AGENGINE.AGE_PROMPT("N", I18n.TXT("@GOLLB_string1"), I18n.TXT("@GOLLB_string2"), 2, 0.1, 100, 0.6, false);
                if (CDM1 != "")
                {
                    // Each pass handles one selection and one reference point. The loop only ends
                    // through the return on an empty selection or through an exception.
                    while (true)
                    {
                        vdSelection ent_selset = cmdSelection(I18n.TXT("@GOLLB_string3").Substring(1), "USER");
                        if (ent_selset == null || ent_selset.Count == 0) { return; }

                        // The height text is converted again on each pass. A value that cannot be
                        // converted throws and is reported by the catch block.
                        double MedText = Convert.ToDouble(CDM1);

                        doc.Prompt(I18n.TXT("@GOLLB_string4"));
                        doc.ToolTipText = I18n.TXT("@GOLLB_string4");
                        gPoint gPoint;
                        // The reference point is optional. Cancelling it leaves PontoReferencia
                        // null, and that null is passed to the engine.
                        var rc = doc.ActionUtility.getUserPoint(out gPoint);
                        doc.Prompt(I18n.TXT("@GOFARM_string23"));
                        doc.ToolTipText = "";

                        Cursor.Current = Cursors.WaitCursor;

                        Coordinate PontoReferencia = null;
                        if (rc != VectorDraw.Actions.StatusCode.Cancel && gPoint != null) PontoReferencia = new Coordinate(gPoint.x, gPoint.y);

                        for (int i = 0; i < ent_selset.Count; i++)
                        {
                            if (ent_selset[i].GetType().ToString() == "VectorDraw.Professional.vdFigures.vdPolyline")
                            {
                                List<Coordinate> Linha = new List<Coordinate>();
                                vdPolyline ent_TEMPv1 = (vdPolyline)ent_selset[i];
                                // Each label goes on the same layer as its polyline, not on layer
                                // "0".
                                vdLayer lay1 = ent_TEMPv1.Layer;

                                // Closed polylines are read without repeating the first vertex, so
                                // the length is based on the open vertex sequence.
                                for (int n = 0; n < ent_TEMPv1.VertexList.Count; n++)
                                {
                                    Linha.Add(new Coordinate(((gPoint)ent_TEMPv1.VertexList[n]).x, ((gPoint)ent_TEMPv1.VertexList[n]).y));
                                }

                                if (Linha.Count > 1)
                                {
                                    (Coordinate PontoTexto, double AngRot, double ComprLine) = AGENGINE.AGE_LABEL_LENGTH(Linha, PontoReferencia, MedText);

                                    // The length is shown with two decimals, so 123.456 becomes
                                    // "123.46". The label is centred horizontally on the returned
                                    // point.
                                    vdMText vdMText = new vdMText(doc, ComprLine.ToString("0.00"), new gPoint(PontoTexto.X, PontoTexto.Y, 0), MedText);
                                    vdMText.Rotation = AngRot;
                                    vdMText.HorJustify = VdConstHorJust.VdTextHorCenter;
                                    vdMText.VerJustify = VdConstVerJust.VdTextVerTop;
                                    doc.ActiveLayOut.Entities.AddItem(vdMText);
                                }
                            }
                        }

                        // The selection set named VDRAW_PREVIOUS_SELSET is emptied after each
                        // pass, before the next selection prompt.
                        vdSelection selSet = doc.Selections.FindName("VDRAW_PREVIOUS_SELSET");
                        if (selSet != null && selSet.Count > 0) selSet.RemoveAll();

                        // Redraw makes each pass's labels visible before the loop prompts again.
                        // This command never calls RegenAll.
                        doc.Redraw(true);
                    }
                }

                Cursor.Current = Cursors.Default;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), I18n.TXT("@GOFARM_string69"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                commandEnd(84, true, true, true, true, sender);
            }
        }

        /// <summary>
        /// Labels the areas enclosed by field outlines and midline polylines with their size in
        /// hectares, and can optionally draw the area outlines too.
        /// </summary>
        private void AECStripButton_Click(object sender, EventArgs e) //--------------------------------- AEC
        {
            if (!verifyLogin(true)) { return; };
            buttonHelpLink("GOAEC");
            commandInit("GOAEC", true, true, false, true, sender);
            try
            {
                AEC AEC = new AEC();
                AEC.ShowDialog();
                int RETURN = AGENGINE._aecRet.RETURN;

                if (RETURN == 1)
                {
                    // PARÂMETROS
                    double HText = AGENGINE._aecRet.HText;
                    // When CriarPol is true, each area's outline is also drawn as a polyline.
                    bool CriarPol = AGENGINE._aecRet.CriarPol;

                    // LAYER DOS TALHÕES
                    vdLayer lay0 = criaLayer(Form1.LAY_FIELDS, false, Form1.FIELDS_COLOR);

                    // TALHÕES
                    for (int i = 0; i < doc.Layers.Count; i++) { doc.Layers[i].Lock = true; }
                    lay0.Lock = false;
                    doc.CommandAction.RegenAll();
                    vdSelection ent_selset = cmdSelection(I18n.TXT("@AGENGINE_039").Substring(1), "USER");
                    // All layers are unlocked again right after the selection, before the early
                    // return check. This includes layers that were locked before the command
                    // started.
                    for (int i = 0; i < doc.Layers.Count; i++) { doc.Layers[i].Lock = false; }
                    doc.Redraw(true);

                    // With no field outlines, the midline prompt is never shown.
                    if (ent_selset == null || ent_selset.Count == 0) { return; }

                    // MIDLINES
                    vdSelection ent_selset1 = cmdSelection(I18n.TXT("@MIDLINES_string1").Substring(1), "USER");
                    if (ent_selset1 == null || ent_selset1.Count == 0) { return; }

                    Cursor.Current = Cursors.WaitCursor;

                    List<List<Coordinate>> Polys = new List<List<Coordinate>>();
                    List<List<Coordinate>> CLs = new List<List<Coordinate>>();

                    List<List<Coordinate>> NMs = new List<List<Coordinate>>();
                    List<double> AreaMs = new List<double>();

                    for (int i = 0; i < ent_selset.Count; i++)
                    {
                        if (ent_selset[i].GetType().ToString() == "VectorDraw.Professional.vdFigures.vdPolyline")
                        {
                            vdPolyline ent_TEMPv1 = (vdPolyline)ent_selset[i];
                            // Only closed polylines count as fields. Open ones in this selection
                            // are ignored.
                            if (ent_TEMPv1.Flag == VdConstPlineFlag.Closed)
                            {
                                List<Coordinate> d1 = new List<Coordinate>();
                                for (int n = 0; n < ent_TEMPv1.VertexList.Count; n++)
                                {
                                    d1.Add(new Coordinate(((gPoint)ent_TEMPv1.VertexList[n]).x, ((gPoint)ent_TEMPv1.VertexList[n]).y));
                                }

                                // The ring is closed by repeating the first vertex. Requiring more
                                // than two coordinates means at least two original vertices.
                                d1.Add(d1[0]);

                                if (d1.Count > 2)
                                {
                                    Polys.Add(d1);
                                }
                            }
                        }
                    }

                    for (int i = 0; i < ent_selset1.Count; i++)
                    {
                        if (ent_selset1[i].GetType().ToString() == "VectorDraw.Professional.vdFigures.vdPolyline")
                        {
                            vdPolyline ent_TEMPv1 = (vdPolyline)ent_selset1[i];
                            // Only open polylines count as midlines. Closed ones in this selection
                            // are ignored.
                            if (ent_TEMPv1.Flag == VdConstPlineFlag.Opened)
                            {
                                List<Coordinate> d1 = new List<Coordinate>();
                                for (int n = 0; n < ent_TEMPv1.VertexList.Count; n++)
                                {
                                    d1.Add(new Coordinate(((gPoint)ent_TEMPv1.VertexList[n]).x, ((gPoint)ent_TEMPv1.VertexList[n]).y));
                                }

                                if (d1.Count > 1)
                                {
                                    CLs.Add(d1);
                                }
                            }
                        }
                    }

                    (List<List<Coordinate>> NMs, List<double> AreaMs) AGResult = AGENGINE.AGE_ENCLOSED_AREAS(Polys, CLs);
                    NMs = AGResult.NMs;
                    AreaMs = AGResult.AreaMs;

                    vdLayer lay1 = doc.Layers.FindName("0");

                    for (int i = 0; i < NMs.Count; i++)
                    {
                        List<Coordinate> d1 = NMs[i];

                        // Outlines go on layer "0", not on the fields layer.
                        if (CriarPol) addPolyline(d1, lay1, 0);
                        Coordinate centroid = AGENGINE.AGE_CENTROID(d1);
                        // The area is divided by 10000 to give hectares, so 25000 becomes "2.50
                        // ha". The label is centred horizontally on the outline's centroid.
                        vdMText vdMText = new vdMText(doc, (AreaMs[i] / 10000.0).ToString("0.00") + " ha", new gPoint(centroid.X, centroid.Y, 0), HText);
                        vdMText.Rotation = 0;
                        vdMText.HorJustify = VdConstHorJust.VdTextHorCenter;
                        vdMText.VerJustify = VdConstVerJust.VdTextVerTop;
                        doc.ActiveLayOut.Entities.AddItem(vdMText);
                    }
                }

                Cursor.Current = Cursors.Default;
                // RegenAll here is skipped by the early returns above, but commandEnd in finally
                // still runs.
                doc.CommandAction.RegenAll();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), I18n.TXT("@GOFARM_string69"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                commandEnd(85, true, true, true, true, sender);
            }
        }
    }
}
