/*
 * Turns the features of a geometry layer into VectorDraw points and polylines, and holds the main
 * form's selection, window and file-command handlers. drawFeatureset copies each feature's
 * coordinates into {X, Y, Z} lists, hands them to addPoints or addPolylines, then pairs the
 * created figures with the source attribute lists by index through AddXProp. cmdSelection and
 * filterEntities drive interactive picking on the shared doc, and both restore the prompt and
 * tooltip when they finish. The window handlers run a borderless drag, maximize and restore, and
 * the close, new and open buttons work through the drawingControlItems tabs.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using VectorDraw.Professional;
using VectorDraw.Professional.vdObjects;
using VectorDraw.Professional.Constants;
using VectorDraw.Actions;
using VectorDraw.Professional.vdCollections;
using VectorDraw.Geometry;
using VectorDraw.Render;
using VectorDraw.Generics;
using VectorDraw.Professional.vdFigures;
using VectorDraw.Professional.vdPrimaries;
using VectorDraw.Professional.ActionUtilities;
using VectorDraw.Professional.Control;
using Teltano.Shapefile;
using Teltano.Licensing;
using System.IO.Compression;
using Teltano.GeoAPI;
using AGK_Translation_Loader;
using Point = System.Drawing.Point;

namespace IxlaBex
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Draws ALL Points, FieldLines or Polygons from GeometryLayer, according to the argument passed. If result is a MultiPoint or MultiPolygon, draws every feature inside.
        /// </summary>
        /// <param name="fs">Geometry layer</param>
        /// <paramref name="ADDATTS"/> whether to add attributes to drawn objects
        /// <paramref name="layPoints"/> VectorDraw layer to draw points
        /// <paramref name="layFieldLines"/> VectorDraw layer to draw polylines
        /// <paramref name="layPolygons"/> VectorDraw layer to draw polygons
        /// <paramref name="drawHatches"/> whether to draw hatches inside polygons
        /// <returns>List (of Points) of Lists (of every Polyline) of Lists (so every Polyline has its own List) of doubles, where its {X, Y, Z} coordinates are stored</returns>
        private List<List<double>> drawFeatureset(Teltano.GeoAPI.Featureset fs, bool ADDATTS, vdLayer layPoints, vdLayer layFieldLines, vdLayer layPolygons, bool drawHatches)
        {
            // Collects every vertex of every line, ring and polygon in feature order; the Point
            // case returns its own list instead.
            List<List<double>> result = new List<List<double>>();

            // Attributes are switched off for the whole layer when the first feature has an empty
            // attribute list, so one empty first feature skips attributes for every later feature
            // as well.
            if (ADDATTS && (fs?.Features.Count > 0 && fs?.Features[0].Attributes?.Count == 0))
            {
                ADDATTS = false;
            }

            // Any geometry type other than the four cases below falls through to default and
            // returns the empty result without drawing anything.
            switch (fs.GeometryType)
            {
                case Teltano.GeoAPI.GeometryType.Point:
                    // points and pointAttributesList are filled together, so index i in one always
                    // belongs to index i in the other.
                    List<List<double>> points = new List<List<double>>(); //will contain a list for every point inside this featureset
                    List<List<Teltano.GeoAPI.Attribute>> pointAttributesList = new List<List<Teltano.GeoAPI.Attribute>>();

                    foreach (dynamic feature in fs.Features)
                    {
                        Teltano.GeoAPI.Point point = (Teltano.GeoAPI.Point)feature;

                        List<double> ppoint = new List<double>(); // [x1, y1, z1] <- Point 1
                        ppoint.Add(point.point.X);
                        ppoint.Add(point.point.Y);
                        // A missing Z becomes 0, so every coordinate list has exactly three
                        // values; the 0f float literal is widened to 0.0 when added to the double
                        // list.
                        if (point.point.Z != null)
                        {
                            ppoint.Add((double)point.point.Z);
                        }
                        else { ppoint.Add(0f); }

                        //add the point to the function result list
                        if (ppoint.Count > 0)
                        {
                            points.Add(ppoint);
                            pointAttributesList.Add(point.Attributes);
                        }
                    }

                    // addPoints receives the coordinate lists and the target layer and returns the
                    // figures it created, which the loop below labels.
                    List<vdPoint> createdPoints = addPoints(points, layPoints);

                    //Adding Attributes
                    if (ADDATTS)
                    {
                        // Pairs each created point with the attribute list at the same index, so
                        // this lines up only if addPoints returns one figure per input point, in
                        // input order.
                        for (int i = 0; i < createdPoints.Count; i++)
                        {
                            vdPoint point = createdPoints[i];
                            AddXProp(point, pointAttributesList[i], "");
                        }
                    }
                    // This case returns the point list rather than result, which nothing in this
                    // case fills.
                    return (points);

                case Teltano.GeoAPI.GeometryType.Line:

                    // One entry per feature, each entry being that feature's ordered vertex list.
                    List<List<List<double>>> polylines = new List<List<List<double>>>();
                    List<List<Teltano.GeoAPI.Attribute>> polylineAttributesList = new List<List<Teltano.GeoAPI.Attribute>>();

                    foreach (dynamic feature in fs.Features)
                    {
                        Teltano.GeoAPI.Line line = (Teltano.GeoAPI.Line)feature;

                        List<List<double>> pline = new List<List<double>>();
                        foreach (var point in line.Points)
                        {
                            List<double> ppoint = new List<double>(); // [x1, y1, z1] <- Point 1
                            ppoint.Add(point.X);
                            ppoint.Add(point.Y);
                            if (point.Z != null)
                            {
                                ppoint.Add((double)point.Z);
                            }
                            else { ppoint.Add(0f); }
                            pline.Add(ppoint);

                            // The same vertex list object goes into both pline and result, so a
                            // change to one vertex shows up in both.
                            result.Add(ppoint);
                        }

                        // Lines with no vertices are left out of both polylines and
                        // polylineAttributesList, which keeps the two lists aligned for the
                        // attribute loop.
                        if (pline.Count > 0)
                        {
                            polylines.Add(pline);
                            polylineAttributesList.Add(line.Attributes);
                        }
                    }

                    // Lines go to addPolylines with 0 and false, while the polygon cases pass 1
                    // and the caller's drawHatches flag.
                    List<vdPolyline> createdFieldLines = addPolylines(polylines, layFieldLines, 0, false);

                    //Adding Attributes
                    if (ADDATTS)
                    {
                        // Index j of createdFieldLines is matched to index j of
                        // polylineAttributesList, which needs addPolylines to return its figures
                        // in input order.
                        for (int j = 0; j < createdFieldLines.Count; j++)
                        {
                            vdPolyline fieldline = createdFieldLines[j];
                            AddXProp(fieldline, polylineAttributesList[j], "");
                        }
                    }
                    return (result);


                case Teltano.GeoAPI.GeometryType.Polygon:

                    // The outer ring and each inner ring become separate entries, so a polygon is
                    // drawn as several polylines rather than one figure with holes.
                    List<List<List<double>>> polygons = new List<List<List<double>>>();
                    List<List<Teltano.GeoAPI.Attribute>> polygonAttributesList = new List<List<Teltano.GeoAPI.Attribute>>();

                    foreach (dynamic feature in fs.Features)
                    {
                        Teltano.GeoAPI.Polygon poly = (Teltano.GeoAPI.Polygon)feature;

                        List<List<double>> outerring = new List<List<double>>();

                        foreach (var point in poly.OuterRing)
                        {
                            List<double> ppoint = new List<double>(); // [x1, y1, z1] <- Point 1
                            ppoint.Add(point.X);
                            ppoint.Add(point.Y);
                            if (point.Z != null)
                            {
                                ppoint.Add((double)point.Z);
                            }
                            else { ppoint.Add(0f); }
                            outerring.Add(ppoint);

                            result.Add(ppoint);
                        }

                        if (outerring.Count > 0)
                        {
                            polygons.Add(outerring);
                            // The polygon's attribute list is added once per ring; for example, an
                            // outer ring of 5 points plus one hole of 4 points gives 2 entries in
                            // polygons, 2 copies of the same attributes here, and 9 vertices in
                            // result.
                            polygonAttributesList.Add(poly.Attributes);
                        }

                        //Take Inner Rings from Polygon (Holes)
                        foreach (Teltano.GeoAPI.Ring ring in poly.InnerRings)
                        {
                            List<List<double>> innerRings = new List<List<double>>();

                            // Hole vertices are typed explicitly as the field-data point type,
                            // which exposes X, Y and nullable Z as used below.
                            foreach (Teltano.FieldData.Point point in ring.Points)
                            {
                                List<double> ppoint = new List<double>(); // [x1, y1, z1] <- Point 1
                                ppoint.Add(point.X);
                                ppoint.Add(point.Y);
                                if (point.Z != null)
                                {
                                    ppoint.Add((double)point.Z);
                                }
                                else { ppoint.Add(0f); }
                                innerRings.Add(ppoint);

                                result.Add(ppoint);
                            }

                            // Empty holes are skipped in both lists, which keeps the ring list and
                            // the attribute list the same length.
                            if (innerRings.Count > 0)
                            {
                                polygons.Add(innerRings);
                                polygonAttributesList.Add(poly.Attributes);
                            }
                        }

                    }

                    // All rings of all polygons in the layer are drawn with a single addPolylines
                    // call onto the polygon layer.
                    List<vdPolyline> createdPolygons = addPolylines(polygons, layPolygons, 1, drawHatches);

                    //Adding Attributes
                    if (ADDATTS)
                    {
                        for (int j = 0; j < createdPolygons.Count; j++)
                        {
                            vdPolyline polygon = createdPolygons[j];
                            AddXProp(polygon, polygonAttributesList[j], "");
                        }
                    }

                    return (result);


                case Teltano.GeoAPI.GeometryType.MultiPolygon:

                    // Unlike the Polygon case, each multipolygon feature builds and draws its own
                    // ring lists, so addPolylines runs once per feature.
                    foreach (dynamic feature in fs.Features)
                    {
                        Teltano.GeoAPI.MultiPolygon multipolygon = (Teltano.GeoAPI.MultiPolygon)feature;

                        List<List<List<double>>> multipolygons = new List<List<List<double>>>();
                        List<List<Teltano.GeoAPI.Attribute>> multipolygonAttributesList = new List<List<Teltano.GeoAPI.Attribute>>();

                        foreach (Teltano.GeoAPI.Polygon poly in multipolygon.Polygons)
                        {

                            //Take Outer Ring from Polygon (Shell)
                            List<List<double>> outerring = new List<List<double>>();

                            foreach (Teltano.FieldData.Point point in poly.OuterRing)
                            {
                                List<double> ppoint = new List<double>(); // [x1, y1, z1] <- Point 1
                                ppoint.Add(point.X);
                                ppoint.Add(point.Y);
                                if (point.Z != null)
                                {
                                    ppoint.Add((double)point.Z);
                                }
                                else { ppoint.Add(0f); }
                                outerring.Add(ppoint);

                                result.Add(ppoint);
                            }

                            if (outerring.Count > 0)
                            {
                                multipolygons.Add(outerring);
                                // Every ring, outer or inner, of every member polygon carries the
                                // attributes of the whole multipolygon feature, not those of its
                                // member polygon.
                                multipolygonAttributesList.Add(multipolygon.Attributes);
                            }

                            //Take Inner Rings from Polygon (Holes)
                            foreach (Teltano.GeoAPI.Ring ring in poly.InnerRings)
                            {
                                List<List<double>> innerRings = new List<List<double>>();

                                foreach (Teltano.FieldData.Point point in ring.Points)
                                {
                                    List<double> ppoint = new List<double>(); // [x1, y1, z1] <- Point 1
                                    ppoint.Add(point.X);
                                    ppoint.Add(point.Y);
                                    if (point.Z != null)
                                    {
                                        ppoint.Add((double)point.Z);
                                    }
                                    else { ppoint.Add(0f); }
                                    innerRings.Add(ppoint);

                                    result.Add(ppoint);
                                }

                                if (innerRings.Count > 0)
                                {
                                    multipolygons.Add(innerRings);
                                    multipolygonAttributesList.Add(multipolygon.Attributes);
                                }
                            }
                        }

                        // Member polygons of a multipolygon share the polygon layer and hatch
                        // setting used by plain polygons.
                        List<vdPolyline> createdMultiPolygons = addPolylines(multipolygons, layPolygons, 1, drawHatches);

                        //Adding Attributes
                        if (ADDATTS)
                        {
                            // The index j restarts for each feature, matching the per-feature
                            // lists built above.
                            for (int j = 0; j < createdMultiPolygons.Count; j++)
                            {
                                vdPolyline polygon = createdMultiPolygons[j];
                                AddXProp(polygon, multipolygonAttributesList[j], "");
                            }
                        }
                    }

                    return (result);


                default:
                    break;
            }

            return (result);
        }

        /// <summary>
        /// Writes each attribute as an extended property on the figure, using the attribute name as
        /// the key and its raw value as the value.
        /// </summary>
        private void AddXProp(vdFigure figure, List<Teltano.GeoAPI.Attribute> ATTS, string NOMETABELA)
        {
            int count = 0;
            // Attributes are added in list order; a null list makes the foreach throw, and an
            // empty list adds nothing.
            foreach (Teltano.GeoAPI.Attribute I in ATTS)
            {
                Type att_type = I.Value?.GetType();

                // I.Value may be null, since the line above reads its type with a
                // null-conditional.
                figure.XProperties.Add(I.Name, I.Value);

                count++;
            }
        }


        /// <summary>
        /// Puts a description and a value into the command history as if the user had typed the
        /// value at a prompt.
        /// </summary>
        private static void AppendToHistory(vdDocument doc, string description, string value)
        {
            doc.Prompt(description);
            // The value is posted to the action control before getUserString runs, so that request
            // has input waiting and finishes straight away.
            doc.PostCommandActionString(doc.ActionControl, value);
            doc.ActionUtility.getUserString();
            // Clearing the prompt afterwards keeps the description from staying on the command
            // line.
            doc.Prompt(null);
        }

        /// <summary>
        /// Runs an interactive selection and returns a new vdSelection holding what was picked, or
        /// an empty one if the selection command fails.
        /// </summary>
        private vdSelection cmdSelection(string cmdTooltip, string selectionType = "USER")
        {
            // selectionInAction stays true only while CmdSelect runs and is reset on the normal
            // path below.
            selectionInAction = true;
            doc.Prompt(cmdTooltip);
            doc.ToolTipText = cmdTooltip;
            activeVdControl.FrameControl.CommandLine.History.AppendText("\r\n " + cmdTooltip);

            // The previous-selection set is emptied first so that, after CmdSelect, it holds only
            // the entities picked in this call.
            vdSelection previous = doc.Selections.FindName("VDRAW_PREVIOUS_SELSET");
            if (previous != null && previous.Count > 0) previous.RemoveAll();
            bool result = doc.CommandAction.CmdSelect(selectionType);
            doc.Prompt(I18n.TXT("@GOFARM_string23"));
            doc.ToolTipText = "";
            selectionInAction = false;

            vdSelection vdsel = new vdSelection();
            // On failure an empty selection is returned, never null, so callers can read Count
            // directly.
            if (!result) return (vdsel);
            previous = doc.Selections.FindName("VDRAW_PREVIOUS_SELSET");
            // Copies the picked entities into a separate selection, so later commands that refill
            // the previous-selection set leave this result as it is.
            vdsel.AddRange(previous);

            return (vdsel);
        }

        /// <summary>
        /// Dims every entity in the active layout and brings back only those that survive the
        /// filter, then asks the user to pick among them.
        /// </summary>
        private void filterEntities()
        {
            //Reference: https://codeload.github.com/OfficialVectorDraw/CS_VdProControl_ACTIONUTILITIES/zip/master
            vdEntities entities = doc.ActiveLayOut.Entities;
            vdSelection userSelection = new vdSelection();

            //first hide every entity and add it to userSelection variable
            for (int i = 0; i < entities.Count; i++)
            {
                // A FadeEffect of 50 dims the entity and ShowGrips false hides its grips; both are
                // undone below only for the entities the filters keep.
                entities[i].FadeEffect = 50;
                entities[i].ShowGrips = false;
                userSelection.Add(entities[i]);
            }

            //filter only polylines (with vdFilterObject)
            VectorDraw.Professional.vdObjects.vdFilterObject filter = new VectorDraw.Professional.vdObjects.vdFilterObject();
            // Only vdPolyline entities pass this type filter, so points and all other entity types
            // stay faded.
            filter.Types.AddItem("vdPolyline"); //hide every vdPoint too

            //Apply the selection filter 
            userSelection.ApplyFilter(filter);

            //Apply the selection LAYER filter
            filter.Layers.AddItem("GUIDELINES");//add the layers to exclude
            // The same filter object now carries both the type list and the layer entry, so this
            // second pass checks type and layer together.
            userSelection.ApplyFilter(filter);

            //Show
            for (int i = 0; i < userSelection.Count; i++)
            {
                // Remaining polylines are drawn at full strength with grips so the user can see
                // which ones can be picked.
                userSelection[i].FadeEffect = 0;
                userSelection[i].ShowGrips = true;
            }

            //Regenerate all
            doc.CommandAction.RegenAll();
            // RegenAll runs before and after the prompt is set, so the faded state is on screen
            // while the user is being asked to pick.
            doc.Prompt(I18n.TXT("@GOFARM_string4"));
            doc.ToolTipText = I18n.TXT("@GOFARM_string4");
            doc.CommandAction.RegenAll();
            //User selection
            vdSelection selected = doc.ActionUtility.getUserSelection();
            // After picking, the prompt goes back to the default text and the tooltip is cleared.
            doc.Prompt(I18n.TXT("@GOFARM_string23"));
            doc.ToolTipText = "";
            //Show again all layers
            for (int i = 0; i < entities.Count; i++)
            {
                // Every entity is un-faded again, whatever it was filtered to, so the layout
                // returns to normal visibility.
                entities[i].FadeEffect = 0;
            }
            //Regenerate all
            doc.CommandAction.RegenAll();
        }

        private void btMinimize_Click(object sender, System.EventArgs e)
        {
            WindowState = FormWindowState.Minimized;
        }
        private void maximize(object sender, System.EventArgs e)
        {
            maximize();
        }
        /// <summary>
        /// Toggles between maximized and normal on the borderless form, swapping the button image
        /// to match the new state.
        /// </summary>
        private void maximize()
        {
            try
            {
                if (WindowState == FormWindowState.Normal)
                {
                    FormBorderStyle = FormBorderStyle.None;
                    // MaximumSize is set to the screen's working area, so a maximized borderless
                    // window does not grow over the taskbar.
                    MaximumSize = new Size(Screen.FromHandle(Handle).WorkingArea.Width, Screen.FromHandle(Handle).WorkingArea.Height);
                    // The width comes from the full screen bounds and the height from the working
                    // area, keeping the maximized height above the taskbar.
                    MaximizedBounds = new Rectangle(MaximizedBounds.X, MaximizedBounds.Y, Screen.FromHandle(Handle).Bounds.Width, Screen.FromHandle(Handle).WorkingArea.Height);
                    WindowState = FormWindowState.Maximized;

                    // Image.FromFile throws if the file is missing, and the catch below then shows
                    // the error while the window keeps its new state.
                    btMaximize.BackgroundImage = Image.FromFile("C:\\Teltano\\AgEngine\\IMAGES\\MENU\\window-restore-white-32-48.png");
                }
                else if (WindowState == FormWindowState.Maximized)
                {
                    // A minimized window matches neither branch, so this toggle does nothing in
                    // that state.
                    FormBorderStyle = FormBorderStyle.None;
                    WindowState = FormWindowState.Normal;

                    btMaximize.BackgroundImage = Image.FromFile("C:\\Teltano\\AgEngine\\IMAGES\\MENU\\maximize-white-32-48.png");
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), I18n.TXT("@GOFARM_string69"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void btClose_Click(object sender, System.EventArgs e)
        {
            //Close (quit the program)
            try
            {
                // A collapsed command panel is reset to end one pixel above GOAGX before the tabs
                // are closed.
                if (!commandsPanelExpanded && commandsPanel.Height != GOAGX.Location.Y - 1) commandsPanel.Height = GOAGX.Location.Y - 1;

                // Drawings are visited from the last to the first.
                for (int i = drawingControlItems.Count - 1; i >= 0; i--)
                {
                    VdProControl.VdProControl vdFramedControl = drawingControlItems[i].ProControl;
                    vdDocument doc = vdFramedControl.FrameControl.BaseControl.ActiveDocument;
                    // Unmodified drawings are closed without activating their tab.
                    if (doc.IsModified == false)
                    {
                        removeTab(drawingControlItems[i].ControlPanel);
                    }
                    else
                    {
                        // A modified drawing's tab is activated first, so the close step below
                        // acts on that drawing.
                        ActivateButton_Click(drawingControlItems[i].ActivateButton, e);

                        bool result = removeTab(drawingControlItems[i].ControlPanel);
                        if (result == false)
                        {
                            // A false result from removeTab stops the quit: earlier tabs are
                            // already closed, the rest stay open and the form remains open.
                            return;
                        }
                    }
                }

                // closeCommandCalled is set before Close so it is already true while the closing
                // events run.
                closeCommandCalled = true;
                Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), I18n.TXT("@GOFARM_string69"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {            
            // Logs the session out on any form close, but only when a login is active.
            if(Teltano.LicenseSystem.IsLogged()) Teltano.LicenseSystem.Logout("GoFarm");
        }

        private void FormDrag_MouseDown(object sender, MouseEventArgs e)
        {
            // Stores the cursor and form positions at mouse down; FormDrag_MouseMove moves the
            // form relative to them.
            dragging = true;
            dragCursorPoint = Cursor.Position;
            dragFormPoint = Location;
        }

        private void FormDrag_MouseMove(object sender, MouseEventArgs e)
        {
            if (dragging)
            {
                // The form moves by the cursor's offset from where the drag began: pressing at
                // (100,100) with the form at (10,10) and moving to (130,90) gives dif (30,-10) and
                // a form location of (40,0).
                Point dif = Point.Subtract(Cursor.Position, new Size(dragCursorPoint));
                Location = Point.Add(dragFormPoint, new Size(dif));
            }
        }

        private void FormDrag_MouseUp(object sender, MouseEventArgs e)
        {
            dragging = false;
        }

        private void newStripButton_Click(object sender, EventArgs e)
        {

            // Without a valid login the command stops before any drawing is created.
            if (!verifyLogin(true)) return;

            //New drawing

            try
            {
                if (activeVdControl != null) activeVdControl.FrameControl.CommandLine.History.AppendText("\r\n" + I18n.TXT("@GOFARM_string23") + " NEW");
                if (!commandsPanelExpanded && commandsPanel.Height != GOAGX.Location.Y - 1) commandsPanel.Height = GOAGX.Location.Y - 1;
                newDrawing_Click(doc, e);

                // The new drawing is marked unmodified, so closing the program removes its tab
                // without going through the modified-drawing branch.
                doc.IsModified = false;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), I18n.TXT("@GOFARM_string69"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void openStripButton_Click(object sender, EventArgs e)
        {
            if (!verifyLogin(true)) return;

            //Open drawing
            try
            {
                if (!commandsPanelExpanded && commandsPanel.Height != GOAGX.Location.Y - 1) commandsPanel.Height = GOAGX.Location.Y - 1;

                // Each open drawing needs panelsWidth of the drawings panel plus closeDrawingWidth
                // once; with panelsWidth 120, closeDrawingWidth 40 and 3 drawings open, the panel
                // must be at least 4*120+40 = 520 wide to offer the dialog.
                if (drawingsPanel.Width < (drawingControlItems.Count + 1) * panelsWidth + closeDrawingWidth)
                {
                    MessageBox.Show(I18n.TXT("@GOFARM_string76"), I18n.TXT("@GOFARM_string70"), MessageBoxButtons.OK, MessageBoxIcon.Information); //Opening a file may exceed screen size. Open only a few and try again.
                    return;
                }

                string[] fileList = null;
                // The file dialog may return one name as a string or several as a string array, so
                // both shapes are turned into fileList.
                object fileListObj = doc.GetOpenFileNameDlg(0, @"", 1);
                if (fileListObj == null) return;
                if (fileListObj is string)
                    fileList = new string[] { (string)fileListObj };
                else
                {
                    fileList = fileListObj as string[];
                }
                if (fileList == null || fileList.Length == 0) return;

                // Checked again with the real file count: in the example above, picking 2 files
                // needs 5*120+40 = 640.
                if (drawingsPanel.Width < (drawingControlItems.Count + fileList.Length) * panelsWidth + closeDrawingWidth)
                {
                    MessageBox.Show(I18n.TXT("@GOFARM_string77"), I18n.TXT("@GOFARM_string70"), MessageBoxButtons.OK, MessageBoxIcon.Information); //Opening a file may exceed screen size. Open only a few and try again.
                    return;
                }

                Cursor.Current = Cursors.WaitCursor;

                foreach (var filename in fileList)
                {
                    // Each file gets its own new drawing tab first, and openFile loads the file
                    // into it.
                    addDrawing();
                    bool result = openFile(filename);
                }

                Cursor.Current = Cursors.Default;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), I18n.TXT("@GOFARM_string69"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

        }
    }
}
