/*
 * Lets the user match field boundaries, called talhões, drawn in the project against the
 * registered ones in tela_reg._areaRet, and set the project's coordinate system or import a KML.
 * unlockRegisteredFields works map-first: it shows every registered boundary as a filled, labelled
 * shape on a temporary layer and asks AGENGINE.AGE_GET_FIELD for outlines at each user click.
 * unlockProjectFields works project-first: it filters the closed polylines already on the fields
 * layer and highlights the registered boundaries the engine selected. In both,
 * AGE_FILTER_CANDIDATES must run before AGE_ALLOWED_LIMITS_SELECTED is read, and temporary shapes
 * are flagged Deleted before the final regen. coordinatesStripButton_Click stores the chosen EPSG
 * code in _CS as "code;description", or draws a KML file and zooms to it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using VectorDraw.Actions;
using VectorDraw.Geometry;
using VectorDraw.Professional.Constants;
using VectorDraw.Professional.vdCollections;
using VectorDraw.Professional.vdFigures;
using VectorDraw.Professional.vdObjects;
using VectorDraw.Professional.vdPrimaries;
using NetTopologySuite.Geometries;
using AGE;
using AGK_Translation_Loader;

namespace IxlaBex
{
    public partial class Form1 : Form
    {
        private void unlockRegisteredFields()
        {
            try
            {
                #region crio um layer para colocar os talhões amarrados no cadastro  talhões

                vdHatchPattern solidPattern = doc.HatchPatterns.FindName("SOLID");
                vdSelection _selection = new vdSelection();

                // Boundaries and descriptions are paired by index, so LDescriptions must have at
                // least as many entries as BOrder, or the label lookup below throws.
                List<List<Teltano.FieldData.Point>> BOrder = tela_reg._areaRet.LBoundaries;
                List<string> LDescriptions = tela_reg._areaRet.LDescriptions;
                List<vdText> _listT = new List<vdText>();

                // Every temporary polygon and label goes on this layer. The polygons are collected
                // in _selection and the labels in _listT so they can be flagged deleted when
                // picking ends.
                vdLayer lay_temp = criaLayer(LAY_TEMP, false, RGB_TEMP);



                for (int i = 0; i < BOrder.Count; i++)
                {
                    VectorDraw.Geometry.gPoint punto = new VectorDraw.Geometry.gPoint();
                    vdPolyline objPl0 = new vdPolyline(doc);

                    List<NetTopologySuite.Geometries.Coordinate> lc = new List<NetTopologySuite.Geometries.Coordinate>();
                    for (int j = 0; j < BOrder[i].Count; j++)
                    {
                        punto = new gPoint(BOrder[i][j].X, BOrder[i][j].Y, 0);
                        objPl0.VertexList.Add(new VectorDraw.Geometry.gPoint(punto));
                        lc.Add(new NetTopologySuite.Geometries.Coordinate { X = BOrder[i][j].X, Y = BOrder[i][j].Y });
                    }
                    // The closing flag and solid hatch make each registered area a filled shape.
                    // The vertices came from the inner loop in boundary order.
                    objPl0.Flag = VdConstPlineFlag.PlFlagCLOSE;
                    objPl0.HatchProperties = new global::VectorDraw.Professional.vdObjects.vdHatchProperties();
                    objPl0.HatchProperties.FillMode = VdConstFill.VdFillModeSolid;
                    objPl0.HatchProperties.FillBkColor.SystemColor = Color.Black;
                    objPl0.HatchProperties.HatchPattern = solidPattern;
                    objPl0.Layer = lay_temp;

                    doc.ActiveLayOut.Entities.AddItem(objPl0);
                    // Kept only so the polygon can be marked deleted after the picking loop.
                    _selection.Add(objPl0);
                    ToBack(doc, objPl0);

                    vdText textt = new vdText();
                    textt.SetUnRegisterDocument(doc);
                    textt.setDocumentDefaults();
                    textt.PenColor.SystemColor = Color.White;
                    textt.TextString = LDescriptions[i];
                    textt.Height = 13;
                    textt.Bold = true;
                    textt.BackGroundMask = true;
                    textt.BackGroundMaskColor.SystemColor = Color.Gray;
                    // Only the width and height of this box are used, so reading it before
                    // InsertionPoint is set does not matter. The height also sets the gap to the
                    // area label.
                    textt.BackGroundMaskOffset = 10; Double larguraNome = textt.BoundingBox.Width; Double alturaNome = textt.BoundingBox.Height;
                    // This sets the font of the document's Standard text style, not of this label
                    // alone.
                    doc.TextStyles.Standard.FontFile = "Verdana";
                    VectorDraw.Geometry.gPoint midPoint = objPl0.BoundingBox.MidPoint;


                    vdText textt1 = new vdText();
                    textt1.SetUnRegisterDocument(doc);
                    textt1.setDocumentDefaults();
                    textt1.PenColor.SystemColor = Color.Yellow;
                    // Area() is divided by 10000 to report hectares, and Math.Abs keeps the label
                    // positive whatever sign Area returns. For example, 25000 becomes "2.50 ha".
                    textt1.TextString = Math.Abs(objPl0.Area() / 10000).ToString("0.00") + " ha";
                    textt1.Height = 11;
                    textt1.Bold = true;
                    textt1.BackGroundMask = true;
                    textt1.BackGroundMaskColor.SystemColor = Color.Gray;
                    textt1.BackGroundMaskOffset = 10; Double larguraAREA = textt1.BoundingBox.Width;

                    // The centroid comes from the same vertices as the polygon. A result of
                    // exactly (0,0) is taken as no usable centroid, and the bounding-box midpoint
                    // is used instead.
                    NetTopologySuite.Geometries.Coordinate cc = AGENGINE.AGE_CENTROID(lc);
                    if (cc.X == 0 && cc.Y == 0)
                    {
                        textt.InsertionPoint = new VectorDraw.Geometry.gPoint(midPoint.x - larguraNome / 2, midPoint.y);
                        textt1.InsertionPoint = new VectorDraw.Geometry.gPoint(midPoint.x - larguraAREA / 3, midPoint.y - 1.5 * alturaNome);
                    }
                    else
                    {
                        // With centroid (500,300), name width 60 and name height 13, the name
                        // starts at (480,300). The area label starts a third of its own width left
                        // of 500, at y = 300 - 19.5 = 280.5.
                        textt.InsertionPoint = new VectorDraw.Geometry.gPoint(cc.X - larguraNome / 3, cc.Y);
                        textt1.InsertionPoint = new VectorDraw.Geometry.gPoint(cc.X - larguraAREA / 3, cc.Y - 1.5 * alturaNome);
                    }

                    doc.ActiveLayOut.Entities.AddItem(textt);
                    doc.ActiveLayOut.Entities.AddItem(textt1);

                    _listT.Add(textt);
                    _listT.Add(textt1);
                }
                // The temporary layer stays locked while the user clicks. It is unlocked after the
                // picking loop so its entities can be flagged deleted.
                lay_temp.Lock = true;



                lay_temp.On = true;
                doc.CommandAction.RegenAll();
                #endregion


                #region lê os talhões do projeto e vê se correspondem a algum dos talhões desenhados

                // Outlines returned by the engine are drawn on this layer, and they are read back
                // from it further down.
                vdLayer lay_fields = criaLayer(LAY_FIELDS, false, FIELDS_COLOR);

                gPoint point = new gPoint();

                doc.Prompt("Clique dentro da área cadastrada para desenhar o talhão:");
                doc.ToolTipText = "Clique dentro da área cadastrada para desenhar o talhão:";
                // The prompt is reset right after each pick. The loop below runs until
                // getUserPoint reports Bad or returns no point, which ends the picking.
                StatusCode st = doc.ActionUtility.getUserPoint(out point); doc.Prompt(I18n.TXT("@GOFARM_string23"));
                doc.ToolTipText = "";
                doc.CommandAction.RegenAll();
                while (st != StatusCode.Bad && point != null)
                {
                    // The clicked point's 2D coordinates go to the engine, which returns zero or
                    // more rings. A click that yields an empty list draws nothing and simply asks
                    // again.
                    List<List<Coordinate>> Matriz = AGENGINE.AGE_GET_FIELD(point.Point2d.x, point.Point2d.y);
                    foreach (var pr in Matriz)
                    {
                        addPolyline(pr, lay_fields, 1);
                    }

                    doc.CommandAction.RegenAll();
                    doc.Prompt("Clique dentro da área cadastrada para desenhar o talhão.");
                    doc.ToolTipText = "Clique dentro da área cadastrada para desenhar o talhão.";
                    // The next pick is requested before the check at the top of the loop, so a
                    // cancelled pick exits without another engine query.
                    st = doc.ActionUtility.getUserPoint(out point);
                    doc.Prompt(I18n.TXT("@GOFARM_string23"));
                    doc.ToolTipText = "";
                }

                lay_temp.Lock = false;

                //apago as áreas temporárias
                if (_selection != null && _selection.Count > 0) { for (int ii = 0; ii < _selection.Count; ii++) _selection[ii].Deleted = true; }
                // Polygons and labels are only flagged Deleted, and the RegenAll after them
                // redraws the view without them. An empty list leaves nothing to flag.
                if (_listT != null && _listT.Count > 0) { for (int ii = 0; ii < _listT.Count; ii++) _listT[ii].Deleted = true; }

                doc.CommandAction.RegenAll();
                #endregion

                #region valida os talhões desenhados e verifica qual deles corresponde a um dos talhões cadastrados"
                List<List<Teltano.FieldData.Point>> Points = new List<List<Teltano.FieldData.Point>>();

                // GetNotDeletedItems leaves out entities flagged Deleted. If the layer is empty, a
                // message is shown and the method returns before any filtering.
                var fieldsItems = lay_fields.GetReferenceObjects().GetNotDeletedItems();
                if (fieldsItems == null || fieldsItems.Length < 1) { MessageBox.Show("Não existem objetos no layer fields."); return; }

                for (int i = 0; i < fieldsItems.Length; i++)
                {
                    var tipo = fieldsItems.GetValue(i).GetType().ToString();

                    //Busca por Polyline
                    if (fieldsItems.GetValue(i).GetType().ToString() == "VectorDraw.Professional.vdFigures.vdPolyline")
                    {
                        // Entities are chosen by exact full type name, so only vdPolyline itself
                        // passes. Other entity types on the layer are ignored.
                        var polilinha = fieldsItems.GetValue(i) as vdPolyline;
                        //Se a Polyline é fechada
                        if (!(polilinha.Flag == VdConstPlineFlag.PlFlagCLOSE)) continue;

                        // Open polylines were skipped just above, so only closed outlines become
                        // candidate rings.
                        var matrizDePontos = new List<Teltano.FieldData.Point>();

                        //Montando a lista de pontos da área
                        for (int j = 0; j < polilinha.VertexList.Count; j++)
                        {
                            // Indexes 0 and 1 of each gPoint are x and y. The z value is not
                            // passed on.
                            matrizDePontos.Add(new Teltano.FieldData.Point { X = (polilinha.VertexList[j] as gPoint)[0], Y = (polilinha.VertexList[j] as gPoint)[1] });
                        }
                        // The ring is closed by repeating its first point, so a polyline with 4
                        // vertices becomes a list of 5 points.
                        matrizDePontos.Add(matrizDePontos[0]);
                        Points.Add(matrizDePontos);
                    }
                }

                // The engine leaves its selection in the static AGE_ALLOWED_LIMITS_SELECTED, which
                // is read on the next line. Here the bool result is not checked.
                bool bRetorno = AGENGINE.AGE_FILTER_CANDIDATES(Points, 1, 0.8, true, true);
                var lRepetidos = AGENGINE.AGE_ALLOWED_LIMITS_SELECTED;
                // Only messages follow. This method does not draw or return the selected limits.
                if (BOrder == null || BOrder.Count == 0) MessageBox.Show("Não existem limites cadastrados.");
                else if (lRepetidos == null || lRepetidos.Count == 0) MessageBox.Show("Nenhum dos limites cadastrados coincide com os desenhados no projeto.");
                #endregion
            }
            catch (Exception gg) { MessageBox.Show(gg.ToString()); }
        }
        private void unlockProjectFields()
        {
            try
            {
                //Declarando variáveis
                List<List<Teltano.FieldData.Point>> Points = new List<List<Teltano.FieldData.Point>>();

                //Seleciona o Layer desejado
                vdLayer vd_lay_fields = criaLayer(LAY_FIELDS, false, FIELDS_COLOR);

                // The same candidate collection as in unlockRegisteredFields: closed vdPolyline
                // entities only, each ring closed by repeating its first vertex.
                var fieldsItems = vd_lay_fields.GetReferenceObjects().GetNotDeletedItems();
                if (fieldsItems == null || fieldsItems.Length < 1) { MessageBox.Show("Não existem objetos no layer fields."); return; }

                for (int i = 0; i < fieldsItems.Length; i++)
                {
                    var tipo = fieldsItems.GetValue(i).GetType().ToString();

                    //Busca por Polyline
                    if (fieldsItems.GetValue(i).GetType().ToString() == "VectorDraw.Professional.vdFigures.vdPolyline")
                    {
                        var polilinha = fieldsItems.GetValue(i) as vdPolyline;
                        //Se a Polyline é fechada
                        if (!(polilinha.Flag == VdConstPlineFlag.PlFlagCLOSE)) continue;

                        var matrizDePontos = new List<Teltano.FieldData.Point>();

                        //Montando a lista de pontos da área
                        for (int j = 0; j < polilinha.VertexList.Count; j++)
                        {
                            matrizDePontos.Add(new Teltano.FieldData.Point { X = (polilinha.VertexList[j] as gPoint)[0], Y = (polilinha.VertexList[j] as gPoint)[1] });
                        }
                        matrizDePontos.Add(matrizDePontos[0]);
                        Points.Add(matrizDePontos);
                    }
                }



                bool bRetorno = AGENGINE.AGE_FILTER_CANDIDATES(Points, 1, 0.8, true, true);
                var lRepetidos = AGENGINE.AGE_ALLOWED_LIMITS_SELECTED;
                // The "none registered" message appears only when the filter returns false and the
                // engine's selection is empty too.
                if (!bRetorno)
                {

                    if (lRepetidos == null || lRepetidos.Count == 0) MessageBox.Show("Não existem limites cadastrados dentre os talhões desenhados no projeto.");
                }



                #region aqui constato que há alguns talhões no cadastro de talhões que estão dentro dos talhões desenhados -> entao destacar

                vdHatchPattern solidPattern = doc.HatchPatterns.FindName("SOLID");
                vdSelection _selection = new vdSelection();
                List<List<Teltano.FieldData.Point>> BOrder = tela_reg._areaRet.LBoundaries;
                List<string> LDescriptions = tela_reg._areaRet.LDescriptions;
                List<vdText> _listT = new List<vdText>();

                vdLayer lay_temp = criaLayer(LAY_TEMP, false, RGB_TEMP);
                // Each limit the engine selected is compared with the registered boundaries until
                // the first match is found. The break at the end of the match means each selected
                // limit is drawn at most once.
                for (int i = 0; i < lRepetidos.Count; i++)
                {
                    for (int ii = 0; ii < BOrder.Count; ii++)
                    {
                        // A match needs the same vertex count and exactly equal coordinates in the
                        // first three vertices. Both lists therefore need at least three points,
                        // and any rounding difference stops a match.
                        if (lRepetidos[i].Count != BOrder[ii].Count) continue;
                        if (!(lRepetidos[i][0].X == BOrder[ii][0].X && lRepetidos[i][0].Y == BOrder[ii][0].Y
                            && lRepetidos[i][1].X == BOrder[ii][1].X && lRepetidos[i][1].Y == BOrder[ii][1].Y
                            && lRepetidos[i][2].X == BOrder[ii][2].X && lRepetidos[i][2].Y == BOrder[ii][2].Y
                            )) continue;

                        VectorDraw.Geometry.gPoint punto = new VectorDraw.Geometry.gPoint();
                        vdPolyline objPl0 = new vdPolyline(doc);

                        // Vertices come from the selected limit, not from BOrder, though the two
                        // agree on count and on their first three points.
                        List<NetTopologySuite.Geometries.Coordinate> lc = new List<NetTopologySuite.Geometries.Coordinate>();
                        for (int j = 0; j < lRepetidos[i].Count; j++)
                        {
                            punto = new gPoint(lRepetidos[i][j].X, lRepetidos[i][j].Y, 0);
                            objPl0.VertexList.Add(new VectorDraw.Geometry.gPoint(punto));
                            lc.Add(new NetTopologySuite.Geometries.Coordinate { X = lRepetidos[i][j].X, Y = lRepetidos[i][j].Y });
                        }
                        objPl0.Flag = VdConstPlineFlag.PlFlagCLOSE;
                        objPl0.HatchProperties = new global::VectorDraw.Professional.vdObjects.vdHatchProperties();
                        objPl0.HatchProperties.FillMode = VdConstFill.VdFillModeSolid;
                        objPl0.HatchProperties.FillBkColor.SystemColor = Color.Black;
                        objPl0.HatchProperties.HatchPattern = solidPattern;
                        objPl0.Layer = lay_temp;

                        doc.ActiveLayOut.Entities.AddItem(objPl0);
                        _selection.Add(objPl0);
                        ToBack(doc, objPl0);

                        vdText textt = new vdText();
                        textt.SetUnRegisterDocument(doc);
                        textt.setDocumentDefaults();
                        textt.PenColor.SystemColor = Color.White;
                        // The label text is the description of the registered boundary that
                        // matched, found by index ii.
                        textt.TextString = LDescriptions[ii];
                        textt.Height = 13;
                        textt.Bold = true;
                        textt.BackGroundMask = true;
                        textt.BackGroundMaskColor.SystemColor = Color.Gray;
                        textt.BackGroundMaskOffset = 10; Double larguraNome = textt.BoundingBox.Width; Double alturaNome = textt.BoundingBox.Height;
                        doc.TextStyles.Standard.FontFile = "Verdana";
                        VectorDraw.Geometry.gPoint midPoint = objPl0.BoundingBox.MidPoint;

                        vdText textt1 = new vdText();
                        textt1.SetUnRegisterDocument(doc);
                        textt1.setDocumentDefaults();
                        textt1.PenColor.SystemColor = Color.Yellow;
                        textt1.TextString = Math.Abs(objPl0.Area() / 10000).ToString("0.00") + " ha";
                        textt1.Height = 11;
                        textt1.Bold = true;
                        textt1.BackGroundMask = true;
                        textt1.BackGroundMaskColor.SystemColor = Color.Gray;
                        textt1.BackGroundMaskOffset = 10; Double larguraAREA = textt1.BoundingBox.Width;
                        // The label placement matches unlockRegisteredFields: name a third of its
                        // width left of the centroid, area 1.5 name heights below, and the
                        // bounding-box midpoint when the centroid is (0,0).
                        NetTopologySuite.Geometries.Coordinate cc = AGENGINE.AGE_CENTROID(lc);
                        if (cc.X == 0 && cc.Y == 0)
                        {
                            textt.InsertionPoint = new VectorDraw.Geometry.gPoint(midPoint.x - larguraNome / 2, midPoint.y);
                            textt1.InsertionPoint = new VectorDraw.Geometry.gPoint(midPoint.x - larguraAREA / 3, midPoint.y - 1.5 * alturaNome);
                        }
                        else
                        {
                            textt.InsertionPoint = new VectorDraw.Geometry.gPoint(cc.X - larguraNome / 3, cc.Y);
                            textt1.InsertionPoint = new VectorDraw.Geometry.gPoint(cc.X - larguraAREA / 3, cc.Y - 1.5 * alturaNome);
                        }




                        doc.ActiveLayOut.Entities.AddItem(textt);
                        doc.ActiveLayOut.Entities.AddItem(textt1);

                        _listT.Add(textt);
                        _listT.Add(textt1);

                        break;
                    }
                }
                // Unlike in unlockRegisteredFields, the temporary layer is switched on but not
                // locked here.
                lay_temp.On = true;
                #endregion
                doc.Prompt("Tecle 'Enter' para sair da visualização das áreas cadastradas.");
                doc.ToolTipText = "Tecle 'Enter' para sair da visualização das áreas cadastradas.";
                // The call waits for the user to finish entering a string, which lets them close
                // the highlight view. The text typed is not used.
                var ttt = doc.ActionUtility.getUserString(); doc.Prompt(I18n.TXT("@GOFARM_string23"));
                doc.ToolTipText = "";

                //apago as áreas temporárias
                if (_selection != null && _selection.Count > 0) { for (int ii = 0; ii < _selection.Count; ii++) _selection[ii].Deleted = true; }
                // Temporary polygons and labels are flagged Deleted, and the regen that follows
                // removes them from the view.
                if (_listT != null && _listT.Count > 0) { for (int ii = 0; ii < _listT.Count; ii++) _listT[ii].Deleted = true; }

                doc.CommandAction.RegenAll();
            }
            catch (Exception gg) { MessageBox.Show(gg.ToString()); }
        }
        private void coordinatesStripButton_Click(object sender, EventArgs e)
        {
            #region VerifyLogin
            // Returning here happens before commandInit, so commandEnd in the finally block below
            // does not run for a failed login.
            if (!verifyLogin(true)) return;
            #endregion
            buttonHelpLink("coordinatesButton");

            // This is paired with commandEnd in the finally block, which runs even when the KML
            // branch returns early.
            commandInit("GOCOO", true, true, false, true, sender);
            try
            {
                AGE.COORDINATES am = new AGE.COORDINATES();
                // The dialog is modal. Its outcome is read afterwards from the static
                // AGENGINE._coordinatesRet, not from the dialog object.
                am.ShowDialog();

                AGE.COORDINATES_RET result = AGE.AGENGINE._coordinatesRet;

                doc.CommandAction.Undo("begin");
                // RETURN 1 stores the chosen coordinate system only. RETURN 2 imports a KML. Any
                // other value changes nothing.
                if (result.RETURN == 1)
                {
                    try
                    {
                        // _CS holds "code;description", and the text box shows the part after the
                        // first semicolon.
                        _CS = COORDINATES.AE_EPSG_CODE + ";" + COORDINATES.AE_EPSG_DESCRIPTION;
                        SaveCSInUserTable(Convert.ToInt32(COORDINATES.AE_EPSG_CODE));
                        definedCoordinates.Text = _CS.Split(';')[1];
                    }
                    catch (Exception ex)
                    { MessageBox.Show(ex.ToString(), I18n.TXT("@GOFARM_string69"), MessageBoxButtons.OK, MessageBoxIcon.Error); }
                }
                //Lê o arquivo KML
                if (result.RETURN == 2)
                {
                    try
                    {
                        string kmlFile = result.CoordKMLFile;

                        doc.Prompt(I18n.TXT("@GOFARM_string23"));

                        definedCoordinates.Text = _CS.Split(';')[1];
                        // The KML is read using the EPSG code chosen in the dialog. That code is
                        // stored in _CS only after the import, further down.
                        int Code = Convert.ToInt32(COORDINATES.AE_EPSG_CODE);
                        // An empty or null result ends the handler before any drawing or zooming,
                        // and commandEnd still runs in finally.
                        List<List<Coordinate>> kmlConteudoLista = AGENGINE.AE_READ_KML(kmlFile, Code);
                        if (kmlConteudoLista == null || kmlConteudoLista.Count < 1) { return; }

                        Cursor.Current = Cursors.WaitCursor;

                        var vd_lay_fieldsXml = criaLayer("0", false, Color.FromArgb(255, 255, 255));
                        // All rings are drawn on layer "0", which is created if needed with a
                        // white colour.
                        addAllPolylines(kmlConteudoLista, vd_lay_fieldsXml, 0, true);

                        List<Coordinate> points = new List<Coordinate>();
                        // All rings are flattened into one point list, so the box covers the whole
                        // import.
                        for (int i = 0; i < kmlConteudoLista.Count; i++) points.AddRange(kmlConteudoLista[i]);
                        points.Add(points[0]);


                        // The first point is repeated until at least five points are passed on.
                        // For example, a single 2-point ring becomes 3 points after the closing
                        // point, then 5.
                        while (points.Count < 5)
                        {
                            points.Add(points[0]);
                        }
                        List<Coordinate> BBox = AGENGINE.AGE_GET_BBOX(points);

                        gPoint pMin = new gPoint(BBox[0].X, BBox[0].Y, 0);
                        gPoint pMax = null;
                        // BBox[0] is used as the minimum corner and BBox[2] as the opposite
                        // corner. With fewer than three corners, the zoom window shrinks to the
                        // single point pMin.
                        if (BBox.Count >= 3) pMax = new gPoint(BBox[2].X, BBox[2].Y, 0);
                        else pMax = pMin;
                        doc.ZoomWindow(pMin, pMax);
                        // The chosen coordinate system is saved and shown only after the KML was
                        // drawn and zoomed.
                        _CS = COORDINATES.AE_EPSG_CODE + ";" + COORDINATES.AE_EPSG_DESCRIPTION;
                        SaveCSInUserTable(Convert.ToInt32(COORDINATES.AE_EPSG_CODE));
                        definedCoordinates.Text = _CS.Split(';')[1];
                        doc.CommandAction.RegenAll();

                        // Runs last, after the imported outlines are in the drawing and the regen
                        // is done.
                        populateAllowedLimits(false);
                    }
                    catch (Exception ex)
                    { MessageBox.Show(ex.ToString(), I18n.TXT("@GOFARM_string69"), MessageBoxButtons.OK, MessageBoxIcon.Error); }
                }
            }
            catch (Exception ex) { MessageBox.Show(ex.ToString(), I18n.TXT("@GOFARM_string69"), MessageBoxButtons.OK, MessageBoxIcon.Error); }
            finally
            {
                // Runs once commandInit has run, whether the dialog was cancelled, an exception
                // was shown, or the import returned early.
                commandEnd(36, true, true, true, true, sender);
            }
        }
    }
}
