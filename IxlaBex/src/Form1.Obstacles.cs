/*
 * Rebuilds guide lines and crop contours around obstacles the user picks, repeating once per
 * obstacle selection. In each pass the user selects closed polylines as obstacles. The old guides
 * are then either picked by the user or taken as every polyline on the guide layer, and the open
 * crop-line polylines are gathered as well. Those old polylines are marked deleted, and their
 * vertices go with the obstacle rings to AGE.AGENGINE.AGE_OBSTACLES. The guides and contours it
 * returns are drawn back onto the same two layers.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using VectorDraw.Professional.vdObjects;
using VectorDraw.Professional.Constants;
using VectorDraw.Professional.vdPrimaries;
using VectorDraw.Professional.vdFigures;
using VectorDraw.Professional.vdCollections;
using VectorDraw.Geometry;
using VectorDraw.Actions;
using VectorDraw.Professional.vdCommandLine;
using VectorDraw.Professional.Control;
using Teltano.Licensing;
using NetTopologySuite.Operation.Union;
using NetTopologySuite.Operation.Polygonize;

using NetTopologySuite.Geometries;
using System.Diagnostics.Eventing.Reader;
using Teltano.Shapefile;
using System.Security.Cryptography;
using AGInterfaces;
using NetTopologySuite.Operation.Buffer;
using System.Drawing.Imaging;
using AGK_Translation_Loader;

namespace IxlaBex
{
    public partial class Form1
    {

        /// <summary>
        /// AFA, RAIO, INTER and VOLTA are only passed on to AGE_OBSTACLES; LADO adds a prompt for a
        /// reference point, and SELECIONAR makes the user pick the old guides instead of taking the
        /// whole layer.
        /// </summary>
        private void aeObstacles(double AFA, double RAIO, bool INTER, bool VOLTA, bool LADO, bool SELECIONAR)
        {
            // lay_1 and lay_3 are both read for the old geometry and written with the new results.
            vdLayer lay_1 = criaLayer(AGE.AGENGINE.LAY_GUIDELINES, false, AGE.AGENGINE.RGB_GUIDELINES); //Guias
            vdLayer lay_3 = criaLayer(AGE.AGENGINE.LAY_CROPLINES, false, AGE.AGENGINE.RGB_CROPLINES); //Contornos
            vdLayer lay_4 = criaLayer(AGE.AGENGINE.LAY_FIELDS, false, AGE.AGENGINE.RGB_FIELDS); //Talhoes
            vdLayer lay_5 = criaLayer(AGE.AGENGINE.LAY_COVERED, false, AGE.AGENGINE.RGB_COVERED); //Áreas Pintadas




            // final is never set, so the loop ends only through one of the returns on an empty or
            // cancelled prompt.
            bool final = false;

            while (final != true)
            {
                // Substring(1) drops the first character of the translated prompt text.
                vdSelection obstacles = cmdSelection(I18n.TXT("@OBSTACLES_string2").Substring(1), "USER");
                if (obstacles == null || obstacles.Count == 0) return;
                Cursor.Current = Cursors.WaitCursor;

                List<List<Coordinate>> obj = new List<List<Coordinate>>();
                List<List<Coordinate>> lin = new List<List<Coordinate>>();
                List<List<Coordinate>> obj_lin = new List<List<Coordinate>>();
                // Snapshots of the items not yet deleted are taken before this pass marks anything
                // deleted.
                Array lay_1_sem_del = lay_1.GetReferenceObjects().GetNotDeletedItems();
                Array lay_3_sem_del = lay_3.GetReferenceObjects().GetNotDeletedItems();

                vdSelection obstacles_maybe = new vdSelection(); //obstáculos antigos a excluir

                if (SELECIONAR == true)
                {
                    obstacles_maybe = cmdSelection(I18n.TXT("@OBSTACLES_string3").Substring(1), "USER");
                    doc.CommandAction.RegenAll();
                    // An empty second pick returns before any polyline has been marked deleted.
                    if (obstacles_maybe == null || obstacles_maybe.Count == 0) return;
                }
                else
                {
                    // Without a user pick, every polyline on the guide layer becomes a candidate,
                    // whether open or closed; the Flag test below keeps only open ones.
                    if (lay_1_sem_del != null && lay_1_sem_del.Length > 0)
                    {
                        for (int i = 0; i < lay_1_sem_del.Length; i++)
                        {
                            if (lay_1_sem_del.GetValue(i).GetType().ToString() == "VectorDraw.Professional.vdFigures.vdPolyline")
                            {
                                vdPolyline item = lay_1_sem_del.GetValue(i) as vdPolyline;
                                obstacles_maybe.Add(item);
                            }
                        }
                    }
                }

                // (0,0) is what AGE_OBSTACLES receives when LADO is false.
                Coordinate local_referencia = new Coordinate(0, 0);
                if (LADO == true)
                {
                    doc.Prompt(I18n.TXT("@OBSTACLES_string1").Substring(1));
                    doc.ToolTipText = I18n.TXT("@OBSTACLES_string1").Substring(1);
                    gPoint outpoint_referencia;
                    StatusCode result_referencia = doc.ActionUtility.getUserPoint(out outpoint_referencia);
                    doc.Prompt(I18n.TXT("@GOFARM_string23"));
                    doc.ToolTipText = "";

                    // Cancelling here also returns before anything is deleted.
                    if (result_referencia == StatusCode.Cancel || outpoint_referencia == null) return;
                    local_referencia = new Coordinate(outpoint_referencia.x, outpoint_referencia.y);


                }



                for (int k = 0; k < obstacles_maybe.Count; k++)
                {
                    // Picks from other layers are ignored, so with SELECIONAR only user-chosen
                    // polylines on the layer named GUIDELINES are replaced.
                    if (obstacles_maybe[k].Layer.ToString() == "GUIDELINES" && obstacles_maybe[k].GetType().ToString() == "VectorDraw.Professional.vdFigures.vdPolyline")
                    {
                        vdPolyline poly = obstacles_maybe[k] as vdPolyline;
                        if (poly.Flag == 0)
                        {
                            List<Coordinate> obs = new List<Coordinate>();
                            for (int j = 0; j < poly.VertexList.Count; j++)
                                obs.Add(new Coordinate(poly.VertexList[j].x, poly.VertexList[j].y));
                            if (obs.Count > 1) obj.Add(obs);
                            // A polyline with fewer than two vertices is still marked deleted even
                            // though it is not passed on.
                            poly.Deleted = true;
                        }

                    }
                }


                // Every open crop-line polyline is taken and deleted each pass, not just those
                // near the obstacles.
                if (lay_3_sem_del != null && lay_3_sem_del.Length > 0)
                {
                    for (int i = 0; i < lay_3_sem_del.Length; i++)
                    {
                        if (lay_3_sem_del.GetValue(i).GetType().ToString() == "VectorDraw.Professional.vdFigures.vdPolyline")
                        {
                            vdPolyline item = lay_3_sem_del.GetValue(i) as vdPolyline;
                            if (item.Flag == 0)
                            {
                                List<Coordinate> lin_icp = new List<Coordinate>();
                                for (int j = 0; j < item.VertexList.Count; j++)
                                    lin_icp.Add(new Coordinate(item.VertexList[j].x, item.VertexList[j].y));
                                if (lin_icp.Count > 1) lin.Add(lin_icp);
                                item.Deleted = true;
                            }
                        }
                    }
                }
                // Only the snapshot array slots are nulled; the entities themselves remain in the
                // document with their Deleted flags.
                Array.Clear(lay_1_sem_del, 0, lay_1_sem_del.Length);
                Array.Clear(lay_3_sem_del, 0, lay_3_sem_del.Length);

                doc.Redraw(true);


                for (int k = 0; k < obstacles.Count; k++)
                {
                    if (obstacles[k].GetType().ToString() == "VectorDraw.Professional.vdFigures.vdPolyline")
                    {
                        vdPolyline poly = obstacles[k] as vdPolyline;
                        // Only polylines flagged as closed count as obstacles; open ones in the
                        // selection are skipped.
                        if (poly != null && poly.Flag == VdConstPlineFlag.PlFlagCLOSE)
                        {
                            List<Coordinate> local = new List<Coordinate>();
                            for (int j = 0; j < poly.VertexList.Count; j++)
                                local.Add(new Coordinate(poly.VertexList[j].x, poly.VertexList[j].y));
                            // Repeating the first vertex closes the ring explicitly, so a 4-vertex
                            // polyline becomes 5 coordinates.
                            local.Add(local[0]);
                            if (local.Count > 1) obj_lin.Add(local);
                        }

                    }
                }



                (List<List<Coordinate>> guias, List<List<Coordinate>> contornos) = AGE.AGENGINE.AGE_OBSTACLES(obj_lin, obj, lin, AFA, RAIO, INTER, VOLTA, local_referencia);
                obj = guias;
                lin = contornos;

                // New geometry goes back on the layers the deleted polylines came from.
                for (int k = 0; k < obj.Count; k++) { addPolyline(obj[k], lay_1, 0); }
                for (int k = 0; k < lin.Count; k++) { addPolyline(lin[k], lay_3, 0); }


                // The cursor is reset before the loop prompts for the next obstacle selection.
                Cursor.Current = Cursors.Default;
                doc.Redraw(true);
            }
            Cursor.Current = Cursors.Default;



        }



    }
}
