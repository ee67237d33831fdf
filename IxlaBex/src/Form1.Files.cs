/*
 * Runs the file, edit, view and drawing commands of the active drawing for Form1: opening and
 * saving drawings, printing, undo and redo, clipboard, layouts, layers, distance and area
 * measuring, zoom, pan, basic primitives and plotting GPS positions. Every handler works on the
 * form's shared doc and activeVdControl. Most first pass verifyLogin(true), then either wrap the
 * engine command in commandInit and commandEnd or write its start and end to the history with
 * AppendToHistory. openFile passes a drawing that opened to openFileSettings, which restyles it,
 * makes sure the field block exists and resets the agEngine CLA state to an .AGM name next to the
 * drawing. SaveDoc moves that name along after each save, and several handlers set lastButton to 0
 * while their command runs and to a fixed code afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Media;
using System.Drawing;


using VectorDraw.Professional.vdCollections;
using VectorDraw.Professional.vdPrimaries;
using VectorDraw.Professional.vdFigures;
using VectorDraw.Professional.vdObjects;
using VectorDraw.Professional.Constants;
using VectorDraw.Professional.Dialogs;
using AGK_Translation_Loader;

using VectorDraw.Render;
using VectorDraw.Geometry;
using VectorDraw.Actions;

using VectorDraw.Geometry.GPS;
using VDRAWI5 = VectorDraw.Professional.Constants;
using VDPrimaries = VectorDraw.Professional.vdPrimaries;
using VDRAWI5FI = VectorDraw.Professional.vdFigures;
using VDRAWI5OBJ = VectorDraw.Professional.vdObjects;
using agEngine = AGE.AGENGINE;
using APObject = AGInterfaces.Models.CLASSIFICATION_DATA.APObject;

namespace IxlaBex
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Opens fileString into the active control's document and returns whether the drawing is
        /// ready for use. On failure it closes the tab, tells the user and returns false. On
        /// success it hides far-off entities, applies the standard settings, labels the tab and
        /// clears the modified flag.
        /// </summary>
        private bool openFile(string fileString)
        {
           
            // The two zero arguments are passed to the engine's Open as they stand; a false result
            // sends control into the failure branch below.
            bool hasOpen = activeVdControl.ActiveDocument.Open(fileString, 0, 0);
            // showCovered(true) is called before the result is checked, so it runs on both the
            // failure and the success path.
            showCovered(true);
            if (!hasOpen)
            {
                // On failure the tab created for this drawing is removed and the controls counter
                // is lowered to match, so no empty tab stays open.
                var cItem = getActiveDrawingControl(activeVdControl);
                removeTab(cItem.ControlPanel);
                controls--;
                MessageBox.Show(I18n.TXT("@GOFARM_string78") + " " + Path.GetFileName(fileString) + ".", I18n.TXT("@GOFARM_string70"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                return false;
            }
            else
            {
                // Any entity whose bounding box bottom is above this fixed threshold is marked
                // Deleted. It is flagged rather than removed from the Entities collection.
                foreach (vdFigure fig in doc.Model.Entities)
                {

                    if(fig.BoundingBox.Bottom > 754311900.477886210d)
                        fig.Deleted = true;
                }
            }

            #region +++ INICIALIZAÇÃO DO DOCUMENTO +++++++++++++++++++++++++++++++++++++++++++++++++++
            // openFileSettings saves and restores IsModified itself, so the modified flag is only
            // reset by the explicit assignment further down.
            openFileSettings();
            // An unnamed document keeps its current tab caption; a named one shows the file name
            // without folder or extension.
            if (doc.FileName != "")
            {
                DrawingControlItem cItemName = getActiveDrawingControl(activeVdControl);
                if (cItemName != null)
                    cItemName.ActivateButton.Text = Path.GetFileNameWithoutExtension(doc.FileName);
            }

            // Clearing the flag here means the Deleted marks and setup changes made while opening
            // do not count as unsaved user edits.
            doc.IsModified = false;
            return true;
            #endregion ++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++
        }

        /// <summary>
        /// Applies the standard look and setup to the drawing just opened: colors, the field block,
        /// the prompt, the coordinate system, the CLA state, the limits and object snap. It then
        /// regenerates. Any exception is shown in full and leaves the rest of the setup undone.
        /// </summary>
        private void openFileSettings()
        {
            try
            {
                // The flag is captured first and restored at the end, so the style changes below
                // do not mark the drawing as modified.
                bool Modif = doc.IsModified;
                Cursor.Current = Cursors.WaitCursor;
                // Colors are built with alpha 0 from the RGB triple noted beside this line. The
                // cursor, pick and reference-cross colors below all use white.
                doc.Background = System.Drawing.Color.FromArgb(0, 33, 40, 48); // 33, 40, 48
                doc.GlobalRenderProperties.CursorAxisColor = System.Drawing.Color.FromArgb(0, 255, 255, 255);
                doc.GlobalRenderProperties.CursorPickColor = System.Drawing.Color.FromArgb(0, 255, 255, 255);
                doc.GlobalRenderProperties.ReferenceCrossColor = System.Drawing.Color.FromArgb(0, 255, 255, 255);
                // The "area_de_talhao" block is looked up first and only loaded from the fixed DWG
                // path on disk when the drawing lacks it. If that load also yields null, a warning
                // is shown and setup continues.
                VDPrimaries.vdBlock blockTalhao = doc.Blocks.FindName("area_de_talhao");
                if (blockTalhao == null)
                {
                    blockTalhao = doc.Blocks.AddFromFile("C:\\Teltano\\AgroCAD\\DWG\\area_de_talhao.dwg", true);
                    if (blockTalhao == null)
                        MessageBox.Show(I18n.TXT("@GOFARM_string38"), I18n.TXT("@GOFARM_string68"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }

                activeVdControl.FrameControl.BaseControl.ActiveDocument.CommandAction.Prompt(I18n.TXT("@GOFARM_string23"));
                updateCoordinateSystem();

                #region +++ INIT CLA +++++++++++++++++++++++++++++++++++++++++++++++++++++++++

                // The CLA object list and file name are reset on every open, so data from a
                // previously opened drawing is not carried over.
                agEngine._CLA_DATA.APObjects = new List<APObject>();
                agEngine.AGE_CLA_FILENAME = "";

                //Inicializara a variavel 'agEngine.AGE_CLA_FILENAME' com base em uma nova convenção de nome
                if (doc.FileName != "" && !File.Exists(agEngine.AGE_CLA_FILENAME))
                {
                    // Because the name was just set to empty, File.Exists is false, so a named
                    // drawing always gets a derived name. For example "field.dwg" becomes
                    // "field.AGM" in the same folder.
                    string newAGE_CLA_FILENAME = Path.ChangeExtension(doc.FileName, ".AGM");
                    agEngine.AGE_CLA_FILENAME = newAGE_CLA_FILENAME;
                }

                #endregion ++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++

                populateAllowedLimits(false);

                AppendToHistory(doc, "", "\r\n  " + I18n.TXT("@GOFARM_string34"));

                // The fixed snap flag is ORed onto OsnapDefault, so the default snaps stay on with
                // it.
                doc.osnapMode = (OsnapMode)8192 | OsnapDefault;
                doc.CommandAction.RegenAll();
                Cursor.Current = Cursors.Default;
                // Restores the flag captured at the start; the cursor is reset just before, on the
                // success path only.
                doc.IsModified = Modif;

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), I18n.TXT("@GOFARM_string69"), MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }
        }

        #region SaveFiles
        /// <summary>
        /// Save toolbar handler: clears grips, logs SAVE, restores the collapsed command panel
        /// height, then saves the active tab's drawing through SaveDoc with the CLA name update on.
        /// </summary>
        private void saveStripButton_Click(object sender, EventArgs e)
        {
            try
            {
                clearGripset();
                AppendToHistory(doc, "", "\r\n" + I18n.TXT("@GOFARM_string23") + " " + "SAVE");
                // When the command panel is not expanded, its height is set to end one pixel above
                // GOAGX's top edge.
                if (!commandsPanelExpanded && commandsPanel.Height != (GOAGX.Location.Y - 1))
                    commandsPanel.Height = GOAGX.Location.Y - 1;

                DrawingControlItem cItem = getActiveDrawingControl(activeVdControl);

                if (cItem != null)
                    SaveDoc(cItem, false, true);

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), I18n.TXT("@GOFARM_string69"), MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }
        }

        /// <summary>
        /// Saves the drawing of controlItem and returns true only when the save succeeded. An
        /// unnamed drawing gets a default name and goes through SaveAs; a named one is saved in
        /// place. After success, the CLA file name (when updateCLA_FILENAME is set), the tab
        /// caption and the history follow the saved name.
        /// </summary>
        private bool SaveDoc(DrawingControlItem controlItem, bool saveQuestionCheck, bool updateCLA_FILENAME = true)
        {
            try
            {
                bool hasSave = true;
                string textBkp = controlItem.ActivateButton.Text;

                // An empty FileName marks a drawing that has never been saved.
                if (doc.FileName == "")
                {
                    // A default name is built from the tab index, for example index 3 gives
                    // "Drawing3.dwg", and SaveAs is called with an empty path.
                    controlItem.ProControl.ActiveDocument.FileName = String.Format("Drawing{0}.dwg", controlItem.Index);
                    hasSave = controlItem.ProControl.ActiveDocument.SaveAs("", VdConstFileVer.DefaultVersion);
                    if (!hasSave)
                    {
                        // When SaveAs fails, the name is set back to empty so the drawing still
                        // counts as unsaved, and "*Cancel*" is logged.
                        controlItem.ProControl.ActiveDocument.FileName = "";
                        AppendToHistory(doc, "", "\r\n" + I18n.TXT("@GOFARM_string23") + " " + "*Cancel*");
                        return hasSave;
                    }
                }
                else
                {
                    // A named drawing is saved in place. A failed save returns false with nothing
                    // logged and the CLA name and caption unchanged.
                    hasSave = controlItem.ProControl.ActiveDocument.Save();
                    if (hasSave == false)
                        return false;
                }

                doc.CommandAction.Prompt(I18n.TXT("@GOFARM_string23"));
                // The CLA file follows the saved drawing, as when it is opened.
                if (updateCLA_FILENAME) agEngine.AGE_CLA_FILENAME = Path.ChangeExtension(doc.FileName, ".AGM");
                // The tab caption takes the saved file name without folder or extension.
                controlItem.ActivateButton.Text = Path.GetFileNameWithoutExtension(doc.FileName);
                AppendToHistory(doc, "", "\r\n  " + I18n.TXT("@GOFARM_string32"));

                return hasSave;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), I18n.TXT("@GOFARM_string69"), MessageBoxButtons.OK, MessageBoxIcon.Stop);
                return false;
            }
        }

        /// <summary>
        /// Save As toolbar handler: logs SAVEAS, restores the collapsed command panel height the
        /// same way as Save, then runs saveAsDoc for the active tab.
        /// </summary>
        private void saveAsStripButton_Click(object sender, EventArgs e)
        {
            try
            {
                AppendToHistory(doc, "", "\r\n" + I18n.TXT("@GOFARM_string23") + " " + "SAVEAS");

                if (!commandsPanelExpanded && commandsPanel.Height != (GOAGX.Location.Y - 1))
                    commandsPanel.Height = GOAGX.Location.Y - 1;

                DrawingControlItem cItem = getActiveDrawingControl(activeVdControl);

                if (cItem != null)
                    saveAsDoc(cItem, false);

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), I18n.TXT("@GOFARM_string69"), MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }
        }

        /// <summary>
        /// Saves the drawing of controlItem through SaveAs whether or not it has a name. It gives
        /// an unnamed drawing the default "Drawing{Index}.dwg" name first and clears that name
        /// again if the save fails. Unlike SaveDoc, this path does not touch
        /// agEngine.AGE_CLA_FILENAME.
        /// </summary>
        private void saveAsDoc(DrawingControlItem controlItem, bool updateCLA_FILENAME = true)
        {
            try
            {
                bool hasSave = true;
                string textBkp = controlItem.ActivateButton.Text;

                if (controlItem.ProControl.ActiveDocument.FileName == "")
                {
                    controlItem.ProControl.ActiveDocument.FileName = String.Format("Drawing{0}.dwg", controlItem.Index);
                    hasSave = controlItem.ProControl.ActiveDocument.SaveAs("", VdConstFileVer.DefaultVersion);
                    if (!hasSave)
                        controlItem.ProControl.ActiveDocument.FileName = "";
                }
                else
                {
                    // A named drawing also goes through SaveAs with an empty path rather than
                    // Save.
                    hasSave = controlItem.ProControl.ActiveDocument.SaveAs("", VdConstFileVer.DefaultVersion);
                }

                // On failure it returns before the caption and history update, so the tab keeps
                // its old caption.
                if (hasSave == false)
                    return;

                controlItem.ActivateButton.Text = Path.GetFileNameWithoutExtension(doc.FileName);
                AppendToHistory(doc, "", "\r\n  " + I18n.TXT("@GOFARM_string32"));

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), I18n.TXT("@GOFARM_string69"), MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }
        }
        #endregion

        /// <summary>
        /// Print handler: logs PRINT, runs the engine print dialog and restores the default prompt.
        /// lastButton is 0 while the dialog runs and 69 afterwards.
        /// </summary>
        private void printStripButton_Click(object sender, EventArgs e)
        {
            if (!verifyLogin(true))
                return;

            lastButton = 0;
            AppendToHistory(doc, "", "\r\n" + I18n.TXT("@GOFARM_string23") + " " + "PRINT");

            // Both arguments of CmdPrintDialog are passed as null.
            activeVdControl.CommandAction.CmdPrintDialog(null, null);

            doc.CommandAction.Prompt(I18n.TXT("@GOFARM_string23"));

            lastButton = 69;
            AppendToHistory(doc, "", "\r\n  " + I18n.TXT("@GOFARM_string24"));
        }

        /// <summary>
        /// Undo handler: undoes one step, logs when nothing is left to undo and refreshes the mini
        /// undo and redo buttons. The finally block always resets lastButton, clears buttonURL,
        /// regenerates and restores the cursor, also after an exception.
        /// </summary>
        private void undoStripButton_Click(object sender, EventArgs e)
        {
            if (!verifyLogin(true))
                return;

            try
            {
                lastButton = 0;
                lastShortCut = "UNDO";

                Cursor.Current = Cursors.WaitCursor;

                AppendToHistory(doc, "", "\r\n" + I18n.TXT("@GOFARM_string23") + " " + "UNDO");

                activeVdControl.CommandAction.Undo("");

                // The check after undoing adds an extra history line only when this undo emptied
                // the undo stack.
                if (!doc.UndoHistory.CanUndo)
                    AppendToHistory(doc, "", "\r\n  " + I18n.TXT("@GOFARM_string35"));

                enableUndoRedo();

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), I18n.TXT("@GOFARM_string69"), MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }
            finally
            {
                // lastButton ends as 99 while more undo steps remain, and as -1 once the undo
                // stack is empty.
                lastButton = 99;
                if (!doc.UndoHistory.CanUndo)
                    lastButton = -1;
                buttonURL = null;
                doc.CommandAction.RegenAll();
                Cursor.Current = Cursors.Default;
            }
        }

        /// <summary>
        /// Sets miniUndo and miniRedo from the document's undo history. It only ever disables
        /// miniClearHistory, when both stacks are empty, and never turns it back on.
        /// </summary>
        private void enableUndoRedo()
        {
            if (doc.UndoHistory.CanUndo)
            {
                miniUndo.Enabled = true;
            }
            else
            {
                miniUndo.Enabled = false;
            }
            if (doc.UndoHistory.CanRedo)
            {
                miniRedo.Enabled = true;
            }
            else
            {
                miniRedo.Enabled = false;
            }
            if (!doc.UndoHistory.CanRedo && !doc.UndoHistory.CanUndo)
            {
                miniClearHistory.Enabled = false;
            }
        }

        /// <summary>
        /// Clears the undo memory of the active control's document and disables all three mini
        /// history buttons directly, without going through enableUndoRedo.
        /// </summary>
        private void clearHistoryStripButton_Click(object sender, EventArgs e)
        {
            if (!verifyLogin(true))
                return;

            AppendToHistory(doc, "", "\r\n" + I18n.TXT("@GOFARM_string23") + " " + "CLEARHISTORY");

            activeVdControl.ActiveDocument.ClearUndoMem();

            AppendToHistory(doc, "", "\r\n  " + I18n.TXT("@GOFARM_string36"));
            miniUndo.Enabled = false;
            miniRedo.Enabled = false;
            miniClearHistory.Enabled = false;
        }

        /// <summary>
        /// Redo handler, the mirror of the undo handler. lastButton ends as 100 while more redo
        /// steps remain, or -1 once the redo stack is empty; buttonURL is cleared and the view
        /// regenerated in every case.
        /// </summary>
        private void redoStripButton_Click(object sender, EventArgs e)
        {
            if (!verifyLogin(true))
                return;

            try
            {
                lastButton = 0;
                lastShortCut = "REDO";

                Cursor.Current = Cursors.WaitCursor;

                AppendToHistory(doc, "", "\r\n" + I18n.TXT("@GOFARM_string23") + " " + "REDO");

                activeVdControl.CommandAction.Redo();

                if (!doc.UndoHistory.CanRedo)
                    AppendToHistory(doc, "", "\r\n  " + I18n.TXT("@GOFARM_string37"));

                enableUndoRedo();

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), I18n.TXT("@GOFARM_string69"), MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }
            finally
            {
                lastButton = 100;
                if (!doc.UndoHistory.CanRedo)
                    lastButton = -1;
                buttonURL = null;
                Cursor.Current = Cursors.Default;
                doc.CommandAction.RegenAll();
            }
        }

        /// <summary>
        /// Copies entities to the clipboard: the current grip selection if there is one, otherwise
        /// a selection the user makes. On success it stores the selection's bounding-box midpoint
        /// in originCopyClipPoint. The early returns still run commandEnd(1, ...) through finally.
        /// </summary>
        private void copyClipStripButton_Click(object sender, EventArgs e)
        {
            if (!verifyLogin(true))
                return;

            try
            {
                commandInit("COPYCLIP", true, false, false, true);

                vdSelection sel = doc.GetGripSelection();
                bool hascopy = false;

                if (sel.Count > 0)
                    hascopy = doc.CommandAction.CmdClipCopy(sel);
                else
                {
                    // The translated prompt is passed without its first character. An empty or
                    // null selection ends the command without copying.
                    sel = cmdSelection(I18n.TXT("@GOFARM_string4").Substring(1), "USER");

                    if (sel == null || sel.Count < 1)
                        return;

                    hascopy = doc.CommandAction.CmdClipCopy(sel);
                }

                if (!hascopy)
                    return;

                // originCopyClipPoint is only updated after a successful copy; a failed copy keeps
                // the previous point.
                if (hascopy)
                    originCopyClipPoint = new gPoint(sel.GetBoundingBox().MidPoint);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), I18n.TXT("@GOFARM_string69"), MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }
            finally
            {
                commandEnd(1, true, true, true, true);
            }
        }

        /// <summary>
        /// Paste handler: wraps the engine clipboard paste, with a null argument, between
        /// commandInit and commandEnd(2, ...).
        /// </summary>
        private void pasteStripButton_Click(object sender, EventArgs e)
        {
            if (!verifyLogin(true))
                return;

            commandInit("PASTE", true, true, false, true);

            activeVdControl.CommandAction.CmdClipPaste(null);

            commandEnd(2, true, true, true, true);
        }

        /// <summary>
        /// Shows the property grid for the grip selection of the active layout, or for the whole
        /// document when nothing is gripped. The display frames are switched depending on whether
        /// frame flag 8 is already set, and both scroll bars are hidden.
        /// </summary>
        private void btPropertiesStripButton_Click(object sender, EventArgs e)
        {
            if (!verifyLogin(true))
                return;

            lastButton = 0;
            Cursor.Current = Cursors.WaitCursor;
            // The grip selection is found by name, "VDGRIPSET_" followed by the active layout's
            // handle string; FindName may return null, which the check below handles.
            vdSelection sel = doc.ActiveLayOut.Document.Selections.FindName("VDGRIPSET_" + doc.ActiveLayOut.Handle.ToStringValue());
            if (activeVdControl.DisplayFrames.HasFlag((VdProControl.FrameDisplay)8))
                activeVdControl.DisplayFrames = (VdProControl.FrameDisplay)55;
            else
                activeVdControl.DisplayFrames = (VdProControl.FrameDisplay)63;

            activeVdControl.FrameControl.ScrollableControl.SetShowHscroll(false);
            activeVdControl.FrameControl.ScrollableControl.SetShowVscroll(false);
            if (sel != null && sel.Count > 0)
                activeVdControl.FrameControl.vdGrid.SelectedObject = sel;
            else
                activeVdControl.FrameControl.vdGrid.SelectedObject = activeVdControl.ActiveDocument;

            activeVdControl.FrameControl.vdGrid.RefreshGrid();
            Cursor.Current = Cursors.Default;
            lastButton = 3;
        }

        /// <summary>
        /// Adds a new named layout and makes it active. It only does so while the document has
        /// fewer than 10 layouts; at 10 or more the command ends without a message.
        /// </summary>
        private void layoutStripButton_Click(object sender, EventArgs e)
        {
            if (!verifyLogin(true))
                return;

            commandInit("LAYOUT", false, false, false, false);

            try
            {
                lastButton = 0;
                int count = doc.LayOuts.Count;

                if (count < 10)
                {
                    doc.CommandAction.Prompt(I18n.TXT("@GOFARM_string71"));

                    doc.ToolTipText = I18n.TXT("@GOFARM_string71");

                    string userString = agEngine.AGE_PROMPT("S",
                                                  I18n.TXT("@GOFARM_ttp19"),
                                                  I18n.TXT("@GOFARM_string71"),
                                                  0,
                                                  0,
                                                  0,
                                                  0,
                                                  false);

                    // A null or empty answer from AGE_PROMPT cancels without a message.
                    if (userString != null && userString != "")
                    {
                        vdLayout layout = doc.LayOuts.FindName(userString);
                        // A name already used by a layout, or exactly "Model" (case-sensitive
                        // comparison), is rejected with a message and nothing is added.
                        if (layout != null || userString == "Model")
                        {
                            MessageBox.Show(I18n.TXT("@GOFARM_string72"), I18n.TXT("@GOFARM_string70"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                        }
                        else
                        {
                            layout = new VectorDraw.Professional.vdPrimaries.vdLayout();
                            // The new layout is bound to doc before it is named and added to the
                            // LayOuts collection, then it becomes the active layout.
                            layout.SetUnRegisterDocument(doc);
                            layout.Name = userString;
                            doc.LayOuts.AddItem(layout);
                            doc.ActiveLayOut = layout;
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), I18n.TXT("@GOFARM_string69"), MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }
            finally
            {
                commandEnd(26, true, true, true, true);
            }
        }

        /// <summary>
        /// Removes the active layout after a Yes/No confirmation and switches back to Model. The
        /// Model layout itself is refused with a message.
        /// </summary>
        private void removeLayout_Click(object sender, EventArgs e)
        {
            if (!verifyLogin(true))
                return;

            commandInit("REMOVELAYOUT", false, false, false, false);

            try
            {
                lastButton = 0;
                string layoutRemove = doc.ActiveLayOut.Name;

                if (layoutRemove == "Model")
                {
                    MessageBox.Show(I18n.TXT("@GOFARM_string74"), I18n.TXT("@GOFARM_string70"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                else
                {
                    DialogResult Question = MessageBox.Show(I18n.TXT("@GOFARM_string73"), I18n.TXT("@GOFARM_ttp116"), MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                    if (Question == DialogResult.Yes)
                    {
                        // The layout is looked up again by the name read at the start, then
                        // removed, and doc.Model becomes active.
                        doc.LayOuts.RemoveItem(doc.LayOuts.FindName(layoutRemove));
                        doc.ActiveLayOut = doc.Model;
                    }
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), I18n.TXT("@GOFARM_string69"), MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }
            finally
            {
                commandEnd(121, true, true, true, true);
            }
        }

        /// <summary>
        /// Renames the active layout from a prompted name. It refuses the Model layout, empty
        /// input, "Model" and names already used by another layout, using the same checks as adding
        /// a layout.
        /// </summary>
        private void renameLayout_Click(object sender, EventArgs e)
        {
            if (!verifyLogin(true))
                return;

            commandInit("RENAMELAYOUT", false, false, false, false);

            try
            {
                lastButton = 0;
                string layoutOld = doc.ActiveLayOut.Name;

                if (layoutOld == "Model")
                {
                    MessageBox.Show(I18n.TXT("@GOFARM_string74"), I18n.TXT("@GOFARM_string70"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                else
                {
                    string userString = agEngine.AGE_PROMPT("S",
                                                  I18n.TXT("@GOFARM_ttp115"),
                                                  I18n.TXT("@GOFARM_string71"),
                                                  0,
                                                  0,
                                                  0,
                                                  0,
                                                  false);

                    if (userString != null && userString != "")
                    {
                        vdLayout layout = doc.LayOuts.FindName(userString);
                        if (layout != null || userString == "Model")
                        {
                            MessageBox.Show(I18n.TXT("@GOFARM_string72"), I18n.TXT("@GOFARM_string70"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                        }
                        else
                        {
                            // Refresh is called after the rename to apply the new name.
                            doc.ActiveLayOut.Name = userString;
                            doc.ActiveLayOut.Refresh();
                        }
                    }

                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), I18n.TXT("@GOFARM_string69"), MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }
            finally
            {
                commandEnd(122, true, true, true, true);
            }
        }

        private void layerStripButton_Click(object sender, EventArgs e)
        {
            if (!verifyLogin(true))
                return;

            AppendToHistory(doc, "", "\r\n" + I18n.TXT("@GOFARM_string23") + " " + "LAYERSD");
            lastButton = 0;

            LayersDialog.Show(doc);

            doc.CommandAction.Prompt(I18n.TXT("@GOFARM_string23"));
            lastButton = 9;
            AppendToHistory(doc, "", "\r\n  " + I18n.TXT("@GOFARM_string24"));
        }

        /// <summary>
        /// Measures distance and angle between two picked points, writes both to the history and
        /// shows them in a message box. Cancelling either pick ends the command quietly, and
        /// commandEnd(5, ...) runs through finally in every case.
        /// </summary>
        private void distanceStripButton_Click(object sender, EventArgs e)
        {
            if (!verifyLogin(true))
                return;

            try
            {
                commandInit("DISTANCE", true, true, false, true);

                doc.Prompt(I18n.TXT("@GOFARM_string25"));
                doc.ToolTipText = I18n.TXT("@GOFARM_string25");

                gPoint userPoint2;

                // userpointOne is a form field, not a local, so it keeps the first point after
                // this method returns.
                StatusCode status = doc.ActionUtility.getUserPoint(out userpointOne);

                doc.Prompt(I18n.TXT("@GOFARM_string23"));
                doc.ToolTipText = "";

                // Only an Ended status with a point goes on; any other status ends the command.
                if (status != StatusCode.Ended || userpointOne is null)
                    return;

                // The ChangeCoord handler is attached only while the second point is picked, and
                // is detached right after getUserRefPointLine returns.
                activeVdControl.ChangeCoord += VdProControl1_ChangeCoord;

                doc.Prompt(I18n.TXT("@GOFARM_string26"));
                doc.ToolTipText = I18n.TXT("@GOFARM_string26");

                userPoint2 = (gPoint)doc.ActionUtility.getUserRefPointLine(userpointOne);

                doc.Prompt(I18n.TXT("@GOFARM_string23"));
                doc.ToolTipText = "";

                activeVdControl.ChangeCoord -= VdProControl1_ChangeCoord;

                if (userpointOne is null || userPoint2 is null)
                    return;

                // Distance2D ignores height; the result is later divided by 1000 and shown with
                // the translated unit label to five decimals.
                double distance = gPoint.Distance2D(userpointOne, userPoint2);

                Vector vector = new Vector(userpointOne, userPoint2);

                double Angle = vector.Angle2DDirection();

                double AngleGrad = Globals.RadiansToDegrees(Angle);

                // The radian direction is converted to degrees and remapped. A positive angle goes
                // through 450 minus it, for example 30 becomes 420 and then 60 after the wrap
                // below. Zero or negative adds 90, for example 0 becomes 90.
                if (AngleGrad > 0)
                    AngleGrad = 450 - AngleGrad;
                else
                    AngleGrad = AngleGrad + 90;

                if (AngleGrad > 360)
                    AngleGrad = AngleGrad - 360;

                bool cancel = true;

                if (cancel)
                {
                    #region To NativeMDI History

                    AppendToHistory(doc, "  " + I18n.TXT("@4009_$004") + ":", (distance / 1000).ToString("0.00000") + " " + I18n.TXT("@JD_IMP_lbUnidade"));
                    AppendToHistory(doc, "  " + I18n.TXT("@4010_$004") + ":", AngleGrad.ToString("0.00000") + "°");

                    #endregion

                    // The message replaces "." with "," in both numbers, while the history lines
                    // above keep the format ToString produced.
                    MessageBox.Show(
                        @"
                " + I18n.TXT("@GOFARM_string39") + ": " + (distance / 1000).ToString("0.00000").Replace(".", ",") + " " + I18n.TXT("@JD_IMP_lbUnidade") + @". 

                " + I18n.TXT("@GOFARM_string40") + ": " + AngleGrad.ToString("0.00000").Replace(".", ",") + "°."
                        , I18n.TXT("@GOFARM_ttp17"),
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Information);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), I18n.TXT("@GOFARM_string69"), MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }
            finally
            {
                commandEnd(5, true, true, true, true);
            }
        }

        /// <summary>
        /// Measures area and perimeter of a user-defined region with CmdArea. It logs and shows the
        /// area as an absolute value to four decimals, next to the length as returned, then
        /// regenerates and ends with commandEnd(6, ...).
        /// </summary>
        private void areaStripButton_Click(object sender, EventArgs e)
        {
            if (!verifyLogin(true))
                return;

            try
            {
                commandInit("AREA", true, true, false, true);

                doc.ToolTipText = I18n.TXT("@GOFARM_string41");

                double area, length;

                // Both "USER" arguments hand the input to the user; the results come back through
                // the out parameters.
                doc.CommandAction.CmdArea("USER", "USER", out area, out length);
                AppendToHistory(doc, I18n.TXT("@0243_$003"),
                    String.Format("{0} m²;  {1} {2} m.", Math.Abs(area).ToString("0.0000"), I18n.TXT("@GOFARM_string42"), length));

                MessageBox.Show(String.Format("{0} {1} m²;  {2} {3} m.", I18n.TXT("@0243_$003"), Math.Abs(area).ToString("0.0000"), I18n.TXT("@GOFARM_string42"), length));
                doc.ToolTipText = "";

                doc.CommandAction.Prompt(I18n.TXT("@GOFARM_string23"));
                doc.CommandAction.RegenAll();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), I18n.TXT("@GOFARM_string69"), MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }
            finally
            {
                commandEnd(6, true, true, true, true);
            }

        }

        /// <summary>
        /// Window zoom: passes "W" to the engine's Zoom between commandInit and commandEnd(7, ...).
        /// </summary>
        private void zoomStripButton_Click(object sender, EventArgs e)
        {
            if (!verifyLogin(true))
                return;

            commandInit("ZOOMW", true, true, false, true);

            activeVdControl.CommandAction.Zoom("W", null, null);

            commandEnd(7, true, true, true, true);
        }

        /// <summary>
        /// Pan handler: disables the toolbar buttons while Pan runs and re-enables them after.
        /// lastButton is 0 during the pan and 8 afterwards.
        /// </summary>
        private void panStripButton_Click(object sender, EventArgs e)
        {
            if (!verifyLogin(true))
                return;

            lastButton = 0;

            enableButtons(false);
            // If frame flag 8 is set, the property grid is hidden before panning.
            if (activeVdControl.DisplayFrames.HasFlag((VdProControl.FrameDisplay)8))
                showPropertyGrid(false);
            AppendToHistory(doc, "", "\r\n" + I18n.TXT("@GOFARM_string23") + " " + "PAN");

            activeVdControl.CommandAction.Pan();
            doc.CommandAction.Prompt(I18n.TXT("@GOFARM_string23"));
            enableButtons(true);
            lastButton = 8;

            AppendToHistory(doc, "", "\r\n  " + I18n.TXT("@GOFARM_string24"));
        }

        /// <summary>
        /// Returns the "gps" block used as the marker for GPS positions. It creates the block on
        /// first use with one solid-filled circle of radius 1, and later calls reuse it.
        /// </summary>
        VDPrimaries.vdBlock GetGPSReceiverBlock()
        {
            VDPrimaries.vdBlock b = doc.Blocks.FindName("gps");
            if (b != null)
                return b;
            else
            {
                b = doc.Blocks.Add("gps");
                vdCircle c = new VDRAWI5FI.vdCircle(doc);
                c.Radius = 1;
                c.HatchProperties = new VDRAWI5OBJ.vdHatchProperties(VdConstFill.VdFillModeSolid);
                c.PenColor = new VDRAWI5OBJ.vdColor((VDRAWI5OBJ.vdColor.ColorType)193);
                b.Entities.Add(c);
                return b;
            }
        }

        /// <summary>
        /// Puts a marker into the drawing for each GPS position update. It converts the receiver
        /// position to drawing coordinates through the document's GPS map and adds an insert of the
        /// gps block there. Nothing is drawn until a GPS map is loaded.
        /// </summary>
        private void GPS_receiver_OnPositionChanged(VectorDraw.Geometry.GPS.Receiver sender)
        {
            //Position update
            if (doc.FileProperties.Gps_Map == null)
                return; //map need to be loaded to calculate drawing CAD coordinates.

            // PointAt_GPS maps the receiver position into drawing coordinates; the marker is
            // inserted unrotated at scale 1.
            gPoint p = doc.FileProperties.Gps_Map.PointAt_GPS(sender.Position);
            double rotation = 0;
            vdInsert ins = new VDRAWI5FI.vdInsert(doc, GetGPSReceiverBlock(), p, rotation, 1, 1, 1);
            ins.AlignToViewSize = 5;
            ins.PenColor.SystemColor = Color.LightSkyBlue;
            ins.PenColor.AlphaBlending = 96;
            ins.ToolTip = sender.ToString();

            // Each update adds a new insert to the model and nothing is removed, so markers add up
            // along the path.
            doc.Model.Entities.AddItem(ins);
            // The marker is drawn once with view size 5 and light sky blue at alpha 96. It then
            // changes to size 2 and brown and is updated, so the stored entity keeps the second
            // style.
            doc.ActionDrawFigure(ins);
            ins.AlignToViewSize = 2;
            ins.PenColor.SystemColor = Color.Brown;
            ins.Update();
        }

        /// <summary>
        /// Line handler: runs CmdLine with "USER" input between commandInit and commandEnd(10,
        /// false, false, true, true).
        /// </summary>
        private void lineStripButton_Click(object sender, EventArgs e)
        {
            if (!verifyLogin(true))
                return;

            var vdControl = activeVdControl;
            commandInit("LINE", true, true, false, true);

            activeVdControl.CommandAction.CmdLine("USER");

            commandEnd(10, false, false, true, true);
        }

        private void polylineStripButton_Click(object sender, EventArgs e)
        {
            if (!verifyLogin(true))
                return;

            // Polyline handler. It is the only drawing command here whose commandInit and
            // commandEnd both get false as the last argument.
            commandInit("POLYLINE", true, true, false, false);

            bool hasCompleted = activeVdControl.CommandAction.CmdPolyLine("USER");

            commandEnd(11, false, false, true, false);
        }

        private void arcStripButton_Click(object sender, EventArgs e)
        {
            if (!verifyLogin(true))
                return;

            commandInit("ARC", true, true, false, true);

            // Arc handler: calls CmdArc with all four arguments null, between commandInit and
            // commandEnd(12, ...).
            activeVdControl.CommandAction.CmdArc(null, null, null, null);

            commandEnd(12, false, false, true, true);
        }
    }
}
