/*
 * Implements five drawing commands of the main form that pass geometry to the AGENGINE routines
 * and draw the results back into the VectorDraw document. Each click handler follows the same
 * order: verifyLogin gates it, buttonHelpLink and commandInit open the command, prompts or a modal
 * dialog collect input, and commandEnd in a finally block closes it. Dialog results are not
 * returned by the dialogs themselves but read afterwards from static fields on AGENGINE, or set
 * beforehand on the dialog class. Import and export tie drawn figures to classification records
 * through the figure handle, stored as a decimal string in each record's Code. Coordinates are
 * reprojected between EPSG 4326 and the document's configured EPSG code.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using AGE;
using AGInterfaces;
using AGK_Translation_Loader;
using NetTopologySuite.Geometries;
using NetTopologySuite.Operation.Buffer;
using Teltano.FieldData;
using Teltano.GeoAPI;
using VectorDraw.Actions;
using VectorDraw.Geometry;
using VectorDraw.Professional.Actions;
using VectorDraw.Professional.ActionUtilities;
using VectorDraw.Professional.Constants;
using VectorDraw.Professional.vdCollections;
using VectorDraw.Professional.vdFigures;
using VectorDraw.Professional.vdObjects;
using VectorDraw.Professional.vdPrimaries;
using VectorDraw.Render;
using Layer = VectorDraw.Professional.vdPrimaries.vdLayer;
using Point = Teltano.FieldData.Point;
using Polyline = VectorDraw.Professional.vdFigures.vdPolyline;
using Text = VectorDraw.Professional.vdFigures.vdText;
using APObject = AGInterfaces.Models.CLASSIFICATION_DATA.APObject;
using CLASSIFICATION_DATA = AGInterfaces.Models.CLASSIFICATION_DATA;

namespace IxlaBex
{
    public partial class Form1 : Form
    {
        //gofarm_headlands
        private void conectar_headlands_Click(object sender, EventArgs e)
        {
            // The login check runs before commandInit, so a failed check returns without opening a
            // command and commandEnd is never reached.
            if (!verifyLogin(true)) return;

            buttonHelpLink("GOTRA");
            commandInit("GOTRA", true, true, false, true, sender);

            try
            {
                // The transition polyline is drawn on the layer returned here, which is fetched
                // before any prompt so it exists even if the user cancels.
                var layer = criaLayer(LAY_GUIDELINES, false, GUIDELINES_COLOR);
                doc.Prompt("Start Point: ");
                doc.ToolTipText = @"Start Point: ";
                StatusCode status =
                    doc.ActionUtility.getUserPoint(out var startPoint);
                doc.Prompt(I18n.TXT("@GOFARM_string23"));
                doc.ToolTipText = "";
                // A cancelled or missing start point returns from inside the try, so the finally
                // block still calls commandEnd.
                if (status == StatusCode.Cancel || startPoint == null) return;

                doc.Prompt("End Point: ");
                doc.ToolTipText = @"End Point: ";
                var endPoint = (gPoint)doc.ActionUtility.getUserRefPointLine(startPoint);
                doc.Prompt(I18n.TXT("@GOFARM_string23"));
                doc.ToolTipText = "";
                if (endPoint == null) return;

                // The two picked points serve twice: as opposite corners of the crossing window
                // below, and later as the line handed to the transition routine.
                var corners = new gPoints { startPoint, endPoint };

                var selection = new vdSelection("ents");
                selection.SetUnRegisterDocument(doc);
                // A crossing window also picks figures that only partly overlap the rectangle, not
                // just those fully inside it.
                bool selected = selection.Select(RenderSelect.SelectingMode.CrossingWindowRectangle, corners);

                // The filter narrows the selection to polylines on the GUIDELINES layer of the
                // active layout, which is why each item can be cast to Polyline below.
                var filter = new vdFilterObject();
                string layoutName = doc.ActiveLayOut.Name;
                filter.LayOuts.AddItem(layoutName);
                filter.Types.AddItem("vdPolyline");
                filter.Layers.AddItem("GUIDELINES");
                selection.ApplyFilter(filter);

                var rings = new List<List<Coordinate>>();
                for (int i = 0; i < selection.Count; i++)
                {
                    var polyline = selection[i] as Polyline;
                    // A polyline counts as closed when its start and end are within 0.01 drawing
                    // units in 2D, whatever its close flag says; open guidelines are skipped and
                    // left in the drawing.
                    if (polyline.getStartPoint().Distance2D(polyline.getEndPoint()) < 0.01)
                    {
                        var ring = new List<Coordinate>();
                        for (int j = 0; j < polyline.VertexList.Count; j++)
                            ring.Add(new Coordinate(((gPoint)polyline.VertexList[j]).x, ((gPoint)polyline.VertexList[j]).y));
                        // The first vertex is appended again so the ring ends where it starts. For
                        // vertices (0,0),(10,0),(10,10) the ring becomes
                        // (0,0),(10,0),(10,10),(0,0); a polyline whose last vertex already equals
                        // its first ends up with that point twice.
                        ring.Add(new Coordinate(((gPoint)polyline.VertexList[0]).x, ((gPoint)polyline.VertexList[0]).y));
                        rings.Add(ring);
                        // Each closed guideline that feeds the transition is marked deleted, so
                        // only the computed transition remains in its place after the regen.
                        polyline.Deleted = true;
                    }
                }

                var line = new List<Coordinate>
                    { new Coordinate(corners[0].x, corners[0].y), new Coordinate(corners[1].x, corners[1].y) };
                // Every collected ring and the user's two-point line go to the engine in one call,
                // and the single coordinate list it returns is drawn as one open polyline.
                var transition = AGENGINE.AGE_HEADLAND_TRANSITION(rings, line);
                addPolyline(transition, layer, 0);
                Cursor.Current = Cursors.Default;
                doc.CommandAction.RegenAll();
            }
            catch (Exception ex)
            {
                // Any failure, including engine errors, is shown with the full exception text
                // rather than being rethrown.
                MessageBox.Show(ex.ToString(), I18n.TXT("@GOFARM_string69"), MessageBoxButtons.OK,
                    MessageBoxIcon.Hand);
            }
            finally
            {
                commandEnd(Protect.CFID.CFTRA, true, true, true, true, sender);
            }
        }

        //gofarm_manager
        private void manager_Click(object sender, EventArgs e)
        {
            if (!verifyLogin(true)) return;

            buttonHelpLink("GOAGX");
            commandInit("GOAGX", true, true, false, true, sender);

            try
            {
                // An empty file name means the drawing has never been saved; the manager is
                // refused in that case.
                if (doc.FileName == "")
                {
                    MessageBox.Show(I18n.TXT("@GOFARM_string82"), I18n.TXT("@GOFARM_string68"), MessageBoxButtons.OK,
                        MessageBoxIcon.Exclamation);
                    return;
                }

                // If the classification file is missing, it is seeded with an empty APObjects
                // array so the manager and AGE_READ_CLASSIFICATION have a valid document to load.
                if (!File.Exists(AGENGINE.AGE_CLA_FILENAME)) File.WriteAllText(AGENGINE.AGE_CLA_FILENAME, @"{""APObjects"":[]}");

                var manager = new MANAGER();
                manager.ShowDialog();
                // The dialog reports its outcome through AGENGINE._managerRet, which must be read
                // after ShowDialog returns; 1 means export the selection, 2 means import the
                // chosen files, and any other value does nothing.
                int result = AGENGINE._managerRet.RETURN;

                Cursor.Current = Cursors.WaitCursor;
                switch (result)
                {
                    case 1:
                        // On export, the SAFRA value from the dialog and the static MANAGER.RAIZ
                        // root are passed on to build the output folders.
                        aeSaveLines(AGENGINE._managerRet.SAFRA, MANAGER.RAIZ);
                        break;
                    case 2:
                        aeImportLines(AGENGINE._managerRet.FILES);
                        break;
                }

                Cursor.Current = Cursors.Default;
                doc.CommandAction.RegenAll();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), I18n.TXT("@GOFARM_string69"), MessageBoxButtons.OK,
                    MessageBoxIcon.Hand);
            }
            finally
            {
                commandEnd(Protect.CFID.CFAGX, true, true, true, true, sender);
            }
        }

        /// <summary>
        /// Imports features from the given files into the drawing and records each one in the
        /// classification file, keyed by the handle of the figure created for it.
        /// </summary>
        private void aeImportLines(List<string> FILES)
        {
            // An empty list returns before anything is purged or read.
            if (FILES.Count < 1) return;

            aePurgeClass();

            // The document's EPSG code is the target of every reprojection below; incoming
            // coordinates are always treated as EPSG 4326.
            int epsgCode = Convert.ToInt32(COORDINATES.AE_EPSG_CODE);
            // The classification data is loaded before the loop so each AGE_ADD_CLASSIFICATION
            // call adds to the current records, which are written back once after all files.
            AGENGINE.AGE_READ_CLASSIFICATION();
            foreach (string file in FILES)
            {
                var objects = AGENGINE.AE_EXTRACT_AGX(file);
                foreach (var info in objects)
                {
                    var coords = new List<Coordinate>();
                    // Features with two or more coordinates become polylines; features with one
                    // coordinate become points.
                    if (info.COORDS.Count > 1)
                    {
                        var points = new List<Point>();
                        foreach (var coord in info.COORDS)
                        {
                            var source = new Point(coord.X, coord.Y);
                            var projected = CS_Convertion.Reproject(source, 4326, epsgCode);
                            coords.Add(new Coordinate(projected.X, projected.Y));
                            // The record keeps the projected Z, while the drawn polyline is built
                            // from X and Y only.
                            points.Add(new Point { X = projected.X, Y = projected.Y, Z = projected.Z });
                        }

                        // New polylines go on layer "0", and the Z coordinate is dropped from the
                        // drawn geometry.
                        var polyline = addPolyline(coords, doc.Layers.FindName("0"), 0);
                        if (polyline != null)
                        {
                            // DATA holds '#'-separated fields: 0 client, 1 farm, 2 field, 3 group,
                            // 4 type, 5 group number, 7 rate; field 6 is not read. For
                            // "A#B#C#G#T#01##2.5" this gives client A, group G, type T, group
                            // number 01 and rate 2.5. Fewer than eight fields throws an index
                            // error.
                            string[] fields = info.DATA.Split('#');
                            string client = fields[0];
                            string farm = fields[1];
                            string field = fields[2];
                            string type = fields[4];
                            string group = fields[3];
                            string groupNr = fields[5];
                            string rate = fields[7];
                            string groupName = group;

                            var apObject = new APObject();
                            // Code stores the new figure's handle as a decimal string, which
                            // aeSaveLines later matches against selected figures.
                            apObject.Code = polyline.Handle.ToString();
                            apObject.GroupNr = groupNr;
                            apObject.Client = client;
                            apObject.Farm = farm;
                            apObject.Field = field;
                            apObject.Group = group;
                            apObject.Type = type;
                            if (rate == "")
                                apObject.Rate = null;
                            else
                                apObject.Rate = Convert.ToDouble(rate);
                            apObject.Coords = points;
                            // The feature type is passed separately as the last argument as well
                            // as in apObject.Type.
                            AGENGINE.AGE_ADD_CLASSIFICATION(apObject, true, false, false, type);
                        }
                    }
                    else
                    {
                        // Single-coordinate features take this branch; a feature with no
                        // coordinates also lands here and throws when COORDS[0] is read.
                        var sourcePoint = new Point(Convert.ToDouble(info.COORDS[0].X), Convert.ToDouble(info.COORDS[0].Y),
                            Convert.ToDouble(info.COORDS[0].Z));
                        var projectedPoint = CS_Convertion.Reproject(sourcePoint, 4326, epsgCode);
                        coords.Add(new Coordinate(projectedPoint.X, projectedPoint.Y));
                        var points = new List<Point>();
                        points.Add(new Point { X = projectedPoint.X, Y = projectedPoint.Y, Z = projectedPoint.Z });

                        // The point is inserted at Z 0 even though the record keeps the projected
                        // Z.
                        var point = addPoint(new List<double> { projectedPoint.X, projectedPoint.Y, 0 }, doc.Layers.FindName("0"));
                        if (point != null)
                        {
                            string[] fields = info.DATA.Split('#');
                            string client = fields[0];
                            string farm = fields[1];
                            string field = fields[2];
                            string type = fields[4];
                            string group = fields[3];
                            string groupNr = fields[5];
                            string rate = fields[7];
                            string groupName = group;

                            var apObject = new APObject();
                            apObject.Code = point.Handle.ToString();
                            apObject.GroupNr = groupNr;
                            apObject.Client = client;
                            apObject.Farm = farm;
                            apObject.Field = field;
                            apObject.Group = group;
                            apObject.Type = type;
                            if (rate == "")
                                apObject.Rate = null;
                            else
                                apObject.Rate = Convert.ToDouble(rate);
                            apObject.Coords = points;
                            AGENGINE.AGE_ADD_CLASSIFICATION(apObject, true, false, false, type);
                        }
                    }
                }
            }

            // The classification file is written once, after every file has been processed, so an
            // exception part way through leaves the added records unsaved.
            AGENGINE.AGE_WRITE_CLASSIFICATION();
            // After the write, the classification is refreshed through TemaClass and aePurgeClass,
            // then the view zooms to the drawing extents so the imported features are visible.
            TemaClass("CFTS", false);
            aePurgeClass();
            doc.CommandAction.Zoom("E", 0, 0);
        }

        /// <summary>
        /// Exports the classification records of the user's selected polylines and points, grouped
        /// into one project file per SAFRA, client, farm and field combination.
        /// </summary>
        private void aeSaveLines(string SAFRA, string RAIZ)
        {
            vdSelection selection = cmdSelection(I18n.TXT("@GOFARM_string4").Substring(1), "USER");
            if (selection == null || selection.Count < 1) return;

            Cursor.Current = Cursors.Default;
            var filter = new vdFilterObject();
            string layoutName = doc.ActiveLayOut.Name;
            filter.LayOuts.AddItem(layoutName);
            // Only polylines and points in the active layout are kept, since these are the figure
            // types the import creates.
            filter.Types.AddRange(new StringArray(new[] { "vdPolyline", "vdPoint" }));
            selection.ApplyFilter(filter);
            var handles = new List<string>();
            // Handles are collected as decimal strings to match the format stored in each record's
            // Code.
            foreach (vdFigure figure in selection) handles.Add(figure.Handle.ToString());


            //extrair dados dos dap_classification segundo safra/cliente/fazenda/talhao
            var names = new List<string>();
            var groups = new List<List<AGENGINE.DAP_INFO>>();
            // _CLA_DATA is replaced with a new instance before reading, so the loop sees only what
            // the file holds now.
            AGENGINE._CLA_DATA = new CLASSIFICATION_DATA();
            AGENGINE.AGE_READ_CLASSIFICATION();
            var data = AGENGINE._CLA_DATA;
            int count = data.APObjects.Count;
            var keys = new List<string>();
            for (int i = 0; i < count; i++)
            {
                var info = new AGENGINE.DAP_INFO();
                string client = null;
                string farm = null;
                string field = null;
                string groupName = null;
                string type = null;
                string groupNr = null;
                string group = null;
                string rate = null;
                // Records without a Code, or whose Code is not among the selected handles, are
                // skipped.
                if (data.APObjects[i].Code != null)
                {
                    string code = data.APObjects[i].Code;
                    if (handles.Contains(code)) //deve existir no arq
                    {
                        client = Convert.ToString(data.APObjects[i].Client); //prod
                        farm = Convert.ToString(data.APObjects[i].Farm); //fazenda
                        field = Convert.ToString(data.APObjects[i].Field); //talhao
                        type = Convert.ToString(data.APObjects[i].Type);
                        groupNr = Convert.ToString(data.APObjects[i].GroupNr);
                        // Convert.ToString turns a null rate into an empty string, which the
                        // import maps back to a null rate, so an unset rate survives a save and
                        // reload.
                        rate = Convert.ToString(data.APObjects[i].Rate);
                        group = Convert.ToString(data.APObjects[i].Group);
                        // Empty group and group number default to "00" in the exported data.
                        if (group == "") group = "00";
                        groupName = group;
                        if (groupNr == "") groupNr = "00";

                        info.COORDS = new List<Point>();
                        int epsgCode = Convert.ToInt32(COORDINATES.AE_EPSG_CODE);
                        // The stored decimal handle is turned into hexadecimal for vdHandle; for
                        // example a Code of "255" becomes "FF". A Code that is not a decimal
                        // integer throws here.
                        string hex = Convert.ToInt32(code).ToString("X");
                        var handle = new vdHandle(hex);
                        vdFigure found = null;
                        var obj = doc.FindFromHandle(handle, typeof(vdFigure));
                        if (obj != null && obj is vdFigure) found = obj as vdFigure;
                        // The exact runtime type name is compared, so only plain vdPolyline
                        // figures take the polyline path.
                        if (found != null && found.GetType().ToString() == "VectorDraw.Professional.vdFigures.vdPolyline")
                        {
                            var polyline = found as Polyline;
                            if (polyline != null)
                            {
                                var points = new List<Point>();
                                for (int k = 0; k < polyline.VertexList.Count; k++)
                                {
                                    var source = new Point(polyline.VertexList[k].x, polyline.VertexList[k].y);
                                    // Reprojection runs in the reverse direction to the import,
                                    // from the document's EPSG code back to 4326, with Z fixed at
                                    // 0.
                                    var projected = CS_Convertion.Reproject(source, epsgCode, 4326);
                                    points.Add(new Point(projected.X, projected.Y, 0));
                                }

                                // A polyline flagged closed gets its first point appended so the
                                // exported ring ends where it starts; open polylines are written
                                // as they are.
                                if (polyline.Flag == VdConstPlineFlag.PlFlagCLOSE) points.Add(points[0]);
                                info.COORDS = points;
                            }
                        }
                        else
                        {
                            var point = found as vdPoint;
                            if (point != null)
                            {
                                var points = new List<Point>();
                                var source = new Point(point.InsertionPoint.x, point.InsertionPoint.y);
                                var projected = CS_Convertion.Reproject(source, epsgCode, 4326);
                                points.Add(new Point(projected.X, projected.Y, 0));
                                info.COORDS = points;
                            }
                        }

                        // DATA is rebuilt in the same eight-field layout the import reads, with
                        // field 6 left empty and the rate last.
                        info.DATA = client + "#" + farm + "#" + field + "#" + groupName + "#" + type + "#" + groupNr + "#" + "" + "#" +
                                   rate;

                        // Records sharing the same SAFRA, client, farm and field are gathered
                        // under one key; keys and groups are parallel lists, so index i of keys
                        // names the group at index i.
                        string key = SAFRA + "#" + client + "#" + farm + "#" + field;
                        if (keys.Contains(key)) //produtores existentes
                        {
                            int index = keys.IndexOf(key);
                            groups[index].Add(info);
                        }
                        else
                        {
                            keys.Add(key);
                            groups.Add(new List<AGENGINE.DAP_INFO> { info });
                        }
                    }
                }
            }

            for (int i = 0; i < keys.Count; i++)
            {
                string key = keys[i];
                string[] parts = key.Split('#');
                // The folder path nests SAFRA, client, farm and field under RAIZ, which is joined
                // without a separator. For RAIZ "R\", SAFRA "S1", client "C", farm "F", field "T"
                // this gives R\S1\C\F\T\.
                string folder = RAIZ + SAFRA + "\\" + parts[1] + "\\" + parts[2] + "\\" + parts[3] + "\\";
                // CreateDirectory makes every missing level in one call and does nothing if the
                // folder already exists.
                Directory.CreateDirectory(folder);
                // The file name is the whole key plus an extension, for example S1#C#F#T.AGX in
                // the folder above.
                string fileName = folder + key + ".AGX";
                // An existing .AGX file of the same name is deleted, and the project itself is
                // written under the same name with the .AGD extension.
                if (File.Exists(fileName)) File.Delete(fileName);
                fileName = Path.ChangeExtension(fileName, ".AGD");
                AGENGINE.AGE_WRITE_PROJECT(fileName, groups[i]);
            }
        }

        //gofarm_subdivide
        private void subdivideField_Click(object sender, EventArgs e)
        {
            if (!verifyLogin(true)) return;

            buttonHelpLink("GOFDV");
            commandInit("GOFDV", true, true, false, true, sender);

            try
            {
                vdFigure entity = null;
                Polyline boundary = null;
                // The prompt repeats until the user picks a polyline whose close flag is set; any
                // other pick is cleared and asked for again, while a non-success status ends the
                // command.
                while (entity == null)
                {
                    doc.Prompt(I18n.TXT("@DIVIDIR_string1").Substring(1));
                    doc.ToolTipText = I18n.TXT("@DIVIDIR_string1").Substring(1);
                    StatusCode pickStatus =
                        doc.ActionUtility.getUserEntity(out entity, out var pickPoint);
                    doc.Prompt(I18n.TXT("@GOFARM_string23"));
                    doc.ToolTipText = "";
                    if (!(pickStatus == StatusCode.Success)) return;
                    if (entity != null && entity.GetType().ToString() == "VectorDraw.Professional.vdFigures.vdPolyline")
                    {
                        boundary = entity as Polyline;
                        if (boundary.Flag == VdConstPlineFlag.PlFlagCLOSE) break;
                    }

                    entity = null;
                }

                doc.Prompt(I18n.TXT("@DIVIDIR_string2").Substring(1));
                doc.ToolTipText = I18n.TXT("@DIVIDIR_string2").Substring(1);
                StatusCode status =
                    doc.ActionUtility.getUserPoint(out var startPoint);
                doc.Prompt(I18n.TXT("@GOFARM_string23"));
                doc.ToolTipText = "";
                if (status == StatusCode.Cancel || startPoint == null) return;

                doc.Prompt(I18n.TXT("@DIVIDIR_string3").Substring(1));
                doc.ToolTipText = I18n.TXT("@DIVIDIR_string3").Substring(1);
                var endPoint = (gPoint)doc.ActionUtility.getUserRefPointLine(startPoint);
                doc.Prompt(I18n.TXT("@GOFARM_string23"));
                doc.ToolTipText = "";
                if (endPoint == null) return;

                Cursor.Current = Cursors.WaitCursor;

                // The ring copies the boundary's vertices and repeats the first one at the end, as
                // in the headland command.
                var ring = new List<Coordinate>();
                if (boundary != null)
                {
                    for (int i = 0; i < boundary.VertexList.Count; i++)
                        ring.Add(new Coordinate(((gPoint)boundary.VertexList[i]).x, ((gPoint)boundary.VertexList[i]).y));
                    ring.Add(new Coordinate(((gPoint)boundary.VertexList[0]).x, ((gPoint)boundary.VertexList[0]).y));
                }
                else
                    return;

                var rings = new List<List<Coordinate>> { ring };
                // The total area of the field is computed first and stored in SPLIT.ATOT before
                // the dialog opens, because the dialog reads it from that static field.
                var areas = AGENGINE.AGE_SUM_AREAS(rings);
                SPLIT.ATOT = areas[0];
                var split = new SPLIT();
                split.ShowDialog();
                // The dialog's choices are read from AGENGINE._splitRet after it closes: the
                // target area, whether a road is needed and its width.
                int result = AGENGINE._splitRet.RETURN;
                double area = AGENGINE._splitRet.AREA;
                double roadWidth = AGENGINE._splitRet.ROADW;
                bool hasRoad = AGENGINE._splitRet.HASROAD;
                // Only a result of 1 subdivides; any other result leaves the boundary untouched.
                if (result == 1)
                {
                    var lineStart = new Coordinate(startPoint.x, startPoint.y);
                    var lineEnd = new Coordinate(endPoint.x, endPoint.y);
                    // The user's line sets the division direction, and the returned parts are all
                    // added on the boundary's own layer.
                    var parts = AGENGINE.AGE_SUBDIVIDE_FIELD(ring, lineStart, lineEnd, area, hasRoad, roadWidth);
                    addAllPolylines(parts, boundary.Layer, 1, false);
                    // The original boundary is marked deleted only after its parts have been
                    // added.
                    boundary.Deleted = true;
                }

                Cursor.Current = Cursors.Default;
                doc.CommandAction.RegenAll();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), I18n.TXT("@GOFARM_string69"), MessageBoxButtons.OK,
                    MessageBoxIcon.Hand);
            }
            finally
            {
                commandEnd(Protect.CFID.CFDIV, true, true, true, true, sender);
            }
        }

        //gofarm_curves
        private void polylines2Bezier_Click(object sender, EventArgs e)
        {
            if (!verifyLogin(true)) return;

            buttonHelpLink("GOBEZ");
            commandInit("GOBEZ", true, true, false, true, sender);

            try
            {
                var bezier = new BEZIER();
                bezier.ShowDialog();
                // The dialog's settings come back through AGENGINE._bezierRet, and the figure
                // selection happens only after the dialog returns 1.
                int result = AGENGINE._bezierRet.RETURN;
                if (result == 1)
                {
                    string operation = AGENGINE._bezierRet.OPERATION;
                    double bezierFactor = AGENGINE._bezierRet.BEZIER;
                    double densify = AGENGINE._bezierRet.DENSIFY;
                    double simplify = AGENGINE._bezierRet.SIMPLIFY;
                    bool deleteOriginal = AGENGINE._bezierRet.DELETE;
                    bool method = AGENGINE._bezierRet.METHOD;
                    bool controlSpacing = AGENGINE._bezierRet.CONTROLSPC;
                    double vertexSpacing = AGENGINE._bezierRet.VTXSPC;
                    vdSelection selection = cmdSelection(I18n.TXT("@GOFARM_string4").Substring(1), "USER");
                    if (selection == null || selection.Count < 1) return;
                    Cursor.Current = Cursors.WaitCursor;
                    for (int i = 0; i < selection.Count; i++)
                    {
                        if (selection[i].GetType().ToString() == "VectorDraw.Professional.vdFigures.vdPolyline")
                        {
                            var polyline = selection[i] as Polyline;
                            var layer = polyline.Layer;
                            bool closed = polyline.Flag == VdConstPlineFlag.PlFlagCLOSE;
                            var coords = new List<Coordinate>();
                            // Plain polylines contribute their vertices directly; spline polylines
                            // are first sampled into points so the curve routines work on the
                            // visible shape.
                            if (polyline.SPlineFlag == VdConstSplineFlag.SFlagNONE)
                            {
                                for (int j = 0; j < polyline.VertexList.Count; j++)
                                {
                                    coords.Add(new Coordinate { X = polyline.VertexList[j][0], Y = polyline.VertexList[j][1] });
                                }
                            }
                            else
                            {
                                var samples = polyline.GetSamplePoints(3, 0d);
                                for (int j = 0; j < samples.Count; j++)
                                {
                                    coords.Add(new Coordinate { X = samples[j][0], Y = samples[j][1] });
                                }
                            }

                            // Closed polylines get their first coordinate repeated so the curve
                            // routines see a closed ring.
                            if (closed) coords.Add(coords[0]);
                            switch (operation)
                            {
                                // Operation "b" smooths with the Bezier routine and then
                                // simplifies with a fixed 0.05 tolerance; "s" only simplifies and
                                // "d" only densifies. Any other code leaves the coordinates
                                // unchanged, so the polyline is still redrawn as a copy.
                                case "b":
                                    coords = AGENGINE.AGE_BEZIER_CURVE(coords, bezierFactor, controlSpacing, vertexSpacing);
                                    coords = AGENGINE.AGE_SIMPLIFY_CURVE(coords, 0.05);
                                    break;
                                case "s":
                                    coords = AGENGINE.AGE_SIMPLIFY_CURVE(coords, simplify);
                                    break;
                                case "d":
                                    coords = AGENGINE.AGE_DENSIFY_CURVE(coords, densify);
                                    break;
                            }

                            // A result with fewer than two coordinates is not drawn, and the
                            // original is then kept.
                            if (coords.Count > 1)
                            {
                                var newPolyline = addPolyline(coords, layer, 0);
                                // The close flag is set on the new polyline to match the original;
                                // the repeated first point stays in its vertex list.
                                if (closed) newPolyline.Flag = VdConstPlineFlag.PlFlagCLOSE;
                                // The original is removed only when the dialog asked for it and a
                                // new polyline was created.
                                if (deleteOriginal) if (newPolyline != null) polyline.Deleted = true;
                            }
                        }
                    }
                }

                doc.CommandAction.RegenAll();
                Cursor.Current = Cursors.Default;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), I18n.TXT("@GOFARM_string69"), MessageBoxButtons.OK,
                    MessageBoxIcon.Hand);
            }
            finally
            {
                commandEnd(Protect.CFID.CFBEZ, true, true, true, true, sender);
            }
        }

        //gofarm_project
        private void projectTo2D_Click(object sender, EventArgs e)
        {
            if (!verifyLogin(true)) return;

            buttonHelpLink("GOP2D");
            // Unlike the other commands, null is passed instead of the sender to both commandInit
            // and commandEnd.
            commandInit("GOP2D", true, true, false, true, null);
            try
            {
                vdSelection selection = cmdSelection(I18n.TXT("@GOFARM_string4").Substring(1), "USER");
                if (selection == null || selection.Count < 1) return;
                Cursor.Current = Cursors.Default;

                for (int i = 0; i < selection.Count; i++)
                {
                    // Only plain vdPolyline figures are flattened; points and all other figure
                    // types in the selection are left as they are.
                    if (selection[i].GetType().ToString() == "VectorDraw.Professional.vdFigures.vdPolyline")
                    {
                        var polyline = selection[i] as Polyline;
                        if (polyline != null && polyline.VertexList.Count > 0)
                        {
                            var layer = polyline.Layer;
                            var penColor = polyline.PenColor;
                            int closed = 0;
                            if (polyline.Flag == VdConstPlineFlag.PlFlagCLOSE) closed = 1;
                            var coords = new List<Coordinate>();
                            foreach (Vertex vertex in polyline.VertexList)
                            {
                                // Only X and Y are copied, which drops any Z, so the rebuilt
                                // polyline lies in the plane Z 0.
                                coords.Add(new Coordinate { X = ((gPoint)vertex).x, Y = (vertex).y });
                            }

                            // The copy keeps the original's layer and closed state, and then the
                            // original is marked deleted.
                            addPolyline(coords, layer, closed);
                            polyline.Deleted = true;
                        }
                    }
                }

                Cursor.Current = Cursors.Default;
                doc.CommandAction.RegenAll();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), I18n.TXT("@GOFARM_string69"), MessageBoxButtons.OK,
                    MessageBoxIcon.Hand);
            }
            finally
            {
                commandEnd(Protect.CFID.CFP2D, true, true, true, true, null);
            }
        }
    }
}
