/*
 * Adds two commands to the main form: pilot-curve analysis and furrow generation. The curve
 * analysis asks the user for a selection and converts each selected polyline with more than two
 * vertices to coordinates. It passes them to AGE_EVAL_CURVE and draws the four returned lists as
 * colored markers and circles on a temporary layer, then clears grips and regenerates the drawing.
 * The furrows button opens a dialog and then reads the result the engine leaves in a static field.
 * It dispatches on that result's return code, and every path from commandInit onward is closed by
 * commandEnd.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace IxlaBex {
    public partial class Form1 : System.Windows.Forms.Form {

        private void analisar_curvas_piloto(double EspMin, double EspMax, double AngInc, double RGiro) {

            VectorDraw.Professional.vdPrimaries.vdLayer LAY_TEMP_L = this.criaLayer((IxlaBex.Form1.LAY_TEMP), false, (IxlaBex.Form1.RGB_TEMP));



            VectorDraw.Professional.vdCollections.vdSelection vdColl = this.cmdSelection(AGK_Translation_Loader.I18n.TXT("@SMOOTHING_string1"), "USER");

            // A cancelled or empty selection ends the command without clearing grips or
            // regenerating.
            if (vdColl == null || vdColl.Count < 1) {

                return;

            }

            try {

                for (int Ind = 0; Ind < vdColl.Count; Ind++) {

                    // Matches the exact runtime type name, so any other selected entity type is
                    // skipped.
                    if (((VectorDraw.Professional.vdPrimaries.vdFigure)vdColl[Ind]).GetType().ToString() == "VectorDraw.Professional.vdFigures.vdPolyline") {

                        VectorDraw.Professional.vdFigures.vdPolyline pline = vdColl[Ind] as VectorDraw.Professional.vdFigures.vdPolyline;



                        List<NetTopologySuite.Geometries.Coordinate> pts = new List<NetTopologySuite.Geometries.Coordinate>();



                        // The engine call replaces all four lists. Furrow and crossing entries are
                        // coordinate pairs, terraPivo holds single points, and each SulcosDano
                        // entry is x, y and a radius.
                        var Sulcos = new List<List<NetTopologySuite.Geometries.Coordinate>>();

                        var sulcosCruzamento = new List<List<NetTopologySuite.Geometries.Coordinate>>();

                        var terraPivo = new List<NetTopologySuite.Geometries.Coordinate>();

                        var SulcosDano = new List<List<double>>();



                        if (pline != null) {

                            VectorDraw.Professional.vdPrimaries.vdLayer LAY_TEMP = this.criaLayer("TEMP", false, (IxlaBex.Form1.RGB_TEMP));



                            // Only x and y of each vertex are read, so bulges and elevation are
                            // dropped.
                            for (int i = 0; i < pline.VertexList.Count; i++) {

                                pts.Add(new NetTopologySuite.Geometries.Coordinate {

                                    X = (pline.VertexList[i] as VectorDraw.Geometry.gPoint)[0],

                                    Y = (pline.VertexList[i] as VectorDraw.Geometry.gPoint)[1]

                                });

                            }



                            // Curves with two or fewer vertices never reach the engine and produce
                            // no markers.
                            if (pts.Count > 2) {

                                (Sulcos, sulcosCruzamento, terraPivo, SulcosDano) = AGE.AGENGINE.AGE_EVAL_CURVE(pts, EspMin, EspMax, AngInc, RGiro);



                                // Blue marks normal furrows, red marks crossing furrows, orange
                                // marks pivot points and magenta circles mark damage areas.
                                foreach (var item in Sulcos) {

                                    // Each marker sits at the pair's midpoint. For example,
                                    // endpoints (0,0) and (4,2) give a marker at (2,1).
                                    var ptc = new VectorDraw.Geometry.gPoint((item[0].X + item[1].X) / 2, (item[0].Y + item[1].Y) / 2);

                                    AddDonut(ptc, 2, Color.FromArgb(0, 0, 255), LAY_TEMP);

                                }



                                foreach (var item in sulcosCruzamento) {

                                    var ptc = new VectorDraw.Geometry.gPoint((item[0].X + item[1].X) / 2, (item[0].Y + item[1].Y) / 2);

                                    AddDonut(ptc, 2, Color.FromArgb(255, 0, 0), LAY_TEMP);

                                }



                                foreach (var item in terraPivo) {

                                    var ptc = new VectorDraw.Geometry.gPoint(item.X, item.Y);

                                    AddDonut(ptc, 2, Color.FromArgb(255, 128, 0), LAY_TEMP);

                                }



                                foreach (var item in SulcosDano) {

                                    var ptc = new VectorDraw.Geometry.gPoint(item[0], item[1]);

                                    // Damage areas are drawn at their true radius (item[2]) rather
                                    // than as fixed-size donuts.
                                    VectorDraw.Professional.vdFigures.vdCircle pCircle = new VectorDraw.Professional.vdFigures.vdCircle(doc, ptc, item[2]);

                                    pCircle.PenColor.SystemColor = Color.FromArgb(255, 0, 255);

                                    pCircle.Layer = LAY_TEMP;

                                    doc.ActiveLayOut.Entities.AddItem(pCircle);

                                }

                            }

                        }

                    }

                }

                // Runs only after every selected entity was processed, so the new markers become
                // visible together.
                this.clearGripset();

                this.doc.CommandAction.RegenAll();

            } catch (Exception ex) {

                // Entities added before the failure stay in the drawing.
                MessageBox.Show(ex.ToString(), AGK_Translation_Loader.I18n.TXT("@GOFARM_string69"), MessageBoxButtons.OK, MessageBoxIcon.Hand);

            }

        }



        /// <summary>
        /// Draws a solid disk as a closed two-vertex polyline whose fourth vertex argument is 1,
        /// with a wide pen. For diameter 2, w is 0.5, so the vertices sit 0.5 either side of the
        /// center. The pen width of 1 then covers radii 0 to 1, which fills a disk of diameter 2.
        /// </summary>
        private VectorDraw.Professional.vdFigures.vdPolyline AddDonut(VectorDraw.Geometry.gPoint center, double diameter, System.Drawing.Color COR, VectorDraw.Professional.vdPrimaries.vdLayer LAYER) {



            VectorDraw.Professional.vdFigures.vdPolyline pline = new VectorDraw.Professional.vdFigures.vdPolyline(doc);



            double w = (diameter / 4);



            VectorDraw.Geometry.gPoint v1 = new VectorDraw.Geometry.gPoint(center.x + w, center.y);

            VectorDraw.Geometry.gPoint v2 = new VectorDraw.Geometry.gPoint(center.x - w, center.y);





            pline.AppendVertex(new VectorDraw.Geometry.Vertex(center.x + w, center.y, 0, 1));

            pline.AppendVertex(new VectorDraw.Geometry.Vertex(center.x - w, center.y, 0, 1));





            pline.PenColor.SystemColor = COR;

            pline.Layer = LAYER;

            pline.Flag = VectorDraw.Professional.Constants.VdConstPlineFlag.PlineFlagCLOSE;

            pline.PenWidth = diameter / 2;

            doc.ActiveLayOut.Entities.AddItem(pline);



            return pline;

        }

        private void furrowsStripButton_Click(object sender, System.EventArgs e) {

            // No command state is opened if the login check fails.
            if (!this.verifyLogin(true)) return;
            this.buttonHelpLink("furrowsButton");

            // The finally block pairs this call with commandEnd, so it runs on cancel, on any
            // dispatch and on exceptions.
            commandInit("GOFUR", true, true, false, true, sender);
            try {
                try {
                    checkCovered(false);

                    AGE.FURROWS currentForm = new AGE.FURROWS();
                    currentForm.ShowDialog();

                    // ShowDialog returns only after the dialog closes, so the engine's static
                    // result is ready here. Codes 1, 2 and 3 pick the operation, and 0 or any
                    // other value does nothing.
                    var ff = AGE.AGENGINE._furrowsRet;

                    if (ff.RETURN == 0) {
                        return;
                    }

                    if (ff.RETURN == 1) {
                        this.furrowing_area(ff.FurrowsSpc, ff.CropIncluded, ff.CropQtdLin, ff.CropSpc, ff.MinVertSpc, ff.CarrSpc, ff.Round,
                            ff.Confirm, ff.Alignment, ff.AdjOnly, ff.CrossRoadWidth, ff.Indent);

                    }

                    if (ff.RETURN == 2) this.crop_lines(ff.CropQtdLin, ff.CropSpc, ff.Round);

                    if (ff.RETURN == 3) this.headlands(ff.HeadLandsQtdLin, ff.FurrowsSpc, ff.CropIncluded,
                        ff.CropQtdLin, ff.CropSpc, ff.Round);
                } catch (Exception ex) {
                    MessageBox.Show(ex.ToString(), AGK_Translation_Loader.I18n.TXT("@GOFARM_string69"), MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
            } finally {
                commandEnd(42, true, true, true, true, sender);
            }
        }
    }
}
