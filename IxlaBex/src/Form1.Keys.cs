/*
 * Highlights the members of the VectorDraw temporary selection set in model space, and turns the
 * Space key in the command line into synthesized keystrokes or a repeat of the last toolbar
 * command. doc_OnDrawFigure runs once for each figure being drawn. It compares the temporary
 * selection with the selectedObjects snapshot to decide when to run a full redraw, and when to
 * restore layer colors after the selection empties. UserText_KeyDown reads
 * doc.CommandAction.OpenLoops, lastButton and forceSpaceAsEnter to pick one of three keystroke
 * paths. After Space or Return it removes an "Unknown Command!!!" line from the command history,
 * so both handlers depend on state that other form code sets.
 */
using System;
using System.Windows.Forms;
using AGK_Translation_Loader;
using VectorDraw.Professional.vdCollections;
using VectorDraw.Professional.vdObjects;
using VectorDraw.Professional.vdPrimaries;
using VectorDraw.Render;
using VectorDraw.WinMessages;
namespace IxlaBex
{
    /// <summary>
    /// Summary description for Form1.
    /// </summary>
    public partial class Form1 : System.Windows.Forms.Form
    {
        #region Mouse,keyboard,doubleClick,DialogBox,Resize, Functions
        /// <summary>
        /// The doc_OnDrawFigure() function handles the drawing of a figure.
        /// Figures in the temporary selection are drawn in SteelBlue,
        /// the others with the pen color of their layer.
        /// </summary>
        private void doc_OnDrawFigure(object sender, VectorDraw.Render.vdRender render, ref bool cancel)
        {

            // Any exception thrown by the drawing calls below lands in the catch, which shows it
            // in a message box so it does not escape the draw event. When that happens, cancel
            // keeps whatever value it held at the moment of the throw.
            try
            {

                // Highlighting only happens while the layout named "Model" is active. In any other
                // layout the handler returns at once, leaving cancel as the caller passed it and
                // leaving selectedObjects untouched.
                if (doc.ActiveLayOut.Name != "Model")
                    return;
                // The temporary selection set is looked up by name on every figure draw. A null
                // result, meaning no such set, is handled the same way as an empty set by the test
                // below.
                vdSelection doFigureSel = doc.Selections.FindName("VDRAW_TEMPORARY_SELSET");
                // A non-empty temporary selection takes this branch, which always ends in the
                // return below. Only a missing or empty set lets control reach the restore pass
                // further down.
                if (doFigureSel != null && doFigureSel.Count > 0)
                {

                    // The event sender is expected to be the figure being drawn. For any other
                    // sender type the handler returns without touching cancel or the snapshot.
                    vdFigure figure = sender as vdFigure;
                    if (figure == null)
                        return;
                    // Members of the temporary selection are drawn in SteelBlue. Every other
                    // figure is drawn with the system color of its layer's pen.
                    if (doFigureSel.FindItem(figure))
                    {
                        double ps = render.PixelSize;
                        // The pushed pen style sets the color for the nested Draw call. It is
                        // popped right after that call, so pushes and pops stay paired on the
                        // render's pen stack.
                        render.PushPenstyle(System.Drawing.Color.SteelBlue, true);
                        // Entity draw events stay frozen while this handler draws the figure
                        // itself. The freeze is popped before the pen style, in reverse order of
                        // the pushes, so both stacks return to their previous depth.
                        doc.FreezeEntityDrawEvents.Push(true);
                        figure.Draw(render);
                        doc.FreezeEntityDrawEvents.Pop();
                        render.PopPenstyle();
                        // cancel is handed back as true only after the highlighted figure has been
                        // drawn here in SteelBlue.
                        cancel = true;
                    }
                    else
                    {
                        // A figure outside the selection is also drawn here, using its layer's pen
                        // color. It is then updated as a vdPrimary, and cancel is handed back as
                        // false.
                        render.PushPenstyle(figure.Layer.PenColor.SystemColor, true);
                        doc.FreezeEntityDrawEvents.Push(true);
                        figure.Draw(render);
                        doc.FreezeEntityDrawEvents.Pop();
                        render.PopPenstyle();
                        ((vdPrimary)figure).Update();
                        cancel = false;
                    }
                    // selectedObjects is a snapshot of the temporary selection as last seen, and
                    // only the counts are compared. A change from 2 to 3 selected figures triggers
                    // one full redraw and a new snapshot. Swapping one figure for another leaves
                    // the count the same, so nothing is redrawn.
                    if (selectedObjects.Count != doFigureSel.Count)
                    {
                        doc.Redraw(true);
                        // A new vdSelection replaces the old snapshot instead of clearing it.
                        // AddRange then copies in the current members without checking for
                        // duplicates.
                        selectedObjects = new vdSelection();
                        selectedObjects.AddRange(doFigureSel, vdSelection.AddItemCheck.Nochecking);
                    }
                    return;
                }
                // Control reaches here when the temporary selection is missing or empty. A
                // non-empty snapshot means figures were highlighted on earlier draws and must now
                // return to their layer colors.
                if (selectedObjects.Count != 0)
                {
                    // Each figure in the snapshot is redrawn with its own layer pen color and then
                    // updated, which undoes the SteelBlue highlight one figure at a time.
                    for (int i = 0; i < selectedObjects.Count; i++)
                    {
                        render.PushPenstyle(selectedObjects[i].Layer.PenColor.SystemColor, true);
                        doc.FreezeEntityDrawEvents.Push(true);
                        selectedObjects[i].Draw(render);
                        doc.FreezeEntityDrawEvents.Pop();
                        render.PopPenstyle();
                        ((vdPrimary)selectedObjects[i]).Update();
                        // cancel ends up false when the snapshot has at least one figure. An empty
                        // snapshot skips this block entirely.
                        cancel = false;
                    }
                    // One full redraw follows the loop, and then the snapshot is replaced by an
                    // empty selection. Later draws find a count of zero and skip this restore pass
                    // until something is highlighted again.
                    doc.Redraw(true);
                    selectedObjects = new vdSelection();
                }
            }
            catch (System.Exception ex)
            {
                // The full exception text, including its stack trace, is shown in an error box.
                // The caption is looked up through I18n.TXT.
                MessageBox.Show(ex.ToString(), I18n.TXT("@GOFARM_string69"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

        }
        #endregion Mouse,keyboard,doubleClick,DialogBox,Resize, Functions
        /// <summary>
        /// Handles keys typed in the command-line text box. Win32 messages synthesize the
        /// keystrokes: message 256 is WM_KEYDOWN, and wParam values 13 and 8 are the Enter and
        /// Backspace virtual-key codes.
        /// </summary>
        private void UserText_KeyDown(object sender, KeyEventArgs e)
        {
            // Only Space is remapped. Every other key skips the three branches below, and Return
            // alone still reaches the history check at the end.
            if (e.KeyCode==Keys.Space)
            {
                // One MSG struct carries both synthesized keystrokes. Only wParam changes between
                // them, so the hwnd, message number and zero lParam set first apply to both keys.
                MessageManager.MSG msg=new MessageManager.MSG();
                // This first branch runs when a command loop is open and lastButton is not -2. It
                // also runs whenever forceSpaceAsEnter is set, whatever the other two values are.
                // If loops are open, lastButton is -2 and the flag is clear, none of the three
                // branches match and Space gets no special handling.
                if ((doc.CommandAction.OpenLoops>0 && lastButton!=-2) || forceSpaceAsEnter)
                {
                    // The messages target the command line's text box handle, so the keystrokes go
                    // to the same control that raised this event.
                    msg.hwnd = activeVdControl.FrameControl.CommandLine.UserText.Handle;
                    msg.lParam = IntPtr.Zero;
                    msg.message = 256;
                    msg.wParam = (IntPtr)13;
                    // TranslateMessage makes the keydown produce its character message, and
                    // DispatchMessage delivers the keydown to the text box's window procedure.
                    // This pair runs for each synthesized key.
                    MessageManager.TranslateMessage(ref msg);
                    MessageManager.DispatchMessage(ref msg);
                    // This branch sends Enter first and Backspace second. The next two branches
                    // send Backspace first.
                    msg.wParam = (IntPtr)8;
                    MessageManager.TranslateMessage(ref msg);
                    MessageManager.DispatchMessage(ref msg);
                }
                else if (doc.CommandAction.OpenLoops==0 && activeVdControl.FrameControl.CommandLine.UserText.Text!="")
                {
                    msg.hwnd = activeVdControl.FrameControl.CommandLine.UserText.Handle;
                    msg.lParam = IntPtr.Zero;
                    msg.message = 256;
                    msg.wParam = (IntPtr)8;
                    MessageManager.TranslateMessage(ref msg);
                    MessageManager.DispatchMessage(ref msg);
                    msg.wParam = (IntPtr)13;
                    MessageManager.TranslateMessage(ref msg);
                    MessageManager.DispatchMessage(ref msg);
                }
                else if (doc.CommandAction.OpenLoops == 0 && lastButton != -2)
                {
                    msg.hwnd = activeVdControl.FrameControl.CommandLine.UserText.Handle;
                    msg.lParam = IntPtr.Zero;
                    msg.message = 256;
                    msg.wParam = (IntPtr)8;
                    MessageManager.TranslateMessage(ref msg);
                    MessageManager.DispatchMessage(ref msg);
                    // A lastButton of -1 sends Enter in place of a tool. Any other value picks a
                    // toolbar handler in the switch below.
                    if (lastButton == -1)
                    {
                        msg.wParam = (IntPtr)13;
                        MessageManager.TranslateMessage(ref msg);
                        MessageManager.DispatchMessage(ref msg);
                    }
                    else
                    {
                        // Each case calls one toolbar handler directly, passing doc as the sender
                        // and the key event args as the event args. For example, lastButton 13
                        // runs circleStripButton_Click and lastButton 99 runs
                        // undoStripButton_Click. Cases 37 and 63 both reach
                        // checkCoveredButton_Click.
                        switch (lastButton)
                        {
                            case 1:
                                copyClipStripButton_Click(doc, e);
                                break;
                            case 2:
                                pasteStripButton_Click(doc, e);
                                break;
                            case 3:
                                btPropertiesStripButton_Click(doc, e);
                                break;
                            case 4:
                                toolStripMatchProperties_Click(doc, e);
                                break;
                            case 5:
                                distanceStripButton_Click(doc, e);
                                break;
                            case 6:
                                areaStripButton_Click(doc, e);
                                break;
                            case 7:
                                zoomStripButton_Click(doc, e);
                                break;
                            case 8:
                                panStripButton_Click(doc, e);
                                break;
                            case 9:
                                layerStripButton_Click(doc, e);
                                break;
                            case 10:
                                lineStripButton_Click(doc, e);
                                break;
                            case 11:
                                polylineStripButton_Click(doc, e);
                                break;
                            case 12:
                                arcStripButton_Click(doc, e);
                                break;
                            case 13:
                                circleStripButton_Click(doc, e);
                                break;
                            case 14:
                                pointStripButton_Click(doc, e);
                                break;
                            case 15:
                                hatchStripButton_Click(doc, e);
                                break;
                            case 16:
                                textStyleStripButton_Click(doc, e);
                                break;
                            case 17:
                                textStripButton_Click(doc, e);
                                break;
                            case 18:
                                imageStripButton_Click(doc, e);
                                break;
                            case 19:
                                moveStripButton_Click(doc, e);
                                break;
                            case 20:
                                copyStripButton_Click(doc, e);
                                break;
                            case 21:
                                eraseStripButton_Click(doc, e);
                                break;
                            case 22:
                                offsetStripButton_Click(doc, e);
                                break;
                            case 23:
                                trimStripButton_Click(doc, e);
                                break;
                            case 24:
                                extendStripButton_Click(doc, e);
                                break;
                            case 25:
                                breakStripButton_Click(doc, e);
                                break;
                            case 26:
                                layoutStripButton_Click(doc, e);
                                break;
                            case 27:
                                insertBlockStripButton_Click(doc, e);
                                break;
                            case 28:
                                writeBlockStripButton_Click(doc, e);
                                break;
                            case 29:
                                makeBlockStripButton_Click(doc, e);
                                break;
                            case 30:
                                addAttributeStripButton_Click(doc, e);
                                break;
                            case 31:
                                editAttributeStripButton_Click(doc, e);
                                break;
                            case 32:
                                explodeStripButton_Click(doc, e);
                                break;
                            case 33:
                                configStripButton_Click(doc, e);
                                break;
                            case 34:
                                registryButton_Click(doc, e);
                                break;
                            case 35:
                                unlockButton_Click(doc, e);
                                break;
                            case 36:
                                coordinatesStripButton_Click(doc, e);
                                break;
                            case 37:
                                checkCoveredButton_Click(doc, e);
                                break;
                            case 38:
                                importStripButton_Click(doc, e);
                                break;
                            case 39:
                                surfaceStripButton_Click(doc, e);
                                break;
                            case 40:
                                isolateStripButton1_Click(doc, e);
                                break;
                            case 41:
                                smoothStripButton_Click(doc, e);
                                break;
                            case 42:
                                furrowsStripButton_Click(doc, e);
                                break;
                            case 43:
                                deleteCoveredButton_Click(doc, e);
                                break;
                            case 44:
                                roadsStripButton_Click(doc, e);
                                break;
                            case 45:
                                connectStripButton_Click(doc, e);
                                break;
                            case 46:
                                statisticsStripButton_Click(doc, e);
                                break;
                            case 47:
                                publishStripButton_Click(doc, e);
                                break;
                            case 48:
                                classifyButton_Click(doc, e);
                                break;
                            case 49:
                                exportStripButton_Click(doc, e);
                                break;
                            case 50:
                                LayerToFields_Click(doc, e);
                                break;
                            case 51:
                                LayerToGuidelines_Click(doc, e);
                                break;
                            case 52:
                                LayerToCroplines_Click(doc, e);
                                break;
                            case 53:
                                LayerToOptimized_Click(doc, e);
                                break;
                            case 54:
                                LayerToContours_Click(doc, e);
                                break;
                            case 55:
                                LayerToTerraces_Click(doc, e);
                                break;
                            case 56:
                                LayerToFieldPoints_Click(doc, e);
                                break;
                            case 57:
                                LayerToFieldLines_Click(doc, e);
                                break;
                            case 58:
                                LayerToFieldPolygons_Click(doc, e);
                                break;
                            case 59:
                                selectSimilarButton_Click(doc, e);
                                break;
                            case 60:
                                hmeButton_Click(doc, e);
                                break;
                            case 61:
                                rectToPolyline_Click(doc, e);
                                break;
                            case 62:
                                joinButton_Click(doc, e);
                                break;
                            case 63:
                                checkCoveredButton_Click(doc, e);
                                break;
                            case 64:
                                isolateLayer_Click(doc, e);
                                break;
                            case 65:
                                reverseIsolate_Click(doc, e);
                                break;
                            case 66:
                                GoTrimStripButton_Click(doc, e);
                                break;
                            case 67:
                                boundaryButton_Click(doc, e);
                                break;
                            case 68:
                                breakLinesButton_Click(doc, e);
                                break;
                            case 69:
                                printStripButton_Click(doc, e);
                                break;
                            case 70:
                                pointStyleStripButton_Click(doc, e);
                                break;
                            case 71:
                                numberingStripButton_Click(doc, e);
                                break;
                            case 72:
                                optimizeLinesStripButton_Click(doc, e);
                                break;
                            case 73:
                                ptStripButton_Click(doc, e);
                                break;
                            case 74:
                                sumStripButton_Click(doc, e);
                                break;
                            case 75:
                                centroidStripButton_Click(doc, e);
                                break;
                            case 76:
                                amostragemStripButton_Click(doc, e);
                                break;
                            case 77:
                                delsmallStripButton_Click(doc, e);
                                break;
                            case 78:
                                splitPolygonStripButton_Click(doc, e);
                                break;
                            case 79:
                                extendLinesStripButton_Click(doc, e);
                                break;
                            case 80:
                                gridStripButton_Click(doc, e);
                                break;
                            case 81:
                                intGridStripButton_Click(doc, e);
                                break;
                            case 83:
                                bufferStripButton_Click(doc, e);
                                break;
                            case 84:
                                labelStripButton_Click(doc, e);
                                break;
                            case 85:
                                AECStripButton_Click(doc, e);
                                break;
                            case 86:
                                splitLinesStripButton_Click(doc, e);
                                break;
                            case 87:
                                turningStripButton_Click(doc, e);
                                break;
                            case 88:
                                obstaclesStripButton_Click(doc, e);
                                break;
                            case 89:
                                verticesTableStripButton_Click(doc, e);
                                break;
                            case 91:
                                refuelStripButton_Click(doc, e);
                                break;
                            case 92:
                                tramplingStripButton_Click(doc, e);
                                break;
                            case 93:
                                minDistStripButton_Click(doc, e);
                                break;
                            case 94:
                                aderenciaStripButton_Click(doc, e);
                                break;
                            case 95:
                                processaStripButton_Click(doc, e);
                                break;
                            case 96:
                                sobrepoeStripButton_Click(doc, e);
                                break;
                            case 97:
                                lengthStripButton_Click(doc, e);
                                break;
                            case 98:
                                parallelismStripButton_Click(doc, e);
                                break;
                            case 99:
                                undoStripButton_Click(doc, e);
                                break;
                            case 100:
                                redoStripButton_Click(doc, e);
                                break;
                            case 101:
                                simplify_polylines_Click(doc, e);
                                break;
                            case 102:
                                break_and_extend_Click(doc, e);
                                break;
                            case 103:
                                exportAttributes_Click(doc, e);
                                break;
                            case 104:
                                insertRate_Click(doc, e);
                                break;
                            case 105:
                                toRate_Click(doc, e);
                                break;
                            case 106:
                                animation_ClickAsync(doc, e);
                                break;
                            case 107:
                                fillet_Click(doc, e);
                                break;
                            case 108:
                                CvgAsPt_Click(doc, e);
                                break;
                            case 109:
                                PreProcessaImagens(doc, e);
                                break;
                            case 110:
                                eixos_coverages_Click(doc, e);
                                break;
                            case 111:
                                ARC2RETA_Click(doc, e);
                                break;
                            case 112:
                                pivotLines_Click(doc, e);
                                break;
                            case 113:
                                fillGaps_Click(doc, e);
                                break;
                            case 114:
                                duplicated_Click(doc, e);
                                break;
                            case 115:
                                conectar_headlands_Click(doc, e);
                                break;
                            case 116:
                                manager_Click(doc, e);
                                break;
                            case 117:
                                subdivideField_Click(doc, e);
                                break;
                            case 118:
                                polylines2Bezier_Click(doc, e);
                                break;
                            case 119:
                                projectTo2D_Click(doc, e);
                                break;
                            case 120:
                                osnapDialogButton_Click(doc, e);
                                break;
                            case 121:
                                removeLayout_Click(doc, e);
                                break;
                            case 122:
                                renameLayout_Click(doc, e);
                                break;
                            case 123:
                                memorial_Click(doc, e);
                                break;
                            case 124:
                                coverage_Click(doc, e);
                                break;
                            case 125:
                                gocar_Click(doc, e);
                                break;
                            case 126:
                                MakeView_Click(doc, e);
                                break;
                            case 127:
                                aeScales_Click(doc, e);
                                break;
                            case 128:
                                GOMVV_Click(doc, e);
                                break;
                            case 129:
                                ChangeOrder_Click(doc, e);
                                break;
                            case 130:
                                PasteWithOriginalCoordinates_Click(doc, e);
                                break;
                            case 131:
                                CopyBasePoint_Click(doc, e);
                                break;
                            case 132:
                                mapImages_Click(doc, e);
                                break;
                            case 133:
                                PasteCopiedObjects_Click(doc, e);
                                break;
                            case 134:
                                Colore_Linhas_Display_Click(doc, e);
                                break;
                            case 135:
                                delete_vertex_Click(doc, e);
                                break;
                            case 136:
                                Insert_Vertice_Click(doc, e);
                                break;
                            case 137:
                                Bulge_Polyline_Click(doc, e);
                                break;
                            case 138:
                                Join_Polylines_Click(doc, e);
                                break;
                            case 139:
                                Remove_MapImages(doc, e);
                                break;
                            case 140:
                                pinCommandsPanel_Click(doc, e);
                                break;
                            case 141:
                                QuickSelect_Click(doc, e);
                                break;
                            case 142:
                                aeResumeAreas_Click(doc, e);
                                break;
                            case 143:
                                QRCodeGen_Click(doc, e);
                                break;
                            case 144:
                                ligp_pontos_Click(doc, e);
                                break;
                            case 145:
                                GOHLP_Click(doc, e);
                                break;
                            case 146:
                                ExtendToCover_Click(doc, e);
                                break;
                            case 147:
                                JuntaLinhas_Click(doc, e);
                                break;
                            case 148:
                                Paletas_Cor(doc, e);
                                break;
                            case 149:
                                SeparaTalhoes_Click(doc, e);
                                break;
                            case 150:
                                aeConvertCS_Click(doc, e);
                                break;
                            case 151:
                                help_divide_Click(doc, e);
                                break;
                            case 152:
                                MelhorAnguloCruza_Click(doc, e);
                                break;
                            case 153:
                                selfintersectDetection_Click(doc, e);
                                break;
                            case 154:
                                MatchProps_Click(doc, e);
                                break;
                            // Any value without a case falls here, such as 0, 82, 90, a negative
                            // number other than -1, or anything above 154. lastButton is then
                            // reset to -1, so the next Space on an empty line sends Enter instead.
                            default:
                                lastButton = -1;
                                break;
                        }
                    }
                }
            }
            // This check runs for both Space and Return, after any keystrokes synthesized above
            // have been dispatched and any repeated command has been started.
            if (e.KeyCode == Keys.Space || e.KeyCode == Keys.Return)
            {
                // The check needs three things: no command loop open, a recorded toolbar command
                // (lastButton above 0), and a command history with at least one line.
                if (doc.CommandAction.OpenLoops==0 && lastButton>0 && activeVdControl.FrameControl.CommandLine.History.Lines.Length!=0)
                {
                    // Only the last history line is inspected. If the text ends with a line break,
                    // that last line is empty and never matches.
                    if (activeVdControl.FrameControl.CommandLine.History.Lines[activeVdControl.FrameControl.CommandLine.History.Lines.Length-1].Contains("Unknown Command!!!"))
                    {
                        // Cutting the text at its last "\r\n" drops the final line. For example,
                        // "LINE\r\nxyz Unknown Command!!!" becomes "LINE". If the text has no line
                        // break, LastIndexOf returns -1, Math.Max turns that into 0, and the whole
                        // history is cleared.
                        activeVdControl.FrameControl.CommandLine.History.Text = activeVdControl.FrameControl.CommandLine.History.Text.Substring(0, Math.Max(0, activeVdControl.FrameControl.CommandLine.History.Text.LastIndexOf("\r\n")));
                        // A single space is appended after the cut, so the example above ends as
                        // "LINE ", and a fully cleared history becomes one space.
                        activeVdControl.FrameControl.CommandLine.History.AppendText(" ");
                    }
                }
            }
        }
    }
}
