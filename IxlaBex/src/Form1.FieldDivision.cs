/*
 * Menu handlers on the main form that edit field geometry in the VectorDraw document: splitting
 * closed boundaries, reprojecting points and polylines, dividing a field along a direction line,
 * scoring row crossing angles, marking self-intersections and applying brush properties. Each
 * handler runs verifyLogin, buttonHelpLink and commandInit, then does its work inside
 * try/catch/finally so that commandEnd runs with its own numeric code even after an early return.
 * Vertices go to AGENGINE as NetTopologySuite coordinates, and the results come back as new
 * polylines through addPolyline. Dialog results are read from static AGENGINE return objects after
 * ShowDialog closes, where RETURN 1 means accept.
 */
using AGE;
using Microsoft.Win32;
using NetTopologySuite.Geometries;
using System;
using System.Collections.Generic;
using System.Diagnostics.PerformanceData;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using VectorDraw.Actions;
using VectorDraw.Geometry;
using VectorDraw.Professional.Constants;
using VectorDraw.Professional.vdCollections;
using VectorDraw.Professional.vdFigures;
using VectorDraw.Professional.vdObjects;
using VectorDraw.Professional.vdPrimaries;
using AGK_Translation_Loader;
using System.Linq;
using vdFigures = VectorDraw.Professional.vdFigures;

namespace IxlaBex
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Splits closed polylines into pieces. Each selected closed polyline is sent to
        /// AGK_OUTIN_BUFFER, and each coordinate list it returns becomes a new polyline on the
        /// original's layer. The original is flagged deleted only when at least one piece came
        /// back.
        /// </summary>
        private void SeparaTalhoes_Click(object sender, EventArgs e)
        {
            // The login check runs before commandInit, so a failed check returns without calling
            // commandEnd.
            if (!verifyLogin(true)) return;
            buttonHelpLink("GOSEP");
            commandInit("GOSEP", true, true, false, true, sender);
            try
            {
                // The prompt is the localized string minus its first character. A null or empty
                // selection returns here, and the finally block still calls commandEnd.
                vdSelection selPlines = cmdSelection(I18n.TXT("@GOFARM_string3").Substring(1), "USER");
                if (selPlines == null || selPlines.Count < 1) return;
                for (int i = 0; i < selPlines.Count; i++)
                {
                    if (selPlines[i] is vdFigures.vdPolyline)
                    {
                        vdFigures.vdPolyline polyline = selPlines[i] as vdFigures.vdPolyline;
                        // The flag is compared by equality with FLAG_CLOSED, so open polylines and
                        // any other flag value are skipped without a message.
                        if (polyline.Flag == VdConstPlineFlag.FLAG_CLOSED) //Only closed polylines
                        {
                            List<NetTopologySuite.Geometries.Coordinate> coordst = new List<NetTopologySuite.Geometries.Coordinate>();
                            // Only the stored vertices are copied; the first vertex is not
                            // repeated at the end here, unlike in the self-intersection handler.
                            for (int y = 0; y < polyline.VertexList.Count; y++)
                            {
                                gPoint point = polyline.VertexList[y].AsgPoint();
                                coordst.Add(new NetTopologySuite.Geometries.Coordinate(point.x, point.y));
                            }
                            //Buffering Factor 1, adding.
                            List<List<NetTopologySuite.Geometries.Coordinate>> listCoords = AGENGINE.AGK_OUTIN_BUFFER(coordst, 1);
                            // If the buffer returns no lists, the original polyline stays
                            // untouched and is not deleted.
                            if (listCoords.Count > 0)
                            {
                                foreach (List<NetTopologySuite.Geometries.Coordinate> coords in listCoords)
                                {
                                    // Passing 1 as the flag matches the value the coordinate
                                    // conversion handler uses for closed polylines, so every piece
                                    // is created closed.
                                    vdFigures.vdPolyline polylineNew = addPolyline(coords, polyline.Layer, 1);
                                    polylineNew.PenWidth = polyline.PenWidth;
                                    //Classificação
                                    setObjectClassification(polyline, polylineNew, true);
                                    //X Properties
                                    for (int y = 0; y < polyline.XProperties.Count; y++)
                                    {
                                        // A new vdXProperty is built for each property on each
                                        // piece, so the pieces never share property objects with
                                        // the original or with each other.
                                        vdXProperty xprop = new vdXProperty();
                                        xprop.Name = polyline.XProperties[y].Name;
                                        xprop.PropValue = polyline.XProperties[y].PropValue;
                                        polylineNew.XProperties.Add(xprop);
                                    }
                                }

                                //deleting
                                polyline.Deleted = true;
                            }
                        }
                    }
                }
                // The classification file is rewritten once, after all polylines are processed,
                // and only if it already exists on disk.
                if (System.IO.File.Exists(AGENGINE.AGE_CLA_FILENAME)) AGENGINE.AGE_WRITE_CLASSIFICATION();
            }
            catch (Exception ex)
            {
                // The full exception text is shown, and polylines processed before the failure
                // keep their changes.
                MessageBox.Show(ex.ToString(), I18n.TXT("@GOFARM_string69"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                // The code passed to commandEnd differs per handler (149 to 154 in this file).
                commandEnd(149, true, true, true, true, sender);
            }
        }

        /// <summary>
        /// Reprojects every visible point and polyline from the source to the target coordinate
        /// system chosen in the dialog. The new system is saved to the registry and the user table
        /// and shown in definedCoordinates. Points are moved in place; polylines are rebuilt and
        /// their originals are flagged deleted.
        /// </summary>
        private void aeConvertCS_Click(object sender, EventArgs e)
        {
            if (!verifyLogin(true)) return;
            buttonHelpLink("GOCVT");
            commandInit("GOCVT", true, true, false, true, sender);
            try
            {
                AGE.CVTCOORDS cvtCoordsDLG = new AGE.CVTCOORDS();
                cvtCoordsDLG.ShowDialog();
                // Any RETURN other than 1, such as a cancelled dialog, skips all changes.
                var result = AGENGINE._cvtcoordsRet.RETURN;
                if (result == 1)
                {
                    var epsgOrigin = AGE.AGENGINE._cvtcoordsRet.CSYS_ORI;
                    var epsgNew = AGE.AGENGINE._cvtcoordsRet.CSYS_NEW;
                    // FindCSInFile returns a ';'-separated string: the text before the first ';'
                    // becomes the code and the next field becomes the description, so "A;B" gives
                    // code "A" and description "B". Without a ';' the index [1] throws, which
                    // reaches the outer catch before any geometry is touched.
                    _CS = FindCSInFile(epsgNew);
                    COORDINATES.AE_EPSG_CODE = _CS.Split(';')[0];
                    COORDINATES.AE_EPSG_DESCRIPTION = _CS.Split(';')[1];

                    //Save in the registry.
                    try
                    {
                        // Registry writes have their own try, so a failure there shows an error
                        // but conversion still continues. If the subkey does not exist, the values
                        // are skipped silently.
                        using (RegistryKey regKey = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Teltano\AgEngine", true))
                        {
                            if (regKey != null)
                            {
                                regKey.SetValue("COO_01", AGE.COORDINATES.AE_EPSG_CODE);
                                regKey.SetValue("COO_02", AGE.COORDINATES.AE_EPSG_DESCRIPTION);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.ToString(), I18n.TXT("@GOFARM_string69"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }

                    // Convert.ToInt32 throws on a non-numeric code, which aborts the command
                    // before any entity is converted.
                    SaveCSInUserTable(Convert.ToInt32(AGE.COORDINATES.AE_EPSG_CODE));
                    definedCoordinates.Text = _CS.Split(';')[1];
                    // All entities of the active layout are taken unchecked and then filtered to
                    // non-deleted polylines and points. Because this list is fixed before the
                    // loop, the polylines added during conversion are not converted a second time.
                    vdSelection selection1 = new vdSelection();
                    selection1.SetUnRegisterDocument(doc);
                    selection1.AddRange(doc.ActiveLayOut.Entities, vdSelection.AddItemCheck.NoCheck);
                    vdFilterObject vdFilterObject = new vdFilterObject();
                    // Deleted = 0 leaves out entities already flagged deleted, including originals
                    // replaced by earlier commands.
                    vdFilterObject.Deleted = 0;
                    vdFilterObject.Types.AddItem("vdPolyline");
                    vdFilterObject.Types.AddItem("vdPoint");
                    selection1.FilterSelect(vdFilterObject);
                    for (int i = 0; i < selection1.Count; i++)
                    {
                        if (selection1[i] is vdFigures.vdPoint)
                        {
                            vdFigures.vdPoint point1 = selection1[i] as vdFigures.vdPoint;
                            if (point1 != null)
                            {
                                // Each point goes through the engine as a one-element list, and
                                // only the first returned coordinate is used; Z is reset to 0.
                                List<NetTopologySuite.Geometries.Coordinate> coords = new List<NetTopologySuite.Geometries.Coordinate>();
                                coords.Add(new NetTopologySuite.Geometries.Coordinate(point1.InsertionPoint.x, point1.InsertionPoint.y));
                                List<NetTopologySuite.Geometries.Coordinate> listCoords = AGE.AGENGINE.AE_CVT_COORDS(coords, epsgOrigin, epsgNew);
                                point1.InsertionPoint = new gPoint(listCoords[0].X, listCoords[0].Y, 0);
                                // The point is passed as both source and target because it is
                                // modified in place rather than replaced.
                                setObjectClassification(point1, point1, true);
                            }
                        }
                        if (selection1[i] is vdFigures.vdPolyline)
                        {
                            vdFigures.vdPolyline polyline1 = selection1[i] as vdFigures.vdPolyline;
                            if (polyline1 != null)
                            {
                                List<NetTopologySuite.Geometries.Coordinate> coords = new List<NetTopologySuite.Geometries.Coordinate>();
                                // Only x and y of each vertex are converted.
                                for (int y = 0; y < polyline1.VertexList.Count; y++) coords.Add(new NetTopologySuite.Geometries.Coordinate(polyline1.VertexList[y].x, polyline1.VertexList[y].y));
                                //Converting
                                List<NetTopologySuite.Geometries.Coordinate> listCoords = AGE.AGENGINE.AE_CVT_COORDS(coords, epsgOrigin, epsgNew);
                                //Adding in the drawing
                                int polylineFlag = 0;
                                // The closed state carries over: FLAG_CLOSED maps to addPolyline
                                // flag 1 and every other flag maps to 0.
                                if (polyline1.Flag == VdConstPlineFlag.FLAG_CLOSED)
                                {
                                    polylineFlag = 1;
                                }
                                vdFigures.vdPolyline polyline = addPolyline(listCoords, polyline1.Layer, polylineFlag);
                                polyline.PenWidth = polyline1.PenWidth;
                                setObjectClassification(polyline1, polyline, false);
                                polyline1.Deleted = true;
                            }
                        }
                    }
                    if (System.IO.File.Exists(AGENGINE.AGE_CLA_FILENAME)) AGENGINE.AGE_WRITE_CLASSIFICATION();
                    // The view is regenerated and zoomed to extents because converted coordinates
                    // can lie far from the previous view.
                    doc.CommandAction.RegenAll();
                    doc.ZoomExtents();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), I18n.TXT("@GOFARM_string69"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                commandEnd(150, true, true, true, true, sender);
            }
        }

        /// <summary>
        /// Divides a closed border into parcels cut by a direction polyline. In manual mode, or
        /// when the dialog area is 0, the user clicks reference points and sees a preview with its
        /// area in hectares. Otherwise the reference point is moved along a direction in growing
        /// steps until the sub-area reaches the target area.
        /// </summary>
        private void help_divide_Click(object sender, EventArgs e)
        {
            if (!verifyLogin(true)) return;
            buttonHelpLink("GODVC");
            commandInit("GODVC", true, true, false, true, sender);
            try
            {
                DVC dlshape = new DVC();
                dlshape.ShowDialog();
                var result = AGENGINE._dvcRet.RETURN;
                if (result == 1)
                {
                    // Manual mode forces the target area to 0, so the area from the dialog is
                    // ignored and the click-driven branch runs throughout.
                    bool manualMode = AGENGINE._dvcRet.MANUAL;
                    double selAreaHa = AGENGINE._dvcRet.AREALVO;
                    // Layer "0" is only a fallback; it is replaced by the border's layer once the
                    // border is picked.
                    vdLayer divedLayout = doc.Layers.FindName("0");
                    if (manualMode) selAreaHa = 0;

                    vdFigures.vdPolyline polylineBorder = new vdFigures.vdPolyline();
                    // The prompt repeats until a closed polyline is picked. A cancel or an empty
                    // pick returns, and the finally block still ends the command.
                    while (true)
                    {
                        doc.Prompt(I18n.TXT("@GODVC_string1").Substring(1));
                        doc.ToolTipText = I18n.TXT("@GODVC_string1").Substring(1);

                        vdFigure polylineEnt;
                        gPoint ptToSearch = null;
                        VectorDraw.Actions.StatusCode resultEnt = doc.ActionUtility.getUserEntity(out polylineEnt, out ptToSearch);
                        doc.Prompt(I18n.TXT("@GOFARM_string23"));
                        doc.ToolTipText = "";
                        if (resultEnt == 0 || polylineEnt == null || ptToSearch == null)
                            return;
                        // The check compares the exact runtime type name, so only entities whose
                        // type is exactly vdPolyline pass; a derived type would not.
                        if (polylineEnt.GetType().ToString() == "VectorDraw.Professional.vdFigures.vdPolyline")
                        {
                            polylineBorder = polylineEnt as vdFigures.vdPolyline;
                            if (polylineBorder.Flag == VdConstPlineFlag.FLAG_CLOSED)
                                break;
                        }
                    }

                    //PROPS OR COPY PROPS
                    List<NetTopologySuite.Geometries.Coordinate> coordsPolyBorder = new List<NetTopologySuite.Geometries.Coordinate>();
                    divedLayout = polylineBorder.Layer;
                    for (int i = 0; i < polylineBorder.VertexList.Count; i++) coordsPolyBorder.Add(new NetTopologySuite.Geometries.Coordinate(polylineBorder.VertexList[i].x, polylineBorder.VertexList[i].y));
                    // The first coordinate is appended so the border ring passed to the engine is
                    // explicitly closed.
                    coordsPolyBorder.Add(coordsPolyBorder[0]);

                    vdFigures.vdPolyline polylineDirection = new vdFigures.vdPolyline();
                    // The direction entity may be open or closed; any vdPolyline is accepted.
                    while (true)
                    {
                        doc.Prompt(I18n.TXT("@GODVC_string2").Substring(1));
                        doc.ToolTipText = I18n.TXT("@GODVC_string2").Substring(1);

                        vdFigure polylineEnt1;
                        gPoint ptToSearch1 = null;
                        VectorDraw.Actions.StatusCode result1 = doc.ActionUtility.getUserEntity(out polylineEnt1, out ptToSearch1);
                        doc.Prompt(I18n.TXT("@GOFARM_string23"));
                        doc.ToolTipText = "";
                        if (result1 == 0 || ptToSearch1 == null || polylineEnt1 == null) return;
                        if (polylineEnt1.GetType().ToString() == "VectorDraw.Professional.vdFigures.vdPolyline")
                        {
                            polylineDirection = polylineEnt1 as vdFigures.vdPolyline;
                            break;
                        }
                    }

                    List<NetTopologySuite.Geometries.Coordinate> coordsPolyDirection = new List<NetTopologySuite.Geometries.Coordinate>();
                    for (int i = 0; i < polylineDirection.VertexList.Count; i++) coordsPolyDirection.Add(new NetTopologySuite.Geometries.Coordinate(polylineDirection.VertexList[i].x, polylineDirection.VertexList[i].y));

                    double directionAngle = 0;
                    NetTopologySuite.Geometries.Coordinate directionPoint = null;
                    bool selecting = false;
                    NetTopologySuite.Geometries.Coordinate pointToReference = null;
                    VectorDraw.Actions.StatusCode statusCode = 0;
                    gPoint ptAreaSelec1 = null;

                    // In click mode the first reference point comes from the user. In area mode
                    // pointToReference is still null when passed to AGK_EXTEND_DIRECTION.
                    if (selAreaHa == 0)
                    {
                        doc.Prompt(I18n.TXT("@GODVC_string3").Substring(1));
                        doc.ToolTipText = I18n.TXT("@GODVC_string3").Substring(1);

                        statusCode = doc.ActionUtility.getUserPoint(out ptAreaSelec1);
                        doc.Prompt(I18n.TXT("@GOFARM_string23"));
                        doc.ToolTipText = "";
                        if (statusCode == 0 || ptAreaSelec1 == null) return;
                        pointToReference = new NetTopologySuite.Geometries.Coordinate(ptAreaSelec1.x, ptAreaSelec1.y);
                        selecting = true;
                    }
                    else
                    {
                        selecting = true;
                    }

                    double ptRefArea = 0;
                    if (selAreaHa > 0)
                    {
                        // The engine returns the start point and angle to step along, plus the
                        // starting offset ptRefArea.
                        var ret2 = AGENGINE.AGK_EXTEND_DIRECTION(coordsPolyDirection, coordsPolyBorder, pointToReference);
                        directionPoint = ret2.Item1;
                        directionAngle = ret2.Item2;
                        ptRefArea = ret2.Item3;
                    }

                    // tmpoxy is the current distance from directionPoint, starting at one step
                    // past ptRefArea, and tmpox is the step size. Example with ptRefArea 0:
                    // offsets 1, 2, 3… are tried; if offset 5 first reaches the target, tmpoxy
                    // goes 6 then back to 4 with step 0.1; offsets 4.0, 4.1… follow until one
                    // reaches the target again, and that pass's part1 is kept.
                    double tmpox = 1;
                    double tmpoxy = ptRefArea + tmpox;
                    // Starting at double.MinValue means the first comparison never matches. After
                    // that, two successive equal sub-areas stop the search, because further steps
                    // are not changing the result.
                    double areaRef = double.MinValue;
                    bool loopError = false;

                    // Each outer pass produces one parcel. In area mode selecting never becomes
                    // false, so the passes end only through loopError: repeated area or an engine
                    // exception.
                    while (selecting)
                    {
                        vdFigures.vdPolyline polylineRef = new vdFigures.vdPolyline();
                        List<NetTopologySuite.Geometries.Coordinate> ptsMin = new List<NetTopologySuite.Geometries.Coordinate>();
                        List<NetTopologySuite.Geometries.Coordinate> ptsOut = new List<NetTopologySuite.Geometries.Coordinate>();

                        // The wait cursor stays up for the whole stepping search and is reset only
                        // in the click-mode branches.
                        Cursor.Current = Cursors.WaitCursor;
                        while (selecting)
                        {
                            // Any exception inside the search is swallowed without a message; it
                            // sets loopError, which also ends the outer loop.
                            try
                            {
                                if (selAreaHa > 0)
                                {
                                    //Modo Angulo Fácil
                                    pointToReference = AGENGINE.PolarPoints(directionPoint, directionAngle, tmpoxy);
                                }

                                // AGK_SUBAREA splits the border at the reference point. part1 is
                                // the parcel that gets drawn, and part2 is kept as the direction
                                // for the next parcel.
                                var ret = AGENGINE.AGK_SUBAREA(coordsPolyBorder, coordsPolyDirection, pointToReference);
                                double subArea = ret.subArea;
                                List<NetTopologySuite.Geometries.Coordinate> part1 = ret.part1;
                                List<NetTopologySuite.Geometries.Coordinate> part2 = ret.part2;

                                if (selAreaHa > 0)
                                {
                                    //Modo Angulo Fácil
                                    if (subArea == areaRef)
                                    {
                                        loopError = true;
                                        break;
                                    }
                                    else
                                    {
                                        areaRef = subArea;
                                    }
                                }

                                ptsOut = part2;
                                ptsMin = part1;

                                // In click mode this removes the previous preview, so only the
                                // latest click's parcel stays visible.
                                if (polylineRef != null) polylineRef.Deleted = true;

                                //Adding a Polyline
                                if (selAreaHa == 0)
                                    polylineRef = addPolyline(ptsMin, divedLayout, 1);

                                doc.Redraw(true);

                                if (selAreaHa > 0)
                                {
                                    tmpoxy += tmpox;

                                    // The coarse step of 1 is used only until the target is first
                                    // reached. The back-off subtracts two steps, one for the
                                    // increment just added and one to return below the overshoot.
                                    if (subArea >= selAreaHa)
                                    {
                                        if (tmpox == 1)
                                        {
                                            tmpoxy = tmpoxy - (tmpox * 2);
                                            tmpox = 0.1;
                                        }
                                        else
                                        {
                                            break;
                                        }
                                    }
                                }
                                else
                                {
                                    // After showing the area, a new click recomputes the same
                                    // division with the new point. A cancel stores (0,0) and
                                    // leaves selecting false, which ends the search loop and keeps
                                    // the last preview as the parcel.
                                    selecting = false;
                                    Cursor.Current = Cursors.Default;
                                    doc.Prompt(I18n.TXT("@GODVC_string5").Substring(1) + subArea.ToString("0.00") + " ha" + I18n.TXT("@GODVC_string6"));
                                    doc.ToolTipText = I18n.TXT("@GODVC_string5").Substring(1) + subArea.ToString("0.00") + " ha" + I18n.TXT("@GODVC_string6");
                                    statusCode = doc.ActionUtility.getUserPoint(out ptAreaSelec1);
                                    doc.Prompt(I18n.TXT("@GOFARM_string23"));
                                    doc.ToolTipText = "";
                                    if (statusCode == StatusCode.Success && ptAreaSelec1 != null)
                                    {
                                        selecting = true;
                                        pointToReference = new NetTopologySuite.Geometries.Coordinate(ptAreaSelec1.x, ptAreaSelec1.y);
                                    }
                                    else
                                    {
                                        pointToReference = new NetTopologySuite.Geometries.Coordinate(0, 0);
                                    }
                                }
                            }
                            catch
                            {
                                loopError = true;
                                break;
                            }
                        }
                        // The step is reset to 1, but tmpoxy and areaRef are kept, so the next
                        // parcel's search continues from the last offset.
                        tmpox = 1;

                        //Done
                        if (selAreaHa > 0) addPolyline(ptsMin, divedLayout, 1);
                        doc.Redraw(true);
                        if (loopError) break;
                        // The next division uses the remaining part from this pass as its
                        // direction geometry; the border coordinates stay the same.
                        coordsPolyDirection = ptsOut;

                        // Click mode asks for the next parcel's reference point; a cancel ends the
                        // outer loop, because selecting stays false.
                        if (selAreaHa == 0)
                        {
                            Cursor.Current = Cursors.Default;
                            selecting = false;
                            doc.Prompt(I18n.TXT("@GODVC_string3").Substring(1));
                            doc.ToolTipText = I18n.TXT("@GODVC_string3").Substring(1);
                            statusCode = doc.ActionUtility.getUserPoint(out ptAreaSelec1);
                            doc.Prompt(I18n.TXT("@GOFARM_string23"));
                            doc.ToolTipText = "";
                            if (statusCode == StatusCode.Success && ptAreaSelec1 != null)
                            {
                                selecting = true;
                                pointToReference = new NetTopologySuite.Geometries.Coordinate(ptAreaSelec1.x, ptAreaSelec1.y);
                            }
                            else
                            {
                                pointToReference = new NetTopologySuite.Geometries.Coordinate(0, 0);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), I18n.TXT("@GOFARM_string69"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                commandEnd(151, true, true, true, true, sender);
            }
        }

        /// <summary>
        /// Finds the crossing angle the engine rates best against the selected row polylines,
        /// within the dialog's ideal angle and tolerances. It reports total and in-tolerance
        /// lengths and can draw marker lines and a reference centerline.
        /// </summary>
        private void MelhorAnguloCruza_Click(object sender, EventArgs e)
        {
            if (!verifyLogin(true)) return;
            buttonHelpLink("GOCRO");
            commandInit("GOCRO", true, true, false, true, sender);
            try
            {
                double selAngle = -1;
                double totLineth = 0;
                double totOTLineth = 0;
                List<List<NetTopologySuite.Geometries.Coordinate>> intersectPoints = new List<List<NetTopologySuite.Geometries.Coordinate>>();
                List<List<NetTopologySuite.Geometries.Coordinate>> intersectPointsLt = new List<List<NetTopologySuite.Geometries.Coordinate>>();
                List<NetTopologySuite.Geometries.Coordinate> centerPline = new List<NetTopologySuite.Geometries.Coordinate>();


                // Markers from the previous run are flagged deleted before the dialog opens, even
                // if this run is then cancelled.
                for (int y = 0; y < LIDSCROSSING.Count; y++) LIDSCROSSING[y].Deleted = true;
                doc.Redraw(true);
                CROSSINGANG crossDLG = new CROSSINGANG();
                crossDLG.ShowDialog();
                var result = AGENGINE._crossingangRet.RETURN;
                if (result == 1)
                {
                    vdSelection selPlines = cmdSelection(I18n.TXT("@GOFARM_string3").Substring(1), "USER");
                    if (selPlines == null || selPlines.Count < 1) return;
                    Cursor.Current = Cursors.WaitCursor;
                    double ang = AGENGINE._crossingangRet.IDEANG;
                    double angTol = AGENGINE._crossingangRet.TOL;
                    List<List<NetTopologySuite.Geometries.Coordinate>> listPolyLineRows = new List<List<NetTopologySuite.Geometries.Coordinate>>();
                    for (int i = 0; i < selPlines.Count; i++)
                    {
                        if (selPlines[i] is vdFigures.vdPolyline)
                        {
                            vdFigures.vdPolyline polyline = selPlines[i] as vdFigures.vdPolyline;
                            List<NetTopologySuite.Geometries.Coordinate> coords = new List<NetTopologySuite.Geometries.Coordinate>();
                            for (int y = 0; y < polyline.VertexList.Count; y++)
                            {
                                coords.Add(new NetTopologySuite.Geometries.Coordinate(polyline.VertexList[y].x, polyline.VertexList[y].y));
                            }
                            // Coordinates that repeat earlier ones are removed, first occurrences
                            // keep their order, and a closing vertex that equals the first is
                            // dropped.
                            coords = coords.Distinct().ToList();
                            listPolyLineRows.Add(coords);
                        }
                    }
                    if (listPolyLineRows.Count > 0)
                    {
                        // The engine returns best as -1 when no angle qualifies, which leads to
                        // the message in the else branch.
                        var ret = AGENGINE.AGK_BEST_ANGLE(listPolyLineRows, ang, angTol, AGENGINE._crossingangRet.TOLHIG, AGENGINE._crossingangRet.TOLLOW);
                        selAngle = ret.best;
                        totLineth = ret.totLineth;
                        totOTLineth = ret.totOTLineth;
                        intersectPoints = ret.intersectPoints;
                        intersectPointsLt = ret.intersectPointsLt;
                        centerPline = ret.centerPline;


                        vdLayer divedLayout = doc.Layers.FindName("0");

                        if (selAngle > -1)
                        {
                            if (AGENGINE._crossingangRet.ISSUES)
                            {
                                // LIDSCROSSING is replaced only when markers are requested, so the
                                // next run deletes just this run's red and cyan lines.
                                LIDSCROSSING = new List<vdFigures.vdPolyline>();
                                foreach (var coords in intersectPoints)
                                {
                                    vdFigures.vdPolyline line = addPolyline(coords, divedLayout, 0);
                                    line.PenColor.SystemColor = Color.Red;
                                    LIDSCROSSING.Add(line);
                                }
                                foreach (var coords in intersectPointsLt)
                                {
                                    vdFigures.vdPolyline line = addPolyline(coords, divedLayout, 0);
                                    line.PenColor.SystemColor = Color.Cyan;
                                    LIDSCROSSING.Add(line);
                                }
                            }
                            if (AGENGINE._crossingangRet.REFERENCE)
                            {
                                // The centerline is not added to LIDSCROSSING, so the next run
                                // does not delete it.
                                vdFigures.vdPolyline polyline = addPolyline(centerPline, divedLayout, 0);
                            }
                            doc.Redraw(true);

                            // The percentage is totOTLineth divided by totLineth times 100, so
                            // lengths of 200 and 150 give 75.00 %. A total of 0 yields a
                            // non-finite double rather than an exception.
                            string mn = I18n.TXT("@GOCRO_string2") + selAngle.ToString("0.00") + "\n\n" + "Total: " + totLineth.ToString("0.00") + " m" + "\n" + totOTLineth.ToString("0.00") + " m" + " (" + (totOTLineth / totLineth * 100).ToString("0.00") + " %) Ok!";
                            MessageBox.Show(mn, I18n.TXT("@GOCRO_string1"), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                        }
                        else
                        {
                            System.Windows.Forms.MessageBox.Show(I18n.TXT("@GOCRO_string3"));
                        }
                    }
                    Cursor.Current = Cursors.Default;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), I18n.TXT("@GOFARM_string69"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                commandEnd(152, true, true, true, true, sender);
            }
        }

        /// <summary>
        /// Runs the engine's self-intersection test on each selected polyline. For each hit, a copy
        /// of the tested outline is drawn wide on the SELF-INTERSECTS layer, and the returned
        /// points are drawn in green.
        /// </summary>
        private void selfintersectDetection_Click(object sender, EventArgs e)
        {
            if (!verifyLogin(true)) return;
            buttonHelpLink("GOSID");
            commandInit("GOSID", true, true, false, true, sender);
            try
            {
                // The layer is set up before the selection prompt, so it is prepared even if the
                // user then cancels.
                vdLayer selfIntLayout = criaLayer("SELF-INTERSECTS", false, Color.Red);
                vdSelection selPlines = cmdSelection(I18n.TXT("@GOFARM_string3").Substring(1), "USER");
                if (selPlines == null || selPlines.Count < 1) return;
                for (int i = 0; i < selPlines.Count; i++)
                {
                    if (selPlines[i] is vdFigures.vdPolyline)
                    {
                        vdFigures.vdPolyline polyline = selPlines[i] as vdFigures.vdPolyline;
                        NetTopologySuite.Geometries.CoordinateList coords = new NetTopologySuite.Geometries.CoordinateList();
                        for (int y = 0; y < polyline.VertexList.Count; y++) coords.Add(new NetTopologySuite.Geometries.Coordinate(polyline.VertexList[y].x, polyline.VertexList[y].y));
                        // For closed polylines the first vertex is appended, so the segment back
                        // to the start is tested too.
                        if (polyline.Flag == VdConstPlineFlag.FLAG_CLOSED) coords.Add(new NetTopologySuite.Geometries.Coordinate(polyline.VertexList[0].x, polyline.VertexList[0].y));
                        var ret = AGE.AGENGINE.AGE_SELF_INTERSECTS(coords);
                        var successful = ret.successful;
                        var ptSelf = ret.sList;

                        if (successful)
                        {
                            // The tested outline is always added with flag 1, closed, even when
                            // the source polyline was open.
                            vdFigures.vdPolyline polylineNew = addPolyline(coords, selfIntLayout, 1);
                            polylineNew.PenWidth = 10;
                            int closedPLine = 0;
                            // If the returned points start and end within 0.01 of each other, the
                            // duplicate end is dropped and the green polyline is closed; for
                            // example, (0,0) and (0.005,0) are 0.005 apart, so it closes. First()
                            // throws if the engine returns an empty list, and the outer catch
                            // reports that.
                            if (ptSelf.First().Distance(ptSelf.Last()) < 0.01)
                            {
                                ptSelf.RemoveAt(ptSelf.Count - 1);
                                closedPLine = 1;
                            }
                            addPolyline(ptSelf, selfIntLayout, closedPLine, Color.Green);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), I18n.TXT("@GOFARM_string69"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                commandEnd(153, true, true, true, true, sender);
            }
        }

        /// <summary>
        /// Repeatedly shows the brush dialog and applies the chosen name, color and closed-only
        /// option to the current grip selection, until the dialog returns 0.
        /// </summary>
        private void MatchProps_Click(object sender, EventArgs e)
        {
            if (!verifyLogin(true)) return;
            buttonHelpLink("GOMAT");
            commandInit("GOMAT", true, false, false, true, sender);
            try
            {
                while (true)
                {
                    vdSelection selLines = new vdSelection();
                    // The grip selection is read again on every loop pass; with nothing gripped,
                    // an empty selection is passed to MatchProps.
                    vdSelection selectionsg1 = this.doc.GetGripSelection();
                    if (selectionsg1.Count > 0)
                    {
                        selLines = selectionsg1;
                        doc.CommandAction.RegenAll();
                    }

                    CUSTOM_BRUSH brushDLG = new CUSTOM_BRUSH();
                    brushDLG.ShowDialog();
                    var result = AGENGINE._brushesRet.RETURN;
                    // Only RETURN 1 applies properties and only 0 ends the loop; any other value
                    // simply shows the dialog again.
                    switch (result)
                    {
                        case 1:
                            {
                                MatchProps(selLines, AGENGINE._brushesRet.NAME, AGENGINE._brushesRet.COLOR, AGENGINE._brushesRet.CLOSEDONLY);
                                break;
                            }
                    }

                    if (result == 0)
                    {
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), I18n.TXT("@GOFARM_string69"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                commandEnd(154, true, true, true, true, sender);
            }
        }
   
    }
}
