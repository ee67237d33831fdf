/*
 * Sets up the main drawing window of a mapping and CAD program. It ties the drawing engine,
 * translations and a login/license check to custom window-frame behavior. The constructor prepares
 * the engine and the culture, hooks a global mouse-move filter and checks the login. Form1_Load
 * then takes the designer's drawing document and opens the first drawing plus any file named on
 * the command line. While no user is logged in, most controls stay disabled and every mouse move
 * anywhere in the application calls loginCheck until a login succeeds. WndProc replaces Windows
 * hit-testing, so the window can be resized and moved by its edges and top band.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Forms;
using AGAreaManager;
using AGE;
using AGInterfaces;
using AGK_Translation_Loader;
using Teltano;
using Teltano.FieldData;
using Teltano.Licensing;
using Teltano.Shapefile;
using VectorDraw.Actions;
using VectorDraw.Generics;
using VectorDraw.Geometry;
using VectorDraw.Professional.ActionUtilities;
using VectorDraw.Professional.vdCollections;
using VectorDraw.Professional.vdFigures;
using VectorDraw.Professional.vdObjects;
using VectorDraw.Professional.vdPrimaries;
using VectorDraw.Render;
using Point = System.Drawing.Point;
using LicenseProvider = Teltano.Licensing.LicenseProvider;

namespace IxlaBex
{
    public partial class Form1 : Form
    {
        private const int WM_NCCALCSIZE = 0x0083;
        /// <summary>
        /// Only this message gets custom handling in WndProc; every other message goes to the base
        /// form.
        /// </summary>
        private const int WM_NCHITTEST = 0x84;

        /// <summary>
        /// Height in pixels of the strip along the top edge that acts as a top resize handle; the
        /// band from here down to resizeoffset drags the window instead.
        /// </summary>
        private const int ResizeTopHeight = 2;

        /// <summary>
        /// Registered with Application.AddMessageFilter in the constructor, so it sees mouse
        /// messages for every window of the application and raises TheMouseMoved, which drives
        /// loginCheck.
        /// </summary>
        GlobalMouseHandler gmh = new GlobalMouseHandler();

        private const int WS_MINIMIZEBOX = 0x00020000;
        private const int CS_DBLCLKS = 0x8;

        /// <summary>
        /// Static, so these layer references are shared by every Form1 instance rather than held
        /// per window.
        /// </summary>
        public static vdLayer layGuidelines, layCroplines, layCoberturas, layConnected, layFields, layTerraces, layContours, layTemp, layPoints, layAuthorized, layFieldLines, layPolygons;

        internal string CSFILE = @"C:\Teltano\AGENGINE\CONFIG\COORDINATE_SYSTEMS.txt";
        /// <summary>
        /// Coordinate system held as an identifier and a display name separated by a semicolon.
        /// </summary>
        internal string _CS = "31982;SIRGAS 2000 / UTM zone 22S";
        internal string _NRO = "";
        internal string buttonURL = "";

        /// <summary>
        /// Windows reads CreateParams only when the window handle is created, so these style bits
        /// affect the window only at creation. The minimize-box window style and the double-click
        /// class style are OR-ed onto whatever the base form already requests, leaving the other
        /// bits unchanged.
        /// </summary>
        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams cp = base.CreateParams;

                cp.Style |= WS_MINIMIZEBOX;
                cp.ClassStyle |= CS_DBLCLKS;
                return cp;
            }
        }
        /// <summary>
        /// Drawing document taken in Form1_Load from the designer's drawing control; it is null
        /// during the constructor, which is why the login code checks it before touching undo/redo.
        /// </summary>
        private vdDocument doc = null;

        OsnapMode OsnapDefault = (OsnapMode)2399;
        OsnapMode previousOsnap = (OsnapMode)8192;

        private bool updatePropGrid = true;
        private bool isPropGridOpen = false;

        private ToolTip toolTip = new ToolTip();

        private Color globalBackColor = System.Drawing.Color.FromArgb(59, 68, 83);
        private Color globalTextColor = System.Drawing.Color.FromArgb(250, 250, 250);

        private bool agroButton = false;
        private int numberOfSelectedObjects = 0;
        private vdSelection selectedObjects = new vdSelection();
        private bool forceSpaceAsEnter;
        private bool selectionInAction;
        private bool isMouseWheelPressed;
        private bool closeCommandCalled;
        private bool dragging;
        private Point dragCursorPoint;
        private Point dragFormPoint;
        private gPoint originCopyClipPoint = null;

        private gPoint userpointOne;
        private gPoint userpointTwo;

        private vdText fieldName;
        private vdPoint distPoint;

        /// <summary>
        /// Built with the shared secret and the unit string "ha" at field initialization, so it
        /// exists before the constructor body runs.
        /// </summary>
        AGAreaManager.AREAS tela_reg = new AGAreaManager.AREAS(secret, @"ha");

        private bool AreasJaCarregadas = false;

        Reader_UI tela_shpReader = new Reader_UI();
        Writer_UI tela_shpWriter = new Writer_UI();
        private gPoint distGpoint = new gPoint();

        private double mouseXPosition = 0;
        private double mouseYPosition = 0;
        private double distLabel = 0;
        private int labelId = 0;

        public List<String> LAYERSISO = new List<String>();
        private string tooltipString = "";
        private bool stopAnimation = false;
        private bool backgroundImages = false;
        private bool commandsPanelExpanded = false;

        public int controls = 0;
        public int drawingsCount = 0;

        public VdProControl.VdProControl activeVdControl = null;

        int panelsWidth = 120;
        int panelsHeight = 30;

        int drawingButtonWidth = 90;
        int closeDrawingWidth = 30;

        List<DrawingControlItem> drawingControlItems = new List<DrawingControlItem>();

        private vdImageDef mapImage = null;
        private vdLayer mapLayer = null;

        gPoint viewCenter = new gPoint();

        private IContainer components = null;
        private Panel buttonsPanel;
        private Button btMinimize;
        private Button btMaximize;
        private Button btClose;
        private Button miniNew;
        private Button miniProperties;
        private Button miniClearHistory;
        private Button miniPrint;
        private Button miniUndo;
        private Button miniRedo;
        private Button miniSaveAs;
        private Button miniSave;
        private Button miniOpen;
        private ToolTip miniButtonsTT;
        private ImageList imageList;
        private ImageList imageList2;
        public Button definedCoordinates;
        private Button LoginButton;
        private ImageList imageListMini;
        private Button miniHelpButton;
        private Button lastUpdates;
        private ContextMenuStrip contextMenuStrip1;
        private ToolStripMenuItem toolStripMenuItem1;
        private ToolStripMenuItem toolStripMenuItem2;
        private ContextMenuStrip typesContextMenuStrip;
        private ToolStripMenuItem typesStripMenuItem;
        private ToolStripMenuItem typesStripMenuItem2;
        private Button configButton;
        private ToolStrip miniToolStrip;
        private Button checkCoveredButton;
        private Button classifyButton;
        private Button exportButton;
        private Button GOAMO;
        private Button GOIMG;
        private Button GONUM;
        private Button breakLinesButton;
        private Button boundaryButton;
        private Button GoTrimStripButton;
        private Button hmeButton;
        private Button deleteCoveredButton;
        private Button publishButton;
        private Button statisticsButton;
        private Button roadsButton;
        private Button connectButton;
        private Button furrowsButton;
        private Button smoothButton;
        private Button isolateButton;
        private Button surfaceButton;
        private Button importButton;
        private ToolStripMenuItem toolStripMenuItem29;
        private Button osnapDialogButton;
        private Button selectSimilarButton;
        private Button breakButton;
        private Button extendButton;
        private Button trimButton;
        private Button offsetButton;
        private Button eraseButton;
        private Button copyButton;
        private Button moveButton;
        private Button imageButton;
        private Button hatchButton;
        private Button arcButton;
        private Button polylineButton;
        private Button lineButton;
        private Button circleButton;
        private Button zoomButton;
        private Button panButton;
        private ToolStrip typeToolStrip;
        private ToolStripDropDownButton toolStripDropDownButton1;
        private ToolStripMenuItem LayerToFields;
        private ToolStripMenuItem LayerToGuidelines;
        private ToolStripMenuItem LayerToCroplines;
        private ToolStripMenuItem LayerToOptimized;
        private ToolStripMenuItem LayerToTerraces;
        private ToolStripMenuItem LayerToContours;
        private ToolStripMenuItem LayerToFieldPoints;
        private ToolStripMenuItem LayerToFieldLines;
        private ToolStripMenuItem LayerToFieldPolygons;
        private ToolStrip blockToolStrip;
        private ToolStripDropDownButton blockDropDownButton;
        private ToolStripMenuItem insertBlockStripButton;
        private ToolStripMenuItem writeBlockStripButton;
        private ToolStripMenuItem makeBlockStripButton;
        private ToolStripMenuItem addAttributeStripButton;
        private ToolStripMenuItem editAttributeStripButton;
        private ToolStripMenuItem explodeStripButton;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripSeparator toolStripSeparator2;
        private Panel panel1;
        private Panel panel17;
        private Panel panel15;
        private Panel panel16;
        private Panel panel14;
        private Panel panel19;
        private Panel panel18;
        private Panel panel23;
        private Panel panel22;
        private Panel panel21;
        private Panel panel20;
        private ToolStrip copyClipToolStrip;
        private ToolStripDropDownButton copyClipDropDownButton;
        private ToolStripMenuItem copyClipStripButton;
        private ToolStripMenuItem pasteStripButton;
        private ToolStrip distanceToolStrip;
        private ToolStripDropDownButton distanceDropDownButton;
        private ToolStripMenuItem distanceStripButton;
        private ToolStripMenuItem areaStripButton;
        private ToolStrip propertiesToolStrip;
        private ToolStripDropDownButton propertiesDropDownButton;
        private ToolStripMenuItem propertiesStripButton;
        private ToolStripMenuItem matchPropertiesStripButton;
        private ToolStrip layoutToolStrip;
        private ToolStripDropDownButton layoutDropDownButton;
        private ToolStripMenuItem insertLayoutStripButton;
        private ToolStripMenuItem renameLayoutStripButton;
        private ToolStripMenuItem removeLayoutStripButton;
        private ToolStrip layerToolStrip;
        private ToolStripDropDownButton layerDropDownButton;
        private ToolStripMenuItem layerButton;
        private ToolStripMenuItem isolateLayer;
        private ToolStripMenuItem reverseIsolate;
        private ToolStrip pointToolStrip;
        private ToolStripDropDownButton pointDropDownButton;
        private ToolStripMenuItem pointButton;
        private ToolStripMenuItem pointStyleStripButton;
        private ToolStrip textToolStrip;
        private ToolStripDropDownButton textDropDownButton;
        private ToolStripMenuItem textButton;
        private ToolStripMenuItem textStyleButton;
        private Panel commandsPanel;
        private Panel panel13;
        private Panel panel12;
        private Panel panel11;
        private Panel panel10;
        private Panel panel9;
        private Panel panel8;
        private Panel panel7;
        private Panel panel6;
        private Panel panel5;
        private Panel panel4;
        private Panel panel3;
        private Panel panel2;
        private Button GOBEZ;
        private Button GOTRA;
        private Button GOSMP;
        private Button GOGAP;
        private Button GORAT;
        private Button GODUP;
        private Button GOCVP;
        private Button GOCVL;
        private Button GOBRX;
        private Button GOANI;
        private Button GOALI;
        private Button GOAGX;
        private Button GOPIS;
        private Button GOMIN;
        private Button GOPLL;
        private Button GOMID;
        private Button GOREF;
        private Button GOADE;
        private Button GOSOB;
        private Button GOLEN;
        private Button GOPIV;
        private Button GODIV;
        private Button GOVER;
        private Button GOSMA;
        private Button GOLLB;
        private Button GOBUF;
        private Button GOAEC;
        private Button GOSPL;
        private Button GOEXT;
        private Button GOOBS;
        private Button GOGRD;
        private Button GOGRI;
        private Button GOTUR;
        private Button GOSUM;
        private Button GOPTO;
        private Button GOCEN;
        private PictureBox logoBox;
        private Button GOCOB;
        private Button GOMEM;
        private Panel drawingsPanel;
        private Button newDrawingTab;
        private Panel ControlsPanel;
        private ToolStripMenuItem printLayoutStripButton;
        private ToolStripSeparator toolStripSeparator4;
        private ToolStripMenuItem makeViewStripButton;
        private ToolStripSeparator toolStripSeparator3;
        private ToolStripSeparator toolStripSeparator5;
        private ToolStripMenuItem customScaleStripButton;
        private Button GOBGI;
        private Button GOBGR;
        private Button GOQRC;
        private Button GOLGP;
        private Button GOJOI;
        private ToolStrip coordsToolStrip;
        private ToolStripDropDownButton coordsToolStripDropDownButton;
        private ToolStripMenuItem GOCOO;
        private ToolStripMenuItem GOCVT;
        private ToolStrip divisionToolStrip;
        private ToolStripDropDownButton divisionToolStripDropDownButton;
        private ToolStripMenuItem GOFDV;
        private ToolStripMenuItem GODVC;
        private ToolStrip optimizeLinesToolStrip;
        private ToolStripDropDownButton optimizeLinesToolStripDropDownButton;
        private ToolStripMenuItem GOLIN;
        private ToolStripMenuItem GOCRO;
        private Panel panel24;
        private Button GOSID;
        private ToolStripMenuItem GOMAT;
        private ToolStripSeparator toolStripSeparator6;

        /// <summary>
        /// Order matters: the engine and culture are set before InitializeComponent builds the
        /// controls. verifyLogin then runs last because it enables and disables controls that only
        /// exist after InitializeComponent. At that point doc is still null, so its enableUndoRedo
        /// call is skipped.
        /// </summary>
        public Form1()
        {
            AGE.AGENGINE.AGE_SPLASH();
            // The engine keeps the classification data in the import program's own type.
            AGE.AGENGINE._CLA_DATA = new AGInterfaces.Models.CLASSIFICATION_DATA();
            // With the invariant culture, number formatting and parsing on this thread use '.' as
            // the decimal separator regardless of the machine's regional settings.
            Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;

            AGK_Translation_Loader.I18n.Load();

            // Starts polling the login on every mouse move; loginCheck removes this handler once a
            // login is detected.
            gmh.TheMouseMoved += new MouseMovedEvent(loginCheck);

            // Without this filter the MouseMoved event would never fire, because the filter is
            // what inspects the application's message queue.
            Application.AddMessageFilter(gmh);

            InitializeComponent();

            LicenseSystem.StartLicenseSystem("GoFarm");

            maximize();

            //carrega a licença
            LicenseProvider.Initialize(secret, @"C:\Teltano\AGENGINE\DLLs");

            //delay de 1 segundo para mostrar o logo na tela durante iniciação do programa
            Thread.Sleep(1000);

            //checar se o login está ok
            bool loggedIn = verifyLogin();
        }


        /// <summary>
        /// Custom hit-testing applies only to WM_NCHITTEST, only while Result is still 0 and only
        /// when the window is not maximized. Maximized windows fall through to normal handling and
        /// so cannot be resized from the edges. The hit-test branch never calls base.WndProc, so
        /// the value set here is the final answer Windows gets. The numbers are the standard Win32
        /// hit-test codes: 10–17 for edges and corners, 2 for caption (drag to move) and 1 for
        /// client area.
        /// </summary>
        protected override void WndProc(ref Message message)
        {
            if (message.Msg == WM_NCHITTEST && (int)message.Result == 0 && this.WindowState != FormWindowState.Maximized)
            {
                // get the location of the cursor
                int cursorX = (short)(long)message.LParam;
                // LParam packs screen X in the low 16 bits and Y in the high 16 bits. Each is cast
                // to short so negative coordinates on monitors left of or above the primary stay
                // negative. Example: LParam 0x00C80064 gives X = 100, Y = 200.
                int cursorY = (short)((long)message.LParam >> 16);

                // get the form size
                int formheight = this.ClientSize.Height;
                int formwidth = this.ClientSize.Width;

                // set a resize area
                int resizeoffset = 30;

                // convert the point from screen co-ordinates to client co-ordinates
                Point test = PointToClient(new Point(cursorX, cursorY));

                //////////////////////////
                //custom resizing handles
                //////////////////////////

                // top left
                if (test.X < (resizeoffset) && test.Y < (resizeoffset))
                {
                    // Both branches return the same top-left code, so the 2-pixel top strip and
                    // the rest of the corner square behave alike; the same holds for the top-right
                    // block below.
                    if (test.Y < ResizeTopHeight)
                    {
                        message.Result = new IntPtr(13);
                    }
                    else
                        message.Result = new IntPtr(13);
                }
                //top right
                else if (test.X > (ClientSize.Width - resizeoffset) && test.Y < (resizeoffset))
                {
                    if (test.Y < ResizeTopHeight)
                    {
                        message.Result = new IntPtr(14);
                    }
                    else
                        message.Result = new IntPtr(14);
                }
                //bottom left
                else if (test.X < (resizeoffset) && test.Y > (ClientSize.Height - resizeoffset))
                {
                    // Corners are tested before the single edges, so a point within 30 pixels of
                    // two edges resizes diagonally. Example with an 800×600 client area: client
                    // point (10, 590) gives bottom-left (16), while (400, 590) gives bottom (15).
                    message.Result = new IntPtr(16);
                }
                //bottom right
                else if (test.X > (ClientSize.Width - resizeoffset) && test.Y > (ClientSize.Height - resizeoffset))
                {
                    // Continuing the 800×600 example: (790, 300) reaches the right-edge test and
                    // returns 11, (400, 10) falls into the top band and returns caption (2) so the
                    // window moves, and (400, 300) returns client (1).
                    message.Result = new IntPtr(17);
                }

                //might be safer to do a more precise comparison before deciding to override the built-in 
                //hit testing, but the resizeoffset area is outside the form area and so won't be commonly 
                //reenterable, the most likely scenario is switching between overriding for one edge and 
                //then the code swaps back to native handling if they manage to catch that edge again.
                else if (test.Y < ResizeTopHeight)
                    //top resize
                    message.Result = new IntPtr(12);
                else if (test.Y > (ClientSize.Height - resizeoffset))
                    //bottom resize
                    message.Result = new IntPtr(15);
                else if (test.X < (resizeoffset))
                    //left resize
                    message.Result = new IntPtr(10);
                else if (test.X > (ClientSize.Width - resizeoffset))
                    //right resize
                    message.Result = new IntPtr(11);
                else if (test.Y >= ResizeTopHeight && test.Y < resizeoffset)
                    //the rest of the top bar is a move
                    message.Result = new IntPtr(2);
                else
                    //standard client size - allows the control under the cursor to receive the click instead
                    message.Result = new IntPtr(1);
            }
            else 
                base.WndProc(ref message);
        }

        /// <summary>
        /// Called on every global mouse move while subscribed, so it must stay cheap when the user
        /// is still logged out; in that case it only refreshes the login button image.
        /// </summary>
        private void loginCheck()
        {
            // On a detected login the controls disabled by verifyLogin are re-enabled. Undo/redo
            // is refreshed only once a document exists.
            if (LicenseSystem.IsLogged())
            {
                loginLabel(true);
                enableButtons(true);
                enableProControl(true);
                if(doc != null)enableUndoRedo();

                // Unsubscribing stops the per-mouse-move polling after the first successful check.
                gmh.TheMouseMoved -= new MouseMovedEvent(loginCheck);
            }
            else
            {
                loginLabel(false);
            }
        }

        /// <summary>
        /// The window variant (startup) uses CheckLogin, while the button variant only queries
        /// IsLogged. On failure both restart mouse-move polling, disable the UI and clear the
        /// engine's allowed-limit lists, then return false. Only the window variant refreshes
        /// undo/redo.
        /// </summary>
        private bool verifyLogin(bool window = true)
        {
            //logar na janela - Quando inicia o programa para caso tenha erro
            //o botão de login aparece automaticamente
            if (window)
            {
                // Any failed check leaves the program usable only for closing, saving, viewing
                // updates and help; every other button and the drawing panel stay disabled until
                // loginCheck sees a login.
                if (!LicenseSystem.CheckLogin())
                {
                    gmh.TheMouseMoved += new MouseMovedEvent(loginCheck);
                    enableButtons(false);
                    enableProControl(false);
                    // These re-enables must follow enableButtons(false), which would otherwise
                    // turn them off again.
                    btClose.Enabled = true;
                    miniSave.Enabled = true;
                    miniSaveAs.Enabled = true;
                    lastUpdates.Enabled = true;
                    miniHelpButton.Enabled = true;
                    if (doc != null) enableUndoRedo();
                    loginLabel(false);

                    // Resetting the flag and replacing the allowed-limit lists with empty ones
                    // drops any areas held from the previous session.
                    AreasJaCarregadas = false;
                    AGE.AGENGINE.AGE_ALLOWED_LIMITS = new List<List<Teltano.FieldData.Point>>();
                    AGE.AGENGINE.AGE_ALLOWED_LIMITS_SELECTED = new List<List<Teltano.FieldData.Point>>();

                    return false;
                }
            }
            //login no botão
            else
            {
                // Unlike the startup branch, this one does not refresh undo/redo even when a
                // document is open.
                if (!LicenseSystem.IsLogged())
                {
                    gmh.TheMouseMoved += new MouseMovedEvent(loginCheck);
                    enableButtons(false);
                    enableProControl(false);
                    btClose.Enabled = true;
                    miniSave.Enabled = true;
                    miniSaveAs.Enabled = true;
                    miniHelpButton.Enabled = true;
                    lastUpdates.Enabled = true;

                    loginLabel(false);

                    AreasJaCarregadas = false;
                    AGE.AGENGINE.AGE_ALLOWED_LIMITS = new List<List<Teltano.FieldData.Point>>();
                    AGE.AGENGINE.AGE_ALLOWED_LIMITS_SELECTED = new List<List<Teltano.FieldData.Point>>();

                    return false;
                }
            }

            // Reached only when the applicable check passed, so the button switches to its logout
            // image.
            loginLabel(true);            
            return true;
        }
        /// <summary>
        /// Disabling the container panel also disables every control inside it, which blocks all
        /// drawing interaction while logged out.
        /// </summary>
        private void enableProControl(bool enable)
        {
            ControlsPanel.Enabled = enable;
        }

        /// <summary>
        /// One button toggles the session: when logged out it starts a login and polling, and when
        /// logged in it logs out. After a logout, a second IsLogged check decides whether
        /// verifyLogin(false) should lock the UI.
        /// </summary>
        private void LoginButton_Click(object sender, EventArgs e)
        {
            buttonHelpLink("LoginButton");

            lastShortCut = "GOLOG";
            // The GOLOG command is posted to the drawing's action control and a user string is
            // requested before the login logic runs, so doc must already be set by Form1_Load.
            doc.PostCommandActionString(doc.ActionControl, "GOLOG");
            doc.ActionUtility.getUserString();

            // Polling is attached before CheckLogin so the UI unlocks on the first mouse move
            // after a successful login.
            if (!LicenseSystem.IsLogged())
            {
                gmh.TheMouseMoved += new MouseMovedEvent(loginCheck);
                LicenseSystem.CheckLogin();
            }
            else
            {
                LicenseSystem.Logout("GoFarm");

                // Locking happens only if the logout actually ended the session; otherwise the UI
                // is left as it is.
                if (!LicenseSystem.IsLogged())
                {
                    verifyLogin(false);
                }
            }
        }
        /// <summary>
        /// The images are read from fixed files on every call; Image.FromFile throws if a file is
        /// missing. Tooltips come from translation keys so they follow the loaded language.
        /// </summary>
        private void loginLabel(bool logado)
        {
            if (logado)
            {
                LoginButton.BackgroundImage = Image.FromFile(@"C:\Teltano\AgEngine\IMAGES\LOGOUT.png");
                toolTip.SetToolTip(LoginButton, I18n.TXT("@GOFARM_ttp97"));
            }
            else
            {
                LoginButton.BackgroundImage = Image.FromFile(@"C:\Teltano\AgEngine\IMAGES\LOGIN.png");
                toolTip.SetToolTip(LoginButton, I18n.TXT("@GOFARM_ttp42"));
            }
        }

        /// <summary>
        /// Startup sequence after the window is built: fetch the document, color and position the
        /// controls, drop the designer control and open a first drawing. Then set the texts, open a
        /// file passed on the command line and clear undo history and the modified flag. Any
        /// exception is shown as its full text in an error box rather than closing the program.
        /// </summary>
        private void Form1_Load(object sender, EventArgs e)
        {
            try
            {
                //faz aparecer a janela de login caso tenha ela aberta
                if (Application.OpenForms["LoginForm"] != null) Application.OpenForms["LoginForm"].BringToFront();

                Cursor.Current = Cursors.WaitCursor; //muda o cursor do mouse para círculo
                
                //busca do doc o vdProControl1
                doc = vdProControl1.FrameControl.BaseControl.ActiveDocument;

                // Repaints the form and the named tool strips with the shared dark background
                // color.
                this.BackColor = globalBackColor;
                buttonsPanel.BackColor = globalBackColor;
                typeToolStrip.BackColor = globalBackColor;
                coordsToolStrip.BackColor = globalBackColor;
                divisionToolStrip.BackColor = globalBackColor;
                optimizeLinesToolStrip.BackColor = globalBackColor;

                setControlsPositions();

                // The control is removed from the form after its document has been captured in
                // doc, so the document reference stays usable.
                this.Controls.Remove(vdProControl1); //remove o componente da tela

                //carrega o novo desenho
                newDrawing_Click(doc, e);

                setTooltipsAndTexts();

                // Element 0 is the program path, so a count above one means a file path was
                // passed, for example when a file is opened from Explorer; only the first such
                // argument is used.
                string[] args = Environment.GetCommandLineArgs();

                if (args.Count() > 1) doubleClick(args[1], false);

                // Clearing undo memory after the startup drawing and any opened file are loaded
                // keeps that setup from being undone by the user.
                if (activeVdControl != null) activeVdControl.ActiveDocument.ClearUndoMem(); //não adicionar o desenho a pilha de undo

                enableUndoRedo();

                Cursor.Current = Cursors.Default; //volta o cursor do mouse para o padrão

                //O passo anterior adiciona coisas ao desenho (entidades geometricas/sistema de coordenadas)
                //Devido a isso o IsModified fica em true, apesar da adição dessas coisas no desenho
                //não ser uma modificação feita pelo usuário. O ISModified não faz parte da estrutura
                //do ClearUndoMem e se for chamada depois de fazer uma modificação no desenho
                //o editMenu não aparece mais. 
                //Apesar de algumas coisas dar add, o ClearUndoMem aparenta estar apagando isso
                //do historico de modificavão. Pois todas essas coisas aparentam já existir no
                //desenho, mesmo sem os addEntity. 
                doc.IsModified = false;

            }
            catch (Exception q)
            {
                // Shows the full exception text, including the stack trace, under a translated
                // caption.
                MessageBox.Show(q.ToString(), I18n.TXT("@GOFARM_string69"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
