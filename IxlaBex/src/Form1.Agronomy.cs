/*
 * Agronomy commands of the drawing form, each turning picked or selected entities into new
 * geometry. Most handlers share one shape. They check verifyLogin, call commandInit with the
 * command's code, read prompts or a selection, and convert polyline vertices to NetTopologySuite
 * coordinates through agroCoords. They then add entities to the active layout, regenerate, and
 * call commandEnd with the command's number in finally, so a cancelled prompt inside the try still
 * closes the command. The animation handlers, pivotLines_Click and headlands do not follow that
 * shape. headlands builds its offset rings with insetRings, a negative buffer of the field.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Forms;

using AGE;
using AGK_Translation_Loader;
using NetTopologySuite.Algorithm;
using NetTopologySuite.Geometries;
using NetTopologySuite.Operation.Buffer;
using VectorDraw.Actions;
using VectorDraw.Geometry;
using VectorDraw.Professional.Constants;
using VectorDraw.Professional.vdCollections;
using VectorDraw.Professional.vdFigures;
using VectorDraw.Professional.vdObjects;
using VectorDraw.Professional.vdPrimaries;

namespace IxlaBex
{
    /// <summary>
    /// Agronomy commands of the last table of the command list (roads, connect, trampling,
    /// animation, pivot, vertices, refuel, coverages, images, arcs, gaps, duplicates) and the
    /// headlands of FURROWS.
    /// </summary>
    public partial class Form1
    {
        #region ROA - ROADS

        /// <summary>
        /// Asks the road width and whether to keep the outlines and the axes, then cuts the roads
        /// out of the fields (create_roads).
        /// </summary>
        private void roadsStripButton_Click(object sender, EventArgs e)
        {
            // The login check runs before commandInit and outside the try, so a refused login
            // leaves without starting or ending a command.
            if (!verifyLogin(true)) return;
            buttonHelpLink("roadsButton");
            commandInit("GOROA", true, true, false, true, sender);
            try
            {
                // The prompt returns text, and the command continues only if that text parses as a
                // number.
                string LG = AGENGINE.AGE_PROMPT("N", I18n.TXT("@ROADS_string3"), I18n.TXT("@ROADS_string4"), 2, 0.01, 1000, 6.0, false);
                // A width that does not parse, or is zero or negative, returns here, and the
                // finally block still ends the command with nothing drawn.
                if (!double.TryParse(LG, out double width) || width <= 0) return;
                // Yes on either question gives true; both answers go straight into create_roads.
                bool KEEPORI = MessageBox.Show(I18n.TXT("@ROADS_string5"), I18n.TXT("@ROADS_string3"), MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes;
                bool DELAXIS = MessageBox.Show(I18n.TXT("@ROADS_string6"), I18n.TXT("@ROADS_string3"), MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes;
                create_roads(width, KEEPORI, DELAXIS);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), I18n.TXT("@GOFARM_string69"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                commandEnd(44, true, true, true, true, sender);
            }
        }

        #endregion

        #region CON - CONNECT

        /// <summary>
        /// Asks the largest gap to close and whether to keep the outlines, then joins the selected
        /// fields (join_fields).
        /// </summary>
        private void connectStripButton_Click(object sender, EventArgs e)
        {
            if (!verifyLogin(true)) return;
            buttonHelpLink("connectButton");
            commandInit("GOCON", true, true, false, true, sender);
            try
            {
                string LG = AGENGINE.AGE_PROMPT("N", I18n.TXT("@CONNECT_string1"), I18n.TXT("@CONNECT_string2"), 2, 0.0, 1000, 6.0, false);
                // Unlike the road width, a gap of zero is accepted here, and only a negative or
                // unparsable value stops the command.
                if (!double.TryParse(LG, out double gap) || gap < 0) return;
                bool KEEPORI = MessageBox.Show(I18n.TXT("@ROADS_string5"), I18n.TXT("@CONNECT_string1"), MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes;
                join_fields(gap, KEEPORI);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), I18n.TXT("@GOFARM_string69"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                commandEnd(45, true, true, true, true, sender);
            }
        }

        #endregion

        #region PIS - TRAMPLING

        /// <summary>
        /// Asks the axle width, the tyre width and the row spacing, then runs the trampling
        /// analysis (Pisoteio).
        /// </summary>
        private void tramplingStripButton_Click(object sender, EventArgs e)
        {
            if (!verifyLogin(true)) return;
            buttonHelpLink("GOPIS");
            commandInit("GOPIS", true, true, false, true, sender);
            try
            {
                string title = I18n.TXT("@TRAMPLING_string4");
                // Each of the three values is parsed in turn, and the first one that fails to
                // parse ends the command before Pisoteio runs; nothing checks their ranges after
                // parsing.
                if (!double.TryParse(AGENGINE.AGE_PROMPT("N", title, I18n.TXT("@TRAMPLING_string13"), 2, 0.01, 100, 2.8, false), out double LEIXO)) return;
                if (!double.TryParse(AGENGINE.AGE_PROMPT("N", title, I18n.TXT("@TRAMPLING_string14"), 2, 0.01, 10, 0.5, false), out double ESPNEU)) return;
                if (!double.TryParse(AGENGINE.AGE_PROMPT("N", title, I18n.TXT("@TRAMPLING_string15"), 2, 0.01, 100, 1.5, false), out double ESPLAN)) return;
                Pisoteio(LEIXO, ESPNEU, ESPLAN);
                // Regenerates the drawing after Pisoteio returns, so whatever it added is
                // displayed.
                doc.CommandAction.RegenAll();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), I18n.TXT("@GOFARM_string69"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                commandEnd(92, true, true, true, true, sender);
            }
        }

        #endregion

        #region ANI - ANIMATION

        /// <summary>
        /// The animation gates, starts and ends itself (animateMachineryCalveno, number 106).
        /// </summary>
        private void animation_ClickAsync(object sender, EventArgs e)
        {
            animateMachineryCalveno(sender);
        }

        /// <summary>
        /// While the animation runs, Esc, Space or Enter pause it and ask how to go on.
        /// </summary>
        private void Animation_KeyDown(object sender, KeyEventArgs e)
        {
            // Only sets the shared stopAnimation flag; every other key passes through unhandled.
            if (e.KeyCode == Keys.Escape || e.KeyCode == Keys.Space || e.KeyCode == Keys.Enter)
                stopAnimation = true;
        }

        #endregion

        #region PIV - PIVOT LINES

        /// <summary>
        /// Pivot wheel tracks: the circles of rodadosStripButton_Click, repeated under this
        /// command's number.
        /// </summary>
        private void pivotLines_Click(object sender, EventArgs e)
        {
            if (!verifyLogin(true)) return;
            buttonHelpLink("GOPIV");
            // The whole circle command runs first, with the same sender.
            rodadosStripButton_Click(sender, e);
            // lastButton is assigned after the delegated call returns, so 112 is the value left in
            // it.
            lastButton = 112;
        }

        #endregion

        #region VER - VERTICES TABLE

        /// <summary>
        /// Numbers the vertices of the picked polyline and draws a table of their coordinates.
        /// </summary>
        private void verticesTableStripButton_Click(object sender, EventArgs e)
        {
            if (!verifyLogin(true)) return;
            buttonHelpLink("GOVER");
            commandInit("GOVER", true, true, false, true, sender);
            try
            {
                doc.Prompt(I18n.TXT("@GOVER_string1"));
                doc.ToolTipText = I18n.TXT("@GOVER_string1");
                // Waits for a single pick; the status tells a cancel apart from a chosen entity,
                // and the pick point is unused.
                StatusCode status = doc.ActionUtility.getUserEntity(out vdFigure figure, out gPoint pick);
                doc.Prompt(I18n.TXT("@GOFARM_string23"));
                doc.ToolTipText = "";
                vdPolyline pline = figure as vdPolyline;
                // A cancel, an entity that is not a polyline, or a polyline without vertices
                // returns with nothing drawn.
                if (status == StatusCode.Cancel || pline == null || pline.VertexList.Count == 0) return;

                List<List<string>> rows = new List<List<string>>();
                for (int i = 0; i < pline.VertexList.Count; i++)
                {
                    Vertex v = pline.VertexList[i];
                    // Rows are numbered from 1, matching the labels placed at the vertices.
                    // Coordinates use three decimals in the current culture, so 1234.5 becomes
                    // "1234.500", or "1234,500" where the decimal separator is a comma.
                    rows.Add(new List<string>() { (i + 1).ToString(), v.x.ToString("0.000"), v.y.ToString("0.000") });
                    doc.ActiveLayOut.Entities.AddItem(new vdMText(doc, (i + 1).ToString(), new gPoint(v.x, v.y), 2));
                }
                // The header is N, X, Y with widths 20, 40 and 40; the second block of rows, its
                // widths and its colours is passed empty.
                generateTable(null, I18n.TXT("@GOVER_string2"), 100, 10, 3, new List<string>() { "N", "X", "Y" }, new List<double>() { 20, 40, 40 },
                    0, 10, rows, 10, 3, new List<List<string>>(), 0, 0, new List<double>(), new List<Color>(), true, "GOVER");
                doc.CommandAction.RegenAll();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), I18n.TXT("@GOFARM_string69"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                commandEnd(89, true, true, true, true, sender);
            }
        }

        #endregion

        #region REF - REFUEL

        /// <summary>
        /// Marks the refuel points along the selected passes: the passes are chained end to
        /// nearest end, and a point is set each time a full tank (capacity / rate over the working
        /// width) has been used.
        /// </summary>
        private void refuelStripButton_Click(object sender, EventArgs e)
        {
            if (!verifyLogin(true)) return;
            buttonHelpLink("GOREF");
            commandInit("GOREF", true, true, false, true, sender);
            try
            {
                // An empty or cancelled selection returns before any of the three values is asked.
                vdSelection sel = cmdSelection(I18n.TXT("@GOREF_string1"), "USER");
                if (sel == null || sel.Count == 0) return;

                string title = I18n.TXT("@GOREF_string2");
                if (!double.TryParse(AGENGINE.AGE_PROMPT("N", title, I18n.TXT("@GOREF_string3"), 0, 1, 1000000, 2000, false), out double CAPACITY)) return;
                if (!double.TryParse(AGENGINE.AGE_PROMPT("N", title, I18n.TXT("@GOREF_string4"), 2, 0.01, 100000, 100, false), out double RATE)) return;
                if (!double.TryParse(AGENGINE.AGE_PROMPT("N", title, I18n.TXT("@GOREF_string5"), 2, 0.01, 1000, 24, false), out double WIDTH)) return;
                // CAPACITY / RATE is the area one tank covers. Multiplying by 10000 takes hectares
                // to square metres, and dividing by the working width gives the length of pass per
                // tank. For example, 2000 / 100 = 20, then × 10000 = 200000, then / 24 ≈ 8333.33
                // m.
                double TANK = CAPACITY / RATE * 10000 / WIDTH;

                List<List<Coordinate>> path = new List<List<Coordinate>>();
                for (int i = 0; i < sel.Count; i++)
                {
                    vdPolyline pl = sel[i] as vdPolyline;
                    // Non-polylines and polylines with fewer than two vertices are skipped, so
                    // they add no length to the run.
                    if (pl == null || pl.VertexList.Count < 2) continue;
                    // Open coordinates: a closed pass does not get its first vertex repeated, so
                    // its closing side is not counted.
                    List<Coordinate> line = agroCoords(pl, false);
                    // Passes keep their selection order and only their direction changes. A pass
                    // is reversed when its last point lies closer than its first to the end of the
                    // pass before it. The jump between passes is never added to the run.
                    if (path.Count > 0 && line.First().Distance(path.Last().Last()) > line.Last().Distance(path.Last().Last())) line.Reverse();
                    path.Add(line);
                }

                Cursor.Current = Cursors.WaitCursor;
                vdLayer layer = criaLayer("REFUEL", false, Color.Red);
                // run is the distance worked before the current segment, and count is the number
                // of refuel points set so far; the next point falls at TANK × (count + 1).
                double run = 0;
                int count = 0;
                foreach (List<Coordinate> line in path)
                {
                    for (int j = 1; j < line.Count; j++)
                    {
                        double seg = line[j - 1].Distance(line[j]);
                        // A loop rather than an if, because one long segment can hold several
                        // refuel points. With TANK 100, run 80 and seg 250, points fall at t =
                        // 0.08, 0.48 and 0.88, and the loop stops at 400 > 330.
                        while (run + seg >= TANK * (count + 1))
                        {
                            // When the loop exits, run + seg is below the next mark, so after run
                            // += seg, run stays below it. A zero-length segment therefore never
                            // enters the loop or divides by zero.
                            double t = (TANK * (count + 1) - run) / seg;
                            // Linear interpolation between the segment's two ends at fraction t.
                            double x = line[j - 1].X + (line[j].X - line[j - 1].X) * t, y = line[j - 1].Y + (line[j].Y - line[j - 1].Y) * t;
                            count++;
                            addPoint(new List<double>() { x, y, 0 }, layer);
                            // Labels run R1, R2 and so on, in the same order as the points along
                            // the chained path.
                            vdMText label = new vdMText(doc, "R" + count, new gPoint(x, y), 3);
                            label.Layer = layer;
                            doc.ActiveLayOut.Entities.AddItem(label);
                        }
                        run += seg;
                    }
                }
                // Reports the number of points and the tank length in metres with two decimals,
                // even when no point was set.
                activeVdControl.FrameControl.CommandLine.History.AppendText("\r\n  " + I18n.TXT("@GOREF_string6") + " " + count + " (" + TANK.ToString("0.00") + " m)");
                Cursor.Current = Cursors.Default;
                doc.CommandAction.RegenAll();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), I18n.TXT("@GOFARM_string69"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                commandEnd(91, true, true, true, true, sender);
            }
        }

        #endregion

        #region CVP - COVERAGES AS POINTS

        /// <summary>
        /// One point at the centroid of each selected coverage (closed polyline), on the field
        /// points layer.
        /// </summary>
        private void CvgAsPt_Click(object sender, EventArgs e)
        {
            if (!verifyLogin(true)) return;
            buttonHelpLink("GOCVP");
            commandInit("GOCVP", true, true, false, true, sender);
            try
            {
                vdSelection sel = cmdSelection(I18n.TXT("@GOCVP_string1"), "USER");
                if (sel == null || sel.Count == 0) return;

                List<List<double>> points = new List<List<double>>();
                for (int i = 0; i < sel.Count; i++)
                {
                    vdPolyline pl = sel[i] as vdPolyline;
                    // Only closed polylines with at least three vertices count as coverages; every
                    // other entity is skipped without a message.
                    if (pl == null || pl.Flag != VdConstPlineFlag.PlFlagCLOSE || pl.VertexList.Count < 3) continue;
                    // The closed ring, with the first vertex repeated, is what the centroid is
                    // computed from.
                    Coordinate c = AGENGINE.AGE_CENTROID(agroCoords(pl, true));
                    points.Add(new List<double>() { c.X, c.Y, 0 });
                }
                // The form's own layer name is used when set; otherwise the engine's default name
                // is used.
                addPoints(points, criaLayer(LAY_FIELD_POINTS ?? AGENGINE.LAY_FIELD_POINTS, false, AGENGINE.RGB_FIELD_POINTS));
                doc.CommandAction.RegenAll();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), I18n.TXT("@GOFARM_string69"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                commandEnd(108, true, true, true, true, sender);
            }
        }

        #endregion

        #region IMG - PRE-PROCESS IMAGES

        /// <summary>
        /// Pre-processes field images for plant detection: each chosen image is written beside
        /// itself as "_PRE.png", vegetation (excess green 2G - R - B above the threshold) white on
        /// black; its world file is copied so the result keeps the image's place.
        /// </summary>
        private void PreProcessaImagens(object sender, EventArgs e)
        {
            if (!verifyLogin(true)) return;
            buttonHelpLink("GOIMG");
            commandInit("GOIMG", true, true, false, true, sender);
            try
            {
                string[] files;
                // Several images can be chosen and are processed one after the other with the same
                // threshold.
                using (OpenFileDialog dialog = new OpenFileDialog { Filter = "Images|*.tif;*.tiff;*.jpg;*.jpeg;*.png;*.bmp", Multiselect = true })
                {
                    if (dialog.ShowDialog() != DialogResult.OK) return;
                    files = dialog.FileNames;
                }
                // The threshold is an integer compared with excess green, which ranges from -510
                // to 510.
                if (!int.TryParse(AGENGINE.AGE_PROMPT("N", I18n.TXT("@GOIMG_string1"), I18n.TXT("@GOIMG_string2"), 0, 0, 255, 20, false), out int LIMIAR)) return;

                Cursor.Current = Cursors.WaitCursor;
                foreach (string file in files)
                {
                    // The result sits next to the source, for example field.tif gives
                    // field_PRE.png in the same folder.
                    string result = Path.Combine(Path.GetDirectoryName(file), Path.GetFileNameWithoutExtension(file) + "_PRE.png");
                    using (Bitmap source = new Bitmap(file))
                    using (Bitmap image = source.Clone(new Rectangle(0, 0, source.Width, source.Height), PixelFormat.Format32bppArgb))
                    {
                        BitmapData data = image.LockBits(new Rectangle(0, 0, image.Width, image.Height), ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
                        // At 32 bits per pixel the stride is a multiple of 4, so Stride / 4 ints
                        // per row times the height covers every pixel.
                        int[] pixels = new int[data.Stride / 4 * data.Height];
                        System.Runtime.InteropServices.Marshal.Copy(data.Scan0, pixels, 0, pixels.Length);
                        for (int i = 0; i < pixels.Length; i++)
                        {
                            int r = (pixels[i] >> 16) & 255, g = (pixels[i] >> 8) & 255, b = pixels[i] & 255;
                            // -1 is opaque white and 0xFF000000 is opaque black. For example, r
                            // 60, g 120, b 50 gives 240 - 110 = 130, which is above the default
                            // 20, so the pixel turns white.
                            pixels[i] = 2 * g - r - b > LIMIAR ? -1 : unchecked((int)0xFF000000);
                        }
                        System.Runtime.InteropServices.Marshal.Copy(pixels, 0, data.Scan0, pixels.Length);
                        // The edited pixels are copied back into the locked buffer first, and
                        // UnlockBits then commits them to the bitmap before saving.
                        image.UnlockBits(data);
                        image.Save(result, ImageFormat.Png);
                    }
                    string ext = Path.GetExtension(file);
                    // Builds the world file name from the extension's first letter and last letter
                    // plus "w". So .tif and .tiff give .tfw, .jpg and .jpeg give .jgw, .png gives
                    // .pgw and .bmp gives .bpw. An extension of two characters or fewer falls back
                    // to .wld.
                    string world = Path.ChangeExtension(file, ext.Length > 2 ? ext.Substring(0, 2) + ext.Substring(ext.Length - 1) + "w" : ".wld");
                    // The copy overwrites any existing .pgw beside the result. Without a world
                    // file the PNG is written with no placement.
                    if (File.Exists(world)) File.Copy(world, Path.ChangeExtension(result, ".pgw"), true);
                    activeVdControl.FrameControl.CommandLine.History.AppendText("\r\n  " + result);
                }
                Cursor.Current = Cursors.Default;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), I18n.TXT("@GOFARM_string69"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                commandEnd(109, true, true, true, true, sender);
            }
        }

        #endregion

        #region CVL - COVERAGE AXES

        /// <summary>
        /// The axis of each selected coverage strip (closed polyline) as a guide line: the line
        /// between the middles of the short sides of its smallest enclosing rectangle.
        /// </summary>
        private void eixos_coverages_Click(object sender, EventArgs e)
        {
            if (!verifyLogin(true)) return;
            buttonHelpLink("GOCVL");
            commandInit("GOCVL", true, true, false, true, sender);
            try
            {
                vdSelection sel = cmdSelection(I18n.TXT("@GOCVL_string1"), "USER");
                if (sel == null || sel.Count == 0) return;

                // Every axis goes to the guide lines layer, whatever layer the coverage was on.
                vdLayer layer = criaLayer(LAY_GUIDELINES, false, AGENGINE.RGB_GUIDELINES);
                List<List<Coordinate>> axes = new List<List<Coordinate>>();
                for (int i = 0; i < sel.Count; i++)
                {
                    vdPolyline pl = sel[i] as vdPolyline;
                    if (pl == null || pl.Flag != VdConstPlineFlag.PlFlagCLOSE || pl.VertexList.Count < 3) continue;
                    // The enclosing rectangle NetTopologySuite builds from the minimum diameter,
                    // returned as a closed polygon of five points with the first corner repeated.
                    Coordinate[] r = MinimumDiameter.GetMinimumRectangle(AGENGINE.AGE_MPOLYGON(new List<List<Coordinate>>() { agroCoords(pl, true) })).Coordinates;
                    // Fewer than four points means the result collapsed to a point or a line, so
                    // that coverage gets no axis.
                    if (r.Length < 4) continue;
                    // Corners 0-1 and 2-3 are opposite sides; the axis joins the middles of the
                    // shorter pair.
                    int k = r[0].Distance(r[1]) < r[1].Distance(r[2]) ? 0 : 1;
                    // With corners (0,0), (100,0), (100,10), (0,10), side 0-1 is 100 and side 1-2
                    // is 10, so k = 1. The axis then joins (100,5) and (0,5), along the long side;
                    // (k + 3) % 4 wraps to corner 0.
                    axes.Add(new List<Coordinate>()
                    {
                        new Coordinate((r[k].X + r[k + 1].X) / 2, (r[k].Y + r[k + 1].Y) / 2),
                        new Coordinate((r[k + 2].X + r[(k + 3) % 4].X) / 2, (r[k + 2].Y + r[(k + 3) % 4].Y) / 2)
                    });
                }
                // The axes are drawn as open polylines (0), after the loop, with all of them
                // passed at once.
                addPolyline(axes, layer, 0);
                doc.CommandAction.RegenAll();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), I18n.TXT("@GOFARM_string69"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                commandEnd(110, true, true, true, true, sender);
            }
        }

        #endregion

        #region ALI - ARCS TO LINES

        /// <summary>
        /// Replaces the selected arcs, circles and bulged polylines by polylines of straight
        /// segments that stay within the asked deviation from the curve (AGE_ARC2SEGS).
        /// </summary>
        private void ARC2RETA_Click(object sender, EventArgs e)
        {
            if (!verifyLogin(true)) return;
            buttonHelpLink("GOALI");
            commandInit("GOALI", true, true, false, true, sender);
            try
            {
                vdSelection sel = cmdSelection(I18n.TXT("@GOALI_string1"), "USER");
                if (sel == null || sel.Count == 0) return;
                // TOL is the allowed deviation from the curve and goes unchanged to every
                // AGE_ARC2SEGS call below, together with π/18 (10°).
                if (!double.TryParse(AGENGINE.AGE_PROMPT("N", I18n.TXT("@GOALI_string2"), I18n.TXT("@GOALI_string3"), 3, 0.001, 100, 0.1, false), out double TOL)) return;

                Cursor.Current = Cursors.WaitCursor;
                for (int i = 0; i < sel.Count; i++)
                {
                    List<Coordinate> pts = new List<Coordinate>();
                    int closed = 0;
                    if (sel[i] is vdArc arc)
                    {
                        // Arcs are passed with their own start and end angles and
                        // counter-clockwise direction, and stay open.
                        pts = AGENGINE.AGE_ARC2SEGS(new AGENGINE.AGE_GEOMETRY { CENTRO = new Coordinate(arc.Center.x, arc.Center.y), RAIO = arc.Radius, ANGINI = arc.StartAngle, ANGFIN = arc.EndAngle, CCW = true }, Math.PI / 18, TOL);
                    }
                    else if (sel[i] is vdCircle circle)
                    {
                        // The circle's centre is taken as the middle of its bounding box.
                        gPoint centre = circle.BoundingBox.MidPoint;
                        pts = AGENGINE.AGE_ARC2SEGS(new AGENGINE.AGE_GEOMETRY { CENTRO = new Coordinate(centre.x, centre.y), RAIO = circle.Radius, ANGINI = 0, ANGFIN = 2 * Math.PI, CCW = true }, Math.PI / 18, TOL);
                        // The circle runs from 0 to 2π, so its last point lands on its first; it
                        // is dropped because the polyline is closed by its flag.
                        pts.RemoveAt(pts.Count - 1);
                        closed = 1;
                    }
                    else if (sel[i] is vdPolyline pl && pl.VertexList.Count > 1 && pl.VertexList.Any(v => v.Bulge != 0))
                    {
                        closed = pl.Flag == VdConstPlineFlag.PlFlagCLOSE ? 1 : 0;
                        int n = pl.VertexList.Count;
                        // A closed polyline has n segments, and the last one wraps from vertex n -
                        // 1 back to vertex 0 through % n; an open one has n - 1 segments.
                        for (int z = 0; z < (closed == 1 ? n : n - 1); z++)
                        {
                            Vertex a = pl.VertexList[z];
                            // The first vertex is added only once; every later vertex enters as
                            // the end b of the segment before it.
                            if (pts.Count == 0) pts.Add(new Coordinate(a.x, a.y));
                            Vertex b = pl.VertexList[(z + 1) % n];
                            // Only bulged segments come back as arcs, and straight segments add
                            // just their end vertex.
                            if (pl.GetFigureAtSegmentIndex(z) is vdArc seg)
                            {
                                List<Coordinate> arcpts = AGENGINE.AGE_ARC2SEGS(new AGENGINE.AGE_GEOMETRY { CENTRO = new Coordinate(seg.Center.x, seg.Center.y), RAIO = seg.Radius, ANGINI = seg.StartAngle, ANGFIN = seg.EndAngle, CCW = true }, Math.PI / 18, TOL);
                                // The segment's arc runs counter-clockwise, from b to a when the
                                // bulge is negative.
                                if (arcpts[0].Distance(new Coordinate(a.x, a.y)) > arcpts[arcpts.Count - 1].Distance(new Coordinate(a.x, a.y))) arcpts.Reverse();
                                // The arc's first and last points are dropped because a and b are
                                // already in the list. Six arc points, for example, add four
                                // interior ones.
                                pts.AddRange(arcpts.Skip(1).Take(arcpts.Count - 2));
                            }
                            pts.Add(new Coordinate(b.x, b.y));
                        }
                        // For a closed polyline the last b is vertex 0 again, so it is removed to
                        // avoid a repeated point.
                        if (closed == 1) pts.RemoveAt(pts.Count - 1);
                    }
                    else continue;

                    vdFigure original = sel[i];
                    // Only the layer and the pen colour are carried over to the new polyline
                    // before the original is marked deleted.
                    vdPolyline line = addPolyline(pts, original.Layer, closed);
                    line.PenColor = original.PenColor;
                    original.Deleted = true;
                }
                Cursor.Current = Cursors.Default;
                doc.CommandAction.RegenAll();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), I18n.TXT("@GOFARM_string69"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                commandEnd(111, true, true, true, true, sender);
            }
        }

        #endregion

        #region GAP - FILL GAPS

        /// <summary>
        /// The parts of the picked field outline that no selected coverage covers, drawn as red
        /// filled areas on the covered layer, with their total in hectares.
        /// </summary>
        private void fillGaps_Click(object sender, EventArgs e)
        {
            if (!verifyLogin(true)) return;
            buttonHelpLink("GOGAP");
            commandInit("GOGAP", true, true, false, true, sender);
            try
            {
                doc.Prompt(I18n.TXT("@ANIMATION_string1").Substring(1));
                doc.ToolTipText = I18n.TXT("@ANIMATION_string1").Substring(1);
                StatusCode status = doc.ActionUtility.getUserEntity(out vdFigure figure, out gPoint pick);
                doc.Prompt(I18n.TXT("@GOFARM_string23"));
                doc.ToolTipText = "";
                vdPolyline field = figure as vdPolyline;
                // The field must be a closed polyline with at least three vertices; anything else
                // ends the command before the coverages are asked.
                if (status == StatusCode.Cancel || field == null || field.Flag != VdConstPlineFlag.PlFlagCLOSE || field.VertexList.Count < 3) return;

                vdSelection sel = cmdSelection(I18n.TXT("@GOGAP_string1"), "USER");
                if (sel == null || sel.Count == 0) return;
                List<List<Coordinate>> coverages = new List<List<Coordinate>>();
                for (int i = 0; i < sel.Count; i++)
                {
                    vdPolyline pl = sel[i] as vdPolyline;
                    // The field itself is excluded if it is part of the selection, so it cannot
                    // count as its own coverage.
                    if (pl != null && pl != field && pl.Flag == VdConstPlineFlag.PlFlagCLOSE && pl.VertexList.Count >= 3) coverages.Add(agroCoords(pl, true));
                }

                Cursor.Current = Cursors.WaitCursor;
                // The field goes in as a one-ring list, and the coverages are passed as closed
                // rings.
                List<List<Coordinate>> gaps = AGENGINE.AGE_COVERED(new List<List<Coordinate>>() { agroCoords(field, true) }, null, coverages, null);
                vdLayer layer = criaLayer(LAY_COVERED, false, AGENGINE.RGB_COVERED);
                foreach (List<Coordinate> gap in gaps)
                {
                    // The last point of each gap is dropped because the polyline below is closed
                    // by its flag (1).
                    gap.RemoveAt(gap.Count - 1);
                    vdPolyline area = addPolyline(gap, layer, 1, Color.Red);
                    // A solid red hatch fills each gap so it stands out from the coverages on the
                    // same layer.
                    area.HatchProperties = new vdHatchProperties();
                    area.HatchProperties.FillMode = VdConstFill.VdFillModeSolid;
                    area.HatchProperties.FillBkColor.SystemColor = Color.Red;
                    area.HatchProperties.HatchPattern = doc.HatchPatterns.FindName("SOLID");
                }
                // The last value of AGE_SUM_AREAS is taken as the total, and no gaps gives 0.
                double total = gaps.Count > 0 ? AGENGINE.AGE_SUM_AREAS(gaps).Last() : 0;
                // Square metres become hectares with four decimals, for example 12500 becomes
                // 1.2500 ha.
                activeVdControl.FrameControl.CommandLine.History.AppendText("\r\n  " + I18n.TXT("@GOGAP_string2") + " " + gaps.Count + " / " + (total / 10000).ToString("0.0000") + " ha");
                Cursor.Current = Cursors.Default;
                doc.CommandAction.RegenAll();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), I18n.TXT("@GOFARM_string69"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                commandEnd(113, true, true, true, true, sender);
            }
        }

        #endregion

        #region DUP - DUPLICATED OBJECTS

        /// <summary>
        /// Finds the selected objects that repeat another one (same kind, same points in either
        /// direction); removes them on Yes, shows their grips on No.
        /// </summary>
        private void duplicated_Click(object sender, EventArgs e)
        {
            if (!verifyLogin(true)) return;
            buttonHelpLink("GODUP");
            commandInit("GODUP", true, true, false, true, sender);
            try
            {
                vdSelection sel = cmdSelection(I18n.TXT("@GODUP_string1"), "USER");
                if (sel == null || sel.Count == 0) return;

                HashSet<string> seen = new HashSet<string>();
                vdSelection dup = new vdSelection();
                for (int i = 0; i < sel.Count; i++)
                {
                    // Grip points are rounded to three decimals, so points within that rounding
                    // match. Points that straddle a rounding step, such as 1.0004 and 1.0006, do
                    // not match.
                    List<string> pts = sel[i].GetGripPoints().Select(p => p.x.ToString("0.000") + "," + p.y.ToString("0.000")).ToList();
                    string forward = string.Join(";", pts);
                    pts.Reverse();
                    string backward = string.Join(";", pts);
                    // The key is the type name plus the smaller, in ordinal order, of the forward
                    // and reversed point strings. A line A→B and a line B→A therefore share a key.
                    // Rings starting at another vertex, and differences in layer or colour, do not
                    // affect the key.
                    string key = sel[i].GetType().Name + "|" + (string.CompareOrdinal(forward, backward) < 0 ? forward : backward);
                    // The first object with a key is kept, and every later one with the same key
                    // is counted as a duplicate.
                    if (!seen.Add(key)) dup.Add(sel[i]);
                }

                activeVdControl.FrameControl.CommandLine.History.AppendText("\r\n  " + I18n.TXT("@GODUP_string2") + " " + dup.Count);
                if (dup.Count > 0)
                {
                    if (MessageBox.Show(I18n.TXT("@GODUP_string3") + " " + dup.Count + "?", I18n.TXT("@GODUP_string2"), MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                    {
                        for (int i = 0; i < dup.Count; i++) dup[i].Deleted = true;
                    }
                    else
                    {
                        // On No nothing is deleted; the duplicates are added to the grip selection
                        // so they can be inspected.
                        doc.GetGripSelection().AddRange(dup);
                        dup.ShowGrips();
                    }
                }
                doc.CommandAction.RegenAll();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), I18n.TXT("@GOFARM_string69"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                commandEnd(114, false, false, true, true, sender);
            }
        }

        #endregion

        #region FURROWS - HEADLANDS

        /// <summary>
        /// Headlands of FURROWS (its third action): inside each selected field, NLIN closed guide
        /// lines following the outline, the first half a pass (SPC / 2) from it and the others one
        /// pass apart; with WITHCROP, QTDCROP crop lines SPCCROP apart centred on each pass.
        /// Corners are rounded with ROUND, mitred otherwise.
        /// </summary>
        private void headlands(double NLIN, double SPC, bool WITHCROP, double QTDCROP, double SPCCROP, bool ROUND)
        {
            vdLayer vl_GuideLines = criaLayer(LAY_GUIDELINES, false, AGENGINE.RGB_GUIDELINES);
            vdLayer vl_CropLines = criaLayer(LAY_CROPLINES, false, AGENGINE.RGB_CROPLINES);

            vdSelection sel = cmdSelection(I18n.TXT("@FURROWS_string1").Substring(1), "USER");
            if (sel == null || sel.Count == 0) return;

            Cursor.Current = Cursors.WaitCursor;
            for (int i = 0; i < sel.Count; i++)
            {
                vdPolyline pl = sel[i] as vdPolyline;
                if (pl == null || pl.Flag != VdConstPlineFlag.PlFlagCLOSE || pl.VertexList.Count < 3) continue;
                MultiPolygon field = AGENGINE.AGE_MPOLYGON(new List<List<Coordinate>>() { agroCoords(pl, true) });
                // NLIN is truncated, so 3.7 gives three lines. The guide lines sit at SPC / 2 + k
                // × SPC, so SPC 6 gives 3, 9 and 15.
                for (int k = 0; k < (int)NLIN; k++)
                {
                    // Each guide line's inset distance d also serves as the centre of its crop
                    // lines.
                    double d = SPC / 2 + k * SPC;
                    addPolyline(insetRings(field, d, ROUND), vl_GuideLines, 1);
                    if (!WITHCROP) continue;
                    for (int j = 0; j < (int)QTDCROP; j++)
                        addPolyline(insetRings(field, d + (j - (QTDCROP - 1) / 2) * SPCCROP, ROUND), vl_CropLines, 1);
                }
            }
            Cursor.Current = Cursors.Default;
            doc.CommandAction.RegenAll();
        }

        /// <summary>
        /// The rings (outer and holes, last vertex not repeated) of the field shrunk by d.
        /// </summary>
        private static List<List<Coordinate>> insetRings(MultiPolygon field, double d, bool round)
        {
            // A negative distance shrinks the field, and the mitre limit of 10 caps the spikes at
            // sharp corners when the corners are not rounded. The result can split into several
            // polygons where the field narrows.
            Geometry inset = field.Buffer(-d, new BufferParameters { JoinStyle = round ? JoinStyle.Round : JoinStyle.Mitre, MitreLimit = 10 });
            List<List<Coordinate>> rings = new List<List<Coordinate>>();
            // NumGeometries covers both a single polygon and a split result; parts that are not
            // polygons are skipped.
            for (int i = 0; i < inset.NumGeometries; i++)
            {
                if (!(inset.GetGeometryN(i) is Polygon p)) continue;
                foreach (LineString ring in new[] { p.ExteriorRing }.Concat(p.InteriorRings))
                    rings.Add(ring.Coordinates.Take(ring.NumPoints - 1).ToList());
            }
            return rings;
        }

        #endregion

        /// <summary>
        /// The polyline's vertices as coordinates; with closeRing the first one is repeated at
        /// the end.
        /// </summary>
        private static List<Coordinate> agroCoords(vdPolyline pl, bool closeRing)
        {
            List<Coordinate> coords = new List<Coordinate>();
            // Only x and y are read, so bulges are ignored and arcs become chords.
            for (int i = 0; i < pl.VertexList.Count; i++) coords.Add(new Coordinate(pl.VertexList[i].x, pl.VertexList[i].y));
            // The first point is appended only when it is not already repeated at the end, and an
            // empty polyline stays empty.
            if (closeRing && coords.Count > 0 && !coords[0].Equals2D(coords[coords.Count - 1])) coords.Add(coords[0]);
            return coords;
        }
    }
}
