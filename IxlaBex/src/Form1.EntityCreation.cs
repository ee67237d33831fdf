/*
 * Handles drawing-command events on the main form and builds layers and entities in the active
 * drawing. startCmd disables the form's controls when a command begins. finishCmd and endCmd
 * re-enable them and keep a leading '*' on the drawing's tab caption while the document has
 * unsaved changes. defineLayers and generateLayers read options through AGENGINE and get one layer
 * per category from criaLayer, which returns the existing layer or creates it. The add* helpers
 * turn nested coordinate lists into polylines or points on a given layer and append them to the
 * active layout, and the Save* methods store values under named keys of the document's Dwg user
 * table.
 */
using AGE;
using AGK_Translation_Loader;
using NetTopologySuite.Geometries;
using System;
using System.Windows.Forms;
using System.Linq;
using System.Collections.Generic;
using System.Drawing;
using VectorDraw.Professional.Constants;
using VectorDraw.Professional.vdCollections;
using VectorDraw.Professional.vdFigures;
using VectorDraw.Professional.vdPrimaries;
using VectorDraw.Professional.vdObjects;
using VdProControl;

namespace IxlaBex
{
    public partial class Form1 : System.Windows.Forms.Form
    {
        /// <summary>
        /// Runs when a command starts. While a selection is in progress, one leading character is
        /// stripped from the command-line text. The form's buttons are disabled for every action
        /// except the rectangle-pick selection action; for that action they keep whatever state
        /// they had.
        /// </summary>
        void startCmd(Object sender, Object action, VectorDraw.WinMessages.MessageManager.MSG msg, ref Boolean cancel)
        {
            if (selectionInAction && activeVdControl.FrameControl.CommandLine.UserText.Text.StartsWith(" "))
            {
                // Remove(0, 1) drops only the first character, so " abc" becomes "abc" and "  abc"
                // becomes " abc".
                string textToReplace = activeVdControl.FrameControl.CommandLine.UserText.Text.Remove(0, 1);
                activeVdControl.FrameControl.CommandLine.UserText.Text = textToReplace;
            }

            // The test compares the action's ToString output, which is its full type name, not a
            // command alias.
            if (action.ToString() != "VectorDraw.Actions.ActionGetRectFromPointSelectDCS")
            { 
                enableButtons(false);
            }
        }

        /// <summary>
        /// Runs when a command action finishes. It may re-enable the buttons, refreshes the
        /// property grid when updatePropGrid is set, and then syncs the tab caption's '*' marker
        /// with doc.IsModified. Any exception is shown in a message box and is not rethrown.
        /// </summary>
        void finishCmd(Object sender, Object action)
        {
            try
            {
                // Contains("Cmd") is case-sensitive, and the ignore-case StartsWith also catches a
                // lowercase prefix. With loops open, "MyCmdAction" fails the first test, "cmdZoom"
                // passes it but fails the second, and "Pan" passes both, so only "Pan" re-enables
                // the buttons. The entity-selection action re-enables them whatever the loop
                // count.
                if ((doc.CommandAction.OpenLoops > 0 && !action.ToString().Contains("Cmd") &&
                    !action.ToString().StartsWith("Cmd", StringComparison.OrdinalIgnoreCase)) ||
                    action.ToString() == "VectorDraw.Professional.ActionUtility.ActionSelectEntities")
                    enableButtons(true);

                if (updatePropGrid) activeVdControl.FrameControl.vdGrid.RefreshGrid();
                // While closeCommandCalled is set, the drawing-item lookup and the caption update
                // are skipped entirely.
                if (!closeCommandCalled)
                {
                    DrawingControlItem dci = getActiveDrawingControl(activeVdControl);
                    // With no drawing item for the active control, the method returns here and the
                    // caption is left unchanged.
                    if (dci == null) return;
                    if (doc.IsModified)
                    {
                        // The check keeps the marker single: "plan" becomes "*plan" on the first
                        // modifying command and stays "*plan" after later ones.
                        if (!dci.ActivateButton.Text.StartsWith("*"))
                            dci.ActivateButton.Text = "*" + dci.ActivateButton.Text;
                    }
                    else
                    {
                        // Once the document is saved, the caption is rebuilt from doc.FileName,
                        // keeping the text after its last '*'. A name without '*' comes back whole
                        // from Split, so the caption becomes the stored file name rather than the
                        // old caption minus its marker.
                        if (dci.ActivateButton.Text.StartsWith("*"))
                            dci.ActivateButton.Text = doc.FileName.Split('*').Last();
                    }
                }
            }
            catch(Exception e)
            {
                MessageBox.Show(e.ToString(), 
                                "Erro", 
                                MessageBoxButtons.OK, 
                                MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Same tail as finishCmd, but driven by the action's name string. Buttons are re-enabled
        /// when loops are open and the name neither starts with "Cmd" in any case nor equals
        /// BaseAction_ActionGetRefPoint. They are also re-enabled whenever the name is
        /// BaseAction_ActionGetPoint.
        /// </summary>
        void endCmd(Object sender, String actionName)
        {
            try
            {
                // Examples: with 2 open loops, "BaseAction_ActionGetRefPoint" leaves the buttons
                // disabled. With 0 open loops, "BaseAction_ActionGetPoint" still enables them
                // through the second operand of the ||.
                if ((doc.CommandAction.OpenLoops > 0 && !actionName.StartsWith("Cmd", StringComparison.OrdinalIgnoreCase) && actionName != "BaseAction_ActionGetRefPoint")
                    || actionName == "BaseAction_ActionGetPoint")
                    enableButtons(true);

                else if (doc.CommandAction.OpenLoops == 0 && actionName == "BaseAction_ActionGetPoint")
                    enableButtons(true);

                if (updatePropGrid) activeVdControl.FrameControl.vdGrid.RefreshGrid();
                if (!closeCommandCalled)
                {
                    DrawingControlItem dci = getActiveDrawingControl(activeVdControl);
                    if (dci == null) return;
                    if (doc.IsModified)
                    {
                        if (!dci.ActivateButton.Text.StartsWith("*"))
                            dci.ActivateButton.Text = "*" + dci.ActivateButton.Text;
                    }
                    else
                    {
                        if (dci.ActivateButton.Text.StartsWith("*"))
                            dci.ActivateButton.Text = doc.FileName.Split('*').Last();
                    }
                }
            }
            catch (System.Exception e)
            {
                // The dialog title comes from the I18n.TXT lookup of the given key.
                MessageBox.Show(e.ToString(),
                                I18n.TXT("@OBDEFEN_string69"), 
                                MessageBoxButtons.OK, 
                                MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Reloads options, copies layer names and colors into the form's fields, and gets the
        /// twelve category layers through criaLayer, which recolors existing ones. With
        /// updateObjects true, every entity that references one of those layers gets
        /// PenColor.ByLayer, so it follows the layer color, and any explicit pen color it had is
        /// dropped. showCovered runs either way.
        /// </summary>
        void defineLayers(bool updateObjects)
        {
            // The modified flag is captured before any layer work and restored at the end, so
            // recoloring layers and entities does not mark the drawing as changed.
            bool isModified = doc.IsModified;

            // AGE_READ_OPTIONS must run first, because every name and color copied below is read
            // from AGENGINE afterwards.
            AGENGINE.AGE_READ_OPTIONS();
            LAY_GUIDELINES = AGENGINE.LAY_GUIDELINES;
            LAY_CROPLINES = AGENGINE.LAY_CROPLINES;
            LAY_COVERED = AGENGINE.LAY_COVERED;
            LAY_OPTIMIZED_GUIDELINES = AGENGINE.LAY_OPTIMIZED_GUIDELINES;
            LAY_FIELDS = AGENGINE.LAY_FIELDS;
            LAY_TERRACES = AGENGINE.LAY_TERRACES;
            LAY_CONTOURS = AGENGINE.LAY_CONTOURS;
            LAY_FIELD_POINTS = AGENGINE.LAY_FIELD_POINTS;
            LAY_FIELD_LINES = AGENGINE.LAY_FIELD_LINES;
            LAY_FIELD_POLYGONS = AGENGINE.LAY_FIELD_POLYGONS;
            LAY_TEMP = AGENGINE.LAY_TEMP;
            LAY_AUTHORIZED = AGENGINE.LAY_AUTHORIZED;
            GUIDELINES_COLOR = AGENGINE.RGB_GUIDELINES;
            CROPLINES_COLOR = AGENGINE.RGB_CROPLINES;
            COVERED_COLOR = AGENGINE.RGB_COVERED;
            OPTIMIZED_GUIDELINES_COLOR = AGENGINE.RGB_OPTIMIZED_GUIDELINES;
            FIELDS_COLOR = AGENGINE.RGB_FIELDS;
            TERRACES_COLOR = AGENGINE.RGB_TERRACES;
            CONTOURS_COLOR = AGENGINE.RGB_CONTOURS;
            FIELD_POINTS_COLOR = AGENGINE.RGB_FIELD_POINTS;
            FIELD_LINES_COLOR = AGENGINE.RGB_FIELD_LINES;
            FIELD_POLYGONS_COLOR = AGENGINE.RGB_FIELD_POLYGONS;
            layGuidelines = criaLayer(LAY_GUIDELINES, false, GUIDELINES_COLOR);
            layCroplines = criaLayer(LAY_CROPLINES, false, CROPLINES_COLOR);
            layCoberturas = criaLayer(LAY_COVERED, false, COVERED_COLOR);
            layConnected = criaLayer(LAY_OPTIMIZED_GUIDELINES, false, OPTIMIZED_GUIDELINES_COLOR);
            layFields = criaLayer(LAY_FIELDS, false, FIELDS_COLOR);
            layTerraces = criaLayer(LAY_TERRACES, false, TERRACES_COLOR);
            layContours = criaLayer(LAY_CONTOURS, false, CONTOURS_COLOR);
            layPoints = criaLayer(LAY_FIELD_POINTS, false, FIELD_POINTS_COLOR);
            layFieldLines = criaLayer(LAY_FIELD_LINES, false, FIELD_LINES_COLOR);
            layPolygons = criaLayer(LAY_FIELD_POLYGONS, false, FIELD_POLYGONS_COLOR);
            // The temporary and authorized layers take their colors from RGB_TEMP and
            // RGB_AUTHORIZED, which this method does not reload from AGENGINE.
            layTemp = criaLayer(LAY_TEMP, false, RGB_TEMP);
            layAuthorized = criaLayer(LAY_AUTHORIZED, false, RGB_AUTHORIZED);

            if (updateObjects)
            {
                // Each block takes the entities that reference one layer and sets ByLayer on each;
                // a layer with no entities yields a count of 0 and the loop does nothing.
                vdEntities tmp = layGuidelines.GetReferenceObjects();
                for (int i = 0; i < tmp.Count; i++)
                    tmp[i].PenColor.ByLayer = true;
                tmp = layCroplines.GetReferenceObjects();
                for (int i = 0; i < tmp.Count; i++)
                    tmp[i].PenColor.ByLayer = true;
                tmp = layCoberturas.GetReferenceObjects();
                for (int i = 0; i < tmp.Count; i++)
                    tmp[i].PenColor.ByLayer = true;
                tmp = layConnected.GetReferenceObjects();
                for (int i = 0; i < tmp.Count; i++)
                    tmp[i].PenColor.ByLayer = true;
                tmp = layFields.GetReferenceObjects();
                for (int i = 0; i < tmp.Count; i++)
                    tmp[i].PenColor.ByLayer = true;
                tmp = layTerraces.GetReferenceObjects();
                for (int i = 0; i < tmp.Count; i++)
                    tmp[i].PenColor.ByLayer = true;
                tmp = layContours.GetReferenceObjects();
                for (int i = 0; i < tmp.Count; i++)
                    tmp[i].PenColor.ByLayer = true;
                tmp = layPoints.GetReferenceObjects();
                for (int i = 0; i < tmp.Count; i++)
                    tmp[i].PenColor.ByLayer = true;
                tmp = layFieldLines.GetReferenceObjects();
                for (int i = 0; i < tmp.Count; i++)
                    tmp[i].PenColor.ByLayer = true;
                tmp = layPolygons.GetReferenceObjects();
                for (int i = 0; i < tmp.Count; i++)
                    tmp[i].PenColor.ByLayer = true;
                tmp = layTemp.GetReferenceObjects();
                for (int i = 0; i < tmp.Count; i++)
                    tmp[i].PenColor.ByLayer = true;
                tmp = layAuthorized.GetReferenceObjects();
                for (int i = 0; i < tmp.Count; i++)
                    tmp[i].PenColor.ByLayer = true;
            }
            // showCovered runs before the flag is restored, so any change it makes to IsModified
            // is undone as well.
            showCovered(true);
            doc.IsModified = isModified;
        }

        /// <summary>
        /// Refreshes the colors from AGENGINE and gets the same twelve layers as defineLayers. It
        /// uses whatever LAY_* names the fields already hold, does not touch existing entities,
        /// does not call showCovered, and does not preserve doc.IsModified.
        /// </summary>
        void generateLayers()
        {
            AGENGINE.AGE_READ_OPTIONS();
            GUIDELINES_COLOR = AGENGINE.RGB_GUIDELINES;
            CROPLINES_COLOR = AGENGINE.RGB_CROPLINES;
            COVERED_COLOR = AGENGINE.RGB_COVERED;
            OPTIMIZED_GUIDELINES_COLOR = AGENGINE.RGB_OPTIMIZED_GUIDELINES;
            FIELDS_COLOR = AGENGINE.RGB_FIELDS;
            TERRACES_COLOR = AGENGINE.RGB_TERRACES;
            CONTOURS_COLOR = AGENGINE.RGB_CONTOURS;
            FIELD_POINTS_COLOR = AGENGINE.RGB_FIELD_POINTS;
            FIELD_LINES_COLOR = AGENGINE.RGB_FIELD_LINES;
            FIELD_POLYGONS_COLOR = AGENGINE.RGB_FIELD_POLYGONS;
            layGuidelines = criaLayer(LAY_GUIDELINES, false, GUIDELINES_COLOR);
            layCroplines = criaLayer(LAY_CROPLINES, false, CROPLINES_COLOR);
            layCoberturas = criaLayer(LAY_COVERED, false, COVERED_COLOR);
            layConnected = criaLayer(LAY_OPTIMIZED_GUIDELINES, false, OPTIMIZED_GUIDELINES_COLOR);
            layFields = criaLayer(LAY_FIELDS, false, FIELDS_COLOR);
            layTerraces = criaLayer(LAY_TERRACES, false, TERRACES_COLOR);
            layContours = criaLayer(LAY_CONTOURS, false, CONTOURS_COLOR);
            layPoints = criaLayer(LAY_FIELD_POINTS, false, FIELD_POINTS_COLOR);
            layFieldLines = criaLayer(LAY_FIELD_LINES, false, FIELD_LINES_COLOR);
            layPolygons = criaLayer(LAY_FIELD_POLYGONS, false, FIELD_POLYGONS_COLOR);
            layTemp = criaLayer(LAY_TEMP, false, RGB_TEMP);
            layAuthorized = criaLayer(LAY_AUTHORIZED, false, RGB_AUTHORIZED);
        }
        /// <summary>
        /// Each line of the coordinate-system file starts with a numeric ID followed by ';'. The
        /// ID is matched together with its ';', so asking for 3198 does not match a line for 31982.
        /// </summary>
        internal string FindCSInFile(int CS_ID)
        {
            // The whole file is read on every call. A missing or unreadable CSFILE throws from
            // ReadAllLines; the fallback below covers only an ID that no line matches.
            string[] csFile = System.IO.File.ReadAllLines(CSFILE);
            foreach (string line in csFile)
            {
                // Lines are checked in file order and the first match wins, so a duplicated ID
                // returns its earliest line.
                if (line.StartsWith(CS_ID + ";"))
                    return line;
            }
            // When no line matches, a fixed entry is returned in the same "ID;name" form as a file
            // line.
            return "31982;SIRGAS 2000 / UTM zone 22S";
        }

        /// <summary>
        /// Like SaveNROInUserTable, this reuses the existing dictionary, so other keys already
        /// saved, such as AGE_NRO, are kept.
        /// </summary>
        void SaveCSInUserTable(int CS)
        {
            vdDocument drw = activeVdControl.FrameControl.BaseControl.ActiveDocument;

            vdObjectArray objArray = new vdObjectArray();
            // The value is wrapped in a one-item vdObjectArray before it is stored.
            objArray.AddItem(CS);

            // A missing entry, or one that is not a vdXProperties, yields a new empty dictionary.
            vdXProperties XMLDict = drw.UserTables["Dwg"]["properties"]["NamedDictionary"] as vdXProperties ?? new vdXProperties();
            // Any earlier AGE_CS entry is removed first, so the key maps only to the new array.
            if (XMLDict.FindName("AGE_CS") != null)
                XMLDict.RemoveItem(XMLDict.FindName("AGE_CS"));
            XMLDict.Add("AGE_CS", objArray);
            // The dictionary is written back, so a newly created one becomes attached to the
            // table.
            drw.UserTables["Dwg"]["properties"]["NamedDictionary"] = XMLDict;
        }

        /// <summary>
        /// Stores NRO under AGE_NRO as a one-item vdObjectArray, replacing any earlier AGE_NRO
        /// entry.
        /// </summary>
        void SaveNROInUserTable(int NRO)
        {
            vdDocument drw = activeVdControl.FrameControl.BaseControl.ActiveDocument;

            vdObjectArray objArray = new vdObjectArray();
            objArray.AddItem(NRO);

            // The existing dictionary is reused so the stored coordinate system survives.
            vdXProperties XMLDict = drw.UserTables["Dwg"]["properties"]["NamedDictionary"] as vdXProperties;
            // A missing entry, or one of another type, yields a new dictionary, as in
            // SaveCSInUserTable.
            if (XMLDict == null)
            {
                XMLDict = new vdXProperties();
            }
            if (XMLDict.FindName("AGE_NRO") != null)
                XMLDict.RemoveItem(XMLDict.FindName("AGE_NRO"));
            XMLDict.Add("AGE_NRO", objArray);
            drw.UserTables["Dwg"]["properties"]["NamedDictionary"] = XMLDict;
        }

        /// <summary>
        /// Writes the string itself under AGE_NRO, with no array wrapper. AGE_NRO therefore holds
        /// either a one-item vdObjectArray or a plain string, depending on which save method ran
        /// last.
        /// </summary>
        void SaveNROInUserTable2(string NRO)
        {
            vdDocument drw = activeVdControl.FrameControl.BaseControl.ActiveDocument;

            string objArray = NRO;

            vdXProperties XMLDict = drw.UserTables["Dwg"]["properties"]["NamedDictionary"] as vdXProperties;
            if (XMLDict == null)
            {
                XMLDict = new vdXProperties();
            }
            if (XMLDict.FindName("AGE_NRO")!=null)
                XMLDict.RemoveItem(XMLDict.FindName("AGE_NRO"));
            XMLDict.Add("AGE_NRO", objArray); 
            drw.UserTables["Dwg"]["properties"]["NamedDictionary"] = XMLDict;
        }

        /// <summary>
        /// Returns the layer named newLayer, creating it if absent. An existing layer only gets its
        /// pen color updated and keeps its line weight. A new layer is added to doc.Layers with
        /// weight LW_5. Repeated calls with one name return the same layer and do not add a second
        /// one. With activation true, the returned layer becomes the document's active layer.
        /// </summary>
        private vdLayer criaLayer(string newLayer, bool activation, Color layColor)
        {
            vdLayer LayerA1 = doc.Layers.FindName(newLayer);
            if (LayerA1 != null)
            {
                LayerA1.PenColor.SystemColor = layColor;
                if (activation)
                    doc.SetActiveLayer(LayerA1);
                return LayerA1;
            }
            
            vdLayer LayerA = new vdLayer(doc, newLayer);
            doc.Layers.AddItem(LayerA);
            LayerA.LineWeight = VdConstLineWeight.LW_5;
            LayerA.PenColor.SystemColor = layColor;

            if (activation)
                doc.SetActiveLayer(LayerA);

            return LayerA;
        }

        /// <summary>
        /// Each outer item becomes one polyline, and each inner list is one vertex read as [x, y,
        /// z], so a vertex with fewer than three values throws. Z is used as given, NaN included.
        /// OpenOrClose is cast directly to VdConstPlineFlag, and each polyline is added separately
        /// to doc's active layout.
        /// </summary>
        private void addPolyline(List<List<List<double>>> vtx, vdLayer setLayer, int OpenOrClose)
        {
            Cursor.Current = Cursors.WaitCursor;
            for (int j = 0; j < vtx.Count; j++)
            {
                vdPolyline Pline5 = new vdPolyline();
                // The polyline is tied to the document without the constructor and given the
                // document defaults; the Layer assignment below then overrides the default layer.
                Pline5.SetUnRegisterDocument(activeVdControl.FrameControl.BaseControl.ActiveDocument);
                Pline5.setDocumentDefaults();
                Pline5.Flag = (VdConstPlineFlag)OpenOrClose;
                Pline5.Layer = setLayer;
                for (int i = 0; i < vtx[j].Count; i++)
                {
                    Pline5.VertexList.Add(vtx[j][i][0], vtx[j][i][1], vtx[j][i][2], 0);
                }
                doc.ActiveLayOut.Entities.AddItem(Pline5);
            }
            
            Cursor.Current = Cursors.Default;
        }
        /// <summary>
        /// Builds polylines with the vdPolyline(doc) constructor, adds them to doc's active layout
        /// in one AddItems call, and returns them. With drawHatches, each one gets a solid fill.
        /// </summary>
        private List<vdPolyline> addPolylines(List<List<List<double>>> vtx, vdLayer setLayer, int OpenOrClose, bool drawHatches)
        {
            // Esses elementos serão único e exclusivamente utilizados para desenhar os talhões poligonais no AGE.
            // Não devem ser em nenhuma hipótese utilizados para desenho de guidelines e central lines.

            // Caso parta um dia a existir a necessidade de se utilziar essealgoritmo para adciciar uma guideline/cropline
            // tal adição deve ser encarada como uma lista simples sem criar nenhum aninhamento.
            // Todo cuidado deve ser tomado, devendo sempre ser utilziado a função addPolyline(...)
            List<vdPolyline> pllines = new List<vdPolyline>();
            for (int j = 0; j < vtx.Count; j++)
            {
                
                vdPolyline Pline5 = new vdPolyline(doc);
                Pline5.Flag = (VdConstPlineFlag)OpenOrClose;
                Pline5.Layer = setLayer;
                
                for (int i = 0; i < vtx[j].Count; i++)
                {
                    // A Z that is NaN, infinite, or equal to double.MaxValue or MinValue fails
                    // these strict tests and is stored as 0. For example, [10, 20, NaN] becomes
                    // (10, 20, 0) and [10, 20, 7] stays as given.
                    if (!Double.IsNaN(vtx[j][i][2]) && vtx[j][i][2] < Double.MaxValue && vtx[j][i][2] > Double.MinValue)
                        Pline5.VertexList.Add(vtx[j][i][0], vtx[j][i][1], vtx[j][i][2], 0);
                    else
                        Pline5.VertexList.Add(vtx[j][i][0], vtx[j][i][1], 0, 0);
                }

                if (drawHatches)
                {
                    #region Criação de hatch
                    // The fill color is a copy of the layer's pen Color taken now, so recoloring
                    // the layer later through criaLayer does not change the fill.
                    Pline5.HatchProperties = new vdHatchProperties();

                    //Turn on hatch
                    Pline5.HatchProperties.FillMode = VdConstFill.VdFillModeSolid;

                    //Background color, this property has effect on the solid hatch patterns only
                    Pline5.HatchProperties.FillBkColor.SystemColor = Pline5.Layer.PenColor.SystemColor;

                    //Search the hatch pattern table for the "SOLID" hatch pattern
                    Pline5.HatchProperties.HatchPattern = doc.HatchPatterns.FindName("SOLID");

                    #endregion
                }

                pllines.Add(Pline5);
            }
            // Empty input skips AddItems and returns an empty list.
            if (pllines.Count > 0)
                doc.ActiveLayOut.Entities.AddItems(pllines.ToArray());
            return pllines;
        }
        /// <summary>
        /// Same as the list-of-doubles overload, but reads NetTopologySuite coordinates by ordinate
        /// index and writes a NaN Z as 0. All polylines are added in one AddItems call and
        /// returned.
        /// </summary>
        private List<vdPolyline> addPolyline(List<List<Coordinate>> vtx, vdLayer setLayer, int OpenOrClose)
        {
            Cursor.Current = Cursors.WaitCursor;
            List<vdPolyline> plines = new List<vdPolyline>();
            for (int j = 0; j < vtx.Count; j++)
            {
                vdPolyline pLine = new vdPolyline();
                pLine.SetUnRegisterDocument(activeVdControl.FrameControl.BaseControl.ActiveDocument);
                pLine.setDocumentDefaults();
                pLine.Flag = (VdConstPlineFlag)OpenOrClose;
                pLine.Layer = setLayer;
                for (int i = 0; i < vtx[j].Count; i++)
                {
                    if (!Double.IsNaN(vtx[j][i][2]))
                        pLine.VertexList.Add(vtx[j][i][0], vtx[j][i][1], vtx[j][i][2], 0);
                    else
                        pLine.VertexList.Add(vtx[j][i][0], vtx[j][i][1], 0, 0);
                }
                plines.Add(pLine);
            }
            doc.ActiveLayOut.Entities.AddItems(plines.ToArray());
            Cursor.Current = Cursors.Default;
            return plines;
        }

        /// <summary>
        /// Builds polylines like the Coordinate overload, returns nothing, and adds
        /// checkIfIsClosed. With that flag, a line whose first and last vertices share exact X and
        /// Y becomes closed and moves to the fields layer, whatever OpenOrClose and setLayer said.
        /// For example, (0,0),(5,0),(5,5),(0,0) ends up closed on LAY_FIELDS, while (0,0),(5,5)
        /// keeps the given flag and layer.
        /// </summary>
        private void addAllPolylines(List<List<Coordinate>> vtx, vdLayer setLayer, int OpenOrClose, bool checkIfIsClosed)
        {
            Cursor.Current = Cursors.WaitCursor;
            List<vdPolyline> plines = new List<vdPolyline>();
            for (int j = 0; j < vtx.Count; j++)
            {
                vdPolyline pLine = new vdPolyline();
                pLine.SetUnRegisterDocument(activeVdControl.FrameControl.BaseControl.ActiveDocument);
                pLine.setDocumentDefaults();
                pLine.Flag = (VdConstPlineFlag)OpenOrClose;
                pLine.Layer = setLayer;
                // criaLayer runs for every polyline; it finds or creates the fields layer and
                // resets its color to FIELDS_COLOR each time.
                vdLayer fieldLayer = criaLayer(LAY_FIELDS, false, FIELDS_COLOR);
                for (int i = 0; i < vtx[j].Count; i++)
                {
                    if (!Double.IsNaN(vtx[j][i][2]))
                        pLine.VertexList.Add(vtx[j][i][0], vtx[j][i][1], vtx[j][i][2], 0);
                    else
                        pLine.VertexList.Add(vtx[j][i][0], vtx[j][i][1], 0, 0);
                }

                // The comparison is exact, so endpoints that differ by 1e-9 count as open. An
                // empty inner list throws at the [0] index while this check runs.
                if (checkIfIsClosed)
                {
                    //Verificar se está aberto ou fechado
                    if (vtx[j][0][0] == vtx[j][vtx[j].Count - 1][0] && vtx[j][0][1] == vtx[j][vtx[j].Count - 1][1])
                    {
                        pLine.Flag = VdConstPlineFlag.PlFlagCLOSE;
                        pLine.Layer = fieldLayer;
                    }
                }
                
                plines.Add(pLine);
            }
            doc.ActiveLayOut.Entities.AddItems(plines.ToArray());
            Cursor.Current = Cursors.Default;
        }

        /// <summary>
        /// Builds a single polyline, with a NaN Z written as 0, adds it to the active control's
        /// document, and returns it.
        /// </summary>
        private vdPolyline addPolyline(List<Coordinate> vtx, vdLayer setLayer, int OpenOrClose)
        {
            Cursor.Current = Cursors.WaitCursor;
            vdPolyline pLine = new vdPolyline();
            pLine.SetUnRegisterDocument(activeVdControl.FrameControl.BaseControl.ActiveDocument);
            pLine.setDocumentDefaults();
            pLine.Flag = (VdConstPlineFlag)OpenOrClose;
            pLine.Layer = setLayer;
            for (int i = 0; i < vtx.Count; i++)
            {
                if (!Double.IsNaN(vtx[i][2]))
                    pLine.VertexList.Add(vtx[i][0], vtx[i][1], vtx[i][2], 0);
                else
                    pLine.VertexList.Add(vtx[i][0], vtx[i][1], 0, 0);
            }
            activeVdControl.FrameControl.BaseControl.ActiveDocument.ActiveLayOut.Entities.AddItem(pLine);
            Cursor.Current = Cursors.Default;
            return pLine;
        }
        /// <summary>
        /// Every vertex gets the same Z, cota, and the coordinates' own Z values are ignored. With
        /// cota 512.5, all vertices sit at z = 512.5; a NaN cota puts them at 0.
        /// </summary>
        private vdPolyline addPolylineCota(List<Coordinate> vtx, vdLayer setLayer, int OpenOrClose, double cota)
        {
            Cursor.Current = Cursors.WaitCursor;
            vdPolyline pLine = new vdPolyline();
            pLine.SetUnRegisterDocument(activeVdControl.FrameControl.BaseControl.ActiveDocument);
            pLine.setDocumentDefaults();
            pLine.Flag = (VdConstPlineFlag)OpenOrClose;
            pLine.Layer = setLayer;
            for (int i = 0; i < vtx.Count; i++)
            {
                if (!Double.IsNaN(cota))
                    pLine.VertexList.Add(vtx[i][0], vtx[i][1], cota, 0);
                else
                    pLine.VertexList.Add(vtx[i][0], vtx[i][1], 0, 0);
            }
            activeVdControl.FrameControl.BaseControl.ActiveDocument.ActiveLayOut.Entities.AddItem(pLine);
            Cursor.Current = Cursors.Default;
            return pLine;
        }

        /// <summary>
        /// Essa sobrecarga de método permite definir uma cor para as polylines que podem ter definitivamente uma cor atribuída especificamente
        /// para elas, como no caso do AGE_Liberado.
        /// </summary>
        private vdPolyline addPolyline(List<Coordinate> vtx, vdLayer setLayer, int OpenOrClose, Color colorFromARGB)
        {
            Cursor.Current = Cursors.WaitCursor;
            vdPolyline pLine = new vdPolyline();
            pLine.SetUnRegisterDocument(activeVdControl.FrameControl.BaseControl.ActiveDocument);
            pLine.setDocumentDefaults();
            pLine.Flag = (VdConstPlineFlag)OpenOrClose;
            pLine.Layer = setLayer;
            // The explicit pen color overrides the layer color. If setLayer is one of the category
            // layers, defineLayers(true) later sets ByLayer on this polyline and the color is
            // lost.
            pLine.PenColor.SystemColor = colorFromARGB;
            for (int i = 0; i < vtx.Count; i++)
            {
                if (!Double.IsNaN(vtx[i][2]))
                    pLine.VertexList.Add(vtx[i][0], vtx[i][1], vtx[i][2], 0);
                else
                    pLine.VertexList.Add(vtx[i][0], vtx[i][1], 0, 0);
            }

            activeVdControl.FrameControl.BaseControl.ActiveDocument.ActiveLayOut.Entities.AddItem(pLine);
            Cursor.Current = Cursors.Default;
            return pLine;
        }
        /// <summary>
        /// Each inner list gives x, y and z, copied without any NaN check. Points are added in one
        /// batch only when there is at least one, and the list is returned either way.
        /// </summary>
        private List<vdPoint> addPoints(List<List<double>> pts, vdLayer setLayer)
        {
            List<vdPoint> pLine = new List<vdPoint>();
            for (int i = 0; i < pts.Count; i++)
            {
                vdPoint pPoint = new vdPoint();
                pPoint.SetUnRegisterDocument(activeVdControl.FrameControl.BaseControl.ActiveDocument);
                pPoint.setDocumentDefaults();
                pPoint.InsertionPoint.x = pts[i][0];
                pPoint.InsertionPoint.y = pts[i][1];
                pPoint.InsertionPoint.z = pts[i][2];
                pPoint.Layer = setLayer;
                pLine.Add(pPoint);
            }
            if (pLine.Count > 0)
            {
                activeVdControl.FrameControl.BaseControl.ActiveDocument.ActiveLayOut.Entities.AddItems(pLine.ToArray());
            }
            return pLine;
        }
        private vdPoint addPoint(List<double> pts, vdLayer setLayer)
        {
            // The point is created with doc but added to the active control's document.
            vdPoint pPoint = new vdPoint(doc);
            pPoint.InsertionPoint.x = pts[0];
            pPoint.InsertionPoint.y = pts[1];
            pPoint.InsertionPoint.z = pts[2];
            pPoint.Layer = setLayer;
            activeVdControl.FrameControl.BaseControl.ActiveDocument.ActiveLayOut.Entities.AddItem(pPoint);
            return pPoint;
        }
        /// <summary>
        /// Showing the grid turns on the bottom and left frames as well as grips and toolbars;
        /// hiding it leaves only grips and toolbars. Scrollbars are hidden in both cases. The grid
        /// then shows the active layout's grip selection when one exists, otherwise the whole
        /// document.
        /// </summary>
        void showPropertyGrid(bool show)
        {
            if (show)
                activeVdControl.DisplayFrames = FrameDisplay.BottomFrame
                                                          | FrameDisplay.LeftFrame
                                                          | FrameDisplay.HGrip
                                                          | FrameDisplay.VGrip
                                                          | FrameDisplay.Toolbars;
            else
                activeVdControl.DisplayFrames = FrameDisplay.HGrip
                                                          | FrameDisplay.VGrip | FrameDisplay.Toolbars;
            activeVdControl.FrameControl.ScrollableControl.SetShowHscroll(false);
            activeVdControl.FrameControl.ScrollableControl.SetShowVscroll(false);
            // The grip selection is looked up by the name "VDGRIPSET_" followed by the active
            // layout's handle.
            vdSelection gripObjs = doc.ActiveLayOut.Document.Selections
                .FindName("VDGRIPSET_" + doc.ActiveLayOut.Handle.ToStringValue());

            if (gripObjs != null && gripObjs.Count > 0)
                activeVdControl.FrameControl.vdGrid.SelectedObject = gripObjs;
            else
                activeVdControl.FrameControl.vdGrid.SelectedObject = activeVdControl.ActiveDocument;

            activeVdControl.FrameControl.vdGrid.RefreshGrid();
        }

        /// <summary>
        /// Sets the Enabled state of the form's command controls, mini toolbar buttons and drawings
        /// panel together; startCmd passes false and finishCmd and endCmd pass true.
        /// </summary>
        void enableButtons(bool enable)
        {
            definedCoordinates.Enabled = enable;
            btClose.Enabled = enable;
            commandsPanel.Enabled = enable;
            if (activeVdControl != null)
            {
                // The property grid is touched only when a drawing control is active; all other
                // controls are set in every case.
                activeVdControl.FrameControl.vdGrid.Enabled = enable;
            }
            miniNew.Enabled = enable;
            miniOpen.Enabled = enable;
            miniPrint.Enabled = enable;
            miniProperties.Enabled = enable;
            miniUndo.Enabled = enable;
            miniRedo.Enabled = enable;
            miniClearHistory.Enabled = enable;
            miniSave.Enabled = enable;
            miniSaveAs.Enabled = enable;
            miniHelpButton.Enabled = enable;
            lastUpdates.Enabled = enable;
            GOBGI.Enabled = enable;
            GOBGR.Enabled = enable;

            drawingsPanel.Enabled = enable;
        }
    }
}
