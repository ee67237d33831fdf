/*
 * A modal dialog that writes either a list of fields or a list of featuresets to shapefiles
 * through SHP_EXPORT. Each public constructor stores one of the two inputs and then relies on the
 * private constructor, which runs first, to build and lay out the controls. The brand, folder and
 * subfolder choice are read only when OK is clicked. A successful write closes the dialog. A
 * failed write keeps it open, so the user can change the brand or folder and try again.
 */
using AGInterfaces.Models;
using AGK_Translation_Loader;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Teltano.GeoAPI;
using Teltano.Utils;

namespace AGInterfaces
{
    /// <summary>
    /// Writes fields or featuresets as shapefiles in the layout of the chosen brand, through
    /// SHP_EXPORT, into the chosen folder. The result is in _exportRet (RETURN 1 when written).
    /// </summary>
    public class EXPORT : Form
    {
        /// <summary>
        /// Assigned only in btnOK_Click, so a dialog closed with Cancel leaves this as it was
        /// constructed.
        /// </summary>
        public EXPORT_RET _exportRet = new EXPORT_RET();
        private readonly int EPSG_IN;
        /// <summary>
        /// Only one of these two lists is set, depending on which constructor was used; the other
        /// stays null, and btnOK_Click uses that to choose what to write.
        /// </summary>
        private readonly List<Teltano.FieldData.Field> _fields;
        private readonly List<Featureset> _featuresets;
        private readonly ComboBox cbBrand = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
        private readonly TextBox txtFolder = new TextBox { ReadOnly = true };
        private readonly Button btnFolder = new Button { Text = "..." };
        private readonly CheckBox ckbSubfolders = new CheckBox();
        private readonly Button btnOK = new Button();
        private readonly Button btnCancel = new Button { DialogResult = DialogResult.Cancel };

        public EXPORT(string secret, int EPSG, List<Teltano.FieldData.Field> fields, bool splitInSubFolders) : this(EPSG, splitInSubFolders)
        {
            _fields = fields;
        }

        public EXPORT(string secret, int EPSG, List<Featureset> featuresets, bool splitInSubFolders) : this(EPSG, splitInSubFolders)
        {
            _featuresets = featuresets;
        }

        /// <summary>
        /// Every Brands.Name value is offered with SHP preselected, the folder starts at
        /// Utils._DataFolder, and the subfolder box starts from the caller's choice.
        /// </summary>
        private EXPORT(int EPSG, bool splitInSubFolders)
        {
            EPSG_IN = EPSG;
            Text = "AgEngine - " + I18n.TXT("@GEI_EXP_title");
            ClientSize = new Size(420, 130);
            StartPosition = FormStartPosition.CenterParent;
            foreach (Brands.Name brand in Enum.GetValues(typeof(Brands.Name)))
            {
                cbBrand.Items.Add(brand);
            }
            cbBrand.SelectedItem = Brands.Name.SHP;
            cbBrand.SetBounds(10, 10, 400, 22);
            txtFolder.SetBounds(10, 40, 350, 22);
            txtFolder.Text = Utils._DataFolder;
            btnFolder.SetBounds(366, 39, 44, 24);
            ckbSubfolders.SetBounds(10, 68, 400, 22);
            ckbSubfolders.Text = I18n.TXT("@SEL_chkSubpastas");
            ckbSubfolders.Checked = splitInSubFolders;
            btnOK.SetBounds(230, 98, 86, 24);
            btnOK.Text = I18n.TXT("@BT_EXPORTAR");
            btnCancel.SetBounds(324, 98, 86, 24);
            btnCancel.Text = I18n.TXT("@BT_SAIR");
            Controls.AddRange(new Control[] { cbBrand, txtFolder, btnFolder, ckbSubfolders, btnOK, btnCancel });
            // Together with the Cancel button's DialogResult, this lets both the Escape key and
            // the button close the dialog without exporting.
            CancelButton = btnCancel;
            btnFolder.Click += btnFolder_Click;
            btnOK.Click += btnOK_Click;
        }

        void btnFolder_Click(object sender, EventArgs e)
        {
            FolderPicker f = new FolderPicker();
            f.Title = Text;
            f.InputPath = Utils.CheckLastUsedFolder(txtFolder.Text);
            // Only a true result replaces the folder; a cancelled picker leaves the previous path
            // in place.
            if (f.ShowDialog(IntPtr.Zero, false) == true)
            {
                txtFolder.Text = f.ResultPath;
            }
        }

        void btnOK_Click(object sender, EventArgs e)
        {
            // The folder is created when it does not exist, and the call does nothing when it
            // already does.
            System.IO.Directory.CreateDirectory(txtFolder.Text);
            var export = new SHP_EXPORT(txtFolder.Text, EPSG_IN, 4326, (Brands.Name)cbBrand.SelectedItem, ckbSubfolders.Checked);
            bool written = false;
            if (_fields != null)
            {
                foreach (var field in _fields)
                {
                    // The |= keeps writing every field even after one succeeds, and the export
                    // counts as written if any single field was written.
                    written |= export.ExportSHP(field);
                }
            }
            else
            {
                // Featuresets are handed over in one call instead of one by one.
                written = export.ExportSHP(_featuresets);
            }
            _exportRet.RETURN = written ? 1 : 0;
            if (written)
            {
                // Setting DialogResult closes the modal dialog; on failure the message is shown
                // and the dialog stays open.
                DialogResult = DialogResult.OK;
            }
            else
            {
                MessageBox.Show(I18n.TXT("@Adapt_lbStatus_Vazio"), Text);
            }
        }
    }
}
