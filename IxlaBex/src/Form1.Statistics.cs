/*
 * Runs several drawing commands of the main form on VectorDraw polylines turned into
 * NetTopologySuite coordinates. join_fields and create_roads lock all layers except the fields
 * layer, let the user pick closed outlines, and turn them into multipolygons through AGENGINE.
 * They then draw the AGENGINE result back on the fields layer, plus a second result list on layer
 * "0". The statistics command sorts picked polylines by layer name and stores AGENGINE length
 * totals in static STATISTICS fields. It shows a dialog and can draw the returned strings as
 * stacked tables. The publish command dispatches on a dialog return code, and each command
 * brackets its work with commandInit and commandEnd.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using AGE;
using AGK_Translation_Loader;
using NetTopologySuite.Geometries;
using VectorDraw.Actions;
using VectorDraw.Geometry;
using VectorDraw.Professional.Constants;
using VectorDraw.Professional.vdCollections;
using VectorDraw.Professional.vdFigures;
using VectorDraw.Professional.vdObjects;
using VectorDraw.Professional.vdPrimaries;

namespace IxlaBex {
    public partial class Form1 : Form {

        //****************************************************************************************
        // FUNÇÃO: USO DE UNIÃO EM TALHÕES
        //
        // SELECIONAR OS POLÍGONOS
        // LAY_FIELDS = TALHÕES
        //
        // conferência das polilinhas vetores Criação das geometrias e armazenamento na lista POLYS
        //**********************************//
        //  FUNÇÃO JOIN_FIELDS
        //**********************************//
        private void join_fields(double LG, bool KEEPORI) {
            // Merges the closed polylines the user picks into unioned outlines on the fields
            // layer. LG goes to AGE_UNION unchanged, and KEEPORI decides whether the picked source
            // outlines are kept or marked deleted afterwards.
            try {
                // layer dos talhões aceitados
                vdLayer LAYER = this.criaLayer(LAY_FIELDS, false, AGENGINE.RGB_FIELDS);

                // Every layer except the fields layer is locked while cmdSelection runs, so that
                // only fields-layer entities are open to the pick. All layers are unlocked again
                // right after.
                for (int i = 0; i < doc.Layers.Count; ++i) doc.Layers[i].Lock = true;
                LAYER.Lock = false;
                doc.CommandAction.RegenAll();

                // SELECIONAR AS POLILINEAS
                vdSelection selPOLILINES = this.cmdSelection(I18n.TXT("@ROADS_string1").Substring(1), "USER");
                // Unlocking happens before the empty-selection check, so a cancelled or empty pick
                // still returns with every layer editable.
                for (int i = 0; i < doc.Layers.Count; ++i) doc.Layers[i].Lock = false;
                doc.CommandAction.RegenAll();
                if (selPOLILINES == null || selPOLILINES.Count < 1) return;

                // Holds only the polylines accepted as fields, so the deletion at the end never
                // touches open, short or non-polyline picks.
                vdSelection selFIELDS = new vdSelection();

                List<MultiPolygon> POLYS = new List<MultiPolygon>();
                for (int i = 0; i < selPOLILINES.Count; i++) {
                    // The type is matched by its full name string, so objects of classes derived
                    // from vdPolyline are skipped as well.
                    if (selPOLILINES[i].GetType().ToString() != "VectorDraw.Professional.vdFigures.vdPolyline") continue;
                    var Coordenadas = new List<List<Coordinate>>();

                    vdPolyline linha = selPOLILINES[i] as vdPolyline;

                    // Se aceito, adicionar aos Talhões Válidos
                    if (linha.VertexList.Count >= 3 && linha.Flag == VdConstPlineFlag.PlineClose) {
                        // Only polylines flagged PlineClose with at least three vertices become
                        // rings. A closed triangle, for example, gives its 3 vertices plus the
                        // repeated start point, 4 coordinates.
                        var coords = new List<Coordinate>();
                        for (int j = 0; j < linha.VertexList.Count; ++j) {
                            coords.Add(new Coordinate {
                                X = ((gPoint)(linha.VertexList[j]))[0],
                                Y = ((gPoint)(linha.VertexList[j]))[1]
                            });
                        }
                        // NTS linear rings must end on their start coordinate, so the first
                        // coordinate is appended when the last one differs from it.
                        if (coords[0] != coords[coords.Count - 1]) coords.Add(coords[0]);
                        Coordenadas.Add(coords);
                        selFIELDS.Add(linha);
                    }
                    
                    // For a rejected polyline Coordenadas is still empty here and goes to
                    // AGE_MPOLYGON as is. Only a non-null result is kept in POLYS.
                    MultiPolygon Polys = AGENGINE.AGE_MPOLYGON(Coordenadas);
                    if (Polys != null) POLYS.Add(Polys);
                }

                // AGE_UNION returns a pair. Item1 is drawn on the fields layer as the result, and
                // Item2 is drawn on layer "0" whenever it has entries.
                var result = AGENGINE.AGE_UNION(POLYS, LG);
                List<List<Coordinate>> JOIN   = result.Item1;
                List<List<Coordinate>> ORIGEM = result.Item2;
                
                if (ORIGEM != null && ORIGEM.Count > 0) this.addPolyline(ORIGEM, doc.Layers.FindName("0"), 1);
                
                // Both branches draw JOIN. They differ only in whether the accepted source
                // polylines are flagged Deleted afterwards.
                if (KEEPORI) {
                    this.addPolyline(JOIN, LAYER, 1);
                } else {
                    this.addPolyline(JOIN, LAYER, 1);
                    for (int i = 0; i < selFIELDS.Count; ++i) selFIELDS[i].Deleted = true;
                }
                doc.CommandAction.RegenAll();
            } catch (Exception ex) {
                // Any exception, including one from AGENGINE, is shown in a message box. Polylines
                // already added or flagged before the failure stay as they are.
                MessageBox.Show(ex.ToString(), I18n.TXT("@GOFARM_string69"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        //****************************************************************************************
        // FUNÇÃO: CRIAR AS FAIXAS DE RUA
        //
        // NECESSÁRIO SELECIONAR OS POLÍGONOS PRIMEIRO
        // LAY_FIELDS = TALHÕES
        //
        // conferência das polilinhas vetores Criação das geometrias e armazenamento na lista POLYS
        //
        // SELECIONAR OS EIXOS DAS RUAS
        // criação das linestrings e armazenamento na lista STRINGS
        //**********************************//
        //  FUNÇÃO CREATE_ROADS
        //**********************************//
        private void create_roads(double LG, bool KEEPORI, bool DELAXIS) {
            // Cuts the picked closed field outlines with road strips built along picked open axis
            // polylines. LG goes to AGE_ROAD unchanged, KEEPORI keeps the picked outlines, and
            // DELAXIS flags each used axis polyline Deleted.
            try {
                // layer dos talhões aceitados
                vdLayer LAYER = this.criaLayer(LAY_FIELDS, false, AGENGINE.RGB_FIELDS);

                // Same layer locking as join_fields, but refreshed with Redraw instead of
                // RegenAll, so only the fields layer is open to the outline pick.
                for (int i = 0; i < doc.Layers.Count; ++i) doc.Layers[i].Lock = true;
                LAYER.Lock = false;
                doc.Redraw(true);

                // SELECIONAR OS CONTORNOS DAS RUAS
                vdSelection selFIELDS = this.cmdSelection(I18n.TXT("@ROADS_string1").Substring(1), "USER");
                for (int i = 0; i < doc.Layers.Count; ++i) doc.Layers[i].Lock = false;
                doc.Redraw(true);
                if (selFIELDS == null || selFIELDS.Count < 1) return;
    
                vdSelection selPOLITMP = new vdSelection();

                List<MultiPolygon> POLYS = new List<MultiPolygon>();
                for (int i = 0; i < selFIELDS.Count; i++) {
                    var Coordenadas = new List<List<Coordinate>>();
                    if (selFIELDS[i].GetType().ToString() == "VectorDraw.Professional.vdFigures.vdPolyline") {
                        vdPolyline linha = selFIELDS[i] as vdPolyline;

                        // Se aceito, adicionar aos Talhões Válidos
                        if (linha.VertexList.Count >= 3 && linha.Flag == VdConstPlineFlag.PlineClose) {
                            var coords = new List<Coordinate>();
                            for (int j = 0; j < linha.VertexList.Count; ++j) {
                                coords.Add(new Coordinate {
                                    X = ((gPoint)(linha.VertexList[j]))[0],
                                    Y = ((gPoint)(linha.VertexList[j]))[1]
                                });
                            }
                        
                            if (coords[0] != coords[coords.Count - 1]) coords.Add(coords[0]);
                            Coordenadas.Add(coords);
                            // selPOLITMP remembers the accepted outlines so their Deleted flag can
                            // be set after the road cut.
                            selPOLITMP.Add(linha);
                        }
                    }
                    
                    // Transformar em geometria
                    MultiPolygon Polys = AGENGINE.AGE_MPOLYGON(Coordenadas);
                    // Unlike join_fields, POLYS gets one entry for every selected object, even a
                    // non-polyline or open one. Whatever AGE_MPOLYGON returns for an empty list,
                    // null included, is passed on to AGE_ROAD.
                    POLYS.Add(Polys);
                }
                doc.Redraw(true);

                // SELECIONAR AS LINHAS CENTRAIS DOS TALHÕES
                vdSelection selAXIS = this.cmdSelection(I18n.TXT("@ROADS_string2").Substring(1), "USER");
                if (selAXIS == null || selAXIS.Count < 1) return;

                List<LineString> STRINGS = new List<LineString>();
                for (int i = 0; i < selAXIS.Count; ++i) {
                    if (selAXIS[i].GetType().ToString() != "VectorDraw.Professional.vdFigures.vdPolyline") continue;
                    vdPolyline linha = selAXIS[i] as vdPolyline;

                    // Axes must be open polylines; closed ones are ignored, and no vertex count is
                    // checked here.
                    if (linha.Flag != VdConstPlineFlag.PlineOpen) continue;

                    List<Coordinate> coords = new List<Coordinate>();
                    for (int j = 0; j < linha.VertexList.Count; ++j) {
                        coords.Add(new Coordinate {
                            X = ((gPoint)(linha.VertexList[j]))[0],
                            Y = ((gPoint)(linha.VertexList[j]))[1]
                        });
                    }
                    LineString polyline_NTS = AGENGINE.AGE_LINESTRING(coords);
                    STRINGS.Add(polyline_NTS);

                    // With DELAXIS set, the axis is flagged as soon as it is converted, before
                    // AGE_ROAD runs. The flag is therefore already set if a later step returns
                    // early or throws.
                    if (DELAXIS) selAXIS[i].Deleted = true;
                }

                // With no open axis polyline picked, the command ends before AGE_ROAD. In that
                // case nothing has been flagged, because an axis is flagged only after it is added
                // to STRINGS.
                if (STRINGS.Count < 1 || STRINGS == null) {
                    return;
                }
                // AGE_ROAD returns CROP, the cut outlines drawn on the fields layer, and ORIGEM.
                // ORIGEM is drawn on layer "0" whenever it has entries, even if CROP turns out
                // empty.
                var result = AGENGINE.AGE_ROAD(POLYS, STRINGS, LG);
                List<List<Coordinate>> CROP   = result.Item1;
                List<List<Coordinate>> ORIGEM = result.Item2;


                // Without KEEPORI the source outlines are marked deleted before the result is
                // checked. If CROP is empty, the return below leaves them deleted.
                for (int i = 0; i < selPOLITMP.Count; ++i) selPOLITMP[i].Deleted = !KEEPORI;
                if (ORIGEM != null && ORIGEM.Count > 0) this.addPolyline(ORIGEM, doc.Layers.FindName("0"), 1);
                
                if (CROP.Count < 1 || CROP == null) return;

                if (KEEPORI) {
                    // With KEEPORI set, the deletion flag stays cleared, so the originals stay in
                    // the drawing next to the cut result.
                    for (int i = 0; i < selPOLITMP.Count; ++i) selPOLITMP[i].Deleted = false;
                    this.addPolyline(CROP, LAYER, 1);
                } else {
                    this.addPolyline(CROP, LAYER, 1);
                }
                doc.CommandAction.RegenAll();
            } catch (Exception ex) {
                MessageBox.Show(ex.ToString(), I18n.TXT("@GOFARM_string69"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Setting cancel to true rejects every change of the grid's selected object, so the grid
        /// keeps the object it already shows.
        /// </summary>
        private void VdGrid_SelectedObjectChange(object newObject, ref bool cancel) {
            cancel = true;
        }

        //*****************************************************//
        //  FUNÇÃO STATISTICS_CALL
        //*****************************************************//
        private void statisticsStripButton_Click(object sender, EventArgs e) {
            // The login check comes before commandInit and outside the try, so a failed check
            // returns without starting or ending the GOSTS command.
            if (!this.verifyLogin(true)) { return; }
            buttonHelpLink("statisticsButton");
            // Inicializa comando
            commandInit("GOSTS", true, true, false, true, sender);

            try {
                // SELECIONAR OS POLÍGONOS
                vdSelection SEL = this.cmdSelection(I18n.TXT("@GOFARM_string4").Substring(1), "USER");
                // A cancelled or empty pick returns inside the try, so the finally block still
                // runs commandEnd.
                if (SEL == null || SEL.Count < 1) return;

                var POL_FIELDS                    = new List<List<Coordinate>>();
                var POL_GUIDELINES                = new List<List<Coordinate>>();
                var POL_CROPLINES                 = new List<List<Coordinate>>();
                var POL_OPTIMIZED                 = new List<List<Coordinate>>();
                var POL_TERRACES                  = new List<List<Coordinate>>();
                // LST_TERRACES is a static list on STATISTICS. It is replaced here so terraces
                // from an earlier run are not counted again.
                STATISTICS.LST_TERRACES           = new List<LineString>();

                var POL_POINTROWS                 = new List<List<Coordinate>>();

                STATISTICS statistics = new STATISTICS();

                for (int i = 0; i < SEL.Count; ++i) {
                    if (SEL[i].GetType().ToString() != "VectorDraw.Professional.vdFigures.vdPolyline") continue;

                    vdPolyline POLYLINE         = SEL[i] as vdPolyline;
                    // Layer names are upper-cased so the switch below matches them in any case.
                    // Layers not listed there are still checked for point rows.
                    string      LAYERNAME       = POLYLINE.Layer.Name.ToUpper();
                    System.Drawing.Color PENCOLOR = POLYLINE.PenColor.SystemColor;

                    // Transformar em coordenadas de NTS
                    var COORDINATES = new List<Coordinate>();
                    for (int j = 0; j < POLYLINE.VertexList.Count; ++j) {
                        COORDINATES.Add(new Coordinate {
                            X = ((gPoint)(POLYLINE.VertexList[j]))[0],
                            Y = ((gPoint)(POLYLINE.VertexList[j]))[1]
                        });
                    }
                    // Closed polylines get their first coordinate repeated at the end, so the
                    // segment back to the start is part of the list. Open ones keep only their own
                    // vertices.
                    if (POLYLINE.Flag == VdConstPlineFlag.PlineClose) COORDINATES.Add(COORDINATES[0]);

                    switch (LAYERNAME) {
                        case "FIELDS":
                            // Field outlines are closed even when the polyline is open, since they
                            // become polygons through AE_MPOLYGONS.
                            if (!(COORDINATES[0] == COORDINATES[COORDINATES.Count - 1])) COORDINATES.Add(COORDINATES[0]);
                            POL_FIELDS.Add(COORDINATES);
                            break;

                        case "GUIDELINES":
                            POL_GUIDELINES.Add(COORDINATES);
                            break;

                        case "CROPLINES":
                            POL_CROPLINES.Add(COORDINATES);
                            break;

                        case "OPTIMIZED_GUIDELINES":
                            POL_OPTIMIZED.Add(COORDINATES);
                            break;

                        case "TERRACES":
                            POL_TERRACES.Add(COORDINATES);
                            // Terraces are kept twice: as coordinates for the length sum, and as
                            // LineString objects in the static list.
                            STATISTICS.LST_TERRACES.Add(new LineString(COORDINATES.ToArray()));
                            break;

                        default:
                            break;
                    }

                    // Point rows are polylines on POINT_ROWS, or GUIDELINES polylines drawn in one
                    // exact ARGB pen colour. The latter are also still counted among the
                    // guidelines.
                    if (LAYERNAME.ToUpper() == "POINT_ROWS" || (LAYERNAME.ToUpper() == "GUIDELINES" && PENCOLOR == System.Drawing.Color.FromArgb(255, 127, 63, 79))) {
                        POL_POINTROWS.Add(COORDINATES);
                    }
                }

                // RETORNAR VARIÁVEIS
                STATISTICS.LEN_POINTROWS = AGENGINE.AE_LENGTH_FEATURES(POL_POINTROWS);
                STATISTICS.NUM_POINTROWS = POL_POINTROWS.Count;
                STATISTICS.LEN_GUIDELINES = AGENGINE.AE_LENGTH_FEATURES(POL_GUIDELINES);
                STATISTICS.NUM_GUIDELINES = POL_GUIDELINES.Count;
                STATISTICS.LEN_OPTIMIZEDS = AGENGINE.AE_LENGTH_FEATURES(POL_OPTIMIZED);
                STATISTICS.NUM_OPTIMIZEDS = POL_OPTIMIZED.Count;
                STATISTICS.LEN_CROPLINES = AGENGINE.AE_LENGTH_FEATURES(POL_CROPLINES);
                STATISTICS.NUM_CROPLINES = POL_CROPLINES.Count;
                STATISTICS.LEN_TERRACES = AGENGINE.AE_LENGTH_FEATURES(POL_TERRACES);
                STATISTICS.NUM_TERRACES = POL_TERRACES.Count;
                STATISTICS.POL_FIELDS = AGENGINE.AE_MPOLYGONS(POL_FIELDS);

                // CHAMAR FORM COM PARÂMETROS
                statistics.ShowDialog();

                // Login is checked again after the dialog closes. Failing it skips the table, but
                // finally still ends the command.
                if (!this.verifyLogin(true)) { return; }
                int RET;
                // Only a return code of 1 draws the table from AGENGINE.LTABELA_STATS; any other
                // code just ends the command.
                switch (RET = AGENGINE._statisticsRet.RETURN) {
                    case 1:
                        insertStatisticsTable(AGENGINE.LTABELA_STATS);
                        break;
                }
            } catch (Exception ex) {
                MessageBox.Show(ex.ToString(), I18n.TXT("@GOFARM_string69"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            } finally {
                // Finaliza comando
                commandEnd(Cur_CMD.GOSTS, true, true, true, true, sender);
            }
        }

        /// <summary>
        /// Draws the statistics strings as eleven tables stacked below a user-picked point. TABELA
        /// must hold at least 61 entries, indexes 0 to 60, and each table takes one title entry
        /// followed by its cell entries.
        /// </summary>
        private void insertStatisticsTable(List<string> TABELA) {


            try {
                List<string> CONTEUDO = TABELA;

                // A null or empty list shows a warning and draws nothing.
                if (CONTEUDO == null || CONTEUDO.Count == 0) {
                    MessageBox.Show(I18n.TXT("@STATISTICS_string78"), I18n.TXT("@GOFARM_string68"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }

                // SOLICITAR UM PONTO
                doc.Prompt(I18n.TXT("@GOFARM_string12").Substring(1));
                doc.ToolTipText = I18n.TXT("@GOFARM_string12").Substring(1);
                gPoint INSERT;
                // Cancelling the point pick, or any status other than Success, returns before
                // drawing and leaves LTABELA_STATS unchanged.
                StatusCode STATUS1 = doc.ActionUtility.getUserPoint(out INSERT);
                doc.Prompt(I18n.TXT("@GOFARM_string23"));
                doc.ToolTipText = "";
                if (STATUS1 != StatusCode.Success || INSERT == null) return;

                // CHAMAR A MACRO PARA CRIAR A TABELA
                List<List<string>> AUX = new List<List<string>>();
                // Tables are stacked downward from INSERT at fixed y offsets of 0, 10, 50, 100,
                // 150, 210, 220, 260, 310, 350 and 400 drawing units. This first one carries only
                // entry 0.
                generateTable(INSERT, CONTEUDO[0], 140, 10, 3,
                              new List<string>(), new List<double>(), 0, 0, AUX, 0, 0, new List<List<string>>(),
                              0, 0, new List<double>() { }, new List<System.Drawing.Color>(), true, "GOSTS");

                // Each following table pairs its title entry with the entries right after it, two
                // per row. Here entry 1 heads the rows (2,3), (4,5) and (6,7).
                AUX = new List<List<string>> { 
                    new List<string>{ CONTEUDO[2], CONTEUDO[3] },
                    new List<string>{ CONTEUDO[4], CONTEUDO[5] },
                    new List<string>{ CONTEUDO[6], CONTEUDO[7] }
                };
                generateTable(new gPoint(INSERT.x, INSERT.y - 10), CONTEUDO[1], 140, 10, 3,
                              new List<string>(), new List<double>() { 70, 70 }, 70, 10, AUX, 10, 3, new List<List<string>>(),
                              0, 0, new List<double>() { }, new List<System.Drawing.Color>(), true, "GOSTS");
                // Entry 8 heads the rows (9,10), (11,12) and (13,14).
                AUX = new List<List<string>> {
                    new List<string>{ CONTEUDO[ 9], CONTEUDO[10] },
                    new List<string>{ CONTEUDO[11], CONTEUDO[12] },
                    new List<string>{ CONTEUDO[13], CONTEUDO[14] }
                };
                generateTable(new gPoint(INSERT.x, INSERT.y - 50), CONTEUDO[ 8], 140, 10, 3,
                              new List<string>(), new List<double>() { 70, 70 }, 70, 10, AUX, 10, 3, new List<List<string>>(),
                              0, 3, new List<double>() { 100 }, new List<System.Drawing.Color>(), true, "GOSTS");

                // Entry 15 heads the rows (16,17), (18,19) and (20,21).
                AUX = new List<List<string>> {
                    new List<string>{ CONTEUDO[16], CONTEUDO[17] },
                    new List<string>{ CONTEUDO[18], CONTEUDO[19] },
                    new List<string>{ CONTEUDO[20], CONTEUDO[21] }
                };
                generateTable(new gPoint(INSERT.x, INSERT.y - 100), CONTEUDO[15], 140, 10, 3,
                              new List<string>(), new List<double>() { 70, 70 }, 70, 10, AUX, 10, 3, new List<List<string>>(),
                              0, 3, new List<double>() { 100 }, new List<System.Drawing.Color>(), true, "GOSTS");

                // Entry 22 heads four rows, (23,24) through (29,30).
                AUX = new List<List<string>> { 
                    new List<string>{ CONTEUDO[23], CONTEUDO[24] },
                    new List<string>{ CONTEUDO[25], CONTEUDO[26] },
                    new List<string>{ CONTEUDO[27], CONTEUDO[28] },
                    new List<string>{ CONTEUDO[29], CONTEUDO[30] }
                };
                generateTable(new gPoint(INSERT.x, INSERT.y - 150), CONTEUDO[22], 140, 10, 3,
                              new List<string>(), new List<double>() { 70, 70 }, 70, 10, AUX, 10, 3, new List<List<string>>(),
                              0, 3, new List<double>() { 100 }, new List<System.Drawing.Color>(), true, "GOSTS");

                // Entry 31 is drawn as a title-only table, like entry 0.
                generateTable(new gPoint(INSERT.x, INSERT.y - 210), CONTEUDO[31], 140, 10, 3,
                              new List<string>(), new List<double>() { }, 0, 0, new List<List<string>>(), 0, 0, new List<List<string>>(),
                              0, 0, new List<double>() { }, new List<System.Drawing.Color>(), true, "GOSTS");

                // These rows split one entry at its first space: for example, "12.5 ha" gives the
                // cells "12.5" and " ha", with the space kept. An entry with no space makes
                // IndexOf return -1, Substring throws, and the catch below stops the remaining
                // tables.
                AUX = new List<List<string>> { 
                    new List<string>{ CONTEUDO[33].Substring(0, CONTEUDO[33].IndexOf(" ")), CONTEUDO[33].Substring(CONTEUDO[33].IndexOf(" ")) },
                    new List<string>{ CONTEUDO[34].Substring(0, CONTEUDO[34].IndexOf(" ")), CONTEUDO[34].Substring(CONTEUDO[34].IndexOf(" ")) },
                    new List<string>{ CONTEUDO[35].Substring(0, CONTEUDO[35].IndexOf(" ")), CONTEUDO[35].Substring(CONTEUDO[35].IndexOf(" ")) }
                };
                generateTable(new gPoint(INSERT.x, INSERT.y - 220), CONTEUDO[32], 140, 10, 3,
                              new List<string>(), new List<double>() { 70, 70 }, 70, 10, AUX, 10, 3, new List<List<string>>(),
                              0, 3, new List<double>() { }, new List<System.Drawing.Color>(), true, "GOSTS");

                // Same split for entries 37 to 39 under title 36.
                AUX = new List<List<string>> { 
                    new List<string>{ CONTEUDO[37].Substring(0, CONTEUDO[37].IndexOf(" ")), CONTEUDO[37].Substring(CONTEUDO[37].IndexOf(" ")) },
                    new List<string>{ CONTEUDO[38].Substring(0, CONTEUDO[38].IndexOf(" ")), CONTEUDO[38].Substring(CONTEUDO[38].IndexOf(" ")) },
                    new List<string>{ CONTEUDO[39].Substring(0, CONTEUDO[39].IndexOf(" ")), CONTEUDO[39].Substring(CONTEUDO[39].IndexOf(" ")) }
                };
                generateTable(new gPoint(INSERT.x, INSERT.y - 260), CONTEUDO[36], 140, 10, 3,
                              new List<string>(), new List<double>() { 70, 70 }, 70, 10, AUX, 10, 3, new List<List<string>>(),
                              0, 3, new List<double>() { 100 }, new List<System.Drawing.Color>(), true, "GOSTS");

                // Entry 40 heads only two rows, (41,42) and (43,44), so the next table starts 40
                // units lower.
                AUX = new List<List<string>> { 
                    new List<string>{ CONTEUDO[41], CONTEUDO[42] },
                    new List<string>{ CONTEUDO[43], CONTEUDO[44] }
                };
                generateTable(new gPoint(INSERT.x, INSERT.y - 310), CONTEUDO[40], 140, 10, 3,
                              new List<string>(), new List<double>() { 70, 70 }, 70, 10, AUX, 10, 3, new List<List<string>>(),
                              0, 3, new List<double>() { 100 }, new List<System.Drawing.Color>(), true, "GOSTS");

                // Entry 45 heads the rows (46,47), (48,49) and (50,51).
                AUX = new List<List<string>> { 
                    new List<string>{ CONTEUDO[46], CONTEUDO[47] },
                    new List<string>{ CONTEUDO[48], CONTEUDO[49] },
                    new List<string>{ CONTEUDO[50], CONTEUDO[51] }
                };
                generateTable(new gPoint(INSERT.x, INSERT.y - 350), CONTEUDO[45], 140, 10, 3,
                              new List<string>(), new List<double>() { 70, 70 }, 70, 10, AUX, 10, 3, new List<List<string>>(),
                              0, 3, new List<double>() { 100 }, new List<System.Drawing.Color>(), true, "GOSTS");

                // Entry 52 heads four rows, (53,54) through (59,60); index 60 is the highest one
                // read.
                AUX = new List<List<string>> {
                    new List<string>{ CONTEUDO[53], CONTEUDO[54] },
                    new List<string>{ CONTEUDO[55], CONTEUDO[56] },
                    new List<string>{ CONTEUDO[57], CONTEUDO[58] },
                    new List<string>{ CONTEUDO[59], CONTEUDO[60] }
                };
                generateTable(new gPoint(INSERT.x, INSERT.y - 400), CONTEUDO[52], 140, 10, 3,
                              new List<string>(), new List<double>() { 70, 70 }, 70, 10, AUX, 10, 3, new List<List<string>>(), 0, 3, new List<double>(), new List<System.Drawing.Color>(), true, "GOSTS");

                // The table list is cleared only after every table is drawn. An exception or early
                // return leaves it in place for the next call.
                AGENGINE.LTABELA_STATS = new List<string>();
            } catch (Exception ex) {
                MessageBox.Show(ex.ToString(), I18n.TXT("@GOFARM_string69"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        //*****************************************************//
        //  FUNÇÃO PUBLISH
        //*****************************************************//
        private async void publishStripButton_Click(object sender, EventArgs e)
        {
            // Checked before commandInit, so a failed login returns without starting or ending
            // GOPUB.
            if (!this.verifyLogin(true)) { return; }
            buttonHelpLink("publishButton");
            // Carrega command
            commandInit("GOPUB", true, true, false, true, sender);

            try {
                // Chamar FORM para pegar o usuário
                PUBLISH TELA = new PUBLISH();
                TELA.ShowDialog();
                // The dialog result is read from AGENGINE._publishRet after ShowDialog returns.
                // RETURN 0 cancels, while 1, 2 and 3 each call one publish routine with the
                // SIMPLIFICAR value.
                var RET = AGENGINE._publishRet;

                if (RET.RETURN == 0) {
                    return;
                }
                if (RET.RETURN == 1) {
                   // Only this branch is awaited. Because the method is async void, the finally
                   // block and commandEnd run only after maps_publishAsync completes, and the UI
                   // thread is free to handle messages while the await is pending.
                   await maps_publishAsync(RET.SIMPLIFICAR);
                }
                if (RET.RETURN == 2) {
                  PublishGoogle(RET.SIMPLIFICAR);
                }
                if (RET.RETURN == 3) {
                    aePublishCFT(RET.SIMPLIFICAR);
                }

            } catch (Exception ex) {
                // Exceptions from any branch, including the awaited one, are reported here, and
                // commandEnd still runs in finally.
                MessageBox.Show(ex.ToString(), I18n.TXT("@GOFARM_string69"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            } finally {
                commandEnd(Cur_CMD.GOPUB, true, true, true, true, sender);
            } 
        }
    }
}
