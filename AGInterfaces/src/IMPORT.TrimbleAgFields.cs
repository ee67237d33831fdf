/*
 * Fills a tree node for one Trimble Ag field with child nodes for that field's boundaries,
 * landmarks, guidance lines and field operations, each child's Tag holding the matching model
 * object or list. Data comes from lists cached on _trimbleAg and filtered by field id. Landmarks
 * also need each full resource fetched so their geometry type can sort them into obstacle
 * polygons, adaptive lines grouped by name, and flag points. Most node keys are the lowercased
 * display text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace AGInterfaces
{
    public partial class IMPORT : System.Windows.Forms.Form
    {
        private void PopulateTrimbleAgFieldContents(Teltano.TRIMBLE.AgAPI.Models.Field field, System.Windows.Forms.TreeNode nodeTal)
        {
            // Retired boundaries are dropped; if the cache is null the result is null, the
            // null-conditional Count test is false, and no node is added.
            var LBoundaries = _trimbleAg._LBoundaries?.Where(x => !x.IsRetired && x.FieldId == field.Id).ToList();

            if (LBoundaries?.Count > 0)
            {
                string nomeAmigavel = "(" + AGInterfaces.Models.TRIMBLE.NomeAmigavel("Boundary") + ")";
                nodeTal.Nodes.Add(nomeAmigavel.ToLowerInvariant(), nomeAmigavel).Tag = LBoundaries;
            }

            // Sorted by name, then newest first, which fixes the order of the fetch tasks and so
            // of every landmark list built below.
            var LLandmarks = _trimbleAg._LLandmarks?.Where(x => !x.IsRetired && x.FieldId == field.Id).OrderBy(y => y.Name).ThenByDescending(y => y.ModifiedAt).ToList();
            if (LLandmarks?.Count > 0)
            {
                List<Teltano.TRIMBLE.AgAPI.Models.Landmark> LLandmarkLines = new List<Teltano.TRIMBLE.AgAPI.Models.Landmark>();

                List<Teltano.TRIMBLE.AgAPI.Models.Landmark> LLandmarkPoints = new List<Teltano.TRIMBLE.AgAPI.Models.Landmark>();

                List<Teltano.TRIMBLE.AgAPI.Models.Landmark> LLandmarkPolygons = new List<Teltano.TRIMBLE.AgAPI.Models.Landmark>();


                // Caps concurrent GetResource calls at 20: each loop pass waits for a free slot
                // before starting a request, and each task's continuation releases one when it
                // completes.
                int maxTasks = 20;

                SemaphoreSlim semaphore = new SemaphoreSlim(maxTasks);
                List<Task<Object>> LtaskGetResourceLandmark = new List<Task<Object>>();

                foreach (Teltano.TRIMBLE.AgAPI.Models.Landmark l in LLandmarks)
                {
                    semaphore.WaitAsync().ConfigureAwait(false).GetAwaiter().GetResult();
                    // The organisation id comes from the selected combo box entry, so that index
                    // must be valid within _LOrgs.
                    Task<Object> taskGetResourceLandmark = _trimbleAg.GetResource<Teltano.TRIMBLE.AgAPI.Models.Landmark>(_trimbleAg._LOrgs[cbxOrgs.SelectedIndex].Id, l.Id);
                    taskGetResourceLandmark.ContinueWith(_ => semaphore.Release());
                    LtaskGetResourceLandmark.Add(taskGetResourceLandmark);
                }

                // Blocks until every fetch ends; results are then read in the order the tasks were
                // started, not the order they finished.
                Task.WhenAll(LtaskGetResourceLandmark).ConfigureAwait(false).GetAwaiter().GetResult();

                foreach (Task<Object> t in LtaskGetResourceLandmark)
                {
                    // dynamic lets the Geometry.Type test run on the Object result; geometry types
                    // other than the four listed fall through and get no node.
                    dynamic resultLandmark = t.Result;
                    if (resultLandmark.Geometry.Type == "LineString")
                    {
                        LLandmarkLines.Add(resultLandmark);
                    }
                    else if (resultLandmark.Geometry.Type == "Point")
                    {
                        LLandmarkPoints.Add(resultLandmark);
                    }
                    else if (resultLandmark.Geometry.Type == "Polygon" ||
                        resultLandmark.Geometry.Type == "MultiPolygon")
                    {
                        LLandmarkPolygons.Add(resultLandmark);
                    }
                }

                if (LLandmarkPolygons.Count > 0)
                {
                    string nomeAmigavel = "(" + AGInterfaces.Models.TRIMBLE.NomeAmigavel("Obstacle") + ")";
                    nodeTal.Nodes.Add(nomeAmigavel.ToLowerInvariant(), nomeAmigavel).Tag = LLandmarkPolygons;
                }

                if (LLandmarkLines.Count > 0)
                {
                    // One node per distinct name: three lines named "Row" become a single "(...)
                    // Row" node whose Tag is the list of those three.
                    foreach (var g in LLandmarkLines.OrderBy(x => x.Name).GroupBy(x => x.Name).ToList())
                    {
                        string nomeAmigavel = "(" + AGInterfaces.Models.TRIMBLE.NomeAmigavel("Adaptive") + ") " + g.Key;
                        nodeTal.Nodes.Add(nomeAmigavel.ToLowerInvariant(), nomeAmigavel).Tag = (g.ToList());
                    }
                }

                if (LLandmarkPoints.Count > 0)
                {
                    string nomeAmigavel = "(" + AGInterfaces.Models.TRIMBLE.NomeAmigavel("Flag") + ")";
                    nodeTal.Nodes.Add(nomeAmigavel.ToLowerInvariant(), nomeAmigavel).Tag = LLandmarkPoints;
                }
            }

            var LGuidances = _trimbleAg._LGuidances?.Where(x => !x.IsRetired && x.FieldId == field.Id).OrderBy(y => y.Name).ThenByDescending(y => y.ModifiedAt).ToList();
            if (LGuidances?.Count > 0)
            {
                foreach (var t in LGuidances)
                {
                    string child = "(AB) " + t.Name;

                    string name = child;

                    // Repeated names get a numeric suffix: a second "(AB) East" becomes "(AB) East
                    // 1", a third "(AB) East 2".
                    int count = 1;
                    while (nodeTal.Nodes.ContainsKey(name))
                    {
                        name = child + " " + count++;
                    }
                    nodeTal.Nodes.Add(name, name).Tag = t;
                }
            }

            var LCropZones = _trimbleAg._LCropZones?.Where(x => x.FieldId == field.Id).ToList();
            if (LCropZones?.Count > 0)
            {
                LCropZones.ToString();
                // Operations are tied to the field through its crop zones, ordered oldest
                // modification first with name descending as the tie-break.
                var LFieldOperations = _trimbleAg._LFieldOperations?.Where(x => LCropZones.Any(y => y.Id == x.CropZoneId)).OrderBy(y => y.ModifiedAt).ThenByDescending(y => y.Name).ToList();
                if (LFieldOperations?.Count > 0)
                {
                    foreach (var t in LFieldOperations)
                    {
                        // The label joins the friendly operation type, the name and the local
                        // modification time formatted with _dateFormatInfo.
                        string child = "(" + AGInterfaces.Models.TRIMBLE.NomeAmigavel(t.OperationType) + ") " + t.Name + " (" + t.ModifiedAt.ToLocalTime().ToString(_dateFormatInfo) + ")";

                        nodeTal.Nodes.Add(child.ToLowerInvariant(), child).Tag = t;
                    }
                }
            }
        }
    }
}
