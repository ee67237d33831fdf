/*
 * Holds the main form's shared state and the helper types around it. Static fields keep the last
 * command for the Space/Enter repeat, plus the layer names and colours. DrawingControlItem builds
 * one tab strip for a drawing inside drawingsPanel and moves the new-drawing tab along.
 * dialogSelection is a modal list picker, and GlobalMouseHandler turns every application mouse
 * move into a TheMouseMoved call. A custom renderer paints the hover colour on menu items, and
 * four static classes hold integer command constants.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using VectorDraw.Professional.vdFigures;

namespace IxlaBex
{
    public partial class Form1
    {
        /// <summary>
        /// Licence key handed to the import, export and area windows. None is shipped.
        /// </summary>
        internal static string secret;

        /// <summary>
        /// Number and short-cut of the last command, for the Space/Enter repeat.
        /// </summary>
        public static int lastButton;
        public static string lastShortCut;

        /// <summary>
        /// Layer names, set from the engine's options in defineLayers.
        /// </summary>
        public static string LAY_TEMP, LAY_OPTIMIZED_GUIDELINES, LAY_TERRACES, LAY_CONTOURS, LAY_FIELD_POINTS, LAY_FIELD_LINES, LAY_FIELD_POLYGONS, LAY_AUTHORIZED;
        public static Color CROPLINES_COLOR, COVERED_COLOR, OPTIMIZED_GUIDELINES_COLOR, TERRACES_COLOR, CONTOURS_COLOR, FIELD_POINTS_COLOR, FIELD_LINES_COLOR, FIELD_POLYGONS_COLOR;
        /// <summary>
        /// The temporary and authorized layer colours have fixed defaults here, while the other
        /// colours on the line above are declared without a value.
        /// </summary>
        public static Color RGB_TEMP = Color.Yellow;
        public static Color RGB_AUTHORIZED = Color.Lime;

        List<vdPolyline> LIDSCROSSING = new List<vdPolyline>();

        /// <summary>
        /// One drawing tab: its panel in drawingsPanel with the activate and close buttons, and
        /// the drawing control it shows.
        /// </summary>
        internal class DrawingControlItem
        {
            public Button ActivateButton { get; }
            public Button CloseButton { get; }
            public Panel ControlPanel { get; }
            public VdProControl.VdProControl ProControl { get; }
            /// <summary>
            /// Shown in the tab's caption as "Drawing " followed by this number.
            /// </summary>
            public int Index { get; }
            public int LastCommand { get; set; }
            public string CS { get; set; }

            public DrawingControlItem(Form1 form, VdProControl.VdProControl proControl, int index, int lastCommand, string cs)
            {
                ProControl = proControl;
                Index = index;
                LastCommand = lastCommand;
                CS = cs;
                // The strip height also sets the close button's width, so that button is always
                // square.
                int height = form.drawingsPanel.Height;
                // The slot is taken from drawingControlItems.Count, so the item must be built
                // before it is added to that list. With two tabs already open, the panel lands at
                // x = 2 * panelsWidth.
                ControlPanel = new Panel { Size = new Size(form.panelsWidth, height), Location = new Point(form.panelsWidth * form.drawingControlItems.Count, 0), BackColor = form.globalTextColor };
                // The activate button fills the slot except for a square on its right. With
                // panelsWidth 120 and height 24, it is 96 wide and the close button sits at x =
                // 96.
                ActivateButton = new Button { Text = "Drawing " + index, FlatStyle = FlatStyle.Flat, ForeColor = form.globalBackColor, Size = new Size(form.panelsWidth - height, height), Location = new Point(0, 0) };
                CloseButton = new Button { Text = "x", FlatStyle = FlatStyle.Flat, ForeColor = form.globalBackColor, Size = new Size(height, height), Location = new Point(form.panelsWidth - height, 0) };
                ActivateButton.FlatAppearance.BorderSize = 0;
                CloseButton.FlatAppearance.BorderSize = 0;
                ActivateButton.Click += form.ActivateButton_Click;
                ActivateButton.MouseHover += form.NewDrawingButton_MouseHover;
                ActivateButton.MouseLeave += form.NewDrawingButton_MouseLeave;
                // The shared form handlers serve every tab, so they must work out which tab was
                // clicked from the sender.
                CloseButton.Click += form.NewCloseButton_Click;
                CloseButton.MouseHover += form.NewCloseButton_MouseHover;
                CloseButton.MouseLeave += form.NewCloseButton_MouseLeave;
                ControlPanel.Controls.Add(ActivateButton);
                ControlPanel.Controls.Add(CloseButton);
                form.drawingsPanel.Controls.Add(ControlPanel);
                // Gives newDrawingTab the last child index of drawingsPanel after the new panel is
                // added.
                form.drawingsPanel.Controls.SetChildIndex(form.newDrawingTab, form.drawingsPanel.Controls.Count - 1);
                // Shifts the new-drawing tab one slot past the new panel, to x = 3 * panelsWidth
                // in the two-tab example.
                form.newDrawingTab.Location = new Point(form.panelsWidth * (form.drawingControlItems.Count + 1), 0);
            }
        }

        /// <summary>
        /// Asks the user to pick one item of a list.
        /// </summary>
        internal class dialogSelection : Form
        {
            private readonly ListBox list = new ListBox { Dock = DockStyle.Fill };

            /// <summary>
            /// Returns an empty string, never null, when nothing is selected.
            /// </summary>
            public string ItemSelecionado => list.SelectedItem?.ToString() ?? "";

            public dialogSelection(List<string> items, string text, string defaultSelection)
            {
                Text = text;
                StartPosition = FormStartPosition.CenterParent;
                ClientSize = new Size(300, 260);
                var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
                list.Items.AddRange(items.ToArray());
                // If defaultSelection is not among the items, the list starts with no selection.
                list.SelectedItem = defaultSelection;
                // Setting DialogResult on the dialog shown modally closes it, so a double-click
                // acts like OK.
                list.DoubleClick += (s, e) => DialogResult = DialogResult.OK;
                // The list is added before the docked button, so the button takes the bottom strip
                // and the list fills the rest.
                Controls.Add(list);
                Controls.Add(ok);
                AcceptButton = ok;
            }
        }
    }

    /// <summary>
    /// Raises TheMouseMoved on every mouse move seen by the application.
    /// </summary>
    internal class GlobalMouseHandler : IMessageFilter
    {
        private const int WM_MOUSEMOVE = 0x0200;

        public event Form1.MouseMovedEvent TheMouseMoved;

        /// <summary>
        /// Each WM_MOUSEMOVE sent to the application triggers the event, which carries no position.
        /// </summary>
        public bool PreFilterMessage(ref Message m)
        {
            if (m.Msg == WM_MOUSEMOVE)
            {
                TheMouseMoved?.Invoke();
            }
            // Returning false lets every message, mouse moves included, go on to its normal
            // target.
            return false;
        }
    }

    /// <summary>
    /// Menu hover colour of the tool strips.
    /// </summary>
    internal class ToolStripRenderer : ToolStripProfessionalRenderer
    {
        protected override void OnRenderMenuItemBackground(ToolStripItemRenderEventArgs e)
        {
            // Items that are not selected keep the base renderer's background.
            if (!e.Item.Selected)
            {
                base.OnRenderMenuItemBackground(e);
                return;
            }
            // The brush is disposed after each paint, so every hovered item paint creates a new
            // one.
            using (var brush = new SolidBrush(Color.FromArgb(89, 98, 113)))
            {
                // Fills the item's whole bounds from its own origin, so the hover colour covers
                // the full item.
                e.Graphics.FillRectangle(brush, new Rectangle(Point.Empty, e.Item.Size));
            }
        }
    }

    /// <summary>
    /// Command numbers of the Space/Enter repeat maps, under the names the commands use.
    /// </summary>
    internal static class Cur_CMD
    {
        public const int GOSTS = 46;
        public const int GOPUB = 47;
    }

    internal static class stack_Return_Code
    {
        public const int HELP_GOPLL = 98;
        public const int HELP_GOSMP = 101;
        public const int HELP_GOBRX = 102;
        public const int HELP_GOXAT = 103;
        public const int HELP_GORAT = 104;
    }

    internal static class Protect
    {
        internal static class CFID
        {
            public const int CFTRA = 115;
            public const int CFAGX = 116;
            public const int CFDIV = 117;
            public const int CFBEZ = 118;
            public const int CFP2D = 119;
        }
    }

    /// <summary>
    /// These values clash with no other constant group here. Together the groups span 46 to 119
    /// with no repeated number.
    /// </summary>
    internal static class GO_ID
    {
        public const int TURNS = 87;
        public const int OBSTACLES = 88;
    }
}
