/*
 * Picks a help-video address for whichever button or tool strip is under the pointer, keeps it in
 * buttonURL while the pointer stays there, and opens help pages in the browser. It also grows and
 * shrinks the commands panel as the pointer enters and leaves, writes GPS coordinate text for the
 * command line, and hides header controls once the form gets too narrow for them. addDrawing
 * creates each new drawing tab. It takes a VdProControl out of a fresh ProControlForm, records it
 * as a DrawingControlItem and makes it the active control. It then points the shared doc field at
 * that control's document before the layers, coordinate system and AGENGINE state are rebuilt,
 * because those later steps read doc.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Text;
using System.IO.Compression;
using System.Linq;
using System.Reflection.Emit;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Windows.Forms;
using AGE;
using AGInterfaces;
using AGK_Translation_Loader;
using Teltano.FieldData;
using vdCommandLine;
using VdProControl;
using VectorDraw;
using VectorDraw.Actions;
using VectorDraw.Geometry;
using VectorDraw.Geometry.GPS;
using VectorDraw.Professional.ActionUtilities;
using VectorDraw.Professional.Actions;
using VectorDraw.Professional.Constants;
using VectorDraw.Professional.Control;
using VectorDraw.Professional.vdCollections;
using VectorDraw.Professional.vdFigures;
using VectorDraw.Professional.vdObjects;
using VectorDraw.Professional.vdPrimaries;
using VectorDraw.Render;
using APObject = AGInterfaces.Models.CLASSIFICATION_DATA.APObject;

namespace IxlaBex
{
    public partial class Form1 : Form
    {
        #region Control Events

        #region Help Buttons

        /// <summary>
        /// Sets buttonURL from a control name. The name is matched through ToUpper, so
        /// "configButton" and "CONFIGBUTTON" reach the same case. Most cases join a fixed help
        /// prefix, a short code and I18n.language into an .mp4 address; with language "en" the
        /// config case ends in "GOABO_en.mp4". The registry and unlock cases set an empty string. A
        /// name that matches no case leaves buttonURL holding whatever it held before. A null name
        /// throws at ToUpper, and nothing here catches it.
        /// </summary>
        private void buttonHelpLink(string buttonName)
        {
            // For the GO-prefixed cases the upper-cased control name is itself the code used in
            // the file name, so a control named GOBUF maps to a GOBUF video.
            switch (buttonName.ToUpper())
            {
                case "REGISTRYBUTTON":
                    buttonURL = "";
                    break;
                case "UNLOCKBUTTON":
                    buttonURL = "";
                    break;
                case "CONFIGBUTTON":
                {
                    buttonURL = "https://vendor.example/gofarm/help/GOABO_" + I18n.language + ".mp4";
                    break;
                }
                case "CHECKCOVEREDBUTTON":
                {
                    buttonURL = "https://vendor.example/gofarm/help/GOCHK_" + I18n.language + ".mp4";
                    break;
                }
                case "COORDINATESBUTTON":
                {
                    buttonURL = "https://vendor.example/gofarm/help/GOCOO_" + I18n.language + ".mp4";
                    break;
                }
                case "IMPORTBUTTON":
                {
                    buttonURL = "https://vendor.example/gofarm/help/GOIMP_" + I18n.language + ".mp4";
                    break;
                }
                case "SURFACEBUTTON":
                {
                    buttonURL = "https://vendor.example/gofarm/help/GOCRV_" + I18n.language + ".mp4";
                    break;
                }
                case "BOUNDARYBUTTON":
                {
                    buttonURL = "https://vendor.example/gofarm/help/GOBND_" + I18n.language + ".mp4";
                    break;
                }
                case "ISOLATEBUTTON":
                {
                    buttonURL = "https://vendor.example/gofarm/help/GOISO_" + I18n.language + ".mp4";
                    break;
                }
                case "SMOOTHBUTTON":
                {
                    buttonURL = "https://vendor.example/gofarm/help/GOSMO_" + I18n.language + ".mp4";
                    break;
                }
                case "HMEBUTTON":
                {
                    buttonURL = "https://vendor.example/gofarm/help/GOHME_" + I18n.language + ".mp4";
                    break;
                }
                case "GOTRIMSTRIPBUTTON":
                {
                    buttonURL = "https://vendor.example/gofarm/help/GOTRM_" + I18n.language + ".mp4";
                    break;
                }
                case "BREAKLINESBUTTON":
                {
                    buttonURL = "https://vendor.example/gofarm/help/GOSEG_" + I18n.language + ".mp4";
                    break;
                }
                case "TOOLSTRIP1":
                {
                    // The tool strip case uses a file name containing "%20", the URL encoding of a
                    // space, so the address stays valid when passed on as a single string.
                    buttonURL = "https://vendor.example/gofarm/help/TROCA%20DE%20LAYER_" + I18n.language + ".mp4";
                    break;
                }
                case "ROADSBUTTON":
                {
                    buttonURL = "https://vendor.example/gofarm/help/GOROA_" + I18n.language + ".mp4";
                    break;
                }
                case "FURROWSBUTTON":
                {
                    buttonURL = "https://vendor.example/gofarm/help/GOFUR_" + I18n.language + ".mp4";
                    break;
                }
                case "DELETECOVEREDBUTTON":
                {
                    buttonURL = "https://vendor.example/gofarm/help/GODEL_" + I18n.language + ".mp4";
                    break;
                }
                case "CONNECTBUTTON":
                {
                    buttonURL = "https://vendor.example/gofarm/help/GOCON_" + I18n.language + ".mp4";
                    break;
                }
                case "STATISTICSBUTTON":
                {
                    buttonURL = "https://vendor.example/gofarm/help/GOSTS_" + I18n.language + ".mp4";
                    break;
                }
                case "PUBLISHBUTTON":
                {
                    buttonURL = "https://vendor.example/gofarm/help/GOPUB_" + I18n.language + ".mp4";
                    break;
                }
                case "CLASSIFYBUTTON":
                {
                    buttonURL = "https://vendor.example/gofarm/help/GOCLA_" + I18n.language + ".mp4";
                    break;
                }
                case "EXPORTBUTTON":
                {
                    buttonURL = "https://vendor.example/gofarm/help/GOEXP_" + I18n.language + ".mp4";
                    break;
                }


                case "GONUM":
                {
                    buttonURL = "https://vendor.example/gofarm/help/GONUM_" + I18n.language + ".mp4";
                    break;
                }
                case "GOPTO":
                {
                    buttonURL = "https://vendor.example/gofarm/help/GOPTO_" + I18n.language + ".mp4";
                    break;
                }
                case "GOSUM":
                {
                    buttonURL = "https://vendor.example/gofarm/help/GOSUM_" + I18n.language + ".mp4";
                    break;
                }
                case "GOCEN":
                {
                    buttonURL = "https://vendor.example/gofarm/help/GOCEN_" + I18n.language + ".mp4";
                    break;
                }
                case "GOAMO":
                {
                    buttonURL = "https://vendor.example/gofarm/help/GOAMO_" + I18n.language + ".mp4";
                    break;
                }
                case "GOSMA":
                {
                    buttonURL = "https://vendor.example/gofarm/help/GOSMA_" + I18n.language + ".mp4";
                    break;
                }
                case "GODIV":
                {
                    buttonURL = "https://vendor.example/gofarm/help/GODIV_" + I18n.language + ".mp4";
                    break;
                }
                case "GOEXT":
                {
                    buttonURL = "https://vendor.example/gofarm/help/GOEXT_" + I18n.language + ".mp4";
                    break;
                }
                case "GOGRI":
                {
                    buttonURL = "https://vendor.example/gofarm/help/GOGRI_" + I18n.language + ".mp4";
                    break;
                }
                case "GOGRD":
                {
                    buttonURL = "https://vendor.example/gofarm/help/GOGRD_" + I18n.language + ".mp4";
                    break;
                }
                case "GOBUF":
                {
                    buttonURL = "https://vendor.example/gofarm/help/GOBUF_" + I18n.language + ".mp4";
                    break;
                }
                case "GOLLB":
                {
                    buttonURL = "https://vendor.example/gofarm/help/GOLLB_" + I18n.language + ".mp4";
                    break;
                }
                case "GOAEC":
                {
                    buttonURL = "https://vendor.example/gofarm/help/GOAEC_" + I18n.language + ".mp4";
                    break;
                }
                case "GOSPL":
                {
                    buttonURL = "https://vendor.example/gofarm/help/GOSPL_" + I18n.language + ".mp4";
                    break;
                }
                case "GOTUR":
                {
                    buttonURL = "https://vendor.example/gofarm/help/GOTUR_" + I18n.language + ".mp4";
                    break;
                }
                case "GOOBS":
                {
                    buttonURL = "https://vendor.example/gofarm/help/GOOBS_" + I18n.language + ".mp4";
                    break;
                }
                case "GOLIN":
                {
                    buttonURL = "https://vendor.example/gofarm/help/GOLIN_" + I18n.language + ".mp4";
                    break;
                }
                case "GOVER":
                {
                    buttonURL = "https://vendor.example/gofarm/help/GOVER_" + I18n.language + ".mp4";
                    break;
                }
                case "GOREF":
                {
                    buttonURL = "https://vendor.example/gofarm/help/GOREF_" + I18n.language + ".mp4";
                    break;
                }
                case "GOPIS":
                {
                    buttonURL = "https://vendor.example/gofarm/help/GOPIS_" + I18n.language + ".mp4";
                    break;
                }
                case "GOMIN":
                {
                    buttonURL = "https://vendor.example/gofarm/help/GOMIN_" + I18n.language + ".mp4";
                    break;
                }
                case "GOADE":
                {
                    buttonURL = "https://vendor.example/gofarm/help/GOADE_" + I18n.language + ".mp4";
                    break;
                }
                case "GOMID":
                {
                    buttonURL = "https://vendor.example/gofarm/help/GOMID_" + I18n.language + ".mp4";
                    break;
                }
                case "GOSOB":
                {
                    buttonURL = "https://vendor.example/gofarm/help/GOSOB_" + I18n.language + ".mp4";
                    break;
                }
                case "GOLEN":
                {
                    buttonURL = "https://vendor.example/gofarm/help/GOLEN_" + I18n.language + ".mp4";
                    break;
                }
                case "GOPLL":
                {
                    buttonURL = "https://vendor.example/gofarm/help/GOPLL_" + I18n.language + ".mp4";
                    break;
                }


                case "GOLOG":
                {
                    buttonURL = "https://vendor.example/gofarm/help/GOLOG_" + I18n.language + ".mp4";
                    break;
                }
                // The login button and the GOLOG control both resolve to the same GOLOG video.
                case "LOGINBUTTON":
                {
                    buttonURL = "https://vendor.example/gofarm/help/GOLOG_" + I18n.language + ".mp4";
                    break;
                }
                case "GOSMP":
                {
                    buttonURL = "https://vendor.example/gofarm/help/GOSMP_" + I18n.language + ".mp4";
                    break;
                }
                case "GOBRX":
                {
                    buttonURL = "https://vendor.example/gofarm/help/GOBRX_" + I18n.language + ".mp4";
                    break;
                }
                case "GOXAT":
                {
                    buttonURL = "https://vendor.example/gofarm/help/GOXAT_" + I18n.language + ".mp4";
                    break;
                }
                case "GORAT":
                {
                    buttonURL = "https://vendor.example/gofarm/help/GORAT_" + I18n.language + ".mp4";
                    break;
                }
                case "GOTRT":
                {
                    buttonURL = "https://vendor.example/gofarm/help/GOTRT_" + I18n.language + ".mp4";
                    break;
                }
                case "GOANI":
                {
                    buttonURL = "https://vendor.example/gofarm/help/GOANI_" + I18n.language + ".mp4";
                    break;
                }
                case "GOCVP":
                {
                    buttonURL = "https://vendor.example/gofarm/help/GOCVP_" + I18n.language + ".mp4";
                    break;
                }
                case "GOIMG":
                {
                    buttonURL = "https://vendor.example/gofarm/help/GOIMG_" + I18n.language + ".mp4";
                    break;
                }
                case "GOCVL":
                {
                    buttonURL = "https://vendor.example/gofarm/help/GOCVL_" + I18n.language + ".mp4";
                    break;
                }
                case "GOALI":
                {
                    buttonURL = "https://vendor.example/gofarm/help/GOALI_" + I18n.language + ".mp4";
                    break;
                }
                case "GOPIV":
                {
                    buttonURL = "https://vendor.example/gofarm/help/GOPIV_" + I18n.language + ".mp4";
                    break;
                }
                case "GOGAP":
                {
                    buttonURL = "https://vendor.example/gofarm/help/GOGAP_" + I18n.language + ".mp4";
                    break;
                }
                case "GODUP":
                {
                    buttonURL = "https://vendor.example/gofarm/help/GODUP_" + I18n.language + ".mp4";
                    break;
                }
                case "GOTRA":
                {
                    buttonURL = "https://vendor.example/gofarm/help/GOTRA_" + I18n.language + ".mp4";
                    break;
                }
                case "GOAGX":
                {
                    buttonURL = "https://vendor.example/gofarm/help/GOAGX_" + I18n.language + ".mp4";
                    break;
                }
                case "GOFDV":
                {
                    buttonURL = "https://vendor.example/gofarm/help/GOFDV_" + I18n.language + ".mp4";
                    break;
                }


                case "GOBEZ":
                {
                    buttonURL = "https://vendor.example/gofarm/help/GOBEZ_" + I18n.language + ".mp4";
                    break;
                }
                case "GOP2D":
                {
                    buttonURL = "https://vendor.example/gofarm/help/GOP2D_" + I18n.language + ".mp4";
                    break;
                }
                case "GOMEM":
                {
                    buttonURL = "https://vendor.example/gofarm/help/GOMEM_" + I18n.language + ".mp4";
                    break;
                }
                case "GOCOB":
                {
                    buttonURL = "https://vendor.example/gofarm/help/GOCOB_" + I18n.language + ".mp4";
                    break;
                }
                case "GOCAR":
                {
                    buttonURL = "https://vendor.example/gofarm/help/GOCAR_" + I18n.language + ".mp4";
                    break;
                }
                case "GOMVV":
                {
                    buttonURL = "https://vendor.example/gofarm/help/GOMVV_" + I18n.language + ".mp4";
                    break;
                }
                case "GOBGI":
                {
                    buttonURL = "https://vendor.example/gofarm/help/GOBGI_" + I18n.language + ".mp4";
                    break;
                }
                case "GOTRK":
                {
                    buttonURL = "https://vendor.example/gofarm/help/GOTRK_" + I18n.language + ".mp4";
                    break;
                }


                case "GOQRC":
                {
                    buttonURL = "https://vendor.example/gofarm/help/GOQRC_" + I18n.language + ".mp4";
                    break;
                }
                case "GOQUI":
                {
                    buttonURL = "https://vendor.example/gofarm/help/GOQUI_" + I18n.language + ".mp4";
                    break;
                }
                case "GOLGP":
                {
                    buttonURL = "https://vendor.example/gofarm/help/GOLGP_" + I18n.language + ".mp4";
                    break;
                }
                case "GOCVX":
                {
                    buttonURL = "https://vendor.example/gofarm/help/GOCVX_" + I18n.language + ".mp4";
                    break;
                }
                case "GOJOI":
                {
                    buttonURL = "https://vendor.example/gofarm/help/GOJOI_" + I18n.language + ".mp4";
                    break;
                }


                case "GOCPA":
                {
                    buttonURL = "https://vendor.example/gofarm/help/GOCPA_" + I18n.language + ".mp4";
                    break;
                }
                case "GOSEP":
                {
                    buttonURL = "https://vendor.example/gofarm/help/GOSEP_" + I18n.language + ".mp4";
                    break;
                }
                case "GOCVT":
                {
                    buttonURL = "https://vendor.example/gofarm/help/GOCVT_" + I18n.language + ".mp4";
                    break;
                }
                case "GODVC":
                {
                    buttonURL = "https://vendor.example/gofarm/help/GODVC_" + I18n.language + ".mp4";
                    break;
                }
                case "GOCRO":
                {
                    buttonURL = "https://vendor.example/gofarm/help/GOCRO" + I18n.language + ".mp4";
                    break;
                }

                case "GOSID":
                {
                    buttonURL = "https://vendor.example/gofarm/help/GOSID" + I18n.language + ".mp4";
                    break;
                }
                case "GOMAT":
                {
                    buttonURL = "https://vendor.example/gofarm/help/GOMAT" + I18n.language + ".mp4";
                    break;
                }
            }
        }


        /// <summary>
        /// Handles hover for both buttons and tool strips. The test compares the exact runtime type
        /// name, so only plain Button and ToolStrip instances match. A subclass of either reports
        /// its own type name, fails both tests and leaves buttonURL unchanged. The 'as' casts and
        /// null checks that follow can only succeed once the name test has passed.
        /// </summary>
        private void buttons_MouseHover(object sender, EventArgs e)
        {
            if (sender.GetType().ToString() == "System.Windows.Forms.Button")
            {
                Button button = sender as Button;
                if (button != null)
                {
                    buttonHelpLink(button.Name);
                }
            }
            else if (sender.GetType().ToString() == "System.Windows.Forms.ToolStrip")
            {
                ToolStrip strip = sender as ToolStrip;
                if (strip != null)
                {
                    buttonHelpLink(strip.Name);
                }
            }
        }

        /// <summary>
        /// Clears the hover link only while doc.CommandAction.OpenLoops is zero. Whenever OpenLoops
        /// is nonzero, leaving a control keeps the address chosen by the last hover, so it is still
        /// in buttonURL afterwards. The same type-name test as in the hover handler decides which
        /// senders are handled.
        /// </summary>
        private void buttons_MouseLeave(object sender, EventArgs e)
        {
            if (doc.CommandAction.OpenLoops == 0)
            {
                if (sender.GetType().ToString() == "System.Windows.Forms.Button")
                {
                    Button button = sender as Button;
                    if (button != null)
                    {
                        buttonURL = "";
                    }
                }
                else if (sender.GetType().ToString() == "System.Windows.Forms.ToolStrip")
                {
                    ToolStrip strip = sender as ToolStrip;
                    if (strip != null)
                    {
                        buttonURL = "";
                    }
                }
            }
        }
        /// <summary>
        /// Passes the general help address to Process.Start, which hands it to the shell so the
        /// default browser opens it.
        /// </summary>
        private void helpButton_Click_1(object sender, EventArgs e)
        {
            System.Diagnostics.Process.Start("https://vendor.example/gofarm-help");
        }

        /// <summary>
        /// Opens the update list page the same way the help button opens its page, through
        /// Process.Start.
        /// </summary>
        private void lastUpdates_Click(object sender, EventArgs e)
        {
            System.Diagnostics.Process.Start("https://vendor.example/gofarm/downloads/GoFarm_update_list.html");
        }

        /// <summary>
        /// Turns the close button red while the pointer is over it; the leave handler below puts
        /// back globalBackColor.
        /// </summary>
        private void btClose_MouseHover(object sender, EventArgs e)
        {
            btClose.BackColor = Color.Red;
        }

        private void btClose_MouseLeave(object sender, EventArgs e)
        {
            btClose.BackColor = globalBackColor;
        }

        /// <summary>
        /// Opens the button's own ContextMenuStrip just right of the button, a third of the way
        /// down. For a 40×30 button the menu point is (40, 10) in button coordinates. A button with
        /// no ContextMenuStrip assigned throws at the Show call.
        /// </summary>
        private void showContextMenuStrip_Click(object sender, EventArgs e)
        {
            Button button = sender as Button;
            if (button != null)
                button.ContextMenuStrip.Show(button, new System.Drawing.Point(button.Width, button.Height / 3));
        }

        private void contextMenuStrip1_MouseHover(object sender, EventArgs e)
        {
        }

        private void contextMenuStrip1_MouseLeave(object sender, EventArgs e)
        {

        }

        private void contextMenuStrip1_Opened(object sender, EventArgs e)
        {
        }

        private void contextMenuStrip1_MouseEnter(object sender, EventArgs e)
        {
        }

        private void contextMenuStrip1_Closing(object sender, ToolStripDropDownClosingEventArgs e)
        {
        }

        /// <summary>
        /// Expands only when commandsPanelExpanded is false, so entering again does not recompute
        /// the height of a panel held open by that flag.
        /// </summary>
        private void commandsPanelControl_MouseEnter(object sender, EventArgs e)
        {
            if (!commandsPanelExpanded)
                expandCommandsPanel();
        }

        /// <summary>
        /// The gap is the vertical space between the bottom of configButton and the top of GOAGX.
        /// The panel height is then the bottom of GOPIV plus that same gap, so the last button gets
        /// the same spacing below it. Example: configButton at Y 10 with height 30 and GOAGX at Y
        /// 48 give a gap of 8; GOPIV at Y 400 with height 30 then gives a height of 438.
        /// </summary>
        private void expandCommandsPanel()
        {
            int gap = (GOAGX.Location.Y - configButton.Location.Y - configButton.Size.Height);
            commandsPanel.Height = GOPIV.Location.Y + GOPIV.Size.Height + gap;
            // Only raises commandsPanel in z-order when drawingsPanel exists, so the expanded
            // panel draws over the drawing area instead of being clipped behind it.
            if (drawingsPanel != null)    
                commandsPanel.BringToFront();
        }

        /// <summary>
        /// Collapses the panel so its bottom edge sits one pixel above GOAGX, cutting off GOAGX and
        /// every control below it. The height is written only when it differs, which avoids a
        /// relayout on each call. The signature is that of a coordinate-text callback, but
        /// NewString is never assigned here.
        /// </summary>
        private void commandsPanelControl_MouseLeave(short stype, double x, double y, double z, ref string NewString)
        {            
            if (commandsPanel.Height != (GOAGX.Location.Y - 1))
                commandsPanel.Height = GOAGX.Location.Y - 1;
        }

        /// <summary>
        /// Acts both as the collapse trigger and as the formatter for the coordinate text shown for
        /// the mouse. It collapses the panel only when commandsPanelExpanded is false. It rewrites
        /// NewString only when the document has a GPS map; otherwise the string comes back as it
        /// was passed in.
        /// </summary>
        private void commandsPanelControlCoord_MouseLeave(short stype, double x, double y, double z, ref string NewString)
        {
            if (!commandsPanelExpanded && commandsPanel.Height != (GOAGX.Location.Y - 1))
                commandsPanel.Height = GOAGX.Location.Y - 1;
            if (doc.FileProperties.Gps_Map != null)
            {
                // The active action supplies the snapped and ortho-corrected mouse location, so
                // the GPS text follows the point the action will actually use rather than the raw
                // cursor.
                BaseAction action = doc.ActionLayout.OverAllActiveAction;

                GPS_POSITION gPos = doc.FileProperties.Gps_Map.GPS_AtPoint(action.OsnapOrthoMouseLocation);
                // Polar output needs all four conditions: polar display switched on in the frame,
                // the action waiting for a point, the COORDINATES_WIZARD bit set in ValueTypeProp,
                // and a ReferencePoint present. If any one fails, the plain GPS position is shown
                // instead.
                if (activeVdControl.FrameControl.DisplayPolarCoord &&
                    action.WaitingPoint && (action.ValueTypeProp & ValueTypeEnum.COORDINATES_WIZARD) == ValueTypeEnum.COORDINATES_WIZARD &&
                    action.ReferencePoint != null)
                {
                    // Polar values are measured from ExtensionReferencePoint, even though the
                    // condition above only checks ReferencePoint for null.
                    GPS_POSITION gPos1 = doc.FileProperties.Gps_Map.GPS_AtPoint(action.ExtensionReferencePoint);
                    gPoint gp = doc.FileProperties.Gps_Map.GetPolar(gPos1, gPos);

                    // Writes the two polar components as "x<y" with eight decimals each. A polar
                    // point of (12.5, 45) becomes "12.50000000<45.00000000". ToString uses the
                    // current culture, so the decimal separator can be a comma.
                    NewString = gp.x.ToString("0.00000000") + "<" + gp.y.ToString("0.00000000");
                }
                else
                {
                    // Outside the polar case the text is whatever GPS_POSITION.ToString returns
                    // for the snapped point.
                    NewString = gPos.ToString();
                }
            }
        }
        /// <summary>
        /// Each check hides a header control once the current layout would put it on top of its
        /// left neighbour, and shows it again once it fits. The logo and login checks compare
        /// control positions, so they depend on anchoring having already moved the controls for the
        /// new width. The coordinates label is compared against the form width itself.
        /// </summary>
        private void Form1_Resize(object sender, EventArgs e)
        {
            int widthForm = this.Width;

            // The logo is hidden as soon as its left edge falls to the left of the right edge of
            // layoutToolStrip.
            if (logoBox.Location.X < layoutToolStrip.Location.X + layoutToolStrip.Size.Width)
                logoBox.Visible = false;
            else
                logoBox.Visible = true;

            // The login button needs a 10-pixel margin after GOBGR. It is disabled as well as
            // hidden, so it cannot be reached by keyboard while out of view.
            if (LoginButton.Location.X < GOBGR.Location.X + GOBGR.Size.Width + 10)
            {
                LoginButton.Visible = false;
                LoginButton.Enabled = false;
            }              
            else
            {
                LoginButton.Visible = true;
                LoginButton.Enabled = true;
            }
                

            // Adds the value of WM_NCHITTEST plus 10 to the label's right edge as the width the
            // form must exceed. Below that width the label is hidden and disabled.
            if (widthForm < (definedCoordinates.Location.X + definedCoordinates.Size.Width + WM_NCHITTEST + 10))
            {
                definedCoordinates.Visible = false;
                definedCoordinates.Enabled = false;
            }
            else
            {
                definedCoordinates.Visible = true;
                // Showing the label again re-enables it only when commandsPanel is enabled, so a
                // resize cannot turn the label on while commands are switched off.
                if (commandsPanel.Enabled)
                    definedCoordinates.Enabled = true;
            }
            
        }

        #endregion

        /// <summary>
        /// The bool returned by addDrawing is ignored, so CommandsPanelExpandedCheck runs even when
        /// no drawing was added.
        /// </summary>
        private void newDrawing_Click(object sender, EventArgs e)
        {
            addDrawing();
            CommandsPanelExpandedCheck();
        }
        #endregion

        #region New Drawig

        /// <summary>
        /// Returns true once a new drawing tab is created and made active. It returns false when
        /// the tab strip has no room left, or when any step throws; in the second case the full
        /// exception text is shown in an error box.
        /// </summary>
        private bool addDrawing()
        {
            try
            {
                // Checks that one more tab still fits beside the new-drawing tab. With panelsWidth
                // 150, three open tabs and a 40-pixel newDrawingTab, the needed width is 4×150+40
                // = 640, so a 600-pixel drawingsPanel refuses with an information message.
                if (drawingsPanel.Width < ((drawingControlItems.Count + 1) * panelsWidth + newDrawingTab.Size.Width))
                {
                    System.Windows.Forms.MessageBox.Show(I18n.TXT("@GOFARM_string76"),
                        I18n.TXT("@GOFARM_string70"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return false;
                }

                Form newform = new ProControlForm();

                newform.ControlBox = true;
                newform.MinimizeBox = true;
                newform.MaximizeBox = true;

                // Only the form's first control is used. Adding it to ControlsPanel further down
                // moves it out of the ProControlForm, because a WinForms control has a single
                // parent.
                VdProControl.VdProControl proControl = newform.Controls[0] as VdProControl.VdProControl;

                proControl.Dock = DockStyle.None;
                // Places the control just below the tab strip and fills the rest of
                // ControlsPanel's height, 6 pixels narrower than the panel. The four-side anchor
                // then keeps it sized with the panel.
                proControl.Location = new System.Drawing.Point(0, drawingsPanel.Height);
                proControl.Size = new System.Drawing.Size(ControlsPanel.Width - 6, (ControlsPanel.Size.Height - drawingsPanel.Height));
                proControl.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;

                // The controls counter only grows here. It gives each new control a unique name
                // and the id passed to DrawingControlItem, so closing a drawing never leads to a
                // reused number.
                controls = controls + 1;
                proControl.Name = "VdProControl" + controls;
                ControlsPanel.Controls.Add(proControl);

                // The previous item has to be looked up before activeVdControl is replaced. After
                // the swap, getActiveDrawingControl would no longer find it, and setVdControlPanel
                // could not hide the old control.
                DrawingControlItem previousControlItem = getActiveDrawingControl(activeVdControl);
                activeVdControl = proControl;

                DrawingControlItem newcontrolItem = new DrawingControlItem(this, proControl, controls, 0, _CS);
                drawingControlItems.Add(newcontrolItem);

                // doc must point at the new control's document before the calls that follow, since
                // setVdControlConfig, updateCoordinateSystem and defineLayers work through doc.
                doc = activeVdControl.FrameControl.BaseControl.ActiveDocument;
                setVdControlConfig();
                setVdControlPanel(previousControlItem);
                // Passes the current EPSG code to SaveCSInUserTable before updateCoordinateSystem
                // reads AGE_CS back from the document properties. This order makes the new drawing
                // pick up the coordinate system that was active before it.
                SaveCSInUserTable(Convert.ToInt32(COORDINATES.AE_EPSG_CODE));
                updateCoordinateSystem();

                AGENGINE.AGE_READ_OPTIONS();
                defineLayers(false);

                // Resets the selected limits, the classification objects and the classification
                // file name, so the new drawing does not start with AGENGINE data left from the
                // previous one.
                AGENGINE.AGE_ALLOWED_LIMITS_SELECTED = new List<List<Teltano.FieldData.Point>>();
                AGENGINE._CLA_DATA.APObjects = new List<APObject>();
                AGENGINE.AGE_CLA_FILENAME = "";

                doc.CommandAction.Prompt(I18n.TXT("@GOFARM_string23"));
                activeVdControl.FrameControl.CommandLine.History.AppendText("\r\n  " + I18n.TXT("@GOFARM_string33"));

                // Undo memory is cleared and IsModified set to false after all setup steps. The
                // layer and coordinate setup therefore cannot be undone and does not mark the
                // drawing as changed.
                activeVdControl.ActiveDocument.ClearUndoMem();
                enableUndoRedo();
                doc.CommandAction.RegenAll();
                doc.IsModified = false;

                return true;
            }
            catch (Exception exc)
            {
                System.Windows.Forms.MessageBox.Show(exc.ToString(),
                    I18n.TXT("@GOFARM_string69"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
        }

        /// <summary>
        /// The main thread sleeps 100 ms, longer than the worker's 50 ms, so the printed
        /// ThreadState is usually Stopped; thread timing does not guarantee it. Join then blocks
        /// the caller until the worker ends. Called on the UI thread, this freezes the form for at
        /// least the 100 ms sleep.
        /// </summary>
        private void taskTeste()
        {
            Thread backgroundThread = new Thread(new ThreadStart(() =>
            {
                Console.WriteLine("Thread started.");
                Thread.Sleep(50);
                Console.WriteLine("Thread finished sleeping.");
            }));

            // Start the thread.
            backgroundThread.Start();

            Thread.Sleep(100);

            Console.WriteLine(string.Format("Thread State: {0}",
                backgroundThread.ThreadState));

            backgroundThread.Join();
            Console.WriteLine("Main thread exiting.");
        }

        /// <summary>
        /// Only changes to the ViewSize property call Le_stream; every other property name is
        /// ignored. Any exception it throws is shown in an error box rather than being passed back
        /// to the document.
        /// </summary>
        private void Doc_OnAfterModifyObject(object sender, String propertyname)
        {
            try
            {
                if (propertyname == "ViewSize")
                {
                    Le_stream();
                }
            }
            catch (System.Exception exc)
            {
                System.Windows.Forms.MessageBox.Show(exc.ToString(),
                    I18n.TXT("@GOFARM_string69"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        private void Doc_OnActionMouseMove(object sender, BaseAction action)
        {
            BaseAction a = action;
            Object _object = sender;
        }
        private void Doc_OnDrawScene(object sender, vdRender render, vdEntities entities, vdSectionClips sections, vdLights lights, bool FireMeterProgress, ref vdRender.DrawStatus status, ref bool cancel)
        {
            vdEntities ents = entities;
            vdSectionClips clips = sections;
        }
        private void Doc_OnScroll(object sender, ref double cx, ref double cy, ref bool cancel)
        {
        }

        /// <summary>
        /// Finds the tab item by reference equality on ProControl. FirstOrDefault returns null when
        /// no item wraps the given control, including when the list is empty.
        /// </summary>
        private DrawingControlItem getActiveDrawingControl(VdProControl.VdProControl activeControl)
        {
            DrawingControlItem result = drawingControlItems.FirstOrDefault(ctrl => ctrl.ProControl == activeControl);

            return result;
        }

        /// <summary>
        /// _CS holds text in the form "code;description", so "4326;WGS 84" gives code 4326 and
        /// description "WGS 84". When the document stores AGE_CS, _CS is replaced with what
        /// FindCSInFile returns for the first stored element. If the properties dictionary is
        /// missing, nothing changes, the label included.
        /// </summary>
        private void updateCoordinateSystem()
        {
            vdXProperties properties = doc.UserTables["Dwg"]["properties"]["NamedDictionary"] as vdXProperties;
            if (properties != null)
            {
                vdObjectArray aeCs = properties["AGE_CS"] as vdObjectArray;
                if (aeCs != null)
                {
                    _CS = FindCSInFile(Convert.ToInt32(aeCs[0]));
                }
                // These splits need _CS to contain at least one ';'. Without it, index 1 does not
                // exist, and the exception reaches the caller's catch.
                COORDINATES.AE_EPSG_CODE = _CS.Split(new char[] { ';' })[0];
                COORDINATES.AE_EPSG_DESCRIPTION = _CS.Split(new char[] { ';' })[1];

                // Writes the resolved code back through SaveCSInUserTable, then shows the
                // description part in the definedCoordinates label.
                SaveCSInUserTable(Convert.ToInt32(_CS.Split(new char[] { ';' })[0]));
                definedCoordinates.Text = _CS.Split(new char[] { ';' })[1];
            }
        }

        /// <summary>
        /// Shows the new active control and then hides the previous one, sending it to the back.
        /// The old tab's panel and button colours go back to the normal
        /// globalBackColor/globalTextColor scheme. Keyboard focus moves to the new control, and
        /// both of its scrollbars are turned off. A null previous item, as with the first drawing,
        /// skips the hiding step.
        /// </summary>
        private void setVdControlPanel(DrawingControlItem previousControlItem)
        {
            try
            {
                activeVdControl.Show();

                if (previousControlItem != null)
                {
                    previousControlItem.ProControl.SendToBack();
                    previousControlItem.ProControl.Hide();
                    previousControlItem.ControlPanel.BackColor = globalBackColor;
                    previousControlItem.ActivateButton.ForeColor = globalTextColor;
                    previousControlItem.CloseButton.ForeColor = globalTextColor;
                }

                activeVdControl.Focus();

                activeVdControl.FrameControl.ScrollableControl.SetShowHscroll(false);
                activeVdControl.FrameControl.ScrollableControl.SetShowVscroll(false);
            }
            catch (System.Exception exc)
            {
                System.Windows.Forms.MessageBox.Show(exc.ToString(),
                    I18n.TXT("@GOFARM_string69"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Restores a tab's colours after hover and clears the document tooltip. It returns quietly
        /// when the sender is not a Button inside a Panel, or when there is no active tab item.
        /// </summary>
        private void NewDrawingButton_MouseLeave(object sender, EventArgs e)
        {
            try
            {
                Button button = sender as Button;
                if (button == null)
                    return;

                Panel panel = button.Parent as Panel;
                if (panel == null)
                    return;

                doc.ToolTipText = "";

                DrawingControlItem ctrlItem = getActiveDrawingControl(activeVdControl);

                if (ctrlItem == null)
                    return;

                // The active tab keeps the reversed scheme: globalTextColor as background and
                // globalBackColor for both button texts. This marks it apart from tabs reset by
                // setVdControlPanel.
                if (button == ctrlItem.ActivateButton)
                {
                    ctrlItem.ControlPanel.BackColor = globalTextColor;
                    ctrlItem.ActivateButton.ForeColor = globalBackColor;
                    ctrlItem.CloseButton.ForeColor = globalBackColor;
                    return;
                }

                // Any tab that is not active gets the fixed dark background RGB(59, 68, 83) when
                // the pointer leaves its button.
                panel.BackColor = Color.FromArgb(59, 68, 83);
            }
            catch (System.Exception exc)
            {
                // Exceptions while restoring colours are shown in an error box and not passed on,
                // so a failed repaint does not break pointer handling.
                System.Windows.Forms.MessageBox.Show(exc.ToString(),
                    I18n.TXT("@GOFARM_string69"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        #endregion
    }
}
