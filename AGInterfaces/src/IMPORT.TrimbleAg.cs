/*
 * Fetches one organization's boundaries, guidance lines, optional landmarks, crop zones and field
 * operations into the shared _trimbleAg object, then separately builds a client, farm and field
 * tree from its _LClients, _LFarms and _LFields lists. GetTrimbleAgContents blocks on each
 * asynchronous fetch in turn and records success in _haveReadContents, so repeated calls skip the
 * network while that flag is set. PopulateTrimbleAgCFTs does no fetching and only reads lists
 * already held by _trimbleAg.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Teltano.TRIMBLE.AgAPI.Models;

namespace AGInterfaces
{
    public partial class IMPORT : Form
    {
        private void GetTrimbleAgContents(bool landMarks = false)
        {
            if (!_haveReadContents)
            {
                Cursor.Current = Cursors.WaitCursor;
                var orgIndex = cbxOrgs.SelectedIndex;
                // The combo index indexes _LOrgs directly, so the combo items must follow _LOrgs
                // order; with no selection the index is -1 and this line throws before the try.
                var linkOrg = _trimbleAg._LOrgs[orgIndex].Id;
                try
                {
                    lbStatus.Text = AGK_Translation_Loader.I18n.TXT("@ObtendoDados") + ": " + cbxOrgs.SelectedItem + " - Boundaries...";
                    // Fetches run one after another on the calling thread, and the status label
                    // names the resource being requested.
                    _trimbleAg.GetResource<Teltano.TRIMBLE.AgAPI.Models.Boundaries>(linkOrg, null).ConfigureAwait(false).GetAwaiter().GetResult();
                    lbStatus.Text = AGK_Translation_Loader.I18n.TXT("@ObtendoDados") + ": " + cbxOrgs.SelectedItem + " - GuidanceLines...";
                    _trimbleAg.GetResource<Teltano.TRIMBLE.AgAPI.Models.GuidanceLines>(linkOrg, null).ConfigureAwait(false).GetAwaiter().GetResult();
                    if (landMarks)
                    {
                        lbStatus.Text = AGK_Translation_Loader.I18n.TXT("@ObtendoDados") + ": " + cbxOrgs.SelectedItem + " - Landmarks...";
                        _trimbleAg.GetResource<Teltano.TRIMBLE.AgAPI.Models.Landmarks>(linkOrg, null).ConfigureAwait(false).GetAwaiter().GetResult();
                    }
                    lbStatus.Text = AGK_Translation_Loader.I18n.TXT("@ObtendoDados") + ": " + cbxOrgs.SelectedItem + " - CropZones...";
                    _trimbleAg.GetResource<Teltano.TRIMBLE.AgAPI.Models.CropZones>(linkOrg, null).ConfigureAwait(false).GetAwaiter().GetResult();
                    lbStatus.Text = AGK_Translation_Loader.I18n.TXT("@ObtendoDados") + ": " + cbxOrgs.SelectedItem + " - Tasks...";
                    _trimbleAg.GetResource<FieldOperations>(linkOrg, null).ConfigureAwait(false).GetAwaiter().GetResult();
                }
                catch (Exception ex)
                {
                    // A failure skips the remaining fetches, but the check below still runs, so
                    // lists filled before the error can mark the read as done.
                    MessageBox.Show(ex.Message, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                // Any one non-null list is enough to set the flag, so a partial load is not
                // retried.
                if (
                    _trimbleAg._LBoundaries != null ||
                    _trimbleAg._LGuidances != null ||
                    _trimbleAg._LLandmarks != null ||
                    _trimbleAg._LCropZones != null ||
                    _trimbleAg._LFieldOperations != null)
                {
                    _haveReadContents = true;
                }
                Cursor.Current = Cursors.Default;
                lbStatus.Text = "";
            }
        }

        private void PopulateTrimbleAgCFTs()
        {
            tree.Nodes.Clear();
            // Status is upper-cased before comparing, so "active" or "Active" also match.
            foreach (var client in _trimbleAg._LClients.Where(c => c.Status.ToUpper() == "ACTIVE"))
            {
                var cliNode = tree.Nodes.Add(client.Name);
                foreach (var farm in _trimbleAg._LFarms.Where(f => f.ClientLink == client.Link).OrderBy(f => f.Name).ToList())
                {
                    var farmNode = cliNode.Nodes.Add(farm.Name);
                    foreach (var field in _trimbleAg._LFields.Where(f => f.FarmLink == farm.Link).OrderBy(f => f.Name).ToList())
                    {
                        // Only field nodes carry an object in Tag; client and farm nodes have
                        // none.
                        farmNode.Nodes.Add(field.Name).Tag = field;
                    }
                }
            }
            if (tree.Nodes.Count > 0)
            {
                tree.ExpandAll();
                LimpaNodesVazios(tree);
                AddTempNode();
                // Pruning can leave no node when no farm has a field.
                if (tree.Nodes.Count > 0)
                    tree.Nodes[0].EnsureVisible();
            }
        }
    }
}
