/*
 * Streams background map images for the visible area onto a "MAP" layer, and runs the interactive
 * polyline edits: paste-and-explode, colour-track strips, vertex delete and insert, bulging,
 * joining, plus the command-panel pin toggle. Every command handler follows the same frame:
 * verifyLogin, commandInit, the work inside try, any exception shown in a message box, and
 * commandEnd in finally so the command always closes. mapImages_Click hooks the document and
 * control events and sets backgroundImages, after which Le_stream replaces the MAP images on
 * button-4 mouse-ups; Remove_MapImages unhooks both and clears the layer. The edit commands loop
 * over getUserEntity picks until a cancel or a pick that fails their checks.
 */
#define TRACE

using AGK_Translation_Loader;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Teltano.FieldData;
using Teltano.Shapefile;
using VdProControl;
using VectorDraw.Actions;
using VectorDraw.Generics;
using VectorDraw.Geometry;
using VectorDraw.Professional.Constants;
using VectorDraw.Professional.vdCollections;
using VectorDraw.Professional.vdFigures;
using VectorDraw.Professional.vdObjects;
using VectorDraw.Professional.vdPrimaries;
using VectorDraw.Render;
#pragma warning disable  CA1416

namespace IxlaBex
{
    public partial class Form1 : Form
    {
        // START - BACKGROUND IMAGE PROCESSING
        private void mapImages_Click(object sender, EventArgs e)
        {
            #region Check Login

            // Is Logged In?
            if (!verifyLogin(true))
				return;

			#endregion

			buttonHelpLink("GOBGI");

            commandInit("GOBGI", true, true, false, true, sender);

            try
            {
                // The backgroundImages flag stops a second click from subscribing the handlers
                // twice; Remove_MapImages undoes exactly these two subscriptions and clears the
                // flag.
                if (backgroundImages == false)
                {
                    Cursor.Current = Cursors.WaitCursor;
                    doc.OnAfterModifyObject +=
                        new vdDocument.AfterModifyObjectEventHandler(Doc_OnAfterModifyObject);
                    activeVdControl.MouseUp += ActiveVdControl_MouseUp;

                    // Loads the first set of images for the current view; later loads come from
                    // the mouse handlers.
                    Le_stream();
                    backgroundImages = true;
                    Cursor.Current = Cursors.Default;
                }
            }

            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), $"{I18n.TXT("@GOFARM_string69")}", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                commandEnd(132, true, true, true, true, sender);
            }
		}

		/// <summary>
		/// Replaces the MAP-layer images with the ones the streaming engine returns for the area
		/// now on screen.
		/// </summary>
		private void Le_stream()
        {
            vdLayer layer = criaLayer("MAP", false, Color.Orange);

            // The render's clip bounds give the world extents on screen, which become the box sent
            // to the stream reader.
            var clipBounds = doc.ActiveLayOut.ActiveRender.ClipBounds;
            gPoint center = doc.ViewCenter;

            var xMin = clipBounds.Xmin;
            var yMin = clipBounds.Ymin;
            var xMax = clipBounds.Xmax;
            var yMax = clipBounds.Ymax;

            // The result holds four parallel lists indexed together by j: image streams, scales,
            // descriptions and insertion coordinates.
            var result = AGE.AGENGINE.AGE_STREAM_READER_BND(xMin, yMin, xMax, yMax, false);

            List<System.IO.Stream> MStreamList = result.Item1;
            List<double> ScaleRealList = result.Item2;
            List<string> DescList = result.Item3;
            List<NetTopologySuite.Geometries.Coordinate> PointList = result.Item4;

            // With no stream list the method leaves early, so the images already on the layer stay
            // in place.
            if (MStreamList == null)
                return;

            // Taken before the loop; the figures it holds are flagged deleted only after the new
            // images are added.
            vdEntities rEnt = layer.GetReferenceObjects(doc.ActiveLayOut);
            for (int j = 0; j < MStreamList.Count; j++)
            {
                // The first null stream ends the loop, so any entries after it are not drawn.
                if (MStreamList[j] == null)
                    break;

                vdImageDef img;

                img = new vdImageDef(doc);
                // Each stream is copied into memory so its bytes can become the image definition's
                // data.
                var ms = new MemoryStream();
                MStreamList[j].CopyTo(ms);
                var bytes = ms.GetBuffer();
                img.InternalSetBytes(new ByteArray(bytes));
                // A GUID suffix gives every image definition its own name, so repeated loads never
                // reuse a name.
                img.Name = "BGI_" + Guid.NewGuid();

                vdImage ice;
                // Placed at the matching coordinate from PointList with the matching scale from
                // ScaleRealList, and rotation 0.
                ice = new vdImage(doc, img, new gPoint(PointList[j].X, PointList[j].Y), ScaleRealList[j], 0.0); // ide image

                doc.ActiveLayOut.Entities.Add(ice);
                ice.Layer = layer;
                ice.Draw3DFlag = (Draw3DFlagEnum)2; //DrawNrmFlag
                ice.Display = (VectorDraw.Professional.Constants.VdConstImg)17;
                ToBack(doc, ice);
                // Hooked per image so its grips can be turned off whenever they are switched on.
                ice.OnAfterModifyObjectEx += Image_OnAfterModifyObjectEx;

            }

            foreach (vdFigure fig in rEnt)
                fig.Deleted = true;

            // Resets the prompt and tooltip once the new images are drawn.
            doc.Prompt(I18n.TXT("@GOFARM_string23"));
            doc.ToolTipText = "";
            doc.Redraw(true);
                        
        }
        /// <summary>
        /// During a pan action, passes the current view centre as an x, y, z list to addPoint with
        /// layConnected.
        /// </summary>
        private void ActiveVdControl_ActionMouseDown(string JobName, short Button, short Shift, double x, double y, ref short cancel)
        {
            if (JobName == "BaseAction_ActionPan")
            {
                addPoint(new List<double>() { doc.ViewCenter.x, doc.ViewCenter.y, doc.ViewCenter.z }, layConnected);
            }
        }
        /// <summary>
        /// Only button code 4 triggers a reload; exceptions are shown here instead of escaping into
        /// the control's event.
        /// </summary>
        private void ActiveVdControl_MouseUp(short button, short Shift, double x, double y)
        {
            try
            {
                if (button == 4)
                    Le_stream();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), $"{I18n.TXT("@GOFARM_string69")}", MessageBoxButtons.OK, MessageBoxIcon.Error);

            }            
        }
        /// <summary>
        /// Reloads on every wheel event, so each zoom step calls the stream reader again.
        /// </summary>
        private void ActiveVdControl_MouseWheel(short Flags, short Delta, double Xpos, double Ypos, ref short Cancel)
        {
            Le_stream();            
        }
        private void ActiveVdControl_ScrollView(ref double dx, ref double dy, ref short Cancel)
        {

        }
        /// <summary>
        /// Any change to ShowGrips on a background image is answered by setting it back to false,
        /// so these images never keep grips visible.
        /// </summary>
        private void Image_OnAfterModifyObjectEx(object sender, string propertyname)
        {
            if (propertyname == "ShowGrips")
            {
                vdImage image = sender as vdImage;
                if (image != null)
                    image.ShowGrips = false;
            }
        }
        /// <summary>
        /// Undoes mapImages_Click: clears the MAP layer's figures and removes the two handlers it
        /// added.
        /// </summary>
        private void Remove_MapImages(object sender, EventArgs e)
        {
            #region Check Login

            // Is Logged In?
            if (!verifyLogin(true))
                return;

            #endregion

            commandInit("GOBGR", true, true, false, true, sender);

            try
            {
                // Without the flag the handlers were never added, so nothing is removed.
                if (backgroundImages == true)
                {
                    vdLayer layer = criaLayer("MAP", false, Color.Orange);

                    vdEntities rEnt = layer.GetReferenceObjects(doc.ActiveLayOut);
                    foreach (vdFigure fig in rEnt)
                        fig.Deleted = true;

                    doc.OnAfterModifyObject -=
                        new vdDocument.AfterModifyObjectEventHandler(Doc_OnAfterModifyObject);
                    activeVdControl.MouseUp -= ActiveVdControl_MouseUp;
                    backgroundImages = false;
                    doc.Redraw(true);                    
                }
            }

            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), $"{I18n.TXT("@GOFARM_string69")}", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                commandEnd(139, true, true, true, true, sender);
            }
		}

        // END - BACKGROUND IMAGE PROCESSING

        // START - RIGHT MOUSE BUTTON COMMANDS EXECUTION - PASTE AND INSERT ELEMENTS INTO DRAWING FROM EXISTING COPIES
        private void PasteCopiedObjects_Click(object sender, EventArgs e)
        {
			#region Check Login

			// Is Logged In?
			if (!verifyLogin(true))
				return;

			#endregion
			// Pastes the clipboard and breaks the result into separate entities.
			commandInit("PASTEOBJECTS", true, true, false, true, sender);

			try
			{
				// A false result means nothing was pasted and the command ends.
				bool rs = activeVdControl.CommandAction.CmdClipPaste(null);
				if (rs == false)
					return;

				// The pasted content is expected as the last entity and as a block insert;
				// anything else ends the command.
				vdInsert ins = doc.ActiveLayOut.Entities.Last as vdInsert;
				if (ins == null)
					return;

				bool ret = doc.CommandAction.CmdExplode(ins);

				// Removes the last block in the collection, which the code treats as the one the
				// paste created.
				bool bl = doc.Blocks.RemoveItem(doc.Blocks.Last);

			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.ToString(), $"{I18n.TXT("@GOFARM_string69")}", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			finally
			{
				commandEnd(133, true, true, true, true, sender);
			}
		}

        /// <summary>
        /// Builds a closed strip polyline around each selected open polyline, using a width the
        /// user enters.
        /// </summary>
        private void Colore_Linhas_Display_Click(object sender, EventArgs e)
        {
			#region Check Login

			// Is Logged In?
			if (!verifyLogin(true))
				return;

			#endregion

			commandInit("GOTRK", true, true, false, true, sender);

			try
			{

				vdSelection returnSelection = cmdSelection(I18n.TXT("@GOFARM_string4").Substring(1), "USER");
				if (returnSelection == null || returnSelection.Count < 1)
					return;

				// An empty answer ends the command; otherwise the text must parse as a number
				// below.
				string metri = AGE.AGENGINE.AGE_PROMPT("N", "Largura da Faixa", "\nLargura da Faixa de Cores no Monitor (m): ",
							AGE.Metering_Type.Meters, 1.0, 100.0, 1.0, false);
				if (metri == "")
					return;

				bool ret;
				double metri_double;
				ret = double.TryParse(metri, out metri_double);
				if (!ret)
					return;

				// Light grey for the layer, which is passed to criaLayer together with the name
				// "COLOR TRACKS".
				Color cor = Color.FromArgb(200, 200, 200);

				vdLayer layer;
				layer = criaLayer("COLOR TRACKS", false, cor);
                for (int i = 0; i < returnSelection.Count; i++)
                {
                    // The exact type name is compared, so only plain vdPolyline objects qualify.
                    if (returnSelection[i].GetType().ToString() == "VectorDraw.Professional.vdFigures.vdPolyline")
                    {
                        vdPolyline poly = returnSelection[i] as vdPolyline;
                        // Closed polylines are skipped; only open tracks get a strip.
                        if (poly.Flag == VdConstPlineFlag.PlFlagCLOSE)
                            continue;

                        List<NetTopologySuite.Geometries.Coordinate> pts = new List<NetTopologySuite.Geometries.Coordinate>();
                        for (int j = 0; j < poly.VertexList.Count; j++)
                        {
                            gPoint p = poly.VertexList[j];
                            pts.Add(new NetTopologySuite.Geometries.Coordinate(p.x, p.y));
                        }

                        // A track needs at least two vertices to have a direction for the strip.
                        if (pts.Count > 1)
                        {
                            // The engine turns the track vertices and the entered width into the
                            // coordinate list of the strip.
                            List<NetTopologySuite.Geometries.Coordinate> range = 
                                AGE.AGENGINE.AGE_COLOR_TRACK(pts, metri_double);

                            // At least three coordinates are needed for the strip to enclose an
                            // area.
                            if (range.Count > 2)
                            {
                                var polyline = addPolyline(range, layer, 1);

                                if (polyline != null)
                                {
                                    vdXProperty valor = polyline.XProperties.FindName("RATE") as vdXProperty;
                                    if (valor == null)
                                    {
                                        valor = new vdXProperty();
                                        valor.Name = "RATE";
                                        // RATE stores the strip's length and is only written
                                        // when the new polyline has no RATE yet.
                                        valor.PropValue = polyline.Length();
                                        polyline.XProperties.AddItem(valor);
                                    }

                                    // Closing the strip turns the coordinate list into an outline.
                                    polyline.Flag = VdConstPlineFlag.PlFlagCLOSE;
                                }

                            }
                        }
                    }
                }

                aePurgeClass();

			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.ToString(), $"{I18n.TXT("@GOFARM_string69")}", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			finally
			{
				commandEnd(134, true, true, true, true, sender);
			}
		}

        /// <summary>
        /// Deletes the vertex nearest each click, one pick after another, until a cancel or a pick
        /// that is not a polyline.
        /// </summary>
        private void delete_vertex_Click(object sender, EventArgs e)
        {
			#region Check Login

			// Is Logged In?
			if (!verifyLogin(true))
				return;

			#endregion
			commandInit("DELV", true, false, false, true, sender);

			try
			{

				while (true)
				{
					doc.Prompt(I18n.TXT("@GOFARM_ttp122"));
					doc.ToolTipText = I18n.TXT("@GOFARM_ttp122");

					vdFigure fig;
					gPoint pt;
					var entityResult = doc.ActionUtility.getUserEntity(out fig, out pt);

					if (entityResult == StatusCode.Cancel || !(fig is vdPolyline))
						break;

					vdPolyline polyline = fig as vdPolyline;

					// Stops when only two vertices are left, so deletion never leaves a polyline
					// with fewer than two; for example a 3-vertex polyline drops to 2 and the next
					// pick on it ends the loop.
					if (polyline.VertexList.Count < 3)
						break;

					// The vertex list is copied into a working polyline, and its points are
					// collected to find the clicked vertex.
					vdPolyline oldPolyline = new vdPolyline(doc, polyline.VertexList);
					gPoints polyPoints = new gPoints();
					for (int i = 0; i < oldPolyline.VertexList.Count; i++)
						polyPoints.Add(oldPolyline.VertexList[i].AsgPoint());

					var vertex = polyPoints.FindClosest(pt, true);
					if (vertex == null)
						break;

					// The index comes from a coordinate match within 1e-05, so it lines up with
					// positions in the vertex list.
					var vertexIndex = polyPoints.FindItem(vertex, 1e-05);

					if (vertexIndex == -1)
						break;

					oldPolyline.VertexList.RemoveAt(vertexIndex);					

					// Writing the edited list back and calling Update makes the polyline take its
					// new shape before the redraw.
					polyline.VertexList = oldPolyline.VertexList;					

					polyline.Update();

					doc.Redraw(true);

				}
				doc.Prompt(I18n.TXT("@GOFARM_string23"));
				doc.ToolTipText = "";
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.ToString(), $"{I18n.TXT("@GOFARM_string69")}", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			finally
			{
				commandEnd(135, true, false, false, true, sender);
			}
		}

        /// <summary>
        /// The first pick fixes the polyline; each later click on that same polyline inserts a
        /// vertex at the clicked spot.
        /// </summary>
        private void Insert_Vertice_Click(object sender, EventArgs e)
        {
			#region Check Login

			// Is Logged In?
			if (!verifyLogin(true))
				return;

			#endregion
			commandInit("INSV", true, false, false, true, sender);

			try
			{

				doc.Prompt(I18n.TXT("@GOFARM_string49"));
				doc.ToolTipText = I18n.TXT("@GOFARM_string49");

				vdFigure figure;
				gPoint point;
				var statusCode = doc.ActionUtility.getUserEntity(out figure, out point);

				if (statusCode == StatusCode.Cancel || !(figure is vdPolyline))
					return;

                figure.HighLight = true;
                doc.Redraw(true);

                while (true)
				{
					doc.Prompt(I18n.TXT("@STATISTICS_string70").Replace("\n", ""));
					doc.ToolTipText = I18n.TXT("@STATISTICS_string70").Replace("\n", "");

					vdFigure figure2;

					gPoint point2;

					var statusCode2 = doc.ActionUtility.getUserEntity(out figure2, out point2);

					// A pick on any other figure, or a cancel, ends the loop.
					if (statusCode2 == StatusCode.Cancel || !(figure2 is vdPolyline) || figure != figure2)
						break;

					System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
					
					vdPolyline polyline = figure as vdPolyline;

					vdPolyline oldPolyline = new vdPolyline(doc, polyline.VertexList);
							
					gPoints oldPolyPoints = new gPoints();

					// For a closed polyline the first vertex is appended to the copy so the
					// closing segment from the last vertex back to the first can also be found.
					if(polyline.Flag == VdConstPlineFlag.PlFlagCLOSE) // Close polyline
						oldPolyline.VertexList.Add(oldPolyline.VertexList[0]);

					for (int i = 0; i < oldPolyline.VertexList.Count; i++)
						oldPolyPoints.Add(oldPolyline.VertexList[i].AsgPoint());

					// The clicked segment's start point is looked up in the points to get the
					// index after which the new vertex goes.
					vdCurve op = oldPolyline.GetSegmentAtPoint(point2);
					if (op == null)
						break;

					int op_index = oldPolyPoints.FindItem(op.getStartPoint(), 1e-05);
					if (op_index == -1)
						break;

					// The new vertex is the point on the polyline closest to the click; for an
					// open polyline clicked on the segment from vertex 1 to 2, op_index is 1 and
					// the vertex is inserted at index 2.
					Vertex insertOnThisPointVT = new Vertex(oldPolyline.getClosestPointTo(point2));

					oldPolyline.VertexList.InsertAt(op_index + 1, insertOnThisPointVT);
					polyline.VertexList = oldPolyline.VertexList;					
					polyline.Update();
					doc.Redraw(true);

					System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
				}

                // Removes the highlight set after the first pick once the loop ends.
                figure.HighLight = false;

			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.ToString(), $"{I18n.TXT("@GOFARM_string69")}", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			finally
			{
				commandEnd(136, true, false, true, true, sender);
			}
		}

        /// <summary>
        /// After a polyline is picked, each click near an inner vertex bends that part of the
        /// polyline through the click point.
        /// </summary>
        private void Bulge_Polyline_Click(object sender, EventArgs e)
        {
			#region Check Login

			// Is Logged In?
			if (!verifyLogin(true))
				return;

			#endregion
			commandInit("GOBPL", true, false, false, true, sender);

			try
			{

				doc.Prompt(I18n.TXT("@GOFARM_string56").Replace("!",""));
				doc.ToolTipText = I18n.TXT("@GOFARM_string56").Replace("!", "");

				vdFigure fig;
				gPoint pt;
				var entityResult = doc.ActionUtility.getUserEntity(out fig, out pt);

				// A cancel, no figure or no pick point ends the command.
				if (!(entityResult != StatusCode.Cancel && fig != null) || pt == null)
					return;

				// Exact type name, so only plain vdPolyline objects are handled.
				if (fig.GetType().ToString() == "VectorDraw.Professional.vdFigures.vdPolyline")
				{
					vdPolyline poly = fig as vdPolyline;
					poly.HighLight = true;

					while(true)
					{
						doc.Prompt("Clique no vértice para suavizar a polilinha");
						doc.ToolTipText = "Clique no vértice para suavizar a polilinha";

						doc.Redraw(true);
						vdFigure fig2;
						gPoint pt2;
						var entityResult2 = doc.ActionUtility.getUserEntity(out fig2, out pt2);

						// The loop ends on a cancel or when a different figure is clicked.
						if (!(entityResult2 != StatusCode.Cancel && fig2 != null) || pt2 == null || fig != fig2)
							break;

                        gPoints pts = new gPoints();
                        foreach (Vertex v in poly.VertexList)
                            pts.Add(v.AsgPoint());

                        // The vertex nearest the click is used; end vertices are rejected
                        // because a bulge needs a neighbour on each side.
                        var nearVertex = pts.FindClosest(pt2, true);
                        int i = nearVertex == null ? -1 : pts.FindItem(nearVertex, 1e-05);

                        if (i == -1 || i == 0 || i == pts.Count - 1)
                            break;

						// Passes the vertices on each side of the chosen one and the click point;
						// the indices match because pts was built from the same VertexList.
						poly.CreateBulge((gPoint)poly.VertexList[i - 1], (gPoint)poly.VertexList[i + 1], pt2);

                        doc.Redraw(true);
					}

					poly.HighLight = false;

				}


			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.ToString(), $"{I18n.TXT("@GOFARM_string69")}", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			finally
			{
				commandEnd(137, true, false, true, true, sender);
			}
		}

        /// <summary>
        /// With both picks on one polyline, keeps the vertices between the two picked ones and
        /// closes them into a ring; with two polylines, joins them at the picked vertices into one
        /// new open polyline.
        /// </summary>
        private void Join_Polylines_Click(object sender, EventArgs e)
        {
			#region Check Login

			// Is Logged In?
			if (!verifyLogin(true))
				return;

			#endregion

			commandInit("GOJPL", true, false, false, true, sender);

			try
			{

				doc.Prompt(I18n.TXT("@GOFARM_string25"));
				doc.ToolTipText = I18n.TXT("@GOFARM_string25");

				vdFigure fig;
				gPoint pt;
				var entityResult = doc.ActionUtility.getUserEntity(out fig, out pt);

				if (!(entityResult != StatusCode.Cancel && fig != null && fig is vdPolyline) || pt == null)
					return;

				vdPolyline poly = fig as vdPolyline;

				gPoints polyPoints = new gPoints();

				foreach (Vertex v in poly.VertexList)
					polyPoints.Add(v.AsgPoint());

				var selectedPolyPoint = polyPoints.FindClosest(pt, true);
				if (selectedPolyPoint == null)
					return;

				var selectedPolyPointIndex = polyPoints.FindItem(selectedPolyPoint, 1e-05);
				if (selectedPolyPointIndex == -1)
					return;

				doc.Prompt(I18n.TXT("@GOFARM_string26"));
				doc.ToolTipText = I18n.TXT("@GOFARM_string26");

				vdFigure fig1;
				gPoint pt1;
				var entityResult1 = doc.ActionUtility.getUserEntity(out fig1, out pt1);

				if (!(entityResult1 != StatusCode.Cancel && fig1 != null && fig1 is vdPolyline) || pt1 == null)
					return;


				if (fig == fig1)
				{
					vdPolyline poly1 = fig1 as vdPolyline;

					gPoints fig1polyPoints = new gPoints();

					foreach (Vertex v in poly1.VertexList)
						fig1polyPoints.Add(v.AsgPoint());

					var fig1selectedPolyPoint = fig1polyPoints.FindClosest(pt1, true);
					if (fig1selectedPolyPoint == null)
						return;

					var fig1selectedPolyPointIndex = fig1polyPoints.FindItem(fig1selectedPolyPoint, 1e-05);
					if (fig1selectedPolyPointIndex == -1)
						return;

					// Picking the same vertex twice gives no range, so nothing changes.
					if (selectedPolyPointIndex == fig1selectedPolyPointIndex)
						return;

					Vertexes newPoints = new Vertexes();
					for (int i = 0; i < poly1.VertexList.Count; i++)
					{
						// Keeps indices from the smaller picked index to the larger one inclusive;
						// with picks 5 and 2 this keeps vertices 2 to 5.
						if ((i <= selectedPolyPointIndex || i <= fig1selectedPolyPointIndex) &&
							!(i < selectedPolyPointIndex & i < fig1selectedPolyPointIndex))
							newPoints.Add(polyPoints[i]);
					}

					// Reversing when the first pick has the larger index makes the ring start at
					// the first-picked vertex: picks 5 and 2 give 5, 4, 3, 2.
					if (selectedPolyPointIndex > fig1selectedPolyPointIndex)
						newPoints.Reverse();

					// Repeating the first vertex at the end closes the ring without changing the
					// polyline flag.
					newPoints.Add(newPoints[0]);

					poly1.VertexList = newPoints;

					doc.Redraw(true);
				}
				else
				{
					// If the first pick lies in the first half, the points are reversed so the
					// pick sits near the end; with 10 points and pick 3, it moves to index 6 when
					// the coordinates are unique.
					if (selectedPolyPointIndex < polyPoints.Count / 2)
					{
						polyPoints.Reverse();
						selectedPolyPointIndex = polyPoints.FindItem(selectedPolyPoint, 1e-05);
						if (selectedPolyPointIndex == -1)
							return;
					}

					vdPolyline poly1 = fig1 as vdPolyline;

					gPoints fig1polyPoints = new gPoints();
					foreach (Vertex v in poly1.VertexList)
						fig1polyPoints.Add(v.AsgPoint());

					var fig1selectedPolyPoint = fig1polyPoints.FindClosest(pt1, true);
					if (fig1selectedPolyPoint == null)
						return;

					var fig1selectedPolyPointIndex = fig1polyPoints.FindItem(fig1selectedPolyPoint, 1e-05);
					if (fig1selectedPolyPointIndex == -1)
						return;

					// The second polyline is reversed when its pick lies in the second half, so
					// its kept part runs from the pick toward its far end.
					if (fig1selectedPolyPointIndex >= fig1polyPoints.Count / 2)
					{
						fig1polyPoints.Reverse();
						fig1selectedPolyPointIndex = fig1polyPoints.FindItem(fig1selectedPolyPoint, 1e-05);
						if (fig1selectedPolyPointIndex == -1)

							return;
					}

					// Joins the first polyline up to its pick with the second from its pick
					// onward; picks at 6 of 10 and 1 of 8 give 7 + 7 = 14 vertices.
					Vertexes newPoints = new Vertexes();
					for (int i = 0; i <= selectedPolyPointIndex; i++)
						newPoints.Add(polyPoints[i]);

					for (int i = fig1selectedPolyPointIndex; i < fig1polyPoints.Count; i++)
						newPoints.Add(fig1polyPoints[i]);

					vdPolyline newPoly = new vdPolyline(doc, newPoints);
					newPoly.Flag = VdConstPlineFlag.PlFlagOPEN;
					newPoly.Layer = poly.Layer;

					// The joined polyline goes on the first polyline's layer, and both originals
					// are flagged deleted.
					doc.ActiveLayOut.Entities.AddItem(newPoly);

					poly.Deleted = true;
					poly1.Deleted = true;

					doc.Redraw(true);

				}


			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.ToString(), $"{I18n.TXT("@GOFARM_string69")}", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			finally
			{
				commandEnd(138, true, true, true, true, sender);
			}
		}

        private void pinCommandsPanel_Click(object sender, EventArgs e)
        {
			#region Check Login

			// Is Logged In?
			if (!verifyLogin(true))
				return;

			#endregion

			commandInit("PIN", true, true, false, true, sender);

			try
			{
				// expandCommandsPanel runs while commandsPanelExpanded still holds its previous
				// value; the flag then flips and CommandsPanelExpandedCheck runs with the new
				// value.
				expandCommandsPanel();

				commandsPanelExpanded = !commandsPanelExpanded;

				CommandsPanelExpandedCheck();
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.ToString(), $"{I18n.TXT("@GOFARM_string69")}", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			finally
			{
				commandEnd(140, true, true, true, true, sender);
			}
		}
        
    }
}
