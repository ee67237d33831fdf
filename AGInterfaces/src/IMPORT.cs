/*
 * A Windows Forms dialog for importing field data from machine brands. The constructor localises
 * every control, sets the split container's panel limits, resizes the form to its collapsed width,
 * fills the brand tree and the coordinate-system list, and applies the initial control states. It
 * then starts licensing and picks rate attribute names by language. LiberaControles enables
 * options and sets the folder hint from _selectedBrand, and it is meant to run again after each
 * brand change. CS_CHECK is static: it stores its outcome in two static flags, so a decision made
 * on one call holds for the calls after it.
 */
using AGE;
using AGInterfaces.Models;
using AGInterfaces.OAuth2;
using AgGateway.ADAPT.ApplicationDataModel.Representations;
using AgGateway.ADAPT.PluginManager;
using NetTopologySuite.Features;
using NetTopologySuite.IO;
using NetTopologySuite.Operation.Union;
using NetTopologySuite.Triangulate;
using System;
using System.Collections.Generic;
using System.Drawing;
using Point = System.Drawing.Point;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using System.Xml.Serialization;
using Teltano.FieldData;
using Teltano.IO;
using Teltano.Licensing;
using Teltano.Shapefile;
using Teltano.Topcon.TAP;
using Teltano.TRIMBLE;
using Teltano.TRIMBLE.AgAPI;
using Teltano.Utils;

namespace AGInterfaces
{
    public partial class IMPORT : Form
    {
        /// <summary>
        /// Read by LiberaControles to choose which brand-specific options to enable and which
        /// folder hint to show.
        /// </summary>
        private Brands.Name _selectedBrand;
        private object _impInstance;
        public IMPORT_RET _importRet = new IMPORT_RET();
        private bool _convert2shp;
        private bool _convertSucess;
        private bool _anyEmpty;
        private string _selectedFolder = "";
        private string _mappedFolder = "";
        private string secret;

        int EPSG_ORI = 4326;
        /// <summary>
        /// Replaced by the constructor's EPSG argument. 4326 is WGS 84 latitude/longitude, which
        /// CS_CHECK accepts without an automatic check.
        /// </summary>
        int EPSG_PROJ = 4326;
        internal double _fator;
        internal double _coverageWidth;
        /// <summary>
        /// Drive letter passed to Subst.UnmapDrive when the dialog is created.
        /// </summary>
        char letra = 'a';
        string _charTemp = "$$$";
        AGInterfaces.Models.TRIMBLE_AG _trimbleAg;
        bool _haveReadContents;
        List<string> LOpcFiles = new List<string>();
        int _currentOrgSelected = -2;
        internal double _distLiga = 2.5;
        TAP _tap;


        /// <summary>
        /// A value of 1 means "not measured yet". ResizeForm replaces it on its first call with the
        /// ratio of the form's actual width to form_WidthOri.
        /// </summary>
        double form_dpi_scale = 1;
        /// <summary>
        /// Reference width in pixels against which the actual width is compared to derive the scale
        /// factor.
        /// </summary>
        double form_WidthOri = 1248;
        int form_SplitterDistance = 5000;
        int form_Panel2MinSize = 385;
        int form_Panel1MinSize = 300;
        /// <summary>
        /// Pixels added to or removed from the form width when the side panel opens or closes.
        /// ResizeForm multiplies it by form_dpi_scale once.
        /// </summary>
        int form_difference = 486;

        private System.ComponentModel.IContainer components;
        private StatusStrip statusStrip;
        private ToolStripStatusLabel lbStatus;
        private ToolStripProgressBar pbrImport;
        private TreeView treeBrands;
        private ImageList imageListBrands;
        private Button btnOK;
        private Button btnCancel;
        private Button btnFolder;
        private TextBox txtFolder;
        private ComboBox cbCoords;
        private Button btnExpand;
        private SplitContainer splitContainer1;
        private TreeView tree;
        private GroupBox gbGeneric;
        private CheckBox ckbWorkStatus;
        private CheckBox ckbSubfolders;
        private GroupBox gbOrgs;
        private ComboBox cbxOrgs;
        private Button btnAuthOrgs;
        private CheckBox ckbLandmarks;
        private CheckBox ckbAtts;
        private GroupBox gbPercent;
        private Label txt100;
        private Label txt90;
        private Label txt80;
        private Label txt70;
        private Label txt60;
        private Label txt50;
        private Label txt40;
        private Label txt30;
        private Label txt20;
        private Label txt10;
        private TrackBar trackBar;
        private Label lbSelect;
        private ComboBox cbSelect;
        private Button btnExpandFields;
        private ToolTip toolTip1;
        private GroupBox gbJD;
        private ComboBox cbPerfil;
        private CheckBox ckbPerfil;
        private ToolTip ttPerfil;
        private Button btnConvert;
        private CheckBox ckbGenerateSHP;
        private CheckBox ckbCvtInnerRingsRate;
        private Button btnLimpaLogin;
        private CheckBox ckbCoverages;
        private TextBox txtDistLiga;
        private Label lbDistLiga;
        private CheckBox ckbLinesSHP;
        private TextBox txtCoverageWidth;
        private Label lbCoverageWidth;

        /// <summary>
        /// Setup order matters. Controls must exist before they are localised, and the split
        /// container must be configured before ResizeForm shrinks the form. Brands and coordinate
        /// systems must be loaded before LiberaControles applies the no-selection state.
        /// </summary>
        public IMPORT(string secret, int EPSG)
        {
            this.secret = secret;
            // Makes legacy code-page encodings available to Encoding.GetEncoding for the readers
            // used later; without it, those encodings are missing on .NET Core and later.
            System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);
            InitializeComponent();
            AGInterfaces.Utils.BasePathCheck();
            // The Length > 1 guard keeps Substring(0, 2) from throwing. For example, "pt-BR" gives
            // "pt", while a one-character language leaves lang unchanged.
            if (AGK_Translation_Loader.I18n.language.Length > 1)
            {
                lang = AGK_Translation_Loader.I18n.language.Substring(0, 2);
            }
            Utils.SetDataFolder();
            // The title combines the translated caption with the assembly's product version.
            this.Text =  "AgEngine - " + AGK_Translation_Loader.I18n.TXT("@GEI_IMP_title")+ "  |  V: " + this.ProductVersion.ToString();
            btnCancel.Text = AGK_Translation_Loader.I18n.TXT("@BT_SAIR");
            btnOK.Text = AGK_Translation_Loader.I18n.TXT("@BT_IMPORTAR");
            btnConvert.Text = AGK_Translation_Loader.I18n.TXT("@CONVERTER_VISUAL_gbConvert") + " SHP";
            lbStatus.Text = "";
            toolTip1.SetToolTip(btnExpandFields, AGK_Translation_Loader.I18n.TXT("@Adapt_btnExpandFields"));
            // Row height follows the brand icon height plus 2 pixels so the images in
            // imageListBrands fit each tree row.
            treeBrands.ItemHeight = imageListBrands.ImageSize.Height + 2;
            gbGeneric.Text = AGK_Translation_Loader.I18n.TXT("@GEI_gbGeneric");
            ckbWorkStatus.Text = AGK_Translation_Loader.I18n.TXT("@Adapt_ckbWorkStatus");
            ckbSubfolders.Text = AGK_Translation_Loader.I18n.TXT("@SEL_chkSubpastas");
            gbPercent.Text = AGK_Translation_Loader.I18n.TXT("@Adapt_gb2");
            ckbAtts.Text = AGK_Translation_Loader.I18n.TXT("@GEI_IMP_ckbAtts");
            ckbCvtInnerRingsRate.Text = AGK_Translation_Loader.I18n.TXT("@GEI_IMP_ckbCvtInnerRingsRate");
            ckbGenerateSHP.Text = AGK_Translation_Loader.I18n.TXT("@CONVERTER_VISUAL_gbConvert") + " SHP";
            ckbCoverages.Text = AGK_Translation_Loader.I18n.TXT("@Adapt_ckbCoverages");
            lbCoverageWidth.Text = AGK_Translation_Loader.I18n.TXT("@Trimble_ATT_width");
            ckbLinesSHP.Text = AGK_Translation_Loader.I18n.TXT("@Adapt_ckbLinesSHP");
            lbDistLiga.Text = AGK_Translation_Loader.I18n.TXT("@Adapt_lbDistLiga");
            ckbPerfil.Text = AGK_Translation_Loader.I18n.TXT("@JD_IMP_lbPerfil");
            ttPerfil.SetToolTip(ckbPerfil, AGK_Translation_Loader.I18n.TXT("@GEI_IMP_ttPerfil"));
            gbOrgs.Text = AGK_Translation_Loader.I18n.TXT("@OPC_gb1");
            btnLimpaLogin.Text = AGK_Translation_Loader.I18n.TXT("@TAP_btnLimpaLogin");
            ckbLandmarks.Text = AGK_Translation_Loader.I18n.TXT("@GEI_IMP_ckbLandmarks");
            lbSelect.Text = AGK_Translation_Loader.I18n.TXT("@AUTOSELECT") + ":";
            // Items are added in a fixed order, so an item's index in cbSelect is its position in
            // this list.
            cbSelect.Items.Add(AGK_Translation_Loader.I18n.TXT("@Adapt_obj_Boundary"));
            cbSelect.Items.Add(AGK_Translation_Loader.I18n.TXT("@Adapt_obj_AdaptiveCurve"));
            cbSelect.Items.Add(AGK_Translation_Loader.I18n.TXT("@Adapt_obj_AbLine"));
            cbSelect.Items.Add(AGK_Translation_Loader.I18n.TXT("@Adapt_obj_AbCurve"));
            cbSelect.Items.Add(AGK_Translation_Loader.I18n.TXT("@Adapt_obj_Pivot"));
            cbSelect.Items.Add(AGK_Translation_Loader.I18n.TXT("@Adapt_obj_Flags"));
            cbSelect.Items.Add(AGK_Translation_Loader.I18n.TXT("@Adapt_obj_Planting"));
            cbSelect.Items.Add(AGK_Translation_Loader.I18n.TXT("@Adapt_obj_Harvesting"));
            cbSelect.Items.Add(AGK_Translation_Loader.I18n.TXT("@Adapt_obj_Fertilizing"));
            cbSelect.Items.Add(AGK_Translation_Loader.I18n.TXT("@Adapt_obj_Tillage"));
            cbSelect.Items.Add(AGK_Translation_Loader.I18n.TXT("@Adapt_obj_DataCollection"));
            cbSelect.Items.Add(AGK_Translation_Loader.I18n.TXT("@Adapt_obj_Unknown"));

            btnExpand.Visible = true;
            this.FormBorderStyle = FormBorderStyle.Sizable;
            // With Panel2 fixed, resizing the form changes only Panel1's width, so the side panel
            // keeps its size.
            splitContainer1.FixedPanel = FixedPanel.Panel2;
            splitContainer1.IsSplitterFixed = false;
            splitContainer1.SplitterDistance = form_SplitterDistance;
            splitContainer1.Panel1MinSize = form_Panel1MinSize;
            splitContainer1.Panel2MinSize = form_Panel2MinSize;
            // The side panel starts hidden. ResizeForm(false) then narrows the form by
            // form_difference so the window matches the collapsed layout.
            splitContainer1.Panel2Collapsed = true;
            splitContainer1.Panel2.AutoScroll = true;
            ResizeForm(false);
            EPSG_PROJ = EPSG;
            // With no brand selected yet, LiberaControles disables the folder button and shows the
            // select-a-brand status text.
            this.PopolateBrands();
            this.PopulateCS();
            this.LiberaControles();
            // Clears the static Trimble API client so a new dialog does not reuse a client from an
            // earlier session.
            AGInterfaces.Models.TRIMBLE_AG._apiClient = null;
            // Licensing is initialised with the secret and the DLLs folder under basePath before
            // the INTERFACES feature is validated.
            LicenseProvider.Initialize(secret, Path.Combine(AGInterfaces.Utils.basePath, "DLLs"));
            Licensing.ValidateFeature("INTERFACES");

            // Any exception from unmapping the drive letter is swallowed so the dialog still
            // opens.
            try
            {
                Subst.UnmapDrive(letra);
            }
            catch
            {
            }

            // The signal attribute name is translated. The two rate names below are fixed per
            // language.
            SIGNAL_ATT = AGK_Translation_Loader.I18n.TXT("@SignalType");
            // Only "pt", "en" and "es" set the rate attribute names. Any other language leaves
            // RATEACTUAL_ATT and RATETARGET_ATT at their existing values.
            if (lang == "pt")
            {
                RATEACTUAL_ATT = "vrTX_Aplicada";
                RATETARGET_ATT = "vrTX_Alvo";
            }
            else
            if (lang == "en")
            {
                RATEACTUAL_ATT = "vrRate_Actual";
                RATETARGET_ATT = "vrRate_Target";
            }
            else
            if (lang == "es")
            {
                RATEACTUAL_ATT = "vrTS_Aplicada";
                RATETARGET_ATT = "vrTS_Ideal";
            }
        }

        /// <summary>
        /// Expand widens the form by form_difference and moves it left by half that amount;
        /// collapsing does the reverse, so the form's centre stays in place. For example, with
        /// form_difference 608 and X = 100, collapsing gives X = 404.
        /// </summary>
        private void ResizeForm(bool Expand)
        {
            // The scale is measured only while it is still 1. Once it differs, form_difference is
            // not multiplied again on later calls. For example, a width of 1560 gives 1560 / 1248
            // = 1.25, and 486 * 1.25 = 607.5, which rounds to even as 608.
            if (form_dpi_scale == 1)
            {
                form_dpi_scale = this.Width / form_WidthOri;
                form_difference = System.Convert.ToInt32(form_difference * form_dpi_scale);
            }
            // The panel minimum sizes are rescaled from the design values each time, so repeated
            // calls don't compound the scaling.
            if (form_dpi_scale != 1)
            {
                splitContainer1.SplitterDistance = form_SplitterDistance;
                splitContainer1.Panel1MinSize = System.Convert.ToInt32(form_Panel1MinSize * form_dpi_scale);
                splitContainer1.Panel2MinSize = System.Convert.ToInt32(form_Panel2MinSize * form_dpi_scale);
            }
            // A new Size is built from the current size and assigned back, because the form's Size
            // is a value type and cannot be changed in place.
            Size size = new Size(this.Width, this.Height);
            if (Expand)
            {
                size.Width += form_difference;
                Location = new Point(this.Location.X - form_difference / 2, this.Location.Y);
            }
            else
            {
                size.Width -= form_difference;
                Location = new Point(this.Location.X + form_difference / 2, this.Location.Y);
            }
            this.Size = size;
        }
        /// <summary>
        /// Each node gets a key, a display text and an image index into imageListBrands. TRIMBLE
        /// and TRIMBLE_AG share image 17, and the list is already in display order.
        /// </summary>
        private void PopolateBrands()
        {
            var newItems = new List<TreeNode>();
            treeBrands.Nodes.Add("AGCO", "AGCO", 0);
            treeBrands.Nodes.Add("AGRES", "Agres", 21);
            treeBrands.Nodes.Add("CNH", "CNH Industrial", 1);
            treeBrands.Nodes.Add("DJI", "DJI", 20);
            treeBrands.Nodes.Add("FENDT", "Fendt", 19);
            treeBrands.Nodes.Add("FIELDVIEW", "FieldView", 26);
            treeBrands.Nodes.Add("FJDYNAMICS", "FJDynamics", 23);
            treeBrands.Nodes.Add("GEOJSON", "GeoJSON", 27);
            treeBrands.Nodes.Add("HEXAGON", "Hexagon", 3);
            treeBrands.Nodes.Add("ISOXML", "Isoxml", 4);
            treeBrands.Nodes.Add("JACTO", "Jacto", 5);
            treeBrands.Nodes.Add("JOHN_DEERE", "John Deere", 6);
            treeBrands.Nodes.Add("JD_OPSCENTER", "JD (Ops. Center)", 7);
            treeBrands.Nodes.Add("MASSEY", "Massey Ferguson", 25);
            treeBrands.Nodes.Add("PLA", "PLA", 9);
            treeBrands.Nodes.Add("PRECISION_PLANTING", "Precision Planting", 10);
            treeBrands.Nodes.Add("RAVEN", "Raven", 11);
            treeBrands.Nodes.Add("SHP", "Shapefile " + AGK_Translation_Loader.I18n.TXT("@Generic"), 12);
            treeBrands.Nodes.Add("SOLINFTEC", "Solinftec", 13);
            treeBrands.Nodes.Add("STARA", "Stara", 14);
            treeBrands.Nodes.Add("TOPCON", "Topcon", 16);
            treeBrands.Nodes.Add("TOPCON_TAP_API", "Topcon (TAP)", 15);
            treeBrands.Nodes.Add("TRIMBLE", "Trimble", 17);
            treeBrands.Nodes.Add("TRIMBLE_AG", "Trimble (TAS)", 17);
            treeBrands.Nodes.Add("VALTRA", "Valtra", 24);
            treeBrands.Nodes.Add("VERION", "Verion", 22);

            foreach (TreeNode item in newItems)
            {
                item.Text = item.Text + " [NEW]";
                item.ForeColor = Color.Red;
                item.BackColor = Color.LightYellow;
            }
        }

        /// <summary>
        /// Returns (ok, EPSG code to use). lat and lon are consulted only until the static
        /// _CS_CHECKED flag is set, and the first allowed result short-circuits every later call.
        /// </summary>
        internal static (bool, int) CS_CHECK(double lat, double lon, int EPSG_IN)
        {
            // After any call has allowed the coordinate system, the input EPSG is returned
            // unchanged and the automatic check is never repeated.
            if (_CS_ALLOWED)
                return (true, EPSG_IN);

            int res = 0;
            bool ok = false;
            int epsg_proj = EPSG_IN;

            // For WGS 84 input, both flags are set here, so the block below is skipped and the
            // result is (true, 4326).
            if (epsg_proj == 4326)
            {
                _CS_ALLOWED = true;
                _CS_CHECKED = true;
                ok = true;
            }

            // Runs AGE_CSYS_AUTO on lat and lon, which returns an allowed flag and a result code.
            // The code decides whether the answer is final.
            if (!_CS_CHECKED)
            {
                (_CS_ALLOWED, res) = AGE.AGENGINE.AGE_CSYS_AUTO(lat, lon);

                // A result of -1 is stored as checked but not allowed. This call reports ok, but
                // later non-4326 calls skip the check and return (false, EPSG_IN).
                if (res == -1)
                {
                    _CS_CHECKED = true;
                    _CS_ALLOWED = false;
                    ok = true;
                }
                else
                {
                    // Results 0 and 1 mark the system as allowed. Any other result leaves
                    // _CS_CHECKED false and ok false, so the next call runs AGE_CSYS_AUTO again.
                    if (res == 0 || res == 1)
                    {
                        _CS_ALLOWED = true;
                        _CS_CHECKED = true;
                        ok = true;
                    }
                }
                // Whenever the automatic check ran, the returned EPSG is taken from
                // AGE.COORDINATES.AE_EPSG_CODE, whatever its result code was.
                epsg_proj = Convert.ToInt32(AGE.COORDINATES.AE_EPSG_CODE);
            }

            // Without the check, for example a non-4326 input after an earlier -1 result, the
            // input EPSG comes back with ok false.
            return (ok, epsg_proj);
        }
        /// <summary>
        /// The listed controls are reset first and then re-enabled per brand. Controls disabled
        /// only inside a case, such as btnConvert, ckbGenerateSHP and ckbCvtInnerRingsRate, are not
        /// switched back on by this method.
        /// </summary>
        private void LiberaControles()
        {
            btnFolder.Enabled = true;
            cbCoords.Enabled = false;
            gbGeneric.Enabled = false;
            cbxOrgs.Enabled = false;
            btnLimpaLogin.Enabled = false;
            ckbLandmarks.Enabled = false;
            ckbAtts.Enabled = false;
            gbJD.Enabled = false;

            // The tree's selected node decides between the per-brand setup and the no-selection
            // state, but the case is chosen from _selectedBrand.
            if (treeBrands.SelectedNode != null)
            {
                gbGeneric.Enabled = true;
                string fileList = string.Empty;
                // Each case sets the subfolder, work-status, attribute and percent options and
                // builds fileList, the translated hint shown after the folder prompt.
                switch (_selectedBrand)
                {
                    case Brands.Name.AGCO:
                        ckbSubfolders.Enabled = false;
                        ckbWorkStatus.Enabled = true;
                        ckbAtts.Enabled = true;
                        gbPercent.Enabled = true;
                        fileList = "\"Taskdata\" " + AGK_Translation_Loader.I18n.TXT("@Ou") + " " + AGK_Translation_Loader.I18n.TXT("@QueContenham") + " " + AGK_Translation_Loader.I18n.TXT("@Files") + " \".shp\"";
                        break;
                    case Brands.Name.AGRES:
                        ckbSubfolders.Enabled = true;
                        ckbWorkStatus.Enabled = false;
                        ckbAtts.Enabled = true;
                        gbPercent.Enabled = true;
                        fileList = AGK_Translation_Loader.I18n.TXT("@QueContenham") + " " + AGK_Translation_Loader.I18n.TXT("@Files") + " \".shp\"";
                        break;
                    case Brands.Name.CNH:
                        ckbSubfolders.Enabled = false;
                        ckbWorkStatus.Enabled = true;
                        ckbAtts.Enabled = true;
                        gbPercent.Enabled = true;
                        fileList = "\".cn1\" " + AGK_Translation_Loader.I18n.TXT("@Ou") + " \"Taskdata\"";
                        break;
                    case Brands.Name.DJI:
                        ckbSubfolders.Enabled = true;
                        ckbWorkStatus.Enabled = false;
                        ckbAtts.Enabled = true;
                        gbPercent.Enabled = true;
                        fileList = AGK_Translation_Loader.I18n.TXT("@QueContenham") + " " + AGK_Translation_Loader.I18n.TXT("@Files") + " \".shp\"";
                        break;
                    case Brands.Name.FENDT:
                    case Brands.Name.VALTRA:
                    case Brands.Name.MASSEY:
                        ckbSubfolders.Enabled = true;
                        ckbWorkStatus.Enabled = false;
                        ckbAtts.Enabled = true;
                        gbPercent.Enabled = true;
                        fileList = AGK_Translation_Loader.I18n.TXT("@QueContenham") + " " + AGK_Translation_Loader.I18n.TXT("@Files") + " \".zip\"";
                        break;
                    case Brands.Name.FIELDVIEW:
                        ckbSubfolders.Enabled = false;
                        ckbWorkStatus.Enabled = true;
                        ckbAtts.Enabled = true;
                        gbPercent.Enabled = true;
                        fileList = AGK_Translation_Loader.I18n.TXT("@QueContenham") + " " + AGK_Translation_Loader.I18n.TXT("@Files") + " \".dat\"";
                        break;
                    case Brands.Name.FJDYNAMICS:
                        cbCoords.Enabled = true;
                        ckbSubfolders.Enabled = true;
                        ckbWorkStatus.Enabled = false;
                        ckbAtts.Enabled = true;
                        gbPercent.Enabled = true;
                        fileList = AGK_Translation_Loader.I18n.TXT("@QueContenham") + " " + AGK_Translation_Loader.I18n.TXT("@Files") + " \".shp\"";
                        break;
                    // GeoJSON only sets the hint. The subfolder, work-status and percent controls
                    // keep whatever state they had before.
                    case Brands.Name.GEOJSON:
                        fileList = AGK_Translation_Loader.I18n.TXT("@QueContenham") + " " + AGK_Translation_Loader.I18n.TXT("@Files") + " \".gjson\"";
                        break;
                    case Brands.Name.HEXAGON:
                        ckbSubfolders.Enabled = true;
                        ckbWorkStatus.Enabled = false;
                        ckbAtts.Enabled = true;
                        gbPercent.Enabled = true;
                        fileList = AGK_Translation_Loader.I18n.TXT("@QueContenham") + " " + AGK_Translation_Loader.I18n.TXT("@Files") + " \".shp\"";
                        break;
                    case Brands.Name.ISOXML:
                        ckbSubfolders.Enabled = false;
                        ckbWorkStatus.Enabled = true;
                        ckbAtts.Enabled = true;
                        gbPercent.Enabled = true;
                        fileList = "\"Taskdata\"";
                        break;
                    case Brands.Name.JACTO:
                        ckbSubfolders.Enabled = true;
                        ckbWorkStatus.Enabled = false;
                        ckbAtts.Enabled = true;
                        gbPercent.Enabled = true;
                        fileList = AGK_Translation_Loader.I18n.TXT("@QueContenham") + " " + AGK_Translation_Loader.I18n.TXT("@Files") + " \".shp\"";
                        break;
                    // John Deere is the only case that enables the gbJD group holding the profile
                    // options.
                    case Brands.Name.JOHN_DEERE:
                        ckbSubfolders.Enabled = false;
                        ckbWorkStatus.Enabled = true;
                        ckbAtts.Enabled = true;
                        gbPercent.Enabled = true;
                        gbJD.Enabled = true;
                        fileList = "\"GS3_2630\", \"JD-Data\", \"Gen4\", \"GS2_1800\", \"RCD\" " + AGK_Translation_Loader.I18n.TXT("@Ou") + " \"Command_Center\"";
                        break;
                    // Ops Center has no folder input, so the folder button, the generic options
                    // and the conversion controls are all disabled.
                    case Brands.Name.JD_OPSCENTER:
                        btnConvert.Enabled = false;
                        ckbGenerateSHP.Enabled = false;
                        ckbSubfolders.Enabled = false;
                        ckbWorkStatus.Enabled = false;
                        ckbAtts.Enabled = false;
                        gbPercent.Enabled = false;
                        gbGeneric.Enabled = false;
                        btnFolder.Enabled = false;
                        fileList = "";
                        break;
                    case Brands.Name.PLA:
                        ckbSubfolders.Enabled = true;
                        ckbWorkStatus.Enabled = false;
                        ckbAtts.Enabled = true;
                        gbPercent.Enabled = true;
                        fileList = AGK_Translation_Loader.I18n.TXT("@QueContenham") + " " + AGK_Translation_Loader.I18n.TXT("@Files") + " \".shp\"";
                        break;
                    case Brands.Name.PRECISION_PLANTING:
                        ckbSubfolders.Enabled = false;
                        ckbWorkStatus.Enabled = true;
                        ckbAtts.Enabled = true;
                        gbPercent.Enabled = true;
                        fileList = "\"SendTo2020\" " + AGK_Translation_Loader.I18n.TXT("@Ou") + " " + AGK_Translation_Loader.I18n.TXT("@QueContenham") + " " + AGK_Translation_Loader.I18n.TXT("@Files") + " \".2020\" " + AGK_Translation_Loader.I18n.TXT("@Ou") + " \".dat\"";
                        break;
                    case Brands.Name.RAVEN:
                        ckbSubfolders.Enabled = true;
                        ckbWorkStatus.Enabled = false;
                        ckbAtts.Enabled = true;
                        gbPercent.Enabled = true;
                        fileList = AGK_Translation_Loader.I18n.TXT("@QueContenham") + " " + AGK_Translation_Loader.I18n.TXT("@Files") + " \".shp\"";
                        break;
                    case Brands.Name.SHP:
                        cbCoords.Enabled = true;
                        ckbSubfolders.Enabled = true;
                        ckbWorkStatus.Enabled = false;
                        ckbAtts.Enabled = true;
                        gbPercent.Enabled = true;
                        fileList = AGK_Translation_Loader.I18n.TXT("@QueContenham") + " " + AGK_Translation_Loader.I18n.TXT("@Files") + " \".shp\"";
                        break;
                    case Brands.Name.SOLINFTEC:
                        ckbSubfolders.Enabled = true;
                        ckbWorkStatus.Enabled = false;
                        ckbAtts.Enabled = true;
                        gbPercent.Enabled = true;
                        fileList = AGK_Translation_Loader.I18n.TXT("@QueContenham") + " " + AGK_Translation_Loader.I18n.TXT("@Files") + " \".shp\"";
                        break;
                    case Brands.Name.STARA:
                        ckbSubfolders.Enabled = true;
                        ckbWorkStatus.Enabled = false;
                        ckbAtts.Enabled = true;
                        gbPercent.Enabled = true;
                        fileList = AGK_Translation_Loader.I18n.TXT("@QueContenham") + " " + AGK_Translation_Loader.I18n.TXT("@Files") + " \".shp\"";
                        break;
                    case Brands.Name.TOPCON:
                        ckbSubfolders.Enabled = true;
                        ckbWorkStatus.Enabled = false;
                        ckbAtts.Enabled = true;
                        gbPercent.Enabled = true;
                        fileList = AGK_Translation_Loader.I18n.TXT("@QueContenham") + " " + AGK_Translation_Loader.I18n.TXT("@Files") + " \".shp\"";
                        break;
                    // Picking this brand opens the IMPORT_EXPORT dialog modally from inside this
                    // method, so the method does not return until that dialog is closed.
                    case Brands.Name.TOPCON_TAP:
                        ckbSubfolders.Enabled = false;
                        ckbWorkStatus.Enabled = false;
                        ckbAtts.Enabled = false;
                        gbPercent.Enabled = false;
                        fileList = "";
                        IMPORT_EXPORT win = new IMPORT_EXPORT();
                        win.ShowDialog();
                        break;
                    case Brands.Name.TOPCON_TAP_API:
                        new TAP(4326);
                        // The clear-login button is enabled only when
                        // ApiCredentials.Credencial_Ler returns stored credentials.
                        if (ApiCredentials.Credencial_Ler() != null)
                        {
                            btnLimpaLogin.Enabled = true;
                        }
                        gbGeneric.Enabled = true;
                        btnFolder.Enabled = false;
                        ckbCvtInnerRingsRate.Enabled = false;
                        ckbGenerateSHP.Enabled = false;
                        break;
                    case Brands.Name.TRIMBLE:
                        ckbSubfolders.Enabled = true;
                        ckbWorkStatus.Enabled = false;
                        ckbAtts.Enabled = true;
                        gbPercent.Enabled = true;
                        fileList = "\"AgGPS\" " + AGK_Translation_Loader.I18n.TXT("@Ou") + " \"AgData\"";
                        break;
                    // Trimble (TAS) works through organisations rather than a folder. The
                    // organisation combo and landmarks option are enabled, while the generic group
                    // and folder button are turned off.
                    case Brands.Name.TRIMBLE_AG:
                        gbGeneric.Enabled = false;
                        cbxOrgs.Enabled = true;
                        
                        btnFolder.Enabled = false;
                        ckbLandmarks.Enabled = true;

                        break;
                    case Brands.Name.VERION:
                        cbCoords.Enabled = false;
                        ckbSubfolders.Enabled = true;
                        ckbWorkStatus.Enabled = false;
                        ckbAtts.Enabled = true;
                        gbPercent.Enabled = true;
                        fileList = AGK_Translation_Loader.I18n.TXT("@QueContenham") + " " + AGK_Translation_Loader.I18n.TXT("@Files") + " \"WorkReg.txt\"";
                        break;
                    // Brands without a case keep the reset states, and fileList stays empty, so
                    // the status shows only the folder prompt.
                    default:

                        break;
                }

                // The folder-picking prompt is shown only for brands that read from a folder. The
                // API and dialog-based brands listed here keep their previous status text.
                if (_selectedBrand != Brands.Name.CNH_AFS && _selectedBrand != Brands.Name.JD_OPSCENTER && _selectedBrand != Brands.Name.TOPCON_TAP_API && _selectedBrand != Brands.Name.TOPCON_TAP && _selectedBrand != Brands.Name.TRIMBLE_AG)
                {
                    lbStatus.Text = AGK_Translation_Loader.I18n.TXT("@PickFolder") + " " + fileList;
                }
            }
            else
            {
                // Without a selected brand, no folder can be picked and the status line asks for a
                // brand instead.
                btnFolder.Enabled = false;
                lbStatus.Text = AGK_Translation_Loader.I18n.TXT("@GEI_lbStatus_SelFabricante");
            }

        }
        /// <summary>
        /// Each line of Utils._csFile becomes one combo item. If the file is absent, the combo
        /// stays empty and nothing is selected.
        /// </summary>
        private void PopulateCS()
        {
            if (File.Exists(Utils._csFile))
            {
                // Encoding.Default is used so the lines decode with the process's default
                // encoding.
                string[] source = File.ReadAllLines(Utils._csFile, Encoding.Default);
                this.cbCoords.Items.AddRange(source);
                // Selects the WGS 84 entry. When no line matches, FindLLIndex returns -1 and the
                // combo ends up with no selection.
                this.cbCoords.SelectedIndex = this.FindLLIndex(source.ToList<string>());

            }
        }

        /// <summary>
        /// Lines are expected to start with an EPSG code followed by ';'. The first line starting
        /// with "4326;" wins, and -1 is returned when none matches.
        /// </summary>
        private int FindLLIndex(List<string> csList)
        {
            // StartsWith uses the full "4326;" prefix so that codes such as 43260 do not match.
            return csList.FindIndex((string x) => x.StartsWith("4326;"));
        }
    }
}
