/*
 * Turns Enter on the command line and key presses into calls to the form's tool handlers, most of
 * which are called with doc as the sender. CommandLine_TextEnterPressed has two paths: a blank
 * line replays the tool numbered in lastButton, and any other text is upper-cased and matched
 * against tool names and aliases. HotKeys maps single keys and Control combinations onto many of
 * the same handlers. Both methods test doc.CommandAction.OpenLoops first and stay out of the way
 * while a command is collecting input, except for F1 help. lastButton is shared state: this code
 * reads it and resets it to -1 on unknown input. cancelError restores the toolbar after a command
 * fails.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using Teltano.Licensing;
using VectorDraw.Geometry;
using VectorDraw.Render;
using VectorDraw.Professional.vdCollections;
using VectorDraw.Professional.Actions;
using VectorDraw.Generics;
using VectorDraw.Professional.Constants;
using VectorDraw.Professional.ActionUtilities;
using VectorDraw.Professional.vdFigures;
using VectorDraw.Professional.vdObjects;
using VectorDraw.Professional.vdCommandLine;
using AGInterfaces;
using AGK_Translation_Loader;
using VectorDraw.Professional.vdPrimaries;

namespace IxlaBex
{
    public partial class Form1
    {
        /// <summary>
        /// Handles Enter on the command line. Only acts when no command is running (OpenLoops is
        /// 0), so Enter inside an active command is left to that command as its point or value
        /// input.
        /// </summary>
        private void CommandLine_TextEnterPressed(object sender, UserTextEnterPressedEventArgs e)
        {
            // OpenLoops counts the commands still waiting for user input. With one or more open,
            // the whole body is skipped, so neither the command-line text nor lastButton is
            // touched.
            if (doc.CommandAction.OpenLoops == 0)
            {
                // Text that is empty or only spaces means "repeat the last tool". Spaces are
                // stripped first, so a line of blanks repeats the last tool too.
                if (activeVdControl.FrameControl.CommandLine.UserText.Text.Replace(" ", "") == "")
                {
                    // lastButton holds the number of the tool last launched. The numbers here must
                    // match the ones the tool handlers store. Gaps at 82 and 90 have no tool, and
                    // like any other unknown value they fall to default.
                    switch (lastButton)
                    {
                        // Every case hands doc and the command-line event args to the handler, the
                        // same pair the typed-name branch uses, so a tool repeated by number
                        // starts as it would from its name. Example: if lastButton holds 10, a
                        // blank Enter reaches case 10 and lineStripButton_Click runs, just as
                        // typing L would.
                        case 1: copyClipStripButton_Click(doc, e); break;
                        case 2: pasteStripButton_Click(doc, e); break;
                        // Number 3 is the properties tool that the typed MO and PR also open.
                        case 3: btPropertiesStripButton_Click(doc, e); break;
                        // Numbers 4 and 154 run different handlers: 4 is
                        // toolStripMatchProperties_Click (typed MATCHPROPERTIES), while 154 is
                        // MatchProps_Click (typed MAT or GOMAT).
                        case 4: toolStripMatchProperties_Click(doc, e); break;
                        case 5: distanceStripButton_Click(doc, e); break;
                        case 6: areaStripButton_Click(doc, e); break;
                        // Number 7 matches the typed ZOOMW and ZW, which are the only names that
                        // reach the zoom handler.
                        case 7: zoomStripButton_Click(doc, e); break;
                        case 8: panStripButton_Click(doc, e); break;
                        case 9: layerStripButton_Click(doc, e); break;
                        case 10: lineStripButton_Click(doc, e); break;
                        case 11: polylineStripButton_Click(doc, e); break;
                        case 12: arcStripButton_Click(doc, e); break;
                        case 13: circleStripButton_Click(doc, e); break;
                        case 14: pointStripButton_Click(doc, e); break;
                        case 15: hatchStripButton_Click(doc, e); break;
                        case 16: textStyleStripButton_Click(doc, e); break;
                        case 17: textStripButton_Click(doc, e); break;
                        case 18: imageStripButton_Click(doc, e); break;
                        case 19: moveStripButton_Click(doc, e); break;
                        // Number 20 (CO, CP, COPY) and number 1 (COPYCLIP) reach different
                        // handlers, copyStripButton_Click and copyClipStripButton_Click.
                        case 20: copyStripButton_Click(doc, e); break;
                        // Number 21 reaches the same erase handler as typed E or ERASE and the
                        // Delete key in HotKeys.
                        case 21: eraseStripButton_Click(doc, e); break;
                        case 22: offsetStripButton_Click(doc, e); break;
                        // 63 launches the same handler as 37. Both numbers repeat the coverage
                        // check.
                        case 23: trimStripButton_Click(doc, e); break;
                        case 24: extendStripButton_Click(doc, e); break;
                        case 25: breakStripButton_Click(doc, e); break;
                        case 26: layoutStripButton_Click(doc, e); break;
                        case 27: insertBlockStripButton_Click(doc, e); break;
                        case 28: writeBlockStripButton_Click(doc, e); break;
                        case 29: makeBlockStripButton_Click(doc, e); break;
                        case 30: addAttributeStripButton_Click(doc, e); break;
                        case 31: editAttributeStripButton_Click(doc, e); break;
                        case 32: explodeStripButton_Click(doc, e); break;
                        case 33: configStripButton_Click(doc, e); break;
                        // Numbers 34 and 35 have no typed name in the text branch below, so a
                        // blank Enter is the only way to start these two from the command line.
                        case 34: registryButton_Click(doc, e); break;
                        case 35: unlockButton_Click(doc, e); break;
                        case 36: coordinatesStripButton_Click(doc, e); break;
                        case 37: checkCoveredButton_Click(doc, e); break;
                        case 38: importStripButton_Click(doc, e); break;
                        case 39: surfaceStripButton_Click(doc, e); break;
                        // Numbers 40 and 64 are separate handlers, isolateStripButton1_Click and
                        // isolateLayer_Click, typed as ISO and ISL. Number 65 runs
                        // reverseIsolate_Click, typed as REV.
                        case 40: isolateStripButton1_Click(doc, e); break;
                        case 41: smoothStripButton_Click(doc, e); break;
                        case 42: furrowsStripButton_Click(doc, e); break;
                        // Number 43 runs deleteCoveredButton_Click, the tool typed as DEL. It is
                        // not the erase tool of number 21.
                        case 43: deleteCoveredButton_Click(doc, e); break;
                        case 44: roadsStripButton_Click(doc, e); break;
                        case 45: connectStripButton_Click(doc, e); break;
                        case 46: statisticsStripButton_Click(doc, e); break;
                        case 47: publishStripButton_Click(doc, e); break;
                        case 48: classifyButton_Click(doc, e); break;
                        case 49: exportStripButton_Click(doc, e); break;
                        case 50: LayerToFields_Click(doc, e); break;
                        case 51: LayerToGuidelines_Click(doc, e); break;
                        case 52: LayerToCroplines_Click(doc, e); break;
                        case 53: LayerToOptimized_Click(doc, e); break;
                        case 54: LayerToContours_Click(doc, e); break;
                        case 55: LayerToTerraces_Click(doc, e); break;
                        case 56: LayerToFieldPoints_Click(doc, e); break;
                        case 57: LayerToFieldLines_Click(doc, e); break;
                        case 58: LayerToFieldPolygons_Click(doc, e); break;
                        // Undo and redo can also be repeated with a bare Enter, so a run of Enter
                        // presses steps through the history one at a time.
                        case 59: selectSimilarButton_Click(doc, e); break;
                        case 60: hmeButton_Click(doc, e); break;
                        case 61: rectToPolyline_Click(doc, e); break;
                        // Number 62 is joinButton_Click, typed as JOIN or PE. Numbers 138 (JPL)
                        // and 147 (JOI) call Join_Polylines_Click and JuntaLinhas_Click, so three
                        // numbers lead to three different handlers.
                        case 62: joinButton_Click(doc, e); break;
                        case 63: checkCoveredButton_Click(doc, e); break;
                        case 64: isolateLayer_Click(doc, e); break;
                        case 65: reverseIsolate_Click(doc, e); break;
                        // Number 66 (TRM) reaches GoTrimStripButton_Click, not the trim tool of
                        // number 23 typed as TR.
                        case 66: GoTrimStripButton_Click(doc, e); break;
                        case 67: boundaryButton_Click(doc, e); break;
                        case 68: breakLinesButton_Click(doc, e); break;
                        // Number 69 is print, reached by typing PRINT or PLOT.
                        case 69: printStripButton_Click(doc, e); break;
                        case 70: pointStyleStripButton_Click(doc, e); break;
                        case 71: numberingStripButton_Click(doc, e); break;
                        case 72: optimizeLinesStripButton_Click(doc, e); break;
                        case 73: ptStripButton_Click(doc, e); break;
                        case 74: sumStripButton_Click(doc, e); break;
                        case 75: centroidStripButton_Click(doc, e); break;
                        case 76: amostragemStripButton_Click(doc, e); break;
                        case 77: delsmallStripButton_Click(doc, e); break;
                        case 78: splitPolygonStripButton_Click(doc, e); break;
                        case 79: extendLinesStripButton_Click(doc, e); break;
                        case 80: gridStripButton_Click(doc, e); break;
                        case 81: intGridStripButton_Click(doc, e); break;
                        case 83: bufferStripButton_Click(doc, e); break;
                        case 84: labelStripButton_Click(doc, e); break;
                        case 85: AECStripButton_Click(doc, e); break;
                        case 86: splitLinesStripButton_Click(doc, e); break;
                        case 87: turningStripButton_Click(doc, e); break;
                        case 88: obstaclesStripButton_Click(doc, e); break;
                        case 89: verticesTableStripButton_Click(doc, e); break;                        
                        case 91: refuelStripButton_Click(doc, e); break;
                        case 92: tramplingStripButton_Click(doc, e); break;
                        case 93: minDistStripButton_Click(doc, e); break;
                        case 94: aderenciaStripButton_Click(doc, e); break;
                        case 95: processaStripButton_Click(doc, e); break;
                        case 96: sobrepoeStripButton_Click(doc, e); break;
                        case 97: lengthStripButton_Click(doc, e); break;
                        case 98: parallelismStripButton_Click(doc, e); break;
                        // Numbers 99 and 100 run the same undo and redo handlers that U, UNDO,
                        // REDO, Ctrl+Z, Ctrl+Left and Ctrl+Right run.
                        case 99: undoStripButton_Click(doc, e); break;
                        case 100: redoStripButton_Click(doc, e); break;
                        case 101: simplify_polylines_Click(doc, e); break;
                        case 102: break_and_extend_Click(doc, e); break;
                        case 103: exportAttributes_Click(doc, e); break;
                        case 104: insertRate_Click(doc, e); break;
                        case 105: toRate_Click(doc, e); break;
                        case 106: animation_ClickAsync(doc, e); break;
                        case 107: fillet_Click(doc, e); break;
                        case 108: CvgAsPt_Click(doc, e); break;
                        // PreProcessaImagens (109), Remove_MapImages (139) and Paletas_Cor (148)
                        // lack the _Click suffix but take the same sender and args pair as the
                        // rest. They are typed as IMG, BGR and CPA.
                        case 109: PreProcessaImagens(doc, e); break;
                        case 110: eixos_coverages_Click(doc, e); break;
                        case 111: ARC2RETA_Click(doc, e); break;
                        case 112: pivotLines_Click(doc, e); break;
                        case 113: fillGaps_Click(doc, e); break;
                        case 114: duplicated_Click(doc, e); break;
                        case 115: conectar_headlands_Click(doc, e); break;
                        case 116: manager_Click(doc, e); break;
                        case 117: subdivideField_Click(doc, e); break;
                        case 118: polylines2Bezier_Click(doc, e); break;
                        case 119: projectTo2D_Click(doc, e); break;
                        // Numbers 120 to 122 each have a single typed name with no short alias:
                        // OSNAP, REMOVELAYOUT and RENAMELAYOUT.
                        case 120: osnapDialogButton_Click(doc, e); break;
                        case 121: removeLayout_Click(doc, e); break;
                        case 122: renameLayout_Click(doc, e); break;
                        case 123: memorial_Click(doc, e); break;
                        case 124: coverage_Click(doc, e); break;
                        case 125: gocar_Click(doc, e); break;
                        case 126: MakeView_Click(doc, e); break;
                        case 127: aeScales_Click(doc, e); break;
                        case 128: GOMVV_Click(doc, e); break;
                        case 129: ChangeOrder_Click(doc, e); break;
                        // Numbers 130 and 133 run PasteWithOriginalCoordinates_Click (POC) and
                        // PasteCopiedObjects_Click (PASTEOBJECTS, Ctrl+V). Both differ from number
                        // 2, pasteStripButton_Click, typed as PASTE.
                        case 130: PasteWithOriginalCoordinates_Click(doc, e); break;
                        // Number 131 is also reached by Ctrl+Shift+C in HotKeys.
                        case 131: CopyBasePoint_Click(doc, e); break;
                        case 132: mapImages_Click(doc, e); break;
                        case 133: PasteCopiedObjects_Click(doc, e); break;
                        case 134: Colore_Linhas_Display_Click(doc, e); break;
                        case 135: delete_vertex_Click(doc, e); break;
                        case 136: Insert_Vertice_Click(doc, e); break;
                        case 137: Bulge_Polyline_Click(doc, e); break;
                        case 138: Join_Polylines_Click(doc, e); break;
                        case 139: Remove_MapImages(doc, e); break;
                        case 140: pinCommandsPanel_Click(doc, e); break;
                        case 141: QuickSelect_Click(doc, e); break;
                        case 142: aeResumeAreas_Click(doc, e); break;
                        case 143: QRCodeGen_Click(doc, e); break;
                        case 144: ligp_pontos_Click(doc, e); break;
                        case 145: GOHLP_Click(doc, e); break;
                        case 146: ExtendToCover_Click(doc, e); break;
                        case 147: JuntaLinhas_Click(doc, e); break;
                        case 148: Paletas_Cor(doc, e); break;
                        case 149: SeparaTalhoes_Click(doc, e); break;
                        case 150: aeConvertCS_Click(doc, e); break;
                        case 151: help_divide_Click(doc, e); break;
                        case 152: MelhorAnguloCruza_Click(doc, e); break;
                        case 153: selfintersectDetection_Click(doc, e); break;
                        // 154 is the highest number handled. Anything above it, zero or a negative
                        // value falls to default, including the -1 that default itself stores.
                        case 154: MatchProps_Click(doc, e); break;
                        // An unknown number resets lastButton to -1, so later empty Enters keep
                        // landing here and do nothing until a tool sets it again.
                        default: lastButton = -1; break;
                    }
                }
                else
                {
                    // The command line is cleared before dispatch. The typed text is still read
                    // from e.UsertText, so the clearing does not affect the match below, and the
                    // next Enter starts from an empty line.
                    activeVdControl.FrameControl.CommandLine.UserText.Text = "";
                    // Matching is on the upper-cased text only. It is not trimmed, so a leading or
                    // trailing space makes the text miss every case and fall to default. Spaces
                    // inside the text are kept, so multi-word names such as "FIELD POINTS" must be
                    // typed with exactly one inner space.
                    switch (e.UsertText.ToUpper())
                    {
                        // File commands (NEW, OPEN, SAVE, SAVEAS) are reachable only by name or
                        // hotkey. They have no lastButton number, so an empty Enter never repeats
                        // them.
                        case "NEW": newStripButton_Click(doc, e); break;
                        // Because the text is upper-cased before matching, open, Open and OPEN all
                        // land here. NEW and OPEN are also reached by Ctrl+N and Ctrl+O in
                        // HotKeys.
                        case "OPEN": openStripButton_Click(doc, e); break;
                        case "SAVE":
                        // QSAVE is a second name for the save handler that Ctrl+S runs. SAVEAS, in
                        // turn, matches Ctrl+A.
                        case "QSAVE": saveStripButton_Click(doc, e); break;
                        case "SAVEAS": saveAsStripButton_Click(doc, e); break;
                        // "U" and "UNDO" share one handler. The same holds for every stacked case
                        // label below: all aliases in a group run the same tool.
                        case "U":
                        case "UNDO": undoStripButton_Click(doc, e); break;
                        // REDO has no short alias. A lone R matches no case, clears lastButton and
                        // starts nothing.
                        case "REDO": redoStripButton_Click(doc, e); break;
                        case "PRINT":
                        case "PLOT": printStripButton_Click(doc, e); break;
                        // CLEARHISTORY is reachable only by typing. It has no lastButton number
                        // and no key in HotKeys.
                        case "CLEARHISTORY": clearHistoryStripButton_Click(doc, e); break;
                        // COPYCLIP runs the handler that Ctrl+C and number 1 also run.
                        case "COPYCLIP": copyClipStripButton_Click(doc, e); break;
                        // PASTE runs pasteStripButton_Click, while Ctrl+V runs
                        // PasteCopiedObjects_Click, so the typed name and the key reach different
                        // handlers.
                        case "PASTE": pasteStripButton_Click(doc, e); break;
                        // MATCHPROPERTIES reaches toolStripMatchProperties_Click. The shorter MAT
                        // and GOMAT further down reach MatchProps_Click instead.
                        case "MATCHPROPERTIES": toolStripMatchProperties_Click(doc, e); break;
                        case "DISTANCE":
                        case "DIST":
                        // Matching is on the whole string. DI, DIST and DISTANCE match here, but
                        // DIS or DISTANCES match nothing and clear lastButton.
                        case "DI": distanceStripButton_Click(doc, e); break;
                        case "AREA": areaStripButton_Click(doc, e); break;
                        case "CO":
                        case "CP":
                        // Cases compare whole strings, not prefixes. C (circle), CO and CP (copy),
                        // COO (coordinates) and COPYCLIP therefore reach different handlers
                        // without clashing.
                        case "COPY": copyStripButton_Click(doc, e); break;
                        case "M":
                        case "MOVE": moveStripButton_Click(doc, e); break;
                        case "E":
                        // E and ERASE run the same erase handler as the Delete key.
                        case "ERASE": eraseStripButton_Click(doc, e); break;
                        // REC/RECT/RECTANGLE launch rectToPolyline_Click, the same handler
                        // lastButton 61 repeats.
                        case "REC":
                        case "RECT":
                        case "RECTANGLE": rectToPolyline_Click(doc, e); break;
                        case "EXPLODE":
                        // X and EXPLODE reach the explode tool, number 32 for a later repeat.
                        case "X": explodeStripButton_Click(doc, e); break;
                        // "PE" is mapped to join here rather than to a separate polyline edit.
                        case "JOIN":
                        case "PE": joinButton_Click(doc, e); break;
                        case "ZOOMW":
                        // A plain Z or ZOOM matches nothing here. It clears lastButton and starts
                        // no tool.
                        case "ZW": zoomStripButton_Click(doc, e); break;
                        case "PAN":
                        // P is pan, whereas PL is polyline, PO point, PE join and PR properties.
                        // Each letter pair is its own case.
                        case "P": panStripButton_Click(doc, e); break;
                        case "LAYERSD":
                        case "LAYER":
                        // LAYERSD, LAYER and LA all open the layer tool. LAY, by contrast, opens
                        // layouts.
                        case "LA": layerStripButton_Click(doc, e); break;
                        case "LINE":
                        case "L":
                        // L and LN are line, while LIN runs optimizeLinesStripButton_Click and LNE
                        // runs LayerToFieldLines_Click, so one added letter changes the tool.
                        case "LN": lineStripButton_Click(doc, e); break;
                        case "POLYLINE":
                        case "PL": polylineStripButton_Click(doc, e); break;
                        case "ARC":
                        case "A": arcStripButton_Click(doc, e); break;
                        case "CIRCLE":
                        case "C": circleStripButton_Click(doc, e); break;
                        case "POINT":
                        case "PO": pointStripButton_Click(doc, e); break;
                        case "BHATCH":
                        case "BH": hatchStripButton_Click(doc, e); break;
                        case "TEXTSTYLESD":
                        case "STYLES":
                        // ST, STYLES and TEXTSTYLESD share the text style handler. T is the text
                        // tool itself.
                        case "ST": textStyleStripButton_Click(doc, e); break;
                        case "TEXT":
                        case "T": textStripButton_Click(doc, e); break;
                        case "IMAGE":
                        // IM is the image tool, while IMG runs PreProcessaImagens and IMP runs the
                        // import tool.
                        case "IM": imageStripButton_Click(doc, e); break;
                        case "OFFSET":
                        case "O": offsetStripButton_Click(doc, e); break;
                        case "TRIM":
                        // TR is trim (number 23). TRM reaches GoTrimStripButton_Click, TRA runs
                        // conectar_headlands_Click and TRT runs toRate_Click.
                        case "TR": trimStripButton_Click(doc, e); break;
                        case "EXTEND":
                        // EX is extend (24). EXT runs extendLinesStripButton_Click (79), EXP runs
                        // export (49) and EXPLODE runs explode (32).
                        case "EX": extendStripButton_Click(doc, e); break;
                        case "BREAK":
                        // BR is break (25). BRX reaches break_and_extend_Click (102), and SEG
                        // reaches breakLinesButton_Click (68).
                        case "BR": breakStripButton_Click(doc, e); break;
                        // FILLET has no short alias. A later blank Enter repeats it through number
                        // 107.
                        case "FILLET": fillet_Click(doc, e); break;
                        case "LAYOUT":
                        // LAY and LAYOUT open layouts. REMOVELAYOUT and RENAMELAYOUT further down
                        // are separate tools.
                        case "LAY": layoutStripButton_Click(doc, e); break;
                        case "POINTSTYLED":
                        case "PTYPE":
                        // POINTSTYLED, PTYPE and DDPTYPE share the point-style handler, which
                        // number 70 repeats.
                        case "DDPTYPE": pointStyleStripButton_Click(doc, e); break;
                        case "INSERTBLOCK":
                        case "I": insertBlockStripButton_Click(doc, e); break;
                        case "WRITEBLOCK":
                        case "WBLOCK": writeBlockStripButton_Click(doc, e); break;
                        case "MAKEBLOCK":
                        case "MBLOCK": makeBlockStripButton_Click(doc, e); break;
                        // ADDATTRIBUTE has no short alias.
                        case "ADDATTRIBUTE": addAttributeStripButton_Click(doc, e); break;
                        case "EDITATTRIB":
                        case "ATTEDIT": editAttributeStripButton_Click(doc, e); break;
                        // "MO" and "PR" both open the properties tool (lastButton 3).
                        case "MO":
                        case "PR": btPropertiesStripButton_Click(doc, e); break;
                        case "CONFIG":
                        case "GOABO":
                        // CONFIG, GOABO and ABO run the same handler that F1 falls back to when
                        // buttonURL is empty.
                        case "ABO": configStripButton_Click(doc, e); break;
                        case "COORDINATES":
                        case "GOCOO":
                        // From here on, most tools accept a three-letter code and the same code
                        // with GO in front, such as COO and GOCOO. Both reach one handler.
                        case "COO": coordinatesStripButton_Click(doc, e); break;
                        case "CHECK":
                        case "GOCHK":
                        // CHK, GOCHK and CHECK run the handler that numbers 37 and 63 both repeat.
                        case "CHK": checkCoveredButton_Click(doc, e); break;
                        case "IMPORT":
                        case "GOIMP":
                        case "IMP": importStripButton_Click(doc, e); break;
                        case "SURFACE":
                        case "GOCRV":
                        case "CRV": surfaceStripButton_Click(doc, e); break;
                        case "ISOLATE":
                        case "GOISO":
                        // ISO runs isolateStripButton1_Click, while ISL further down runs
                        // isolateLayer_Click.
                        case "ISO": isolateStripButton1_Click(doc, e); break;
                        case "SMOOTH":
                        case "GOSMO":
                        case "SMO": smoothStripButton_Click(doc, e); break;
                        case "FURROWS":
                        case "GOFUR":
                        case "FUR": furrowsStripButton_Click(doc, e); break;
                        case "DELETECOVERED":
                        case "GODEL":
                        // DEL runs deleteCoveredButton_Click, not the erase tool. The Delete key
                        // in HotKeys erases instead.
                        case "DEL": deleteCoveredButton_Click(doc, e); break;
                        case "ROADS":
                        case "GOROA":
                        case "ROA": roadsStripButton_Click(doc, e); break;
                        case "CONNECT":
                        case "GOCON":
                        case "CON": connectStripButton_Click(doc, e); break;
                        case "STATISTICS":
                        case "GOSTS":
                        case "STS": statisticsStripButton_Click(doc, e); break;
                        case "PUBLISH":
                        case "GOPUB":
                        case "PUB": publishStripButton_Click(doc, e); break;
                        case "CLASSIFY":
                        case "GOCLA":
                        case "CLA": classifyButton_Click(doc, e); break;
                        case "EXPORT":
                        case "GOEXP":
                        // EXP and EXPORT reach export. XAT further down reaches
                        // exportAttributes_Click.
                        case "EXP": exportStripButton_Click(doc, e); break;
                        case "FIELDS":
                        case "GOFIE":
                        case "FIE": LayerToFields_Click(doc, e); break;
                        case "GUIDELINES":
                        case "GOGUI":
                        case "GUI": LayerToGuidelines_Click(doc, e); break;
                        case "CROPLINES":
                        case "GOCRP":
                        case "CRP": LayerToCroplines_Click(doc, e); break;
                        // This alias has a space inside it, so it matches only when typed as
                        // "OPTIMIZED GUIDELINES" with one inner space.
                        case "OPTIMIZED GUIDELINES":
                        case "GOOPT":
                        case "OPT": LayerToOptimized_Click(doc, e); break;
                        case "CONTOURS":
                        case "GOCNT":
                        case "CNT": LayerToContours_Click(doc, e); break;
                        case "TERRACES":
                        case "GOTER":
                        case "TER": LayerToTerraces_Click(doc, e); break;
                        case "FIELD POINTS":
                        case "GOPOI":
                        // POI and GOPOI reach the same handler with no space to type.
                        case "POI": LayerToFieldPoints_Click(doc, e); break;
                        case "FIELD LINES":
                        case "GOLNE":
                        case "LNE": LayerToFieldLines_Click(doc, e); break;
                        case "FIELD POLYGONS":
                        case "GOPOL":
                        // POL is field polygons, while PL is polyline.
                        case "POL": LayerToFieldPolygons_Click(doc, e); break;
                        case "SELECT SIMILAR":
                        case "GOSIM":
                        // SIM, GOSIM and SELECT SIMILAR share selectSimilarButton_Click, number
                        // 59.
                        case "SIM": selectSimilarButton_Click(doc, e); break;
                        case "GOHME":
                        // From here on, most tools answer only to the short code and its GO form,
                        // with no long English name.
                        case "HME": hmeButton_Click(doc, e); break;
                        case "GOISL":
                        case "ISL": isolateLayer_Click(doc, e); break;
                        case "GOREV":
                        case "REV": reverseIsolate_Click(doc, e); break;
                        case "GOTRM":
                        case "TRM": GoTrimStripButton_Click(doc, e); break;
                        case "GOBND":
                        case "BND": boundaryButton_Click(doc, e); break;
                        case "GOSEG":
                        case "SEG": breakLinesButton_Click(doc, e); break;
                        case "GONUM":
                        // NUM and GONUM run numbering, number 71.
                        case "NUM": numberingStripButton_Click(doc, e); break;
                        case "GOLIN":
                        // LIN runs optimizeLinesStripButton_Click (72), not the line tool.
                        case "LIN": optimizeLinesStripButton_Click(doc, e); break;
                        // LOG (login/logout) is only reachable by typing. It has no lastButton
                        // case, so an empty Enter cannot repeat it.
                        case "GOLOG":
                        case "LOG": logInOutStripButton_Click(doc, e); break;
                        case "GOPTO":
                        // PTO runs ptStripButton_Click (73). PO is point and PTYPE is point style.
                        case "PTO": ptStripButton_Click(doc, e); break;
                        case "GOSUM":
                        case "SUM": sumStripButton_Click(doc, e); break;
                        case "GOCEN":
                        case "CEN": centroidStripButton_Click(doc, e); break;
                        case "GOAMO":
                        case "AMO": amostragemStripButton_Click(doc, e); break;
                        case "GOSMA":
                        // SMA runs delsmallStripButton_Click, SMO runs smoothing and SMP runs
                        // simplify_polylines_Click. These are three separate handlers one letter
                        // apart.
                        case "SMA": delsmallStripButton_Click(doc, e); break;
                        case "GODIV":
                        // DIV runs splitPolygonStripButton_Click. DVC (help_divide_Click) and DV
                        // (delete_vertex_Click) are different tools.
                        case "DIV": splitPolygonStripButton_Click(doc, e); break;
                        case "GOEXT":
                        case "EXT": extendLinesStripButton_Click(doc, e); break;
                        case "GOGRI":
                        case "GRI": gridStripButton_Click(doc, e); break;
                        case "GOGRD":
                        // GRI (gridStripButton_Click, 80) and GRD (intGridStripButton_Click, 81)
                        // are separate.
                        case "GRD": intGridStripButton_Click(doc, e); break;
                        case "GOBUF":
                        case "BUF": bufferStripButton_Click(doc, e); break;
                        case "GOLLB":
                        case "LLB": labelStripButton_Click(doc, e); break;
                        case "GOAEC":
                        case "AEC": AECStripButton_Click(doc, e); break;
                        case "GOSPL":
                        case "SPL": splitLinesStripButton_Click(doc, e); break;
                        case "GOTUR":
                        case "TUR": turningStripButton_Click(doc, e); break;
                        case "GOOBS":
                        case "OBS": obstaclesStripButton_Click(doc, e); break;
                        case "GOVER":
                        case "VER": verticesTableStripButton_Click(doc, e); break;
                        case "GOREF":
                        case "REF": refuelStripButton_Click(doc, e); break;
                        case "GOPIS":
                        case "PIS": tramplingStripButton_Click(doc, e); break;
                        case "GOMIN":
                        // MIN runs minDistStripButton_Click, while MID runs
                        // processaStripButton_Click.
                        case "MIN": minDistStripButton_Click(doc, e); break;
                        case "GOADE":
                        case "ADE": aderenciaStripButton_Click(doc, e); break;
                        case "GOMID":
                        case "MID": processaStripButton_Click(doc, e); break;
                        case "GOSOB":
                        case "SOB": sobrepoeStripButton_Click(doc, e); break;
                        case "GOLEN":
                        // LEN reaches lengthStripButton_Click (97), a different handler from DI,
                        // DIST and DISTANCE.
                        case "LEN": lengthStripButton_Click(doc, e); break;
                        case "GOPLL":
                        case "PLL": parallelismStripButton_Click(doc, e); break;
                        case "GOSMP":
                        case "SMP": simplify_polylines_Click(doc, e); break;
                        case "GOBRX":
                        case "BRX": break_and_extend_Click(doc, e); break;
                        case "GOXAT":
                        case "XAT": exportAttributes_Click(doc, e); break;
                        case "GORAT":
                        // RAT runs insertRate_Click (104), while TRT runs toRate_Click (105).
                        case "RAT": insertRate_Click(doc, e); break;
                        case "GOTRT":
                        case "TRT": toRate_Click(doc, e); break;
                        case "GOANI":
                        // animation_ClickAsync is called as a plain statement and not awaited, so
                        // the switch breaks as soon as the call returns.
                        case "ANI": animation_ClickAsync(doc, e); break;
                        case "GOCVP":
                        // CVP, CVL, CVX and CVT lead to four different handlers.
                        case "CVP": CvgAsPt_Click(doc, e); break;
                        case "GOIMG":
                        case "IMG": PreProcessaImagens(doc, e); break;
                        case "GOCVL":
                        case "CVL": eixos_coverages_Click(doc, e); break;
                        case "GOALI":
                        case "ALI": ARC2RETA_Click(doc, e); break;
                        case "GOPIV":
                        case "PIV": pivotLines_Click(doc, e); break;
                        case "GOGAP":
                        case "GAP": fillGaps_Click(doc, e); break;
                        case "GODUP":
                        case "DUP": duplicated_Click(doc, e); break;
                        case "GOTRA":
                        case "TRA": conectar_headlands_Click(doc, e); break;
                        case "GOAGX":
                        // AGX runs manager_Click, number 116.
                        case "AGX": manager_Click(doc, e); break;
                        case "GOFDV":
                        case "FDV": subdivideField_Click(doc, e); break;
                        case "GOBEZ":
                        case "BEZ": polylines2Bezier_Click(doc, e); break;
                        case "GOP2D":
                        // P2D contains a digit, which ToUpper leaves as is, so p2d and P2D both
                        // match.
                        case "P2D": projectTo2D_Click(doc, e); break;
                        // OSNAP opens osnapDialogButton_Click and has no GO form.
                        case "OSNAP": osnapDialogButton_Click(doc, e); break;
                        case "REMOVELAYOUT": removeLayout_Click(doc, e); break;
                        case "RENAMELAYOUT": renameLayout_Click(doc, e); break;
                        case "GOMEM":
                        case "MEM": memorial_Click(doc, e); break;
                        case "GOCOB":
                        case "COB": coverage_Click(doc, e); break;
                        case "GOCAR":
                        case "CAR": gocar_Click(doc, e); break;
                        case "MAKEVIEW":
                        // MV is MakeView_Click, while MVV is GOMVV_Click (128).
                        case "MV": MakeView_Click(doc, e); break;
                        // SHOWCOVERED calls showCovered(false) directly instead of a click
                        // handler, and it has no lastButton number.
                        case "SHOWCOVERED": showCovered(false); break;
                        case "SCA":
                        // In this pair the short code is listed before the GO form. The order of
                        // stacked labels has no effect.
                        case "GOSCA": aeScales_Click(doc, e); break;
                        case "MVV":
                        case "GOMVV": GOMVV_Click(doc, e); break;
                        case "CH":
                        // CH and CHANGEORDER run ChangeOrder_Click. CHK is the coverage check.
                        case "CHANGEORDER": ChangeOrder_Click(doc, e); break;
                        case "POC":
                        case "PASTEORIGINALCOORDINATES": PasteWithOriginalCoordinates_Click(doc, e); break;
                        // COPYBASE is also reached by Ctrl+Shift+C.
                        case "COPYBASE": CopyBasePoint_Click(doc, e); break;
                        case "BGI":
                        case "GOBGI": mapImages_Click(doc, e); break;
                        // PASTEOBJECTS is also reached by Ctrl+V.
                        case "PASTEOBJECTS": PasteCopiedObjects_Click(doc, e); break;
                        case "TRK":
                        case "GOTRK": Colore_Linhas_Display_Click(doc, e); break;
                        case "DV":
                        // DV and DELV run delete_vertex_Click, number 135.
                        case "DELV": delete_vertex_Click(doc, e); break;
                        case "IV":
                        // IV and INSV run Insert_Vertice_Click, number 136.
                        case "INSV": Insert_Vertice_Click(doc, e); break;
                        case "BPL":
                        case "GOBPL": Bulge_Polyline_Click(doc, e); break;
                        case "JPL":
                        // JPL runs Join_Polylines_Click, separate from JOIN and PE
                        // (joinButton_Click) and JOI (JuntaLinhas_Click).
                        case "GOJPL": Join_Polylines_Click(doc, e); break;
                        case "BGR":
                        // BGR runs Remove_MapImages, while BGI above runs mapImages_Click.
                        case "GOBGR": Remove_MapImages(doc, e); break;
                        // PIN toggles the pinned commands panel. Its repeat number is 140.
                        case "PIN": pinCommandsPanel_Click(doc, e); break;
                        case "GOQUI":
                        // QUI and GOQUI run QuickSelect_Click, number 141.
                        case "QUI": QuickSelect_Click(doc, e); break;
                        case "GORES":
                        case "RES": aeResumeAreas_Click(doc, e); break;
                        case "GOQRC":
                        case "QRC": QRCodeGen_Click(doc, e); break;
                        case "GOLGP":
                        case "LGP": ligp_pontos_Click(doc, e); break;
                        case "GOHLP":
                        // HLP runs GOHLP_Click. F1 in HotKeys opens buttonURL or the config tool
                        // instead, not this handler.
                        case "HLP": GOHLP_Click(doc, e); break;
                        case "CVX":
                        case "GOCVX": ExtendToCover_Click(doc, e); break;
                        case "JOI":
                        // JOI runs JuntaLinhas_Click, number 147.
                        case "GOJOI": JuntaLinhas_Click(doc, e); break;
                        case "CPA":
                        case "GOCPA": Paletas_Cor(doc, e); break;
                        case "SEP":
                        case "GOSEP": SeparaTalhoes_Click(doc, e); break;
                        case "CVT":
                        case "GOCVT": aeConvertCS_Click(doc, e); break;
                        case "DVC":
                        case "GODVC": help_divide_Click(doc, e); break;
                        case "CRO":
                        case "GOCRO": MelhorAnguloCruza_Click(doc, e); break;
                        case "SID":
                        case "GOSID": selfintersectDetection_Click(doc, e); break;
                        case "MAT":
                        // MAT and GOMAT lead to MatchProps_Click, which number 154 repeats.
                        case "GOMAT": MatchProps_Click(doc, e); break;
                        // Unrecognised text clears lastButton, so a following empty Enter repeats
                        // nothing. This is unlike the empty-Enter branch, which leaves a
                        // recognised lastButton in place.
                        default: lastButton = -1; break;
                    }
                }
            }
        }

        /// <summary>
        /// Keyboard shortcuts. While no command is running, each key maps to one tool. While a
        /// command is running, only F1 help is honoured, so the running command keeps all other
        /// keys. The cancel flag is never set here.
        /// </summary>
        private void HotKeys(System.Windows.Forms.KeyEventArgs e, ref Boolean cancel)
        {
            // The key tests below form one else-if chain, so the first match wins and a single key
            // press starts at most one tool.
            if (doc.CommandAction.OpenLoops == 0)
            {
                // Delete runs the erase tool on the current selection. No modifier is checked, so
                // Shift+Delete or Ctrl+Delete also erase.
                if ((e.KeyCode == Keys.Delete))
                {
                    eraseStripButton_Click(doc, e);
                }
                else if (e.Control && e.KeyCode == Keys.N)
                {
                    // Ctrl+N, like typing NEW, runs newStripButton_Click.
                    newStripButton_Click(doc, e);
                }
                else if (e.Control && e.KeyCode == Keys.O)
                {
                    openStripButton_Click(doc, e);
                }
                else if (e.Control && e.KeyCode == Keys.A)
                {
                    // Ctrl+A runs Save As. No key here selects all.
                    saveAsStripButton_Click(doc, e);
                }
                else if (e.Control && e.KeyCode == Keys.S)
                {
                    saveStripButton_Click(doc, e);
                }
                else if ((e.Control && e.KeyCode == Keys.Left) || (e.Control && e.KeyCode == Keys.Z))
                {
                    // Ctrl+Left and Ctrl+Z both undo, and Ctrl+Right redoes. There is no Ctrl+Y
                    // case, so Ctrl+Y does nothing here.
                    undoStripButton_Click(doc, e);
                }
                else if (e.Control && e.KeyCode == Keys.Right)
                {
                    redoStripButton_Click(doc, e);
                }
                else if (e.Control && e.Shift && e.KeyCode == Keys.C)
                {
                    // Ctrl+Shift+C must be tested before plain Ctrl+C. The Ctrl+C test does not
                    // look at Shift, so with the order swapped Ctrl+Shift+C would run
                    // copyClipStripButton_Click instead of CopyBasePoint_Click.
                    CopyBasePoint_Click(doc, e);
                }
                else if (e.Control && e.KeyCode == Keys.C)
                {
                    copyClipStripButton_Click(doc, e);
                }
                else if (e.Control && e.KeyCode == Keys.V)
                {
                    // Ctrl+V runs the PASTEOBJECTS handler, not the one typed as PASTE.
                    PasteCopiedObjects_Click(doc, e);
                }
                else if ((e.KeyCode == Keys.F1) && (buttonURL != ""))
                {
                    // buttonURL is passed to Process.Start unchanged. When it is empty, this test
                    // fails and the next test sends F1 to the config tool.
                    try
                    {
                        Process.Start(buttonURL);
                    }
                    catch (Exception er)
                    {
                        // A failed launch, such as a bad address or no registered handler, is
                        // shown to the user rather than thrown out of the key handler.
                        MessageBox.Show(er.ToString(), "Erro", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
                else if (e.KeyCode == Keys.F1)
                {
                    // Example: with buttonURL empty, F1 while idle opens the same handler as
                    // typing CONFIG. While a command is open, the same key does nothing.
                    configStripButton_Click(doc, e);
                }
                else if (e.KeyCode == Keys.F2)
                {
                    // F2 toggles the history pane between 40 lines and 1. Any other size, for
                    // example 5, is first set to 40, and the next F2 drops it to 1.
                    if (activeVdControl.FrameControl.HistoryLines == 40)
                        activeVdControl.FrameControl.HistoryLines = 1;
                    else
                        activeVdControl.FrameControl.HistoryLines = 40;
                    // Scrolls the history to its caret so the latest lines stay in view after the
                    // pane is resized.
                    activeVdControl.FrameControl.CommandLine.History.ScrollToCaret();
                }
            }
            // This is a second, independent check rather than an else. The first branch runs with
            // no open loops and cannot raise OpenLoops here, so at most one of the two F1 paths
            // runs per key press.
            if (doc.CommandAction.OpenLoops > 0)
            {
                // During an open command, F1 with an empty buttonURL passes this test by and does
                // nothing. The config fallback exists only in the idle branch.
                if ((e.KeyCode == Keys.F1) && (buttonURL != ""))
                {
                    try
                    {
                        Process.Start(buttonURL);
                    }
                    catch (Exception er)
                    {
                        // Same error display as the idle-state F1. Its caption is taken from the
                        // translation table instead of the fixed "Erro".
                        MessageBox.Show(er.ToString(), I18n.TXT("@GOFARM_string69"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
            }
        }

        /// <summary>
        /// Called when a command ends in an error. Re-enables the toolbar buttons so the user is
        /// not left with a disabled interface. The sender and action are ignored.
        /// </summary>
        private void cancelError(object sender, Object action)
        {
            // Passing true enables the toolbar again. This method resets nothing else itself, so
            // lastButton and the command-line text keep their values.
            enableButtons(true);
        }
    }
}
